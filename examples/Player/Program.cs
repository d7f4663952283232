// The host's part of Piperoll: what Unity would do around the scripts. It registers the scenes,
// starts at "mainmenu" and plays the input given as arguments, e.g.
//   click 320 375   drag 600 500 100 500   wait 50   show a0   load Small
// (GUI coordinates of the 640x960 screen, top left origin; wait counts frames; show prints the first object of
// that name: its place, whether its renderer draws, its textures, its GUIText; load starts a scene).
using System;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Scenes.Register();
		Console.WriteLine("PlayerPrefs file: " + PlayerPrefs.FilePath);
		Host.Load("mainmenu");
		Host.Step();
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
			case "click":
				Host.Click(float.Parse(args[i + 1]), float.Parse(args[i + 2]));
				i += 2;
				break;
			case "drag":
				Host.Drag(float.Parse(args[i + 1]), float.Parse(args[i + 2]), float.Parse(args[i + 3]), float.Parse(args[i + 4]), 10);
				i += 4;
				break;
			case "load":
				Host.Load(args[i + 1]);
				Host.Step();
				i++;
				break;
			case "wait":
				for (int n = int.Parse(args[i + 1]); n > 0; n--) Host.Step();
				i++;
				break;
			case "show":
				Scenes.Show(args[i + 1]);
				i++;
				break;
			default:
				Console.WriteLine("unknown command " + args[i]);
				break;
			}
		}
		Console.WriteLine("scene: " + Host.Scene + ", frame " + Host.Frame);
	}
}
