/*
 * Chains steps into one sequence run on a host MonoBehaviour. The Add methods queue coroutines,
 * actions, logs, delays and level loads, returning the runner for chaining. RunCoroutine then
 * starts the steps one after another.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class CoroutineRunner
{
	protected List<IEnumerator> _coroutines;
	protected MonoBehaviour _worker;

	public CoroutineRunner(MonoBehaviour worker)
	{
		_worker = worker;
		_coroutines = new List<IEnumerator>();
	}

	public void RunCoroutine()
	{
		_worker.StartCoroutine(_Run());
	}

	public CoroutineRunner Add(IEnumerator enumerator) { _coroutines.Add(enumerator); return this; }
	public CoroutineRunner Add(Action action) { _coroutines.Add(_Action(action)); return this; }
	public CoroutineRunner AddLog(object message) { _coroutines.Add(_Log(message)); return this; }
	public CoroutineRunner AddDelay(float seconds) { _coroutines.Add(_Delay(seconds)); return this; }
	public CoroutineRunner AddLoadLevel(int level) { _coroutines.Add(_LoadLevel(level)); return this; }

	private IEnumerator _LoadLevel(int level)
	{
		yield return Application.LoadLevelAsync(level);
	}

	IEnumerator _Log(object message)
	{
		Debug.Log(DateTime.Now + ":" + message.ToString());
		yield break;
	}

	IEnumerator _Delay(float seconds)
	{
		// Zero or negative delays finish at once without waiting a frame.
		if (seconds > 0f)
		{
			yield return new WaitForSeconds(seconds);
		}
		else
		{
			yield break;
		}
	}

	IEnumerator _Action(Action action)
	{
		action();
		yield break;
	}

	IEnumerator _Run()
	{
		if (_coroutines.Count == 0)
		{
			yield break;
		}

		for (int ix = 0; ix < _coroutines.Count; ++ix)
		{
			// Each step is started as its own coroutine and awaited; Count is reread on each pass,
			// so steps added while running still run.
			yield return _worker.StartCoroutine(_coroutines[ix]);
		}
	}
}
