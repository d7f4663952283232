// A game scene as the Unity scenes hold it: the camera with the game script, its flow engine and the level
// builder, the age's texture handlers, the sounds and the prefabs the game clones.
using UnityEngine;

public static partial class Scenes
{
	// The camera stands at the top left of the world: cell (col, row) shows at GUI (160 + 64 col, 141 + 64 row).
	public static GameObject Game<TGame, TEngine, TCollision>()
		where TGame : Game2Script where TEngine : FlowEngine where TCollision : MonoBehaviour
	{
		GameObject cam = new GameObject("Main Camera");
		cam.AddComponent<Camera>();
		cam.transform.position = new Vector3(-3.5f, 2, -10);
		GameObject colPrefab = Host.Prefab("collision");
		TCollision collision = colPrefab.AddComponent<TCollision>();
		colPrefab.AddComponent<Renderer>();
		typeof(TCollision).GetField("horTex").SetValue(collision, Frames("horTex", 10));
		typeof(TCollision).GetField("verTex").SetValue(collision, Frames("verTex", 10));
		// The engine before the game: its Start sizes the arrays the game's Start then fills.
		TEngine engine = cam.AddComponent<TEngine>();
		engine.colPrefab = colPrefab;
		TGame game = cam.AddComponent<TGame>();
		game.btnSkins = Skin("btnSkins", 50);
		game.timeGui = Blank("timeGui");
		game.blackBg = Blank("blackBg");
		game.loading = Blank("loading");
		game.closedSo = Sound("closedSo");
		game.endSo = Sound("endSo");
		game.rollSo = Sound("rollSo");
		game.pump1prefab = Host.Prefab("pump1");
		game.bannerprefab = Host.Prefab("banner");
		cam.AddComponent<BuildLevelScript>().birdSo = Sound("birdSo");
		GameObject textures = new GameObject("Textures");
		textures.AddComponent<TextureHandler1>();
		textures.AddComponent<TextureHandler2>();
		textures.AddComponent<TextureHandler3>();
		textures.AddComponent<TextureHandler4>();
		textures.AddComponent<TextureHandler5>();
		textures.AddComponent<TextureHandler6>();
		textures.AddComponent<TextureHandler7>();
		Sound("kisvaros");
		GameScenery();
		return cam;
	}

	static GameObject Sound(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<AudioSource>();
		return go;
	}

	static Texture2D[] Frames(string name, int count)
	{
		Texture2D[] frames = new Texture2D[count];
		for (int i = 0; i < count; i++) frames[i] = Blank(name + i);
		return frames;
	}
}
