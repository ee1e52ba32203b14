// Stand-in for NGUI's UISprite: holds the name of the sprite it shows (no atlas, no drawing).
using UnityEngine;

public class UISprite : UIWidget
{
	public string spriteName;
	public Vector4 border;
	public Rect outerUV = new Rect(0f, 0f, 1f, 1f);
	public float fillAmount = 1f;

	public void SetSprite(string name)
	{
		spriteName = name;
	}
}
