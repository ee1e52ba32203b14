/*
 * Generic pool of prefab instances kept under poolRoot. While playing, Update pre-creates one
 * instance per frame until instanceCount reaches maxPoolCount. GetObject reuses a queued instance
 * or instantiates a new one, and ReleaseObject deactivates an item, runs the release hook and
 * queues it again. instanceCount counts every instance created and useCount those handed out;
 * onGetObject and onReleaseObject let subclasses reset items.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public abstract class ItemPooler<T> : MonoBehaviour where T : CachedComponentBase
{
	public T prefab;
	public Transform poolRoot;
	public int maxPoolCount;
	public int instanceCount;
	public int useCount;

	public Action<T> onReleaseObject;
	public Action<T> onGetObject;
	
	protected Queue<T> _queue = new Queue<T>();

	protected void Awake()
	{
		OnAwake();
	}

	protected void Start()
	{
		OnStart();
	}

	protected void Update()
	{
		// Pre-creation adds one instance per frame, so filling a pool of 20 takes 20 Updates.
		if (Application.isPlaying && poolRoot != null && instanceCount < maxPoolCount)
		{
			_CreateObject();
		}

		OnUpdate();
	}

	protected virtual void OnAwake()
	{
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnUpdate()
	{
	}

	public T GetObject(Transform root = null)
	{
		++useCount;
		T item;
		Transform cachedTransform;
		// Without a poolRoot the queue is never used, so every call instantiates a new copy.
		if (poolRoot != null && _queue.Count > 0)
		{
			item = _queue.Dequeue();
			cachedTransform = item.CachedTransform;
			if (root != null)
			{
				if (root != cachedTransform.parent)
				{
					cachedTransform.parent = root;
				}
			}
			else
			{
				cachedTransform.parent = poolRoot;
			}
		}
		else
		{
			// New instances count toward instanceCount, so growth here also shortens or stops
			// Update's pre-creation.
			GameObject obj = NGUITools.AddChild(root == null ? poolRoot : root, prefab.CachedGameObject);
			item = obj.GetComponent<T>();
			cachedTransform = item.CachedTransform;
			++instanceCount;
		}

		if (item.CachedGameObject.activeSelf == false)
		{
			item.SetActive(true);
		}

		if (onGetObject != null)
		{
			onGetObject(item);
		}

		return item;
	}

	protected void _CreateObject()
	{
		GameObject obj = NGUITools.AddChild(poolRoot, prefab.CachedGameObject);
		T item = obj.GetComponent<T>();
		Transform cachedTransform = item.CachedTransform;
		cachedTransform.localPosition = Vector3.zero;
		cachedTransform.localScale = Vector3.one;
		cachedTransform.localRotation = Quaternion.identity;
		// ReleaseObject lowers useCount, so the increment after it restores the previous value;
		// the pre-made item counts only as created.
		ReleaseObject(item);
		++useCount;
		++instanceCount;
	}

	public void ReleaseObject(T item)
	{
		--useCount;
		if (item.CachedGameObject.activeSelf)
		{
			item.SetActive(false);
		}
		if (onReleaseObject != null)
		{
			onReleaseObject(item);
		}
		
		_queue.Enqueue(item);
		item.CachedTransform.parent = poolRoot;
	}

	public static void StartPooling(ItemPooler<T> pooler)
	{
	}

	public static T1 Create<T1>(Transform poolRoot, T prefab, int maxPoolCount) where T1 : ItemPooler<T>
	{
		// The component is added to the GUIMainBase singleton's pool root object, while the
		// poolRoot argument is where the instances live; pre-filling begins on its Updates.
		T1 pooler = SingletonBase<GUIMainBase>.Instance.poolRoot.gameObject.AddComponent<T1>();
		pooler.prefab = prefab;
		pooler.poolRoot = poolRoot;
		pooler.maxPoolCount = maxPoolCount;
		return pooler;
	}
}
