// The adventure: the level menu, Game2Script's own game on the base FlowEngine (scenes Piperoll2p, Piperoll2a, ...)
// and Small, played through examples/Player's scenes.
using UnityEngine;
using Xunit;

public class AdventureTests
{
	static Game2Script Game() { return GameObject.Find("Main Camera").GetComponent<Game2Script>(); }

	// The main menu on a fresh save, Play, then the level menu's ages.
	static void LevelMenu()
	{
		levelmenuscript.AgeToLoad = "";
		Play.Fresh("mainmenu");
		Host.Click(320, 375);
	}

	static Game2Script Win()
	{
		Play.TurnToHints();
		Game2Script g = Game();
		for (int f = 0; f < 300 && !g.win; f++) Host.Step();
		Assert.True(g.win);
		return g;
	}

	[Fact]
	public void RockLevelOneIsBuiltTurnedWonSavedAndLeadsToLevelTwo()
	{
		LevelMenu();
		Host.Click(320, 350);
		Host.Click(64, 100);
		Assert.Equal("Piperoll2p", Host.Scene);
		Assert.Equal("Rock_Age", levelmenuscript.AgeToLoad);
		FlowEngine e = GameObject.Find("Main Camera").GetComponent<FlowEngine>();
		Assert.Equal(0, e.getRotation(0, 2, 3));
		Play.Tap(3, 2);
		Assert.Equal(1, e.getRotation(0, 2, 3));
		Win();
		Assert.InRange(PlayerPrefs.GetInt("stars1"), 1, 3);
		Assert.True(PlayerPrefs.GetInt("points1") >= 0);
		Assert.Equal(0, PlayerPrefs.GetInt("stars2"));
		Host.Click(474, 642);
		Assert.Equal("Piperoll2p", Host.Scene);
		Assert.Equal(2, levelmenuscript.LevelToLoad);
		Assert.NotNull(GameObject.Find("x5y3"));
		Assert.False(Game().win);
	}

	[Fact]
	public void ASlowerWinKeepsTheBetterResultsAndEarnsFewerStars()
	{
		levelmenuscript.LevelToLoad = 1;
		Play.Fresh("Piperoll2p");
		PlayerPrefs.SetInt("deftime1", 0);
		PlayerPrefs.SetInt("stars1", 2);
		PlayerPrefs.SetInt("points1", 500);
		PlayerPrefs.SetInt("time1", 0);
		Host.Load("Piperoll2p");
		Host.Step();
		Game2Script g = Win();
		Assert.Equal(100, Game2Script.points);
		Assert.Equal(2, PlayerPrefs.GetInt("stars1"));
		Assert.Equal(500, PlayerPrefs.GetInt("points1"));
		Assert.Equal(0, PlayerPrefs.GetInt("time1"));
	}

	[Fact]
	public void FluidsMeetingAnimateACollisionThatGoesWhenASideStopsFlowing()
	{
		levelmenuscript.LevelToLoad = 5;
		Play.Fresh("Piperoll2p");
		for (int f = 0; f < 100 && Game2Script.css.Count == 0; f++) Host.Step();
		Assert.Single(Game2Script.css);
		CollisionScript c = Game2Script.css[0];
		Texture first = c.renderer.material.mainTexture;
		Play.Frames(10);
		Assert.NotSame(first, c.renderer.material.mainTexture);
		Play.Tap(3, 3);
		Assert.Empty(Game2Script.css);
		Assert.Null(GameObject.Find("collision(Clone)"));
	}

	[Fact]
	public void FinishingLevelTwentyOpensTheAnticAge()
	{
		LevelMenu();
		PlayerPrefs.SetInt("stars20", 0);
		Host.Click(320, 350);
		Host.Click(576, 700);
		Assert.Equal(20, levelmenuscript.LevelToLoad);
		Win();
		Assert.Equal(0, PlayerPrefs.GetInt("lockAntic_Age"));
		Assert.Equal(0, PlayerPrefs.GetInt("stars21"));
		Host.Click(324, 642);
		Assert.Equal("levelmenu", Host.Scene);
		Host.Click(64, 896);
		Host.Drag(500, 300, 200, 300, 10);
		Play.Frames(30);
		Host.Click(320, 350);
		Host.Click(64, 100);
		Assert.Equal("Piperoll2a", Host.Scene);
		Assert.Equal("Antic_Age", levelmenuscript.AgeToLoad);
		Assert.Equal(21, levelmenuscript.LevelToLoad);
	}

	[Fact]
	public void OilLevelOneOpensFromTheLevelMenuFlowsInTextureHandler6AndIsWon()
	{
		LevelMenu();
		PlayerPrefs.SetInt("lockOil_Age", 0);
		PlayerPrefs.SetInt("stars101", 0);
		for (int i = 0; i < 5; i++)
		{
			Host.Drag(620, 300, 20, 300, 10);
			Play.Frames(30);
		}
		Host.Click(320, 350);
		Host.Click(64, 100);
		Assert.Equal("Piperoll2o", Host.Scene);
		Win();
		Assert.InRange(PlayerPrefs.GetInt("stars101"), 1, 3);
		Assert.Equal(0, PlayerPrefs.GetInt("stars102"));
		Texture ketto = GameObject.Find("x3y2").renderer.material.GetTexture("_ketto");
		Assert.NotNull(ketto);
		Assert.Contains(ketto, GameObject.Find("Textures").GetComponent<TextureHandler6>().wtomb2);
	}

	[Fact]
	public void PauseResumesRetriesAndGoesToTheLevelMenu()
	{
		levelmenuscript.LevelToLoad = 1;
		Play.Fresh("Piperoll2p");
		Game2Script g = Game();
		Host.Click(584, 48);
		Assert.True(g.isPaused);
		int frame = FrameOf(0, 2, 2);
		Play.Frames(5);
		Assert.Equal(frame, FrameOf(0, 2, 2));
		Host.Click(494, 544);
		Assert.False(g.isPaused);
		Host.Click(584, 48);
		Host.Click(174, 544);
		Assert.Equal("Piperoll2p", Host.Scene);
		Assert.NotSame(g, Game());
		Host.Click(584, 48);
		Host.Click(334, 544);
		Assert.Equal("levelmenu", Host.Scene);
	}

	static int FrameOf(int z, int y, int x) { return GameObject.Find("Main Camera").GetComponent<FlowEngine>().getFrameMatrix(z, y, x); }

	[Fact]
	public void AClosedLevelAndAClosedAgeDoNothing()
	{
		LevelMenu();
		Host.Drag(500, 300, 200, 300, 10);
		Play.Frames(30);
		Assert.Equal(-480, GameObject.Find("Menu").GetComponent<levelmenuscript>().eltolx);
		Host.Click(320, 350);
		Assert.Equal("", levelmenuscript.AgeToLoad);
		Host.Drag(200, 300, 500, 300, 10);
		Play.Frames(30);
		Host.Click(320, 350);
		Assert.Equal("Rock_Age", levelmenuscript.AgeToLoad);
		Host.Click(192, 100);
		Assert.Equal("levelmenu", Host.Scene);
		Assert.Equal("levelmenu", Host.Requested);
		Host.Click(64, 896);
		Assert.Equal("", levelmenuscript.AgeToLoad);
		Host.Click(64, 896);
		Assert.Equal("mainmenu", Host.Scene);
	}

	[Fact]
	public void SmallLoadsTheRockGame()
	{
		levelmenuscript.LevelToLoad = 1;
		Play.Fresh("Small");
		Assert.Equal("Piperoll2p", Host.Scene);
		Host.Step();
		Assert.NotNull(GameObject.Find("x3y2"));
	}

	[Fact]
	public void EveryShippedLevelIsWonByItsHintRotationsInItsAgesFluids()
	{
		for (int n = 1; n <= 120; n++)
		{
			levelmenuscript.LevelToLoad = n;
			Play.Fresh(levelmenuscript.AgeScenes[(n - 1) / 20]);
			Game2Script g = Game();
			Play.TurnToHints();
			for (int f = 0; f < 300 && !g.win; f++) Host.Step();
			Assert.True(g.win, "level " + n);
			FlowEngine e = g.GetComponent<FlowEngine>();
			for (int i = 0; i < e.getPosCount(); i++)	// every flowing pipe is drawn in its age's fluids
				if (e.getFrameMatrix(e.getPosZ(i), e.getPosY(i), e.getPosX(i)) > 0)
					Assert.NotNull(e.getPipeMatrix(e.getPosZ(i), e.getPosY(i), e.getPosX(i)).renderer.material.GetTexture("_ketto"));
		}
	}
}
