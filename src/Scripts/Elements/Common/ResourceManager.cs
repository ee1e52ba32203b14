/*
 * Loads textures from files under a root folder into a key-to-texture table. OnUpdate starts one
 * asynchronous load per frame, in list order, until every path has been started. StartTableUpdate
 * resets the cursor and the view list. Once the table holds as many entries as there are paths,
 * the non-null textures are copied into _textures a single time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ResourceManager : SingletonBase<ResourceManager>
{
	[System.Serializable]
	public class ResourcePath
	{
		public string key;
		public string path;
	}

	[SerializeField]
	List<Texture2D> _textures = null;
	
	int _updateIndex = 0;
	bool _startedTableUpdate = false;
	bool _doneViewUpdate = false;
	
	[SerializeField]
	string _rootPath = string.Empty;
	
	[SerializeField]
	List<ResourcePath> _texturePathes = new List<ResourcePath>();
	Dictionary<string, Texture2D> _textureTable = new Dictionary<string, Texture2D>();	
	
	protected override void OnAwake ()
	{
		base.OnAwake();
		StartTableUpdate();
	}	
	
	protected override void OnUpdate ()
	{
		base.OnUpdate();
		
		if(_startedTableUpdate)
		{
			_UpdateTable();
		}
		
		// A failed download adds no entry, and duplicate keys share one entry, so in either case
		// the counts never match and the view list stays empty.
		if(_textureTable.Count == _texturePathes.Count)
		{
			_UpdateView();
		}
	}
	
	public bool IsContainsKey(string key)
	{
		return _textureTable.ContainsKey(key);
	}
	
	public Texture2D GetTexture(string key)
	{
		return _textureTable[key];		
	}
	
	public void StartTableUpdate()
	{
		_textures.Clear();
		
		_updateIndex = 0;
		_doneViewUpdate = false;
		
		_startedTableUpdate = true;
	}
	
	void _StopTableUpdating()
	{
		_startedTableUpdate = false;
	}
	
	void _UpdateView()
	{
		if(_doneViewUpdate)
		{
			return;
		}
		
		foreach(KeyValuePair<string, Texture2D> pair in _textureTable)
		{
			if(pair.Value != null)
			{
				_textures.Add(pair.Value);
			}
		}
		
		_doneViewUpdate = true;
	}
	
	void _UpdateTable()
	{
		if(_updateIndex < _texturePathes.Count)
		{
			_LoadTexture(_texturePathes[_updateIndex]);
			_updateIndex++;
		}
		else
		{
			_StopTableUpdating();
		}
	}
	
	void _LoadTexture(ResourcePath texturePath)
	{
		// Each load runs as its own coroutine, so downloads can overlap and finish out of order.
		// The table is keyed, so the order does not matter.
		StartCoroutine(_AsynchronousDownload(texturePath));
	}
	
	IEnumerator _AsynchronousDownload(ResourcePath texturePath)
	{
		string fullPath = Path.Combine(_rootPath, texturePath.path);
        WWW www = new WWW("file://" + fullPath);
		
		yield return www; //  wait for finish the download
		
		if(string.IsNullOrEmpty(www.error))
		{
			_AddOrUpdate(texturePath, www.texture);
		}
		else
		{
			Debug.LogWarning(www.error);
		}
		www.Dispose();
	}
	
	void _AddOrUpdate(ResourcePath texturePath, Texture2D loadedTexture)
	{
		// A restart keeps the old table, so reloading a key replaces its texture in place.
		if(_textureTable.ContainsKey(texturePath.key))
		{
			_textureTable[texturePath.key] = loadedTexture;
		}
		else
		{
			_textureTable.Add(texturePath.key, loadedTexture);
		}
	}
}
