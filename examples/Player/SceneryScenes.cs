// The scenery a game scene holds beside what the level builder makes: clouds drifting in the sky, the red
// arrow bobbing over the level for its first seconds, a sun shown only while in the camera's view, the fps counter.
using UnityEngine;

public static partial class Scenes
{
	static void GameScenery()
	{
		Plane("cloud", -6, 9, 5, 2, 1).AddComponent<CloudScript>();
		Plane("cloud", -1, 8.7f, 5, 2, 1).AddComponent<CloudScript>();
		Plane("redArrow", -6, 8.3f, -2, 1, 1).AddComponent<redArrowScript>();
		Plane("sun", -3.5f, 9, 6, 2, 1).AddComponent<visible>();
		GameObject fps = new GameObject("fps");
		fps.AddComponent<GUIText>();
		fps.AddComponent<fpscounter>();
	}

	// A textured plane of w x h world units at (x, y, z).
	static GameObject Plane(string name, float x, float y, float z, float w, float h)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<Renderer>().material.mainTexture = Blank(name);
		go.transform.position = new Vector3(x, y, z);
		go.transform.localScale = new Vector3(w, h, 1);
		return go;
	}

	// What a look at the object shows: where it is, whether its renderer draws and with which textures, its text.
	public static void Show(string name)
	{
		GameObject go = GameObject.Find(name);
		if (go == null)
		{
			System.Console.WriteLine(name + ": none");
			return;
		}
		string s = name + " at " + go.transform.position;
		if (go.renderer != null)
			s += ", renderer " + (go.renderer.enabled ? "on" : "off") + ", texture " + go.renderer.material.mainTexture + (go.renderer.material.GetTexture("_egy") != null ? ", _egy " + go.renderer.material.GetTexture("_egy") : "");
		if (go.audio != null) s += ", played " + go.audio.plays;
		if (go.GetComponent<GUIText>() != null) s += ", text \"" + go.GetComponent<GUIText>().text + "\" " + go.GetComponent<GUIText>().material.color;
		System.Console.WriteLine(s);
	}
}
