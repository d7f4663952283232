// The Medieval challenge (Game2ScriptC3, FlowEngineC3, CollisionScript3) on levels BuildLevelScript builds,
// played through examples/Player's "Piperoll2meC3" scene, after the main menu prepared the progress (deftime<n>).
// Level 41: a magic source (end, source, start pipe at (0..2, 2)), an elbow at (3, 2) that needs two taps
// (3 -> 0 -> 1), the end at (3, 1): five pipes, so a tap turns no other pipe. Level 42: water from row 2, magic
// from row 4; elbow a1 (3, 2) and the straight m (3, 3) and elbow b1 (3, 4) can make them meet.
using System.Reflection;
using UnityEngine;
using Xunit;

public class MedievalChallengeTests : System.IDisposable
{
	// The menus' statics back as the program starts, for the tests that follow.
	public void Dispose() { challengemenuscript.AgeToLoad = challengemenuscript.ChallengeToLoad = ""; }

	static Game2ScriptC3 Level(int n)
	{
		Play.Fresh("mainmenu");
		challengemenuscript.AgeToLoad = "Medieval_Age";
		challengemenuscript.LevelToLoad = n;
		Host.Load("Piperoll2meC3");
		Host.Step();
		return GameObject.Find("Main Camera").GetComponent<Game2ScriptC3>();
	}

	static FlowEngineC3 Engine() { return GameObject.Find("Main Camera").GetComponent<FlowEngineC3>(); }


	static Game2ScriptC3 Won41()
	{
		Game2ScriptC3 game = Level(41);
		Play.Tap(3, 2);
		Play.Tap(3, 2);
		for (int f = 0; f < 300 && !game.win; f++) Host.Step();
		return game;
	}

	[Fact]
	public void FromTheChallengeMenuLevel41IsBuiltWithTheMedievalTextures()
	{
		challengemenuscript.AgeToLoad = challengemenuscript.ChallengeToLoad = "";	// as the program starts
		Play.Fresh("mainmenu");
		Host.Click(300, 520);	// Challenges
		Host.Drag(620, 300, 20, 300, 10);	// to the Medieval page
		Play.Frames(30);
		Host.Click(320, 350);	// Medieval
		Host.Click(64, 100);	// level 41, opened by the main menu
		Assert.Equal("Piperoll2meC3", Host.Scene);
		Assert.Equal(41, challengemenuscript.LevelToLoad);
		Game2ScriptC3 game = GameObject.Find("Main Camera").GetComponent<Game2ScriptC3>();
		Assert.IsType<TextureHandler3>(typeof(Game2ScriptC3).GetField("texClass", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game));
		Assert.Equal(802, Engine().levelMatrix[0][2][3]);
		Assert.NotNull(GameObject.Find("x3y2").collider);
		// magic (fluid 8): of the handlers only the Medieval one draws it
		Assert.NotNull(GameObject.Find("x2y2").renderer.material.GetTexture("_ketto"));
	}

	[Fact]
	public void PointsStartFromTheLevelTimesTenAndTheChallengeOrderIsDrawn()
	{
		Game2ScriptC3 game = Level(41);
		// Start: deftime41 * 10; the first frame adds one (the points then walk up or down at random)
		Assert.Equal(PlayerPrefs.GetInt("deftime41") * 10 + 1, Game2Script.points);
		FlowEngine e = Engine();
		Assert.Equal(e.getPosCount(), game.challenge3.Length);
		for (int i = 0; i < e.getPosCount(); i++)
		{
			Assert.InRange(game.challenge3[i], 0, e.getPosCount() - 1);
			if (e.levelMatrix[0][e.getPosY(i)][e.getPosX(i)] % 100 == 6) Assert.Equal(0, game.challenge3[i]);
		}
		// An end and its two sources: each source's target is a source, never the end (its own 50 tries each)
		Play.OwnLevel("Challenge3/", 41, "t30\n3 3\n. . .\n. . .\n806,1,1 800,1,1 800,1,1\n", 40, () =>
		{
			for (int run = 0; run < 20; run++)
			{
				Host.Load("Piperoll2meC3");
				Host.Step();
				game = GameObject.Find("Main Camera").GetComponent<Game2ScriptC3>();
				Assert.Equal(0, game.challenge3[0]);
				Assert.NotEqual(0, game.challenge3[1]);
				Assert.Equal(2, game.challenge3[2]);
			}
		});
	}

	[Fact]
	public void ATapTurnsItsPipeAndSomeOtherDryPipesOnce()
	{
		Level(42);
		FlowEngine e = Engine();
		int n = e.getPosCount(), turned = 0;
		int[] before = new int[n];
		for (int i = 0; i < n; i++) before[i] = e.getRotation(0, e.getPosY(i), e.getPosX(i));
		Play.Tap(3, 2);
		Assert.Equal(0, e.getRotation(0, 2, 3));	// 3 + 1: FlowEngineC3.setRotation wraps
		for (int i = 0; i < n; i++)
		{
			int y = e.getPosY(i), x = e.getPosX(i), r = e.getRotation(0, y, x), type = e.levelMatrix[0][y][x] % 100;
			Assert.InRange(r, 0, 3);
			if ((y == 2 && x == 3) || type == 0 || type == 6) continue;
			if (r != before[i]) Assert.True(e.getFrameMatrix(0, y, x) < 0 || e.getFrameMatrix(0, y, x) > 100);
			turned += (r - before[i] + 4) % 4;
		}
		Assert.InRange(turned, (int)(n * 0.15f), (int)(n * 0.2f));
	}

	[Fact]
	public void HintRotationsWinSaveThePointsAndOpenTheNextLevel()
	{
		Game2ScriptC3 game = Won41();
		Assert.True(game.win);
		Assert.True(Game2Script.points > 0);
		Assert.Equal(Game2Script.points, PlayerPrefs.GetInt("pointsC41"));
		Assert.True(PlayerPrefs.HasKey("pointsC42"));
		Assert.Equal(0, PlayerPrefs.GetInt("pointsC42"));
		Assert.Equal(1, game.endSo.audio.plays);
		Assert.NotNull(GameObject.Find("pump1(Clone)"));
	}

	[Fact]
	public void PointsThatRunOutLoseTheLevel()
	{
		// A one-second level time: the points start at 10 and walk at random; wait for a walk downwards.
		Game2ScriptC3 game = null;
		for (int tries = 0; tries < 60; tries++)
		{
			Play.Fresh("mainmenu");
			PlayerPrefs.SetInt("deftime41", 1);
			challengemenuscript.AgeToLoad = "Medieval_Age";
			challengemenuscript.LevelToLoad = 41;
			Host.Load("Piperoll2meC3");
			Play.Frames(2);
			game = GameObject.Find("Main Camera").GetComponent<Game2ScriptC3>();
			if (Game2Script.points == 10) break;
		}
		Assert.Equal(10, Game2Script.points);
		Play.Frames(12);
		Assert.True(game.win);
		Assert.Equal(0, Game2Script.points);
		Assert.Equal(0, PlayerPrefs.GetInt("pointsC41"));
		Assert.False(PlayerPrefs.HasKey("pointsC42"));
		Assert.Equal(1, game.endSo.audio.plays);
	}

	[Fact]
	public void TwoFluidsMeetingMakeACollisionThatAnimatesAndGoesAway()
	{
		Level(42);
		FlowEngineC3 e = Engine();
		for (int i = 0; i < e.getPosCount(); i++)
			e.setRotation(0, e.getPosY(i), e.getPosX(i), e.getHintRotation(0, e.getPosY(i), e.getPosX(i)), false);
		e.setRotation(0, 2, 3, 2, false);	// a1: water down into m
		e.setRotation(0, 4, 3, 1, false);	// b1: magic up into m
		GameObject col = null;
		for (int f = 0; f < 100 && col == null; f++)
		{
			Host.Step();
			col = GameObject.Find("collision(Clone)");
		}
		Assert.NotNull(col);
		Assert.NotNull(col.GetComponent<CollisionScript3>());
		Texture first = col.renderer.material.mainTexture;
		Play.Frames(12);
		Assert.NotSame(first, col.renderer.material.mainTexture);
		Play.Tap(3, 2);	// a1 turns: its flow stops
		Play.Frames(5);
		Assert.Null(GameObject.Find("collision(Clone)"));
	}

	[Fact]
	public void PauseAndWinScreenButtonsLoadWhatTheCodeSays()
	{
		Play.PauseAndWinButtons("Piperoll2meC3", 41, Level, () => Won41());
	}

	[Fact]
	public void EveryShippedLevelIsWonByItsHintRotations()
	{
		for (int n = 41; n <= 60; n++)
		{
			Game2ScriptC3 game = Level(n);
			FlowEngineC3 e = Engine();
			for (int i = 0; i < e.getPosCount(); i++)
				e.setRotation(0, e.getPosY(i), e.getPosX(i), e.getHintRotation(0, e.getPosY(i), e.getPosX(i)), false);
			for (int f = 0; f < 300 && !game.win; f++) Host.Step();
			Assert.True(game.win, "level " + n);
			Assert.True(PlayerPrefs.GetInt("pointsC" + n) > 0, "level " + n);
		}
	}
}
