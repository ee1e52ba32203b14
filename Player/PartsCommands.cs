using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// The console's commands for the parts' scenes, after Program's own:
///   show PATH                  the object's state: active, local position/rotation (euler)/scale, its components' state
///   call PATH METHOD [ARG...]  calls a public method of a component of the object (as another script would); prints what it returns
///   gui                        prints the IMGUI labels (GUI.Label) of the last frame
///   mouse X Y                  moves the pointer to the screen point
///   rdrag DX DY                drags with the right button held: press, move by DX,DY, release
///   wheel DELTA                turns the mouse wheel
/// </summary>
public static class PartsCommands
{
	static readonly CultureInfo C = CultureInfo.InvariantCulture;

	// Runs the command if it is one of these; false if not.
	public static bool Run(GameObject root, string line)
	{
		string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		// The object is looked up only for show and call.
		GameObject target = w.Length > 1 && (w[0] == "show" || w[0] == "call") ? Program.Find(root, w[1]) : null;
		switch (w[0])
		{
			case "show":
			case "call":
				if (target == null)
					Console.WriteLine("! no object " + (w.Length > 1 ? w[1] : string.Empty));
				else if (w[0] == "show")
					Console.Write(Show(target, w[1]));
				else
					Call(target, w);
				return true;
			case "gui":
				foreach (string label in Host.GuiLabels)
					Console.WriteLine("[gui] " + label);
				return true;
			case "mouse":
				// A missing or unreadable number counts as 0.
				Host.MousePosition = new Vector3(Number(w, 1), Number(w, 2), 0f);
				Program.Frame();
				return true;
			case "rdrag":
				// A frame after each step, so the press, the move and the release land in separate
				// frames.
				Host.MouseButton(1, true);
				Program.Frame();
				Host.MousePosition += new Vector3(Number(w, 1), Number(w, 2), 0f);
				Program.Frame();
				Host.MouseButton(1, false);
				Program.Frame();
				return true;
			case "wheel":
				Host.Scroll(Number(w, 1));
				Program.Frame();
				return true;
		}
		return false;
	}

	static float Number(string[] w, int i)
	{
		float f;
		// Invariant culture: "1.5" always means one and a half.
		return i < w.Length && float.TryParse(w[i], NumberStyles.Float, C, out f) ? f : 0f;
	}

	// The first public method of that name and argument count on the object's components, the arguments converted to its parameters
	// (a params parameter takes the remaining words).
	static void Call(GameObject target, string[] w)
	{
		// Negative when no method is named; the check below skips every component then.
		int count = w.Length - 3;
		foreach (Component c in target.GetComponents<Component>())
		{
			if (c == null || w.Length < 3)
				continue;
			foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
			{
				ParameterInfo[] ps = m.GetParameters();
				bool rest = ps.Length > 0 && ps[ps.Length - 1].IsDefined(typeof(ParamArrayAttribute), false);
				int fixedCount = rest ? ps.Length - 1 : ps.Length;
				// The name must match, with no more words than parameters unless the last is
				// params; fewer only if the next parameter is optional.
				if (m.Name != w[2] || (count > fixedCount && !rest) || (count < fixedCount && !ps[count].IsOptional))
					continue;
				object[] args = new object[ps.Length];
				try
				{
					for (int i = 0; i < fixedCount; ++i)
						args[i] = i >= count ? ps[i].DefaultValue : Word(w[3 + i], ps[i].ParameterType);
					if (rest)
					{
						Type e = ps[fixedCount].ParameterType.GetElementType();
						// The params array takes the words left over, or is empty if none are.
						Array more = Array.CreateInstance(e, Math.Max(count - fixedCount, 0));
						for (int i = 0; i < more.Length; ++i)
							more.SetValue(Word(w[3 + fixedCount + i], e), i);
						args[fixedCount] = more;
					}
				}
				catch (Exception) // a word that does not convert
				{
					// A word that does not convert stops the command; no other overload is tried.
					Console.WriteLine("! bad argument");
					return;
				}
				try
				{
					object result = m.Invoke(m.IsStatic ? null : c, args);
					if (m.ReturnType != typeof(void))
						Console.WriteLine("= " + result);
				}
				catch (TargetInvocationException e) { Console.WriteLine("! " + e.InnerException); } // logged, as the player logs a script's exception
				// Only the first match runs, even when it throws.
				return;
			}
		}
		Console.WriteLine("! no method " + (w.Length > 2 ? w[2] : string.Empty) + " with " + Math.Max(count, 0) + " arguments");
	}

	static object Word(string word, Type t)
	{
		// Enum names ignore case, so "press" gives EventMask.Press.
		return t.IsEnum ? Enum.Parse(t, word, true) : Convert.ChangeType(word, t, C);
	}

	// The object's state and its components' (what a renderer would draw from).
	public static string Show(GameObject go, string path)
	{
		Transform t = go.transform;
		StringBuilder sb = new StringBuilder();
		sb.AppendLine(path + ": " + (go.activeInHierarchy ? "active" : "inactive") + " position " + V(t.localPosition) + " rotation " + V(t.localEulerAngles)
			+ " scale " + V(t.localScale) + " children " + t.childCount);
		foreach (Component c in go.GetComponents<Component>())
		{
			string s = null;
			if (c is Camera) { Camera k = (Camera)c; s = (k.enabled ? "on" : "off") + " depth " + F(k.depth) + " rect " + F(k.rect.x) + " " + F(k.rect.y) + " " + F(k.rect.width) + " " + F(k.rect.height) + " orthographicSize " + F(k.orthographicSize) + " fieldOfView " + F(k.fieldOfView) + " world " + V(t.position); }
			else if (c is UIWidget) { UIWidget u = (UIWidget)c; s = (u.enabled ? "shown" : "hidden") + " color " + F(u.color.r) + " " + F(u.color.g) + " " + F(u.color.b) + " " + F(u.color.a) + (u.mainTexture != null ? " texture " + u.mainTexture.name + " " + u.mainTexture.width + "x" + u.mainTexture.height : string.Empty) + (u is UILabel ? " \"" + ((UILabel)u).text + "\"" : string.Empty); }
			else if (c is Window) s = ((Window)c).IsOpened ? "opened" : "closed";
			else if (c is UIPanel) { Vector4 r = ((UIPanel)c).clipRange; s = "clipRange " + F(r.x) + " " + F(r.y) + " " + F(r.z) + " " + F(r.w); }
			else if (c is Renderer) s = ((Renderer)c).enabled ? "shown" : "hidden";
			else if (c is AudioSource) s = "played " + string.Join(", ", ((AudioSource)c).playedOneShots.ConvertAll(a => a != null ? a.name : "null").ToArray());
			if (s != null)
				sb.AppendLine("  " + c.GetType().Name + ": " + s);
		}
		return sb.ToString();
	}

	/// <summary>
	/// Two decimals: 0.126 prints "0.13".
	/// </summary>
	static string F(float f) { return Math.Round(f, 2).ToString(C); }
	static string V(Vector3 v) { return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")"; }
}
