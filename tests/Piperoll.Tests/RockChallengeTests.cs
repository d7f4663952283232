// The Rock challenge (Game2ScriptC1, FlowEngineC1, CollisionScript1) on levels BuildLevelScript builds,
// played through examples/Player's "Piperoll2pC1" scene.
using System.IO;
using UnityEngine;
using Xunit;

public class RockChallengeTests
{
	static Game2ScriptC1 Level(int n)
	{
		challengemenuscript.AgeToLoad = "Rock_Age";
		challengemenuscript.LevelToLoad = n;
		Play.Fresh("Piperoll2pC1");
		return GameObject.Find("Main Camera").GetComponent<Game2ScriptC1>();
	}

	// A tap on cell (col, row) of the level: its spot on the screen of the scene's camera.
	internal static void Tap(int col, int row) { Host.Click(160 + 64 * col, 141 + 64 * row); }

	internal static void TurnToHints()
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

	[Fact]
	public void EveryShippedLevelIsWonByItsHintRotations()
	{
		for (int n = 1; n <= 20; n++)
		{
			Game2ScriptC1 game = Level(n);
			TurnToHints();
			for (int f = 0; f < 1500 && !game.win; f++) Host.Step();
			Assert.True(game.win, "level " + n);
			Assert.True(PlayerPrefs.GetInt("pointsC" + n) > 0, "level " + n);
		}
	}
}
