// The main menu and the challenge menu, played through examples/Player's scenes.
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MenuTests
{
	static mainmenuscript Menu() { return GameObject.Find("Menu").GetComponent<mainmenuscript>(); }

	[Fact]
	public void FirstStartPreparesProgressAndMusicThatOutlivesTheScene()
	{
		Play.Fresh("mainmenu");
		for (int i = 1; i <= 120; i++)
		{
			string t = File.ReadAllLines(Path.Combine(Application.dataPath, "Resources/Levels/level" + i + ".txt"))[0];
			Assert.Equal(int.Parse(t.Substring(1)), PlayerPrefs.GetInt("time" + i));
			Assert.Equal(PlayerPrefs.GetInt("time" + i), PlayerPrefs.GetInt("deftime" + i));
			Assert.Equal(i == 1 ? 0 : -1, PlayerPrefs.GetInt("stars" + i));
			Assert.Equal(-1, PlayerPrefs.GetInt("points" + i));
		}
		Assert.Equal(0, PlayerPrefs.GetInt("pointsC1") + PlayerPrefs.GetInt("pointsC21") + PlayerPrefs.GetInt("pointsC41"));
		Assert.True(PlayerPrefs.HasKey("pointsC21") && PlayerPrefs.HasKey("lockRock_Age") && !PlayerPrefs.HasKey("lockAntic_Age"));
		GameObject music = GameObject.Find("Music");
		Assert.NotNull(music.audio);
		Host.Click(300, 520);
		Assert.Equal("challengemenu", Host.Scene);
		Assert.Same(music, GameObject.Find("Music"));
	}

	[Fact]
	public void EarnedStarsOpenTheNextAgeAndProgressIsKept()
	{
		Play.Fresh("mainmenu");
		PlayerPrefs.SetInt("stars20", 2);
		PlayerPrefs.SetInt("time1", 12);
		Host.Load("mainmenu");
		Host.Step();
		Assert.Equal(0, PlayerPrefs.GetInt("lockAntic_Age"));
		Assert.False(PlayerPrefs.HasKey("lockMedieval_Age"));
		Assert.Equal(12, PlayerPrefs.GetInt("time1"));
	}

	[Fact]
	public void SoundAndMusicButtonsToggle()
	{
		Play.Fresh("mainmenu");
		mainmenuscript m = Menu();
		Host.Click(219, 869);
		Assert.Equal(0, PlayerPrefs.GetInt("sound"));
		Assert.Equal("sound1", m.btnSkins.customStyles[2].normal.background.name);
		Host.Click(219, 869);
		Assert.Equal(1, PlayerPrefs.GetInt("sound"));
		Assert.Equal("sound0", m.btnSkins.customStyles[2].normal.background.name);
		Host.Click(359, 869);
		Assert.True(GameObject.Find("Music").audio.mute);
		Assert.Equal(0, PlayerPrefs.GetInt("music"));
		Host.Click(359, 869);
		Assert.False(GameObject.Find("Music").audio.mute);
		Assert.Equal(1, PlayerPrefs.GetInt("music"));
	}

	[Fact]
	public void AchievementsScrollWithinBoundsAndAboutOpensCredits()
	{
		Play.Fresh("mainmenu");
		mainmenuscript m = Menu();
		FieldInfo eltoly = typeof(mainmenuscript).GetField("eltoly", BindingFlags.NonPublic | BindingFlags.Instance);
		Host.Click(300, 680);
		Assert.True(m.ocsi);
		Host.Drag(320, 900, 320, 100, 10);
		Host.Drag(320, 900, 320, 100, 10);
		Play.Frames(10);
		Assert.Equal(-890, (int)eltoly.GetValue(m));
		Host.Drag(320, 100, 320, 900, 10);
		Play.Frames(10);
		Assert.InRange((int)eltoly.GetValue(m), -890, 0);
		Assert.NotEqual(-890, (int)eltoly.GetValue(m));
		Host.Click(64, 896);
		Assert.False(m.ocsi);
		Host.Click(79, 869);
		Assert.True(m.about);
		Host.Click(64, 896);
		Assert.False(m.about);
	}

	[Fact]
	public void OnAScreen800HighAchievementsScrollAtThatScreensScale()
	{
		Play.Fresh("mainmenu");
		Host.Click(300, 680);
		Screen.height = 800;
		try
		{
			Host.Press(320, 500);
			Host.Step();
			Host.Press(320, 400);	// 100 pixels up: 60 of the menu's 960-high units
			Host.Step();
			Host.Release();
		}
		finally { Screen.height = 960; }
		Assert.Equal(-60, (int)typeof(mainmenuscript).GetField("eltoly", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Menu()));
	}

	[Fact]
	public void PlayAsksForTheLevelMenu()
	{
		Play.Fresh("mainmenu");
		Host.Click(320, 375);
		Assert.Equal("levelmenu", Host.Requested);
	}

	[Fact]
	public void ChallengeMenuSwipesPicksAnAgeAndOpensOnlyOpenLevels()
	{
		Play.Fresh("mainmenu");
		Host.Click(300, 520);
		challengemenuscript c = GameObject.Find("Menu").GetComponent<challengemenuscript>();
		Assert.Equal(0, c.eltolx);
		Host.Drag(500, 300, 200, 300, 10);
		Play.Frames(30);
		Assert.Equal(-480, c.eltolx);
		Host.Click(320, 350);
		Assert.Equal("Rock_Age", challengemenuscript.AgeToLoad);
		Host.Click(192, 100);
		Assert.Equal("challengemenu", Host.Scene);
		Host.Click(64, 920);
		Assert.Equal("", challengemenuscript.AgeToLoad);
		Host.Drag(500, 300, 200, 300, 10);
		Play.Frames(30);
		Assert.Equal(-960, c.eltolx);
		Host.Click(320, 350);
		Host.Click(64, 100);
		Assert.Equal(41, challengemenuscript.LevelToLoad);
		Assert.Equal("Piperoll2meC3", Host.Requested);
	}

	[Fact]
	public void OnAScreenWiderThan640ASwipeStillGlidesToTheNextAge()
	{
		Play.Fresh("mainmenu");
		Host.Click(300, 520);
		challengemenuscript c = GameObject.Find("Menu").GetComponent<challengemenuscript>();
		Screen.width = 1280;
		try
		{
			Host.Drag(500, 300, 200, 300, 10);
			Play.Frames(30);
		}
		finally { Screen.width = 640; }
		Assert.Equal(-480, c.eltolx);
	}

	[Fact]
	public void ChallengeMenuBackGoesToTheAgesThenTheMainMenu()
	{
		Play.Fresh("mainmenu");
		Host.Click(300, 520);
		Host.Click(320, 350);
		Assert.Equal("Antic_Age", challengemenuscript.AgeToLoad);
		Host.Click(64, 920);
		Assert.Equal("", challengemenuscript.AgeToLoad);
		Host.Click(64, 920);
		Assert.Equal("mainmenu", Host.Scene);
	}
}
