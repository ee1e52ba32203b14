/*
 * Pool of UISprite instances using the base pool behaviour unchanged.
 */
using UnityEngine;

public class SpriteItemPooler : ItemPooler<UISprite>
{
	protected override void OnAwake ()
	{
		base.OnAwake ();
	}
}
