/*
 * A MonoBehaviour base that looks up its Transform and GameObject on first use and reuses them;
 * SetActive goes through the cached GameObject, and OnEnable and OnDisable are empty virtuals for
 * subclasses to override.
 */
using UnityEngine;

public class CachedComponentBase : MonoBehaviour
{
	private Transform _cachedTransform;
	private GameObject _cachedGameObject;

	public Transform CachedTransform
	{
		get
		{
			if (_cachedTransform == null)
				_cachedTransform = transform;
			return _cachedTransform;
		}
	}

	public GameObject CachedGameObject
	{
		get
		{
			if (_cachedGameObject == null)
				_cachedGameObject = gameObject;
			return _cachedGameObject;
		}
	}

	public void SetActive(bool active)
	{
		CachedGameObject.SetActive(active);
	}

	protected virtual void OnEnable() { }
	protected virtual void OnDisable() { }
}
