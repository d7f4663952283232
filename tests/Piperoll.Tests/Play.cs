// Helpers the tests share: a fresh save, a scene loaded through examples/Player's setups, frames.
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	static bool registered;

	// Loads a scene on an empty save (or the keys given) and runs its first frame.
	public static void Fresh(string scene)
	{
		if (!registered) { Scenes.Register(); registered = true; }
		string file = Path.Combine(Path.GetTempPath(), "piperoll-test-" + System.Guid.NewGuid() + ".txt");
		PlayerPrefs.FilePath = file;
		Host.Load(scene);
		Host.Step();
	}

	// Plays a level of the test's own, "<folder>level<n>", on a grid of the given height: Resources come from a
	// folder holding just that level (art comes back blank, as it does for the shipped levels).
	public static void OwnLevel(string folder, int n, string text, int height, System.Action play)
	{
		string dir = Path.Combine(Path.GetTempPath(), "piperoll-data-" + System.Guid.NewGuid()), data = Application.dataPath;
		Directory.CreateDirectory(Path.Combine(dir, "Resources", folder));
		File.WriteAllText(Path.Combine(dir, "Resources", folder, "level" + n + ".txt"), text);
		Application.dataPath = dir;
		Game2Script.world_height = height;
		try { play(); }
		finally { Application.dataPath = data; Game2Script.world_height = 40; }
	}

	public static void Frames(int n)
	{
		for (; n > 0; n--) Host.Step();
	}

	// A tap on cell (col, row) of a level: its spot on the screen of the game scene's camera.
	public static void Tap(int col, int row) { Host.Click(160 + 64 * col, 141 + 64 * row); }

	// Taps every pipe of the scene's level to its hint rotation (a straight's half turn joins the same sides).
	public static void TurnToHints()
	{
		FlowEngine e = GameObject.Find("Main Camera").GetComponent<FlowEngine>();
		for (int i = 0; i < e.getPosCount(); i++)
		{
			int y = e.getPosY(i), x = e.getPosX(i), type = e.levelMatrix[0][y][x] % 100;
			if (e.getPosZ(i) != 0 || type == 0 || type == 4 || type == 6) continue;
			while (type == 1 ? e.getRotation(0, y, x) % 2 != e.getHintRotation(0, y, x) % 2 : e.getRotation(0, y, x) != e.getHintRotation(0, y, x))
				Tap(x, y);
		}
	}

	// Pause: resume, then retry and menu from a fresh level; win screen: retry, menu and next, as the challenges' code says.
	public static void PauseAndWinButtons(string scene, int level, System.Func<int, Game2Script> load, System.Action win)
	{
		Game2Script game = load(level);
		Host.Click(584, 48);	// pause
		Assert.True(game.isPaused);
		Host.Click(494, 544);	// resume
		Assert.False(game.isPaused);
		foreach (var b in new[] { (174, scene), (334, "challengemenu") })
		{
			load(level);
			Host.Click(584, 48);
			Host.Requested = null;
			Host.Click(b.Item1, 544);
			Assert.Equal(b.Item2, Host.Requested);
		}
		Assert.True(PlayerPrefs.HasKey("sumtime"));
		foreach (var b in new[] { (184, scene, level), (324, "challengemenu", level), (474, scene, level + 1) })
		{
			win();
			Host.Requested = null;
			Host.Click(b.Item1, 642);
			Assert.Equal(b.Item2, Host.Requested);
			Assert.Equal(b.Item3, challengemenuscript.LevelToLoad);
		}
	}
}
