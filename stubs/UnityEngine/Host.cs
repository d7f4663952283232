// Plain stand-in for the Unity engine (not Unity): the scene and the frame loop that Unity runs.
// The host program registers a setup for each scene, loads the first and steps frames; scripted
// presses stand for the mouse. Script messages are called like Unity does: the most derived
// method of that name, private ones too.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static List<GameObject> Objects = new List<GameObject>();
		internal static List<Object> doomed = new List<Object>();
		static List<MonoBehaviour> awaiting;
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static string pending;
		public static string Scene, Requested;
		public static int Frame;

		public static void Register(string name, Action setup) { scenes[name] = setup; }
		// An object outside the scene, as a prefab asset is: only its clones live.
		public static GameObject Prefab(string name) { return new GameObject(name, false); }
		public static bool Has(string name) { return scenes.ContainsKey(name); }

		internal static void Add(GameObject go) { Objects.Add(go); }
		internal static void Added(Component c)
		{
			MonoBehaviour m = c as MonoBehaviour;
			if (m == null) return;
			if (awaiting != null) awaiting.Add(m); else Send(m, "Awake");
		}
		internal static void Request(string name)
		{
			Requested = name;
			if (scenes.ContainsKey(name)) pending = name;
			else Console.WriteLine("scene \"" + name + "\" is not registered");
		}

		// Destroys what the last scene held (but objects kept by DontDestroyOnLoad), builds the scene
		// through its setup and wakes its scripts.
		public static void Load(string name)
		{
			Console.WriteLine("LoadLevel " + name);
			pending = null;
			foreach (GameObject go in Objects) if (!go.keep) go.Kill();
			Objects.RemoveAll(go => go.destroyed);
			awaiting = new List<MonoBehaviour>();
			Scene = name;
			scenes[name]();
			List<MonoBehaviour> wake = awaiting;
			awaiting = null;
			foreach (MonoBehaviour m in wake) Send(m, "Awake");
		}

		static MethodInfo Method(Type t, string name)
		{
			string key = t.FullName + "." + name;
			MethodInfo mi;
			if (methods.TryGetValue(key, out mi)) return mi;
			for (Type c = t; mi == null && c != null && c != typeof(MonoBehaviour); c = c.BaseType)
				mi = c.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return methods[key] = mi;
		}
		static void Send(Component c, string name)
		{
			MethodInfo mi = Method(c.GetType(), name);
			if (mi == null) return;
			try { mi.Invoke(c, null); }
			catch (TargetInvocationException e) { Console.WriteLine(c.GetType().Name + "." + name + ": " + e.InnerException); }
		}
		static void Each(string name, Func<MonoBehaviour, bool> when)
		{
			foreach (GameObject go in Objects.ToArray())
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour m = c as MonoBehaviour;
					if (m != null && !m.destroyed && !go.destroyed && m.enabled && when(m)) Send(m, name);
				}
		}

		// One frame: Start for new scripts, FixedUpdate, Update, OnGUI, the visibility messages (as in Unity, a
		// disabled renderer is seen by no camera),
		// then what was destroyed goes and a requested scene loads.
		public static void Step()
		{
			Each("Start", m => { if (m.started) return false; m.started = true; return true; });
			Each("FixedUpdate", m => m.started);
			Each("Update", m => m.started);
			GUI.Reset();
			Each("OnGUI", m => m.started);
			GUI.click = null;
			Camera cam = null;
			foreach (GameObject go in Objects) if (!go.destroyed && go.camera != null) { cam = go.camera; break; }
			foreach (GameObject go in Objects.ToArray())
			{
				Renderer r = go.renderer;
				if (cam == null || go.destroyed || r == null) continue;
				bool sees = r.enabled && cam.Sees(go.transform.position, go.transform.localScale * 0.5f);
				if (sees == r.visible) continue;
				r.visible = sees;
				foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour) Send(c, sees ? "OnBecameVisible" : "OnBecameInvisible");
			}
			foreach (Object o in doomed) o.Kill();
			doomed.Clear();
			Objects.RemoveAll(go => go.destroyed);
			Frame++;
			Time.time += Time.deltaTime;
			if (pending != null) Load(pending);
		}

		// Input in GUI coordinates of the screen (top left origin).
		public static void Press(float x, float y)
		{
			Input.down = true;
			Input.mousePosition = new Vector3(x, Screen.height - y, 0);
		}
		public static void Release() { Input.down = false; }
		public static void Click(float x, float y)
		{
			Press(x, y);
			GUI.click = new Vector2(x, y);
			Step();
			Release();
			Step();
		}
		public static void Drag(float x1, float y1, float x2, float y2, int steps)
		{
			Press(x1, y1);
			Step();
			for (int i = 1; i <= steps; i++)
			{
				Press(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps);
				Step();
			}
			Release();
			Step();
		}
	}
}
