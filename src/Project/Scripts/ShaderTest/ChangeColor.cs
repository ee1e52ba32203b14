/*
 * Tints the sprite with the set colour or, when the colour is left black, with a new random opaque
 * colour every half second from each enable.
 */
using UnityEngine;
using System.Collections;

public class ChangeColor : MonoBehaviour
{
	[SerializeField] Color _color = Color.black;
	UISprite _sprite;
	bool _isRandomColor;

	void Awake()
	{
		// Pure black doubles as the random marker, so it can't be chosen as a fixed colour.
		if (_color == Color.black)
		{
			_isRandomColor = true;
		}

		_sprite = GetComponent<UISprite>();
	}

	void OnEnable()
	{
		if (!_isRandomColor)
		{
			_sprite.color = _color;
		}
		else
		{
			StartCoroutine(_ColorUpdate());
		}
	}

	IEnumerator _ColorUpdate()
	{
		while (true)
		{
			if (_isRandomColor)
			{
				_sprite.color = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
			}

			yield return new WaitForSeconds(0.5f);
		}
	}

}
