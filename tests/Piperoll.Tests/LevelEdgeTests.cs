// Levels of the tests' own (Play.OwnLevel) whose pipes reach the grid's edges, in the adventure (FlowEngine) and the
// challenges (FlowEngineC1, C2, C3): a source in column 0, a flow out of the grid's top or bottom row, a grid narrower
// than it is high; and the game scenes on a screen whose height is not a multiple of 480.
using UnityEngine;
using Xunit;

public class LevelEdgeTests : System.IDisposable
{
	public void Dispose() { challengemenuscript.AgeToLoad = challengemenuscript.ChallengeToLoad = ""; }

	// The game scene of a level, as the menus load it (the Medieval points start from deftime<n>: 30 seconds).
	static FlowEngine Start(string scene, int level)
	{
		levelmenuscript.LevelToLoad = challengemenuscript.LevelToLoad = level;
		challengemenuscript.AgeToLoad = scene == "Piperoll2aC2" ? "Antic_Age" : scene == "Piperoll2meC3" ? "Medieval_Age" : "Rock_Age";
		challengemenuscript.ChallengeToLoad = "" + scene[scene.Length - 1];
		Play.Fresh(scene);
		PlayerPrefs.SetInt("deftime" + level, 30);
		Host.Load(scene);
		Host.Step();
		return GameObject.Find("Main Camera").GetComponent<FlowEngine>();
	}

	[Theory]
	[InlineData("Piperoll2p", "Levels/", 1)]
	[InlineData("Piperoll2pC1", "Challenge1/", 1)]
	[InlineData("Piperoll2aC2", "Challenge2/", 21)]
	[InlineData("Piperoll2meC3", "Challenge3/", 41)]
	public void ASourceInColumnZeroMakesTheCellRightOfItTheStartPipe(string scene, string folder, int level)
	{
		Play.OwnLevel(folder, level, "t30\n6 3\n. . . . . .\n. . . . 106,0,0 .\n100,1,1 100,1,1 101,0,1 101,0,1 102,2,1 .\n", 40,
			() => Assert.Equal(new[] { new Vector3(1, 2, 0) }, Start(scene, level).startPipes));
	}

	// The adventure: the straight at (3, row) lets the fluid out of the grid. As at the grid's left edge it is a wrong way
	// in: the level is not won, and the pipes go on flowing.
	[Theory]
	[InlineData(0, 40, "t30\n6 2\n106,0,0 . . 101,0,0 . .\n102,0,0 100,1,1 100,1,1 102,1,1 . .\n")]
	[InlineData(3, 4, "t30\n6 4\n. . . . . .\n106,0,0 . . . . .\n102,0,0 100,1,1 100,1,1 102,2,2 . .\n. . . 101,0,0 . .\n")]
	public void AFlowOutOfTheGridsTopOrBottomRowIsAWrongWay(int row, int height, string text)
	{
		Play.OwnLevel("Levels/", 1, text, height, () =>
		{
			FlowEngine e = Start("Piperoll2p", 1);
			Play.Frames(60);
			int frame = e.getFrameMatrix(0, row, 3);
			Host.Step();
			Assert.True(frame > 0 && e.getFrameMatrix(0, row, 3) != frame);
			Assert.Equal(1, e.wrongIn[0]);
			Assert.False(GameObject.Find("Main Camera").GetComponent<Game2Script>().win);
		});
	}

	// The challenges check no edge of the grid (FlowEngineC2 bounds them so): the fluid runs through the straight at
	// (3, row) and the level ends with its points.
	[Theory]
	[InlineData("Piperoll2pC1", "Challenge1/", 1, 0, 40, "t30\n6 2\n. . . 101,0,0 . .\n106,1,1 100,1,1 100,1,1 102,1,1 . .\n")]
	[InlineData("Piperoll2pC1", "Challenge1/", 1, 2, 3, "t30\n6 3\n. . . . . .\n106,1,1 100,1,1 100,1,1 102,2,2 . .\n. . . 101,0,0 . .\n")]
	[InlineData("Piperoll2meC3", "Challenge3/", 41, 0, 40, "t30\n6 2\n. . . 101,0,0 . .\n106,1,1 100,1,1 100,1,1 102,1,1 . .\n")]
	public void AChallengeFlowThroughTheTopOrBottomRowEndsTheLevel(string scene, string folder, int level, int row, int height, string text)
	{
		Play.OwnLevel(folder, level, text, height, () =>
		{
			FlowEngine e = Start(scene, level);
			Game2Script game = GameObject.Find("Main Camera").GetComponent<Game2Script>();
			for (int f = 0; f < 200 && !game.win; f++) Host.Step();
			Assert.True(game.win && Game2Script.points > 0);
			Assert.True(e.getFrameMatrix(0, row, 3) > 0);
		});
	}

	// The base engine masks a pipe open to the right in the last column within the grid's width, not its height.
	[Fact]
	public void OnAGridNarrowerThanItIsHighAPipeOpenToTheRightInTheLastColumnLeavesTheLevelWinnable()
	{
		Game2Script.world_width = 6;
		try
		{
			Play.OwnLevel("Levels/", 1, "t30\n6 3\n. . . . . .\n106,0,0 . . . 106,0,0 .\n102,0,0 100,1,1 100,1,1 101,0,1 102,2,1 101,3,3\n", 40, () =>
			{
				Start("Piperoll2p", 1);
				Game2Script game = GameObject.Find("Main Camera").GetComponent<Game2Script>();
				Play.TurnToHints();
				for (int f = 0; f < 200 && !game.win; f++) Host.Step();
				Assert.True(game.win);
			});
		}
		finally { Game2Script.world_width = 40; }
	}

	// On a screen 800 high a drag moves the camera 32 * 800 / 480 pixels a unit, and the win's pump and banner stand
	// at their places on that screen (a small level of each challenge is turned to its hints before the screen changes).
	[Theory]
	[InlineData("Piperoll2p", 4, 0)]
	[InlineData("Piperoll2pC1", 4, 1)]
	[InlineData("Piperoll2aC2", 29, 21)]
	[InlineData("Piperoll2meC3", 55, 41)]
	public void OnAScreen800HighDragAndWinScaleToThatScreen(string scene, int level, int won)
	{
		Screen.height = 800;
		try
		{
			Start(scene, level);
			Camera cam = GameObject.Find("Main Camera").camera;
			float y = cam.transform.position.y;
			Host.Drag(320, 500, 320, 400, 1);
			Assert.Equal(y - 100 / (32 * 800 / 480f), cam.transform.position.y, 3);
			if (won == 0) return;
			Screen.height = 960;
			Start(scene, won);
			Play.TurnToHints();
			Screen.height = 800;
			cam = GameObject.Find("Main Camera").camera;
			for (int f = 0; f < 800 && GameObject.Find("banner(Clone)") == null; f++) Host.Step();
			Assert.Equal(cam.ScreenToWorldPoint(new Vector3(130, 40, 0)).y, GameObject.Find("pump1(Clone)").transform.position.y, 3);
			Assert.Equal(cam.ScreenToWorldPoint(new Vector3(320, 64 * 800 / 480f, 0)).y, GameObject.Find("banner(Clone)").transform.position.y, 3);
		}
		finally { Screen.height = 960; }
	}
}
