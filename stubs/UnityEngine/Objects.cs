// Plain stand-in for the Unity engine (not Unity): objects, components and assets, holding only
// the members Piperoll's scripts call. Host (Host.cs) keeps the scene and runs the frame loop.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name = "";
		internal bool destroyed;

		static bool Dead(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return Dead(a) ? Dead(b) : (object)a == (object)b; }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public override bool Equals(object o) { return this == o as Object; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		// Clones a GameObject with its components (their fields copied), or the GameObject of a component.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			GameObject go = new GameObject(src.name + "(Clone)", false);
			foreach (Component c in src.components)
			{
				Component copy = c is Transform ? go.transform : c.Copy();
				copy.gameObject = go;
				if (!(c is Transform)) go.components.Add(copy);
			}
			go.transform.position = position;
			go.transform.rotation = rotation;
			go.transform.localScale = src.transform.localScale;
			Host.Add(go);
			foreach (Component c in go.components) Host.Added(c);
			return original is GameObject ? go : (Object)go.GetComponent(original.GetType());
		}
		public static Object Instantiate(Object original)
		{
			Transform t = (original as GameObject ?? ((Component)original).gameObject).transform;
			return Instantiate(original, t.position, t.rotation);
		}
		// As in Unity, the object goes at the end of the frame.
		public static void Destroy(Object obj)
		{
			if (!Dead(obj)) Host.doomed.Add(obj);
		}
		internal void Kill()
		{
			GameObject go = this as GameObject;
			if (go != null) foreach (Component c in go.components) c.destroyed = true;
			destroyed = true;
		}
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.keep = true;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool keep;
		public Transform transform;
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool add)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			if (add) Host.Add(this);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				foreach (Type t in a.GetTypes())
					if (t.Name == className && typeof(Component).IsAssignableFrom(t)) return AddComponent(t);
			return null;
		}
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			Host.Added(c);
			return c;
		}
		// A 1x1x1 cube: a renderer and a box collider.
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<Renderer>();
			go.AddComponent<BoxCollider>();
			return go;
		}
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Host.Objects)
				if (!go.destroyed && go.name == name) return go;
			return null;
		}
	}

	public enum PrimitiveType { Cube }

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public AudioSource audio { get { return gameObject.audio; } }
		public Camera camera { get { return gameObject.camera; } }
		public Collider collider { get { return gameObject.collider; } }
		public new string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		internal virtual Component Copy()
		{
			Component c = (Component)MemberwiseClone();
			if (c is MonoBehaviour) ((MonoBehaviour)c).started = false;
			return c;
		}
		public override string ToString() { return name; }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout = true;
		internal bool started;
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}

	public class Texture : Object { }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { }
	}

	public class Material : Object
	{
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		public Color color = Color.white;
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Texture GetTexture(string name) { Texture t; return textures.TryGetValue(name, out t) ? t : null; }
		public void SetTexture(string name, Texture t) { textures[name] = t; }
		public void SetColor(string name, Color c) { color = c; }
		internal Material Clone()
		{
			Material m = (Material)MemberwiseClone();
			m.textures = new Dictionary<string, Texture>(textures);
			return m;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
		internal bool visible;
		internal override Component Copy()
		{
			Renderer r = (Renderer)base.Copy();
			r.material = material.Clone();
			return r;
		}
	}

	// An axis-aligned box of size (in the object's scale) around its position: what a tap ray hits.
	public class Collider : Component
	{
		public Vector3 size = new Vector3(1, 1, 1);
	}
	public class BoxCollider : Collider { }

	public class Camera : Behaviour
	{
		public float nearClipPlane = 0.3f;
		public float orthographicSize = 7.5f;

		float Unit { get { return Screen.height / (2 * orthographicSize); } }
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) / Unit, c.y + (p.y - Screen.height / 2f) / Unit, c.z + p.z);
		}
		public Ray ScreenPointToRay(Vector3 p)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), Vector3.forward);
		}
		internal bool Sees(Vector3 p, Vector3 half)
		{
			Vector3 c = transform.position;
			float w = Screen.width / Unit / 2, h = orthographicSize;
			return p.x + half.x > c.x - w && p.x - half.x < c.x + w && p.y + half.y > c.y - h && p.y - half.y < c.y + h;
		}
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public bool mute, loop, playOnAwake = true;
		public AudioClip clip;
		public int plays;
		public void Play() { plays++; }
	}

	public class TextAsset : Object
	{
		public string text;
		public override string ToString() { return text; }
	}

	public class GUIText : Behaviour
	{
		public string text = "";
		public Material material = new Material();
	}

	public class GUIStyleState { public Texture2D background; }

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
	}

	public class GUISkin : Object
	{
		public GUIStyle[] customStyles = new GUIStyle[0];
	}

	public class GUIContent
	{
		public string text;
		public Texture image;
		public GUIContent(string text) { this.text = text; }
		public static implicit operator GUIContent(Texture image) { return new GUIContent("") { image = image }; }
	}
}
