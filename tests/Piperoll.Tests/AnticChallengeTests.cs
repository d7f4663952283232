// The Antic challenge (Game2ScriptC2, FlowEngineC2, CollisionScript2) on levels BuildLevelScript builds,
// played through examples/Player's "Piperoll2aC2" scene. Level 21: a thermal source (end, source, start pipe
// at (0..2, 2)), an elbow at (3, 2) that needs two taps (3 -> 0 -> 1) and the end at (3, 1).
using System.Reflection;
using UnityEngine;
using Xunit;

public class AnticChallengeTests : System.IDisposable
{
	// The menus' statics back as the program starts, for the tests that follow.
	public void Dispose() { challengemenuscript.AgeToLoad = challengemenuscript.ChallengeToLoad = ""; }

	static Game2ScriptC2 Level(int n)
	{
		challengemenuscript.AgeToLoad = "Antic_Age";
		challengemenuscript.LevelToLoad = n;
		Play.Fresh("Piperoll2aC2");
		return GameObject.Find("Main Camera").GetComponent<Game2ScriptC2>();
	}

	static FlowEngineC2 Engine() { return GameObject.Find("Main Camera").GetComponent<FlowEngineC2>(); }

	// A tap on cell (col, row) of the level: its spot on the screen of the scene's camera.
	static void Tap(int col, int row) { Host.Click(160 + 64 * col, 141 + 64 * row); }

	static Game2ScriptC2 Won(int n)
	{
		Game2ScriptC2 game = Level(n);
		FlowEngine e = Engine();
		for (int i = 0; i < e.getPosCount(); i++)
		{
			int y = e.getPosY(i), x = e.getPosX(i), type = e.levelMatrix[0][y][x] % 100;
			if (e.getPosZ(i) != 0 || type == 0 || type == 4 || type == 6) continue;
			while (type == 1 ? e.getRotation(0, y, x) % 2 != e.getHintRotation(0, y, x) % 2 : e.getRotation(0, y, x) != e.getHintRotation(0, y, x))
				Tap(x, y);
		}
		for (int f = 0; f < 800 && !game.win; f++) Host.Step();
		return game;
	}

	[Fact]
	public void FromTheChallengeMenuLevel21IsBuiltWithTheAnticTextures()
	{
		challengemenuscript.AgeToLoad = challengemenuscript.ChallengeToLoad = "";	// as the program starts
		Play.Fresh("mainmenu");
		Host.Click(300, 520);	// Challenges
		Host.Click(320, 350);	// Antic, the first page
		Host.Click(64, 100);	// level 21, opened by the main menu
		Assert.Equal("Piperoll2aC2", Host.Scene);
		Assert.Equal(21, challengemenuscript.LevelToLoad);
		Game2ScriptC2 game = GameObject.Find("Main Camera").GetComponent<Game2ScriptC2>();
		Assert.IsType<TextureHandler2>(typeof(Game2ScriptC2).GetField("texClass", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game));
		Assert.Equal(402, Engine().levelMatrix[0][2][3]);
		Assert.NotNull(GameObject.Find("x3y2").collider);
		Play.Frames(260);
		// thermal (fluid 4): of the handlers only the Antic one draws it
		Assert.NotNull(GameObject.Find("x2y2").renderer.material.GetTexture("_ketto"));
	}

	[Fact]
	public void AFiveSecondCountThenThePointsGrowWhileTheFluidFlows()
	{
		Level(21);
		FlowEngine e = Engine();
		Tap(3, 2);
		Tap(3, 2);
		Play.Frames(230);
		Assert.Equal(0, Game2Script.points);
		Assert.Equal(-1, e.getFrameMatrix(0, 2, 1));
		Play.Frames(40);
		Assert.True(e.getFrameMatrix(0, 2, 1) > 0);
		int p = Game2Script.points;
		Assert.True(p > 0);
		Play.Frames(10);
		Assert.Equal(p + 5, Game2Script.points);
	}

	[Fact]
	public void TapsTurnPipesButNotSourcesAndEnds()
	{
		Game2ScriptC2 game = Level(21);
		FlowEngine e = Engine();
		Tap(3, 2);
		Assert.Equal(0, e.getRotation(0, 2, 3));
		Assert.Equal(1, PlayerPrefs.GetInt("sumtap"));
		Assert.Equal(1, game.rollSo.audio.plays);
		Tap(1, 2);
		Tap(3, 1);
		Assert.Equal(1, e.getRotation(0, 2, 1));
		Assert.Equal(0, e.getRotation(0, 1, 3));
		Assert.Equal(1, PlayerPrefs.GetInt("sumtap"));
	}

	[Fact]
	public void HintRotationsWinSaveThePointsAndOpenTheNextLevel()
	{
		Game2ScriptC2 game = Won(21);
		Assert.True(game.win);
		Assert.True(Game2Script.points > 0);
		Assert.Equal(Game2Script.points, PlayerPrefs.GetInt("pointsC21"));
		Assert.True(PlayerPrefs.HasKey("pointsC22"));
		Assert.Equal(0, PlayerPrefs.GetInt("pointsC22"));
		Assert.Equal(1, game.endSo.audio.plays);
		Assert.NotNull(GameObject.Find("pump1(Clone)"));
	}

	[Fact]
	public void AnOutflowBlinksItsPipeThenEndsTheLevelWithNoPoints()
	{
		Game2ScriptC2 game = Level(21);
		Tap(3, 2);	// a wrong turn: the elbow joins top and right, the start pipe's right arm runs out
		for (int f = 0; f < 400 && !game.win2; f++) Host.Step();
		Assert.True(game.win2);
		Assert.Equal(new Vector3(0, 2, 2), (Vector3)typeof(Game2ScriptC2).GetField("xvektor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game));
		Renderer start = GameObject.Find("x2y2").renderer, elbow = GameObject.Find("x3y2").renderer;
		int blinks = 0;
		bool shown = start.enabled;
		for (int f = 0; f < 60; f++)
		{
			Host.Step();
			if (start.enabled != shown) blinks++;
			shown = start.enabled;
			Assert.True(elbow.enabled);
		}
		Assert.True(blinks >= 10);
		Assert.True(game.win);
		Assert.Equal(0, Game2Script.points);
		Assert.Equal(0, PlayerPrefs.GetInt("pointsC21"));
		Assert.False(PlayerPrefs.HasKey("pointsC22"));
		Assert.NotNull(GameObject.Find("banner(Clone)"));
	}

	[Fact]
	public void PauseAndWinScreenButtonsLoadWhatTheCodeSays()
	{
		Game2ScriptC2 game = Level(21);
		Host.Click(584, 48);	// pause
		Assert.True(game.isPaused);
		Host.Click(494, 544);	// resume
		Assert.False(game.isPaused);
		foreach (var b in new[] { (174, "Piperoll2aC2"), (334, "challengemenu") })
		{
			Level(21);
			Host.Click(584, 48);
			Host.Requested = null;
			Host.Click(b.Item1, 544);
			Assert.Equal(b.Item2, Host.Requested);
		}
		Assert.True(PlayerPrefs.HasKey("sumtime"));
		foreach (var b in new[] { (184, "Piperoll2aC2", 21), (324, "challengemenu", 21), (474, "Piperoll2aC2", 22) })
		{
			Won(21);
			Host.Requested = null;
			Host.Click(b.Item1, 642);
			Assert.Equal(b.Item2, Host.Requested);
			Assert.Equal(b.Item3, challengemenuscript.LevelToLoad);
		}
	}

	[Fact]
	public void EveryShippedLevelIsWonByItsHintRotations()
	{
		for (int n = 21; n <= 40; n++)
		{
			Game2ScriptC2 game = Won(n);
			Assert.True(game.win, "level " + n);
			Assert.True(PlayerPrefs.GetInt("pointsC" + n) > 0, "level " + n);
		}
	}
}
