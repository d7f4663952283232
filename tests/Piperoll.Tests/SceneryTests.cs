// The scenery of the game scenes: what BuildLevelScript builds from Resources/Scenery/<age>.txt (anims, caves,
// lamps, taxis, runLights, far layers) and what examples/Player's game scenes hold (clouds, red arrow, visible
// sun, fps counter), played in the Rock challenge scene "Piperoll2pC1" with the age's scenery.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SceneryTests : System.IDisposable
{
	public void Dispose()
	{
		challengemenuscript.AgeToLoad = "";
		challengemenuscript.ChallengeToLoad = "";
	}

	static void Level(string age, int level)
	{
		challengemenuscript.AgeToLoad = age;
		challengemenuscript.ChallengeToLoad = "1";
		challengemenuscript.LevelToLoad = level;
		Play.Fresh("Piperoll2pC1");
	}

	static Renderer R(string name) { return GameObject.Find(name).renderer; }
	static string Tex(string name) { return R(name).material.mainTexture.name; }

	// The textures an object shows over n frames, each change once.
	static List<string> Shown(string name, int n)
	{
		List<string> seen = new List<string> { Tex(name) };
		for (; n > 0; n--)
		{
			Host.Step();
			if (Tex(name) != seen[seen.Count - 1]) seen.Add(Tex(name));
		}
		return seen;
	}

	[Fact]
	public void AnAnimPlaysItsIdleAndATapPlaysItsActionOnceThenIdleAgain()
	{
		Level("Rock_Age", 1);
		Assert.Equal(new[] { "lizard_i_f0", "lizard_i_f1", "lizard_i_f2", "lizard_i_f0" }, Shown("a1", 40));
		Host.Click(64, 448);	// the lizard, left of the level
		Assert.Equal(new[] { "lizard_a_f0", "lizard_a_f1", "lizard_a_f2", "lizard_a_f1", "lizard_i_f0", "lizard_i_f1", "lizard_i_f2", "lizard_i_f0" }, Shown("a1", 40));
		Host.Click(64, 448);	// its action again, then inactive: hidden
		GameObject.Find("a1").GetComponent<AnimScript>().ChangeState(-1, 0);
		Assert.False(R("a1").enabled);
	}

	[Fact]
	public void TheIdleOfAnAnimStartsAgainAfterItsReplayWait()
	{
		Level("Rock_Age", 1);
		Play.Frames(40);
		Assert.Equal(new[] { "bird_i_f0" }, Shown("a0", 150));	// its idle played once: it rests
		Assert.Contains("bird_i_f3", Shown("a0", 40));	// 200 frames after the start it plays again
	}

	[Fact]
	public void ABirdTapPlaysTheBirdSoundAndLoadsItsOtherIdleAndAPolicemanTapHisOwn()
	{
		Level("Rock_Age", 1);
		AudioSource birdSo = GameObject.Find("birdSo").audio;
		Host.Click(64, 320);	// the bird
		Assert.Equal(1, birdSo.plays);
		List<string> seen = Shown("a0", 60);
		Assert.Contains("bird_a_f5", seen);
		Assert.StartsWith("bird_i2_f", seen[seen.Count - 1]);	// the Rock bird's second idle
		Host.Click(64, 320);	// the Rock bird plays no more action, but sings
		Assert.Equal(2, birdSo.plays);
		Assert.DoesNotContain("bird_a_f0", Shown("a0", 30));

		Level("Maffia_Age", 1);
		Assert.StartsWith("police_w_f", Tex("a0"));
		Host.Click(64, 320);	// the policeman
		seen = Shown("a0", 60);
		Assert.Contains("police_a_f5", seen);
		Assert.StartsWith("police_i_f", seen[seen.Count - 1]);
		Assert.Equal(0, GameObject.Find("birdSo").audio.plays);
	}

	[Fact]
	public void ALampSwitchesItsFrameAfterItsWait()
	{
		Level("Maffia_Age", 1);
		Assert.Equal("lampf1", Tex("lamp"));
		Play.Frames(401);	// 500 frames counted from a start of 100..300
		Assert.Equal("lampf2", Tex("lamp"));
	}

	[Fact]
	public void ATaxiDrivesAndStartsAgainPastTheWorldsEdge()
	{
		Level("Maffia_Age", 1);
		TaxiScript taxi = GameObject.Find("taxi").GetComponent<TaxiScript>();
		float x = taxi.transform.position.x;
		Play.Frames(3);
		Assert.Equal(x + taxi.speed, taxi.transform.position.x, 3);
		taxi.transform.position = new Vector3(taxi.speed > 0 ? Game2Script.scroll_world_width - 0.1f : -10.9f, taxi.transform.position.y, taxi.transform.position.z);
		Play.Frames(1);
		x = taxi.transform.position.x;
		Assert.True(x == -11 || x == Game2Script.scroll_world_width);
		Assert.Equal(x == -11 ? "decor-limo" : "taxi", Tex("taxi"));
		taxi.Start_Init(0, 0, 1);	// the lane's second car starts five units further out, and drives in too
		x = taxi.transform.position.x;
		Play.Frames(3);
		Assert.Equal(x + taxi.speed, taxi.transform.position.x, 3);
	}

	[Fact]
	public void ACloudDriftsAndWraps()
	{
		Level("Rock_Age", 1);
		CloudScript cloud = GameObject.Find("cloud").GetComponent<CloudScript>();
		float x = cloud.transform.position.x;
		Play.Frames(10);
		Assert.Equal(x + cloud.speed / 100, cloud.transform.position.x, 4);
		cloud.transform.position = new Vector3(Game2Script.scroll_world_width - 0.0001f, 9, 5);
		Play.Frames(1);
		Assert.Equal(-8, cloud.transform.position.x);
	}

	[Fact]
	public void EachRunLightTypeMovesBlinksOrAnimates()
	{
		Level("Maffia_Age", 1);
		Vector3 strip = GameObject.Find("light0").transform.position, note = GameObject.Find("light6").transform.position;
		bool stripMoved = false, stripOff = false, neonBlinked = false;
		List<bool> sign = new List<bool>();
		for (int f = 0; f < 170; f++)
		{
			Host.Step();
			stripMoved |= GameObject.Find("light0").transform.position != strip;
			stripOff |= !R("light0").enabled;
			neonBlinked |= !R("light1").enabled;
			sign.Add(R("light2").enabled);
		}
		Assert.True(stripMoved && stripOff && R("light0").enabled);	// the speed light runs its way, hides, starts again
		Assert.True(neonBlinked);	// the neon goes out within 16..160 frames
		Assert.Equal(new[] { true, false, false, true }, new[] { sign[18], sign[19], sign[39], sign[40] });	// the sign blinks every 21 frames
		Assert.Equal(note.x + 170 * 0.005f, GameObject.Find("light6").transform.position.x, 3);	// the note drifts
		Assert.Equal(new Color(1, 1, 1, 1), GameObject.Find("puff(Clone)").renderer.material.color);	// and puffs, tinted plain white

		Level("Rock_Age", 1);
		Vector3 pivot = new Vector3(-7, -4, 2), gear = GameObject.Find("light5").transform.position;
		Assert.Equal(new[] { "fire_f0", "fire_f1", "fire_f2", "fire_f3", "fire_f4", "fire_f5", "fire_f0" }, Shown("light3", 14));
		Vector3 turned = GameObject.Find("light5").transform.position;
		Assert.NotEqual(gear, turned);	// the gear turns around its pivot
		Assert.Equal(0.5f, (float)System.Math.Sqrt((turned.x - pivot.x) * (turned.x - pivot.x) + (turned.y - pivot.y) * (turned.y - pivot.y)), 3);

		Level("Antic_Age", 1);
		Assert.Equal(new[] { "fly_f0", "fly_f1", "fly_f2", "fly_f3", "fly_f4", "fly_f0" }, Shown("light4", 42));
	}

	[Fact]
	public void TheSmokeRisesSwayingAlongASineOfDegrees()
	{
		Level("Rock_Age", 1);
		Vector3 start = GameObject.Find("smoke").transform.position;
		Play.Frames(270);	// a step every third frame: a quarter wave, about 4 / 90 * 57 units to the right
		Vector3 now = GameObject.Find("smoke").transform.position;
		Assert.InRange(now.x - start.x, 2.4f, 2.6f);
		Assert.Equal(start.y + 90 * 0.05f, now.y, 2);
	}

	[Fact]
	public void TheCavesStepThroughCavetex()
	{
		Level("Rock_Age", 1);
		List<string> seen = new List<string>();
		for (int f = 0; f < 30; f++)
		{
			Host.Step();
			Texture t = R("cave").material.GetTexture("_egy");
			if (t != null && (seen.Count == 0 || seen[seen.Count - 1] != t.name)) seen.Add(t.name);
		}
		Assert.Equal(new[] { "cave_f0", "cave_f1", "cave_f2", "cave_f3", "cave_f4", "cave_f5", "cave_f6", "cave_f7", "cave_f8", "cave_f0" }, seen.GetRange(0, 10));
	}

	[Fact]
	public void TheRedArrowBobsAndIsGoneAfterFiveSeconds()
	{
		Level("Rock_Age", 1);
		float y = GameObject.Find("redArrow").transform.position.y;
		Play.Frames(3);
		Assert.NotEqual(y, GameObject.Find("redArrow").transform.position.y);
		Play.Frames(240);
		Assert.NotNull(GameObject.Find("redArrow"));
		Play.Frames(10);
		Assert.Null(GameObject.Find("redArrow"));
	}

	[Fact]
	public void AVisibleObjectRestsOutOfTheCameraViewAndShowsAgainInIt()
	{
		Level("Rock_Age", 4);	// 7x6 cells: the camera goes 3 units down
		visible sun = GameObject.Find("sun").GetComponent<visible>();
		Assert.True(R("sun").enabled && sun.enabled);
		Host.Drag(320, 700, 320, 400, 10);	// the camera goes down: the sun at the top leaves the view
		Assert.False(sun.enabled);
		Host.Drag(320, 400, 320, 700, 10);
		Assert.True(R("sun").enabled);
	}

	[Fact]
	public void TheFarLayerFollowsTheCameraAtHalfPaceAlsoAfterAJump()
	{
		Level("Rock_Age", 4);
		Host.Drag(320, 700, 320, 400, 10);	// from y 2 down to its border at -1
		Assert.Equal(-1, GameObject.Find("Main Camera").transform.position.y);
		Assert.Equal(0.5f, GameObject.Find("bg").transform.position.y, 4);
		GameObject.Find("Main Camera").GetComponent<BuildLevelScript>().Scroll(1000, 1000, 0, 0);	// as Game2ScriptC2 after its jump to a leak
		Assert.Equal(0.5f, GameObject.Find("bg").transform.position.y, 4);
	}

	[Fact]
	public void TheFpsCounterWritesItsFpsAndColour()
	{
		Level("Rock_Age", 1);
		Play.Frames(30);
		GUIText text = GameObject.Find("fps").GetComponent<GUIText>();
		Assert.Equal("50.00 FPS", text.text);
		Assert.Equal(Color.green.g, text.material.color.g);
		Assert.Equal(Color.green.r, text.material.color.r);
	}
}
