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

	static Game2ScriptC2 Level(int n) { return Level(n, "Antic_Age"); }

	static Game2ScriptC2 Level(int n, string age)
	{
		challengemenuscript.AgeToLoad = age;
		challengemenuscript.LevelToLoad = n;
		Play.Fresh("Piperoll2aC2");
		return GameObject.Find("Main Camera").GetComponent<Game2ScriptC2>();
	}

	static FlowEngineC2 Engine() { return GameObject.Find("Main Camera").GetComponent<FlowEngineC2>(); }

	static Game2ScriptC2 Won(int n, string age = "Antic_Age")
	{
		Game2ScriptC2 game = Level(n, age);
		Play.TurnToHints();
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
		Play.Tap(3, 2);
		Play.Tap(3, 2);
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
		Play.Tap(3, 2);
		Assert.Equal(0, e.getRotation(0, 2, 3));
		Assert.Equal(1, PlayerPrefs.GetInt("sumtap"));
		Assert.Equal(1, game.rollSo.audio.plays);
		Play.Tap(1, 2);
		Play.Tap(3, 1);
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
		Play.Tap(3, 2);	// a wrong turn: the elbow joins top and right, the start pipe's right arm runs out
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
		Play.PauseAndWinButtons("Piperoll2aC2", 21, Level, () => Won(21));
		// a Western challenge: its pause and win buttons both load its own scene
		Play.PauseAndWinButtons("Piperoll2wC4", 21, n => Level(n, "Western_Age"), () => Won(21, "Western_Age"));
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
