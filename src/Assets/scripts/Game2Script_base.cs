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

	// The adventure's own game (scenes Piperoll2p, Piperoll2a, Piperoll2me, Piperoll2w, Piperoll2ma, Piperoll2o) on the base
	// FlowEngine. Its messages are private: Game2ScriptC1/C2/C3 define their own, which the engine calls instead.
	private FlowEngine flowe;
	private BuildLevelScript builder;
	private TextureHandler texClass;
	private int level, deftime, stars;
	private float playTime;
	private bool touching;
	private Vector3 touchPos, touchCam, lastPos;
	private int[] sic;

	private void Start() {
		useGUILayout = false;
		level = levelmenuscript.LevelToLoad;
		levelmenuscript.AgeToLoad = levelmenuscript.Ages[(level - 1) / 20];
		flowe = GetComponent<FlowEngine>();
		builder = GetComponent<BuildLevelScript>();
		texClass = builder.Textures(levelmenuscript.AgeToLoad);
		mcamera = gameObject;
		ScrollerFrame = new Rect(0, 0, 12, 16);
		css.Clear();
		builder.SetTheScripts(0);
		builder.BuildLevel("Levels/", level, levelmenuscript.AgeToLoad);
		deftime = PlayerPrefs.HasKey("deftime" + level) ? PlayerPrefs.GetInt("deftime" + level) : best_time;
		best_time = PlayerPrefs.HasKey("time" + level) ? PlayerPrefs.GetInt("time" + level) : deftime;
		flowe.Start_Init();
		flowe.init2();
		sic = new int[flowe.startCount];
		if (!numsLoaded) {
			for (int a = 0; a < 12; a++) {
				string s = a < 10 ? "" + a : a == 10 ? "_doubledot" : "_dash";
				smallNums[a] = Resources.Load("GUI/gui_num_small" + s) as Texture2D;
				bigNums[a] = Resources.Load("GUI/gui_num_big" + s) as Texture2D;
				big2Nums[a] = Resources.Load((a < 10 ? "Menu/num" : "GUI/num") + s) as Texture2D;
				small2Nums[a] = Resources.Load("GUI/numsmall" + s) as Texture2D;
			}
			numsLoaded = true;
		}
		foreach (GameObject so in new GameObject[] {closedSo, endSo, rollSo, GameObject.Find("kisvaros")}) {
			so.audio.mute = PlayerPrefs.GetInt("sound") == 0;
		}
	}

	// Each frame: a tap turns a pipe, the engine runs, the collisions animate, the pipes' frames move on.
	private void FixedUpdate() {
		if (isPaused || win) {
			touching = false;
			return;
		}
		playTime += Time.deltaTime;
		Touch();
		flowe.MaskAll(true);
		flowe.RunGameEngine(0);
		flowe.RunGameEngine2();
		foreach (CollisionScript c in css.ToArray()) {
			c.FixedUpdater();
		}
		PipeFrames();
		builder.AnimPlay();
		int[] open = flowe.SystemIsClosed(ref sic);
		bool closed = true;
		for (int i = 0; i < flowe.startCount; i++) {
			closed = closed && open[i] == 0 && flowe.closedSystem[i];
		}
		if (closed) {
			Won();
		}
	}

	// A drag moves the camera within the level; a press let go where it began taps the pipe (or scenery) under it.
	private void Touch() {
		Vector3 cam = mcamera.transform.position;
		if (Input.GetMouseButton(0)) {
			if (!touching) {
				touching = true;
				touchPos = lastPos = Input.mousePosition;
				touchCam = cam;
			}
			float unit = 32 * (Screen.height / 480f);
			float x = touchCam.x - (Input.mousePosition.x - touchPos.x) / unit, y = touchCam.y - (Input.mousePosition.y - touchPos.y) / unit;
			float maxX = scroll_world_width - 9.5f, minY = 5 - scroll_world_height;
			int bx = x <= -3.5f ? 1 : x >= maxX ? 2 : 0, by = y >= 2 ? 1 : y <= minY ? 2 : 0;
			mcamera.transform.position = new Vector3(bx == 1 ? -3.5f : bx == 2 ? maxX : x, by == 1 ? 2 : by == 2 ? minY : y, cam.z);
			builder.Scroll(Input.mousePosition.x - lastPos.x, Input.mousePosition.y - lastPos.y, bx, by);
			lastPos = Input.mousePosition;
			ScrollerFrame = new Rect(Mathf.Floor(mcamera.transform.position.x + 2.5f), Mathf.Abs(Mathf.Floor(mcamera.transform.position.y)) - 1, 12, 16);
			builder.CheckTouch();
			return;
		}
		RaycastHit hit;
		if (!touching || Mathf.Abs(cam.x - touchCam.x) >= 0.3f || Mathf.Abs(cam.y - touchCam.y) >= 0.3f
			|| !Physics.Raycast(mcamera.camera.ScreenPointToRay(Input.mousePosition), out hit, 100)) {
			touching = false;
			return;
		}
		touching = false;
		string name = hit.collider.name;
		if (name[0] == 'a') {
			anims[name[1] - '0'].GetComponent<AnimScript>().ChangeState(1, 2);
			return;
		}
		int x0 = int.Parse(name.Substring(1, name.IndexOf('y') - 1)), y0 = int.Parse(name.Substring(name.IndexOf('y') + 1));
		int type = flowe.levelMatrix[0][y0][x0] % 100;
		if (type == 0 || type == 4 || type == 6 || type == flowe.levelMatrix[1][y0][x0] % 100) {
			return;
		}
		flowe.setRotation(0, y0, x0, (flowe.getRotation(0, y0, x0) + 1) % 4, false);
		flowe.setFlowInMatrix(0, y0, x0, -1);
		flowe.setFrameMatrix(0, y0, x0, -1);
		flowe.nullmask(0, y0, x0);
		GameObject pipe = flowe.getPipeMatrix(0, y0, x0);
		pipe.transform.rotation = Quaternion.Euler(flowe.getRotation(0, y0, x0) * -90 - 180, 90, 270);
		pipe.renderer.material.SetTexture("_ketto", null);
		sumTap++;
		PlayerPrefs.SetInt("sumtap", PlayerPrefs.GetInt("sumtap") + 1);
		rollSo.audio.Play();
	}

	// A pipe that fluid reaches fills (frames 101..110), then flows (1..10 over again); one the fluid no longer
	// reaches from its source empties (-1). A straight pipe turns to the side its fluid comes in by.
	private void PipeFrames() {
		for (int i = 0; i < flowe.getPosCount(); i++) {
			int z = flowe.getPosZ(i), y = flowe.getPosY(i), x = flowe.getPosX(i), f = flowe.getFrameMatrix(z, y, x), v = flowe.levelMatrix[z][y][x];
			if (f <= 0) {
				continue;
			}
			int flowIn = flowe.getFlowInMatrix(z, y, x);
			bool reached = f >= 100 && flowIn > -1;
			for (int w = 0; w < flowe.startCount; w++) {
				reached = reached || Mathf.Abs(flowe.getSmallFluidsMatrix(w, z, 3 * y + 1, 3 * x + 1)) >= 100;
			}
			GameObject pipe = flowe.getPipeMatrix(z, y, x);
			if (!reached) {
				flowe.setFrameMatrix(z, y, x, -1);
				pipe.renderer.material.SetTexture("_ketto", null);
				continue;
			}
			int rot = rotHelp[v % 100, flowIn];
			if (f >= 100 && rot >= 0 && rot != flowe.getRotation(z, y, x)) {
				flowe.setRotation(z, y, x, rot, false);
				pipe.transform.rotation = Quaternion.Euler(rot * -90 - 180, 90, 270);
			}
			rot = flowe.getRotation(z, y, x);
			pipe.renderer.material.SetTexture("_ketto", texClass.getTexture(v / 100, v % 100, flowIn < 0 ? rot : flowIn, flowe.getInOut(z, y, x, rot, false), f - 1));
			flowe.setFrameMatrix(z, y, x, f == 10 || f == 110 ? 1 : f + 1);
		}
	}

	// Stars from the time used against deftime<n>: 3 within it, 2 within twice it, else 1. Points: 100 a star and 10 a
	// second left of deftime. Saved when better; the next level opens, and after an age's last level the next age.
	private void Won() {
		win = true;
		int used = (int)playTime;
		stars = used <= deftime ? 3 : used <= 2 * deftime ? 2 : 1;
		points = stars * 100 + System.Math.Max(0, deftime - used) * 10;
		if (PlayerPrefs.GetInt("stars" + level) < stars) {
			PlayerPrefs.SetInt("stars" + level, stars);
		}
		if (!PlayerPrefs.HasKey("points" + level) || PlayerPrefs.GetInt("points" + level) < points) {
			PlayerPrefs.SetInt("points" + level, points);
		}
		if (!PlayerPrefs.HasKey("time" + level) || PlayerPrefs.GetInt("time" + level) > used) {
			PlayerPrefs.SetInt("time" + level, used);
		}
		if (level < 120 && (!PlayerPrefs.HasKey("stars" + (level + 1)) || PlayerPrefs.GetInt("stars" + (level + 1)) < 0)) {
			PlayerPrefs.SetInt("stars" + (level + 1), 0);
		}
		if (level % 20 == 0 && level < 120 && !PlayerPrefs.HasKey("lock" + levelmenuscript.Ages[level / 20])) {
			PlayerPrefs.SetInt("lock" + levelmenuscript.Ages[level / 20], 0);
		}
		endSo.audio.Play();
	}

	private void OnGUI() {
		GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(Screen.width / 640.0f, Screen.height / 960.0f, 1));
		int t = (int)playTime;
		GUI.DrawTexture(new Rect(5, 15, 128, 64), timeGui, ScaleMode.ScaleToFit, true);
		Number(smallNums, ((level - 1) / 20 + 1) + "-" + ((level - 1) % 20 + 1), 95, 15, 25, 32);
		Number(smallNums, "" + best_time, 80, 45, 20, 32);
		Number(bigNums, t / 60 + ":" + (t % 60 < 10 ? "0" : "") + t % 60, 225, 15, 50, 64);
		if (GUI.Button(new Rect(520, -16, 128, 128), null, btnSkins.customStyles[0]) && !win) {
			isPaused = !isPaused;
		}
		string again = levelmenuscript.AgeScenes[(level - 1) / 20];
		if (isPaused) {
			GUI.DrawTexture(new Rect(0, 0, 1024, 1024), blackBg, ScaleMode.ScaleToFit, true);
			if (GUI.Button(new Rect(110, 480, 128, 128), null, btnSkins.customStyles[1])) {
				Leave(again);
			} else if (GUI.Button(new Rect(270, 480, 128, 128), null, btnSkins.customStyles[2])) {
				Leave("levelmenu");
			} else if (GUI.Button(new Rect(430, 480, 128, 128), null, btnSkins.customStyles[3])) {
				isPaused = false;
			}
		}
		if (win) {
			GUI.DrawTexture(new Rect(0, -276, 1024, 1024), blackBg, ScaleMode.ScaleToFit, true);
			GUI.DrawTexture(new Rect(72, 230, 512, 512), btnSkins.customStyles[8].normal.background, ScaleMode.ScaleToFit, true);
			GUI.DrawTexture(new Rect(192, 330, 256, 128), btnSkins.customStyles[25 + stars].normal.background, ScaleMode.ScaleToFit, true);
			Number(big2Nums, "" + points, 255, 485, 30, 64);
			string next = level < 120 ? levelmenuscript.AgeScenes[level / 20] : "";
			if (GUI.Button(new Rect(120, 578, 128, 128), null, btnSkins.customStyles[4])) {
				Leave(again);
			} else if (GUI.Button(new Rect(260, 578, 128, 128), null, btnSkins.customStyles[6])) {
				Leave("levelmenu");
			} else if (GUI.Button(new Rect(410, 578, 128, 128), null, btnSkins.customStyles[5])) {
				if (next != "") {
					levelmenuscript.LevelToLoad = level + 1;
				}
				Leave(next != "" ? next : "levelmenu");
			}
		}
		if (Application.isLoadingLevel) {
			GUI.DrawTexture(new Rect(192, 416, 256, 128), loading, ScaleMode.ScaleToFit);
		}
	}

	// Digits, ':' and '-' of the given number set, left to right.
	private void Number(Texture2D[] set, string s, float x, float y, float step, float size) {
		for (int i = 0; i < s.Length; i++) {
			GUI.DrawTexture(new Rect(x + i * step, y, size, size), set[s[i] == ':' ? 10 : s[i] == '-' ? 11 : s[i] - '0'], ScaleMode.ScaleToFit, true);
		}
	}

	private void Leave(string scene) {
		PlayerPrefs.SetInt("sumtime", PlayerPrefs.GetInt("sumtime") + (int)playTime);
		Application.LoadLevel(scene);
	}

	[System.Runtime.InteropServices.DllImport ("__Internal", EntryPoint="_reportScore")]
	public static extern void _reportScore(int score, int board);
}
