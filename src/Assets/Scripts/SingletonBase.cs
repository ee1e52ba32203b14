/*
 * Gives each subclass T one shared static instance: Awake registers the first component to wake,
 * or Instance finds one in the scene on first access, and either path runs OnInitialize once per
 * registration. Start and Update forward to the overridable hooks.
 */
using UnityEngine;

public abstract class SingletonBase<T> : CachedComponentBase
	where T : SingletonBase<T>
{
	private static T _instance = null;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(T)) as T;
				if (_instance == null)
				{
					Debug.LogError("Problem during the creation of " + typeof(T).ToString());
				}
				else
				{
					_instance.OnInitialize();
				}
			}
			return _instance;
		}
	}

	protected void Awake()
	{
		if (_instance == null)
		{
			_instance = this as T;
			_instance.OnInitialize();
		}

		OnAwake();
	}

	protected void Start()
	{
		OnStart();
	}

	protected void Update()
	{
		OnUpdate();
	}

	protected virtual void OnApplicationQuit()
	{
		_instance = null;
	}

	protected virtual void OnInitialize() { }
	protected virtual void OnAwake() { }
	protected virtual void OnStart() { }
	protected virtual void OnUpdate() { }
	protected virtual void OnDestroy() { }
}
