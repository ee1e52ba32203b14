// Stand-in for UnityEngine.MonoBehaviour and its coroutines (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame, AsyncOperation).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _started, _isEnabled;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName, false, null);
			return m == null ? null : StartCoroutine((IEnumerator)m.Invoke(this, null));
		}
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in Engine.coroutines.ToArray()) if (c.owner == this && c.routine == routine) Engine.Stop(c);
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) Engine.Stop(routine); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal Coroutine waiter, child;
		internal int wait, yieldFrame; // wait: 0 next frame, 1 seconds, 2 end of frame, 3 nested coroutine
		internal float until;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Progress is fixed at 1 in this stub, whereas Unity reports the operation's real progress
		/// while it is still running.
		/// </summary>
		public float progress { get { return 1f; } }
	}
}
