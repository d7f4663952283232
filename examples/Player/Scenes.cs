// The objects each scene of Piperoll holds, as the Unity scenes would: scripts with the inspector
// fields they read. Skins are blank styles named "<skin>[i]", textures blank placeholders.
using UnityEngine;

public static partial class Scenes
{
	public static void Register()
	{
		Host.Register("mainmenu", MainMenu);
		Host.Register("challengemenu", ChallengeMenu);
		Host.Register("Piperoll2pC1", () => Scenes.Game<Game2ScriptC1, FlowEngineC1, CollisionScript1>());
		Host.Register("Piperoll2aC2", () => Scenes.Game<Game2ScriptC2, FlowEngineC2, CollisionScript2>());
		Host.Register("Piperoll2meC3", () => Scenes.Game<Game2ScriptC3, FlowEngineC3, CollisionScript3>());
		Host.Register("levelmenu", LevelMenu);
		foreach (string scene in levelmenuscript.AgeScenes)
			Host.Register(scene, () => Scenes.Game<Game2Script, FlowEngine, CollisionScript>());
		Host.Register("Small", () => new GameObject("Small").AddComponent<Small>());
	}

	public static GUISkin Skin(string name, int count)
	{
		GUISkin skin = new GUISkin { name = name, customStyles = new GUIStyle[count] };
		for (int i = 0; i < count; i++) skin.customStyles[i] = new GUIStyle { name = name + "[" + i + "]", normal = new GUIStyleState { background = Blank(name + i) } };
		return skin;
	}

	public static Texture2D Blank(string name)
	{
		return new Texture2D(1, 1) { name = name };
	}

	static void MainMenu()
	{
		new GameObject("Main Camera").AddComponent<Camera>();
		mainmenuscript m = new GameObject("Menu").AddComponent<mainmenuscript>();
		m.btnSkins = Skin("btnSkins", 50);
		m.challengeSkins = Skin("challengeSkins", 20);
		m.bg = Blank("bg");
		m.credits = Blank("credits");
		m.restart = Blank("restart");
		m.logo = Blank("logo");
	}

	static void LevelMenu()
	{
		new GameObject("Main Camera").AddComponent<Camera>();
		levelmenuscript l = new GameObject("Menu").AddComponent<levelmenuscript>();
		l.btnSkins = Skin("btnSkins", 50);
		l.loading = Blank("loading");
	}

	static void ChallengeMenu()
	{
		new GameObject("Main Camera").AddComponent<Camera>();
		challengemenuscript c = new GameObject("Menu").AddComponent<challengemenuscript>();
		c.btnSkins = Skin("btnSkins", 50);
		c.loading = Blank("loading");
	}
}
