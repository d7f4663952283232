// The Rock challenge (Game2ScriptC1, FlowEngineC1, CollisionScript1) on the levels BuildLevelScript builds,
// played through examples/Player's "Piperoll2pC1" scene.
using System.Reflection;
using UnityEngine;
using Xunit;

public class RockChallengeTests : System.IDisposable
{
	// The menus' statics as a fresh start has them, for the tests that follow.
	public void Dispose()
	{
		challengemenuscript.AgeToLoad = "";
		challengemenuscript.ChallengeToLoad = "";
	}

	static Game2ScriptC1 Game() { return GameObject.Find("Main Camera").GetComponent<Game2ScriptC1>(); }
	static FlowEngine Engine() { return GameObject.Find("Main Camera").GetComponent<FlowEngine>(); }
	// The count-down the game shows.
	static float Shown() { return (float)typeof(Game2ScriptC1).GetField("gui_time2", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }

	static Game2ScriptC1 Level(int n)
	{
		challengemenuscript.AgeToLoad = "Rock_Age";
		challengemenuscript.ChallengeToLoad = "1";
		challengemenuscript.LevelToLoad = n;
		Play.Fresh("Piperoll2pC1");
		return Game();
	}

	static Game2ScriptC1 WinLevel1()
	{
		Game2ScriptC1 game = Level(1);
		Play.TurnToHints();
		for (int f = 0; f < 300 && !game.win; f++) Host.Step();
		Host.Step();
		return game;
	}

	[Fact]
	public void LevelOneFromTheMenuIsBuiltWithItsTime()
	{
		Play.Fresh("mainmenu");
		Host.Click(300, 520);
		Host.Drag(500, 300, 200, 300, 10);
		Play.Frames(30);
		Host.Click(320, 350);
		Host.Click(64, 100);
		Assert.Equal("Piperoll2pC1", Host.Scene);
		Assert.Equal(1, challengemenuscript.LevelToLoad);
		// Challenge1/level1: t30, 6x3; row 1 an end at column 4, row 2 end, two sources, a straight and an elbow.
		Assert.Equal(30, Shown());
		Assert.Equal(30 * 25, Game2Script.points);
		FlowEngine e = Engine();
		Assert.Equal(6, e.getPosCount());
		GameObject elbow = GameObject.Find("x4y2");
		Assert.Same(elbow, e.getPipeMatrix(0, 2, 4));
		Assert.Equal(new Vector3(-2, 5.3f, 0), elbow.transform.position);
		Assert.NotNull(elbow.collider);
		Assert.Equal(102, e.levelMatrix[0][2][4]);
		Assert.Equal(2, FlowEngine.rotationMatrix[0][2][4]);
		Assert.Equal(1, e.getHintRotation(0, 2, 4));
		Assert.Equal(1, FlowEngine.endPipes[0][1][4]);
		Assert.Null(GameObject.Find("x5y2"));
	}

	[Fact]
	public void ATapTurnsAPipeAQuarterButNotASourceAnEndOrAnEmptyCell()
	{
		Level(1);
		Play.Tap(4, 2);
		Assert.Equal(3, FlowEngine.rotationMatrix[0][2][4]);
		Assert.Equal(1, PlayerPrefs.GetInt("sumtap"));
		Play.Tap(4, 2);
		Assert.Equal(0, FlowEngine.rotationMatrix[0][2][4]);
		Play.Tap(1, 2);
		Play.Tap(4, 1);
		Play.Tap(5, 2);
		Assert.Equal(1, FlowEngine.rotationMatrix[0][2][1]);
		Assert.Equal(0, FlowEngine.rotationMatrix[0][1][4]);
		Assert.Equal(2, PlayerPrefs.GetInt("sumtap"));
	}

	[Fact]
	public void FluidFlowsPipeByPipeAndTheHintRotationsWin()
	{
		Game2ScriptC1 game = Level(1);
		Play.Frames(40);
		Assert.Equal(-1, FlowEngine.frameMatrix[0][2][3]);
		Play.TurnToHints();
		int first = -1, second = -1;
		for (int f = 0; f < 300 && !game.win; f++)
		{
			Host.Step();
			if (first < 0 && FlowEngine.frameMatrix[0][2][3] > 0) first = f;
			if (second < 0 && FlowEngine.frameMatrix[0][2][4] > 0) second = f;
		}
		Assert.True(0 <= first && first < second);
		Assert.Equal(1, Engine().levelMatrix[0][2][4] / 100);
		Assert.True(game.win);
		Assert.Equal(750, PlayerPrefs.GetInt("pointsC1"));
		Assert.True(PlayerPrefs.HasKey("pointsC2"));
		Assert.Equal(0, PlayerPrefs.GetInt("pointsC2"));
	}

	[Fact]
	public void WhenTheTimeRunsOutTheLevelEndsWithNoPoints()
	{
		Game2ScriptC1 game = Level(1);
		Play.Frames(25 * 50);
		Assert.False(game.win);
		Play.Frames(10 * 50);
		Assert.True(game.win);
		Assert.Equal(0, Game2Script.points);
		Assert.Equal(0, PlayerPrefs.GetInt("pointsC1"));
		Assert.False(PlayerPrefs.HasKey("pointsC2"));
	}

	[Fact]
	public void TwoFluidsMeetingCollideUntilOneSideStopsFlowing()
	{
		// Challenge1/level5 starts with water (from row 2) and lava (from row 4) joined through the elbows at (3,4) and (3,3).
		Level(5);
		GameObject collision = null;
		for (int f = 0; f < 200 && collision == null; f++)
		{
			Host.Step();
			collision = GameObject.Find("collision(Clone)");
		}
		Assert.NotNull(collision.GetComponent<CollisionScript1>());
		Texture shown = collision.renderer.material.mainTexture;
		Play.Frames(10);
		Assert.NotSame(shown, collision.renderer.material.mainTexture);
		Play.Tap(3, 3);
		Play.Frames(5);
		Assert.Null(GameObject.Find("collision(Clone)"));
	}

	[Fact]
	public void PauseShowsTheMenuAndItsButtonsResumeRetryAndLeave()
	{
		Game2ScriptC1 game = Level(1);
		Host.Click(584, 48);
		Assert.True(game.isPaused);
		Host.Click(494, 544);
		Assert.False(game.isPaused);
		Host.Click(584, 48);
		Host.Click(174, 544);
		Assert.Equal("Piperoll2pC1", Host.Requested);
		Assert.Equal(1, challengemenuscript.LevelToLoad);
		Host.Click(584, 48);
		Host.Click(334, 544);
		Assert.Equal("challengemenu", Host.Scene);
	}

	[Fact]
	public void WinScreenRetriesGoesToTheMenuOrOnToTheNextLevel()
	{
		WinLevel1();
		Host.Click(184, 642);
		Assert.Equal("Piperoll2pC1", Host.Requested);
		Assert.Equal(1, challengemenuscript.LevelToLoad);
		WinLevel1();
		Host.Click(324, 642);
		Assert.Equal("challengemenu", Host.Scene);
		WinLevel1();
		Host.Click(474, 642);
		Assert.Equal("Piperoll2pC1", Host.Scene);
		Assert.Equal(2, challengemenuscript.LevelToLoad);
		Assert.Equal(40, Shown());
	}

	[Fact]
	public void EveryShippedLevelIsWonByItsHintRotations()
	{
		for (int n = 1; n <= 20; n++)
		{
			Game2ScriptC1 game = Level(n);
			Play.TurnToHints();
			for (int f = 0; f < 1500 && !game.win; f++) Host.Step();
			Assert.True(game.win && Game2Script.points > 0, "level " + n);
			Assert.Equal(Game2Script.points, PlayerPrefs.GetInt("pointsC" + n));
		}
	}
}
