/*
 * Looks up colors and colour-skin entries by string key from two inspector-edited lists, and
 * caches each hit in dictionaries so later lookups skip the linear search. A skin holds six
 * further key strings, chosen by a state index from 0 to 5. Instance finds the scene object
 * lazily, and ForceUpdateAll asks every loaded ColorController to refresh.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 색상 라이브러리.
/// 색상 키에 의한 실제 색상값을 가져오기 위함
/// </summary>
[ExecuteInEditMode]
public class ColorLibrary : MonoBehaviour
{
	[System.Serializable]
	public class ColorItem
	{
		public string key;
		public Color color;
	}	

	[System.Serializable]
	public class ColorSkin
	{
		public string key;
		public string disable;
		public string enable;
		public string hover;
		public string press;
		public string selectL;
		public string selectR;
	}
	
	public bool updateNow;
	public List<ColorSkin> colorSkins;
	public List<ColorItem> colorItems;

	/// <summary>
	/// These caches fill on first lookup and are never cleared here, so edits to the lists after a
	/// key has been looked up are not seen by Find or FindKey.
	/// </summary>
	Dictionary<string, ColorSkin> usedSkins = new Dictionary<string, ColorSkin>();
	Dictionary<string, Color> usedColors= new Dictionary<string, Color>();
	
	static ColorLibrary _instance = null; 
	public static ColorLibrary Instance
	{
		get 
		{ 
			if(_instance == null)
			{
				_instance = FindObjectOfType(typeof(ColorLibrary)) as ColorLibrary;
				if(_instance == null)
				{
					Debug.LogWarning("Problem during the creation of " + typeof(ColorLibrary).ToString());
				}
			}
			return _instance;
		}
	}

	void _Sort()
	{
		colorItems.Sort((ColorItem c1, ColorItem c2)=> { return c1.key.CompareTo(c2.key); });
		colorSkins.Sort((ColorSkin c1, ColorSkin c2)=> { return c1.key.CompareTo(c2.key); });
	}	
	
	public Color Find(string key)
	{
		if(usedColors.ContainsKey(key))
			return usedColors[key];
		
		ColorItem colorItem = colorItems.Find((ColorLibrary.ColorItem c)=>{ return c.key == key; });
		// An unknown key yields magenta and is not cached, so an item added later can still be
		// found.
		if(colorItem == null) return Color.magenta;

		usedColors.Add(key, colorItem.color);		
		return colorItem.color;
	}
	
	public string FindKey(string skinKey, int idx)
	{
		ColorSkin colorSkin;
		if(usedSkins.ContainsKey(skinKey)) colorSkin = usedSkins[skinKey];
		else 
		{
			colorSkin = colorSkins.Find((ColorLibrary.ColorSkin c) => { return c.key == skinKey; });
			// A missing skin is cached as null, so the check below returns an empty string for
			// that key on every later call.
			usedSkins.Add(skinKey, colorSkin);
		}
		
		if(colorSkin == null) return string.Empty;
		
		// For example, idx 2 returns the hover key, and any index outside 0 to 5 returns an empty
		// string.
		switch(idx)
		{
			case 0: return colorSkin.disable;
			case 1: return colorSkin.enable;
			case 2: return colorSkin.hover;
			case 3: return colorSkin.press;
			case 4: return colorSkin.selectL;
			case 5: return colorSkin.selectR;
			default: return string.Empty; 
		}		
	}	
	
	public void ForceUpdateAll()
	{					
		// FindObjectsOfTypeAll also returns inactive objects, not only active ones.
		foreach(ColorController colorController in Resources.FindObjectsOfTypeAll(typeof(ColorController)))
		{
			colorController.ForceUpdate();
		}
	}	
}
