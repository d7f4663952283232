using UnityEngine;
using System.Collections.Generic;

public class Game2Script : MonoBehaviour {
	public static int world_width = 40;
	public static int world_height = 40;
	public static float scroll_world_width;
	public static float scroll_world_height;
	public static List<CollisionScript> css = new List<CollisionScript>();
	public static int points;
	public static GameObject[] anims = new GameObject[10];
	public GameObject mcamera;
	public Rect ScrollerFrame;
	public bool ScrollChecked;
	public int best_time;
	public bool isPaused, win, tutorial;
	public Texture2D timeGui;
	public static Texture2D[] smallNums = new Texture2D[12], bigNums = new Texture2D[12], big2Nums = new Texture2D[12], small2Nums = new Texture2D[12];
	public static bool numsLoaded;
	public GUISkin btnSkins;
	public GUISkin hintGui;
	public Texture2D hintText;
	public Texture2D[] hintek = new Texture2D[16];
	public Texture2D blackBg, loading, bannermask;
	public Material[][][] pipeMatrixMaterial;
	public int sumTap;
	public GameObject closedSo, endSo, rollSo;
	public static int[,] rotHelp = RotHelp();
	// [type, flowIn]: a straight or end pipe (0, 2 and 1, 3 join the same sides) turns to the side the fluid came in by;
	// -1 leaves a pipe as it is: a source, the other types, a start pipe (no flowIn yet: -1).
	private static int[,] RotHelp() {
		int[,] r = (int[,])System.Array.CreateInstance(typeof(int), new int[] {7, 5}, new int[] {0, -1});
		for (int t = 0; t < 7; t++) {
			for (int f = -1; f < 4; f++) {
				r[t, f] = (t == 1 || t == 6) ? f : -1;
			}
		}
		return r;
	}
	public bool debug1, debug2, debug3;
	public GameObject pump1prefab, bannerprefab;

	[System.Runtime.InteropServices.DllImport ("__Internal", EntryPoint="_reportScore")]
	public static extern void _reportScore(int score, int board);
}
