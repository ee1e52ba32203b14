// The stand-in's scene engine (not a Unity API): object registry, messages by reflection, activation,
// destruction, Instantiate's cloning, coroutine scheduling. Host.cs drives it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// ---- messages ----
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> _methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		// The methods named so, with at most one parameter, from the most derived class up to MonoBehaviour.
		static MethodInfo[] Candidates(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!_methods.TryGetValue(type, out byName)) _methods[type] = byName = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found)) return found;
			List<MethodInfo> none = new List<MethodInfo>(), one = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(All))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) (m.GetParameters().Length == 0 ? none : one).Add(m);
			none.AddRange(one);
			return byName[name] = none.ToArray();
		}

		internal static MethodInfo FindMethod(Type type, string name, bool hasArg, object arg)
		{
			MethodInfo[] c = Candidates(type, name);
			if (c.Length == 0) return null;
			if (!hasArg) return c[0].GetParameters().Length == 0 ? c[0] : null;
			foreach (MethodInfo m in c)
			{
				ParameterInfo[] p = m.GetParameters();
				if (p.Length == 1 && (arg == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(arg))) return m;
			}
			return c[0].GetParameters().Length == 0 ? c[0] : null;
		}

		static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				object r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
				var e = r as IEnumerator;
				if (e != null && mb && mb._gameObject.activeInHierarchy) StartCoroutine(mb, e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		internal static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, false, null);
			if (m != null) Invoke(mb, m, null);
		}

		static bool SendTo(GameObject go, string name, object arg, bool hasArg)
		{
			bool found = false;
			foreach (Component c in go._components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb._destroyed) continue;
				MethodInfo m = FindMethod(mb.GetType(), name, hasArg, arg);
				if (m == null) continue;
				found = true;
				Invoke(mb, m, new[] { arg });
			}
			return found;
		}

		internal static void Send(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
		{
			if (!go.activeInHierarchy) return;
			if (!SendTo(go, name, arg, hasArg) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void Broadcast(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
		{
			bool found = false;
			foreach (Object o in Collect(go, typeof(GameObject), false, true, false)) found |= SendTo((GameObject)o, name, arg, hasArg);
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + name + " has no receiver!");
		}

		// ---- activation ----
		internal static void Enable(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null || mb._destroyed) return;
			if (!mb._awoken) { mb._awoken = true; Call(mb, "Awake"); }
			if (mb._enabled && !mb._isEnabled && !mb._destroyed && mb._gameObject.activeInHierarchy) { mb._isEnabled = true; Call(mb, "OnEnable"); }
		}

		internal static void CallDisable(MonoBehaviour mb)
		{
			if (!mb._isEnabled) return;
			mb._isEnabled = false;
			Call(mb, "OnDisable");
		}

		// The object's activeInHierarchy just became 'active': run Awake/OnEnable or OnDisable down the tree.
		internal static void Propagate(GameObject go, bool active)
		{
			foreach (Component c in go._components.ToArray())
			{
				if (go._destroyed || go.activeInHierarchy != active) return;
				if (active) Enable(c);
				else if (c is MonoBehaviour) { CallDisable((MonoBehaviour)c); StopAll((MonoBehaviour)c); }
			}
			foreach (Transform t in go.transform._children.ToArray())
				if (t._gameObject._activeSelf && t._parent == go.transform) Propagate(t._gameObject, active);
		}

		// ---- queries ----
		internal static List<Object> Collect(GameObject go, Type type, bool includeInactive, bool recurse, bool firstOnly)
		{
			var result = new List<Object>();
			Walk(go, type, includeInactive, recurse, firstOnly, result);
			return result;
		}

		static void Walk(GameObject go, Type type, bool includeInactive, bool recurse, bool firstOnly, List<Object> result)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			if (type.IsInstanceOfType(go)) result.Add(go);
			foreach (Component c in go._components)
				if (type.IsInstanceOfType(c)) { result.Add(c); if (firstOnly) return; }
			if (recurse)
				foreach (Transform t in go.transform._children)
				{
					Walk(t._gameObject, type, includeInactive, true, firstOnly, result);
					if (firstOnly && result.Count > 0) return;
				}
		}

		internal static List<Object> FindAll(Type type, bool includeInactive, bool firstOnly)
		{
			var result = new List<Object>();
			foreach (GameObject go in objects)
			{
				if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				foreach (Component c in go._components) if (type.IsInstanceOfType(c)) result.Add(c);
				if (firstOnly && result.Count > 0) break;
			}
			return result;
		}

		internal static Object[] ToArray(Type type, List<Object> list)
		{
			Array a = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Component), list.Count);
			for (int i = 0; i < list.Count; i++) a.SetValue(list[i], i);
			return (Object[])a;
		}

		internal static T[] ToArray<T>(List<Object> list)
		{
			var a = new T[list.Count];
			for (int i = 0; i < a.Length; i++) a[i] = (T)(object)list[i];
			return a;
		}

		internal static string PathOf(GameObject go)
		{
			Transform p = go.transform._parent;
			return (p == null ? "" : PathOf(p._gameObject)) + "/" + go.name;
		}

		// ---- destruction ----
		internal static void DestroyLater(Object obj, float t)
		{
			foreach (var p in pendingDestroy) if ((object)p.Key == obj) return;
			pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void ProcessDestroy()
		{
			foreach (var p in pendingDestroy.ToArray())
				if (p.Value <= Time.time) { pendingDestroy.Remove(p); DestroyNow(p.Key); }
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj._destroyed) return;
			var go = obj as GameObject;
			if (go != null)
			{
				bool wasActive = go.activeInHierarchy;
				go._activeSelf = false;
				if (wasActive) Propagate(go, false);
				List<Object> all = Collect(go, typeof(GameObject), true, true, false);
				foreach (GameObject g in all)
					foreach (Component c in g._components.ToArray())
						if (c is MonoBehaviour && ((MonoBehaviour)c)._awoken && !c._destroyed) Call((MonoBehaviour)c, "OnDestroy");
				foreach (GameObject g in all)
				{
					foreach (Component c in g._components) Forget(c);
					g._destroyed = true;
					objects.Remove(g);
				}
				Transform p = go.transform._parent;
				if (p != null) p._children.Remove(go.transform);
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
			else if (obj is Component)
			{
				var c = (Component)obj;
				var mb = c as MonoBehaviour;
				if (mb != null) { CallDisable(mb); if (mb._awoken) Call(mb, "OnDestroy"); }
				Forget(c);
				c._gameObject._components.Remove(c);
			}
			else obj._destroyed = true;
		}

		static void Forget(Component c)
		{
			c._destroyed = true;
			var mb = c as MonoBehaviour;
			if (mb != null) { StopAll(mb); behaviours.Remove(mb); }
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original)
		{
			if (original is GameObject || original is Component)
			{
				GameObject src = original as GameObject ?? ((Component)original)._gameObject;
				var map = new Dictionary<Object, Object>();
				GameObject root = CopyTree(src, null, map);
				root.name = src.name + "(Clone)";
				foreach (var kv in map) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map);
				foreach (Object o in Collect(root, typeof(Object), true, true, false))
				{
					if (o is GameObject) objects.Add((GameObject)o);
					else if (o is MonoBehaviour) behaviours.Add((MonoBehaviour)o);
				}
				if (root.activeInHierarchy) Propagate(root, true);
				return map[original];
			}
			Object copy = original.CloneObject();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.name, false) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
			g._activeSelf = src._activeSelf;
			Transform st = src.transform, t = g.transform;
			map[src] = g;
			map[st] = t;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			t._parent = parent;
			if (parent != null) parent._children.Add(t);
			foreach (Component c in src._components)
			{
				if (c is Transform) continue;
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc._gameObject = g;
				g._components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in st._children) CopyTree(child._gameObject, t, map);
			return g;
		}

		static readonly Assembly _unity = typeof(Object).Assembly;

		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			if (src is Behaviour) ((Behaviour)dst)._enabled = ((Behaviour)src)._enabled;
			// Types from this UnityEngine assembly copy every field that isn't readonly, private
			// ones included, while script types copy only the fields IsSerialized accepts; Unity's
			// Instantiate copies only the serialized state of either kind.
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All))
					if (t.Assembly == _unity ? !f.IsInitOnly : IsSerialized(f))
						f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
		}

		static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
				&& (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType);
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
			if (t.Assembly == _unity) return t.IsValueType;
			return t.IsSerializable && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
				&& t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Uri).Assembly;
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			var o = v as Object;
			if ((object)o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = v.GetType();
			// Past eight levels of nesting, the value is shared with the original instead of being
			// copied; Unity's serializer works to a depth limit of 10 instead.
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
			if (t.IsArray && t.GetArrayRank() == 1)
			{
				var a = (Array)v;
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var r = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) r.Add(CopyValue(e, map, depth + 1));
				return r;
			}
			if (t.Assembly == _unity || !IsSerializable(t)) return v;
			object copy = t.IsValueType || t.GetConstructor(All & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(All))
					if (IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
			return copy;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner._gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			if (c.done) return;
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (c.done) return;
			if (!more)
			{
				Stop(c);
				Coroutine w = c.waiter;
				if (w != null && !w.done && w.wait == 3) { w.child = null; Step(w); }
				return;
			}
			object y = c.routine.Current;
			c.yieldFrame = Time.frameCount;
			// Any other yielded value, such as an AsyncOperation or WaitForFixedUpdate, is treated
			// like null and resumes on the next frame, whereas Unity waits for the operation to
			// finish or for the physics step.
			c.wait = 0;
			if (y is WaitForSeconds) { c.wait = 1; c.until = Time.time + ((WaitForSeconds)y).seconds; }
			else if (y is WaitForEndOfFrame) c.wait = 2;
			else if (y is Coroutine)
			{
				var child = (Coroutine)y;
				if (!child.done) { c.wait = 3; child.waiter = c; }
			}
			else if (y is IEnumerator)
			{
				var child = new Coroutine { owner = c.owner, routine = (IEnumerator)y, waiter = c };
				coroutines.Add(child);
				c.child = child;
				c.wait = 3;
				Step(child);
			}
		}

		internal static void Stop(Coroutine c)
		{
			c.done = true;
			coroutines.Remove(c);
			if (c.child != null) Stop(c.child);
		}

		internal static void StopAll(MonoBehaviour mb)
		{
			foreach (Coroutine c in coroutines.ToArray()) if (c.owner == (object)mb) Stop(c);
		}

		internal static void Resume(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (!c.owner) { Stop(c); continue; }
				if (endOfFrame ? c.wait == 2 : c.yieldFrame < Time.frameCount && (c.wait == 0 || c.wait == 1 && Time.time >= c.until)) Step(c);
			}
		}
	}
}
