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

	public static void Frames(int n)
	{
		for (; n > 0; n--) Host.Step();
	}
}
