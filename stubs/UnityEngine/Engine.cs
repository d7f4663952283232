// Plain stand-in for the Unity engine (not Unity): application, time, screen, input, GUI, physics,
// resources, player prefs and logging, holding only the members Piperoll's scripts call.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AsyncOperation { }

	public static class Application
	{
		static string data;
		public static bool isEditor { get { return true; } }
		public static bool isLoadingLevel { get { return Host.pending != null; } }
		public static ThreadPriority backgroundLoadingPriority;
		public static string dataPath
		{
			get
			{
				if (data != null) return data;
				for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
					if (Directory.Exists(Path.Combine(d.FullName, "src", "Assets", "Resources")))
						return data = Path.Combine(d.FullName, "src", "Assets");
				return data = "Assets";
			}
			set { data = value; }
		}
		public static void LoadLevel(string name) { Host.Request(name); }
		public static AsyncOperation LoadLevelAsync(string name) { Host.Request(name); return new AsyncOperation(); }
		public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime = 0.02f;
		public static float timeScale = 1;
	}

	public static class Screen
	{
		public static int width = 640, height = 960;
		public static int sleepTimeout;
	}

	public static class Input
	{
		internal static bool down;
		public static Vector3 mousePosition;
		public static int touchCount { get { return 0; } }
		public static bool GetMouseButton(int button) { return button == 0 && down; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine("Debug.Log: " + message); }
	}

	public static class GUI
	{
		public static Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1));
		static Stack<Vector2> groups = new Stack<Vector2>();
		internal static Vector2? click;

		static Vector2 Offset() { Vector2 o = new Vector2(0, 0); foreach (Vector2 g in groups) { o.x += g.x; o.y += g.y; } return o; }
		internal static void Reset() { groups.Clear(); matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)); }

		public static bool Button(Rect r, GUIContent content, GUIStyle style)
		{
			if (click == null) return false;
			Vector2 o = Offset();
			Vector3 a = matrix.MultiplyPoint(new Vector3(r.x + o.x, r.y + o.y, 0));
			Vector3 b = matrix.MultiplyPoint(new Vector3(r.x + o.x + r.width, r.y + o.y + r.height, 0));
			if (!new Rect(a.x, a.y, b.x - a.x, b.y - a.y).Contains(click.Value)) return false;
			click = null;
			Console.WriteLine("GUI.Button hit: " + r + " style " + (style == null ? "" : style.name));
			return true;
		}
		public static bool Button(Rect r, Texture image, GUIStyle style) { return Button(r, (GUIContent)image, style); }
		public static void DrawTexture(Rect r, Texture t) { }
		public static void DrawTexture(Rect r, Texture t, ScaleMode m) { }
		public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alphaBlend) { }
		public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alphaBlend, float aspect) { }
		public static void BeginGroup(Rect r) { groups.Push(new Vector2(r.x, r.y)); }
		public static void EndGroup() { groups.Pop(); }
	}

	public static class Physics
	{
		// The nearest collider in front of the ray's origin whose box the ray passes through.
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance)
		{
			hit = new RaycastHit();
			float best = float.MaxValue;
			foreach (GameObject go in Host.Objects)
			{
				Collider c = go.collider;
				if (go.destroyed || c == null) continue;
				Vector3 p = go.transform.position, s = go.transform.localScale;
				float d = p.z - ray.origin.z;
				if (d < 0 || d > distance || d >= best) continue;
				if (Math.Abs(ray.origin.x - p.x) > Math.Abs(c.size.x * s.x) / 2 || Math.Abs(ray.origin.y - p.y) > Math.Abs(c.size.y * s.y) / 2) continue;
				best = d;
				hit.collider = c;
				hit.point = new Vector3(ray.origin.x, ray.origin.y, p.z);
			}
			return hit.collider != null;
		}
	}

	// Files under Application.dataPath/Resources: .txt is a TextAsset, audio an AudioClip, .guiskin a
	// GUISkin (its lines name the custom styles); art that is not there comes back as a blank Texture2D.
	public static class Resources
	{
		static string Dir { get { return Path.Combine(Application.dataPath, "Resources"); } }

		static Object FromFile(string file, string name)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (ext == ".txt") return new TextAsset { name = name, text = File.ReadAllText(file) };
			if (ext == ".wav" || ext == ".ogg" || ext == ".mp3") return new AudioClip { name = name };
			if (ext == ".guiskin")
			{
				List<GUIStyle> styles = new List<GUIStyle>();
				foreach (string l in File.ReadAllLines(file)) styles.Add(new GUIStyle { name = l.Trim() });
				return new GUISkin { name = name, customStyles = styles.ToArray() };
			}
			return new Texture2D(1, 1) { name = name };
		}

		public static Object Load(string path)
		{
			string dir = Path.GetDirectoryName(Path.Combine(Dir, path)), name = Path.GetFileName(path);
			if (Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir, name + ".*"))
					if (Path.GetFileNameWithoutExtension(f) == name) return FromFile(f, name);
			return new Texture2D(1, 1) { name = name };
		}
		public static Object[] LoadAll(string path, Type type)
		{
			List<Object> all = new List<Object>();
			string dir = Path.Combine(Dir, path);
			if (Directory.Exists(dir))
			{
				string[] files = Directory.GetFiles(dir);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string f in files)
				{
					Object o = FromFile(f, Path.GetFileNameWithoutExtension(f));
					if (type.IsInstanceOfType(o)) all.Add(o);
				}
			}
			return all.ToArray();
		}
	}

	// Kept in a text file, a "key=value" line each, written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, int> ints;
		static string file;
		public static string FilePath
		{
			get { return file ?? (file = Environment.GetEnvironmentVariable("PIPEROLL_PREFS") ?? Path.Combine(Path.GetTempPath(), "piperoll-prefs.txt")); }
			set { file = value; ints = null; }
		}
		static Dictionary<string, int> Ints
		{
			get
			{
				if (ints != null) return ints;
				ints = new Dictionary<string, int>();
				if (File.Exists(FilePath))
					foreach (string l in File.ReadAllLines(FilePath))
					{
						int eq = l.LastIndexOf('=');
						if (eq > 0) ints[l.Substring(0, eq)] = int.Parse(l.Substring(eq + 1));
					}
				return ints;
			}
		}
		public static bool HasKey(string key) { return Ints.ContainsKey(key); }
		public static int GetInt(string key) { int v; return Ints.TryGetValue(key, out v) ? v : 0; }
		public static void SetInt(string key, int value)
		{
			Ints[key] = value;
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, int> kv in ints) lines.Add(kv.Key + "=" + kv.Value);
			File.WriteAllLines(FilePath, lines);
		}
	}
}
