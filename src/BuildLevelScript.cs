using UnityEngine;
using System.Collections.Generic;

public class BuildLevelScript : MonoBehaviour {
	public GameObject[] caveanims = new GameObject[5];
	public Texture2D[] cavetex = new Texture2D[10];
	public int[] caveanimsidle = new int[5];
	public GameObject birdSo;
	private FlowEngine flowe;
	private List<Transform> layers = new List<Transform>();	// far scenery that follows a drag at half pace

	// 1, 2, 3: the challenges' engines (their collision scripts come with their colPrefab); else the adventure's
	public void SetTheScripts(int n) {
		if (n == 1) {
			flowe = GetComponent<FlowEngineC1>();
		} else if (n == 2) {
			flowe = GetComponent<FlowEngineC2>();
		} else if (n == 3) {
			flowe = GetComponent<FlowEngineC3>();
		} else {
			flowe = GetComponent<FlowEngine>();
		}
	}

	// Resources folder+"level"+level: "t<seconds>", "<width> <height>", the rows of layer 0, optionally "-" and the
	// rows of layer 1; a cell is "." or "<fluid*100+type>,<rotation>,<hint>". Cell (x, y) stands at (x - 6, 7.3 - y).
	public void BuildLevel(string folder, int level, string age) {
		string[] lines = Resources.Load(folder + "level" + level).ToString().Split('\n');
		GetComponent<Game2Script>().best_time = int.Parse(lines[0].Trim().Substring(1));
		string[] size = lines[1].Trim().Split(' ');
		int w = int.Parse(size[0]);
		int h = int.Parse(size[1]);
		Game2Script.scroll_world_width = w;
		Game2Script.scroll_world_height = h;
		TextureHandler tex = Textures(age);
		tex.LoadPipes(age);
		int n = 0;
		for (int z = 0; z < 2; z++) {
			if (z == 1 && (lines.Length <= 2 + h || lines[2 + h].Trim() != "-")) {
				break;
			}
			for (int y = 0; y < h; y++) {
				string[] cells = lines[2 + z * (h + 1) + y].Trim().Split(' ');
				for (int x = 0; x < w; x++) {
					if (cells[x] == ".") {
						continue;
					}
					string[] c = cells[x].Split(',');
					int value = int.Parse(c[0]);
					int rot = int.Parse(c[1]);
					flowe.levelMatrix[z][y][x] = value;
					flowe.setRotation(z, y, x, rot, true);
					flowe.setHintRotation(z, y, x, int.Parse(c[2]));
					if (value % 100 == 6) {
						flowe.setEndPipes(z, y, x, value / 100);
					}
					flowe.setPosX(n, x);
					flowe.setPosY(n, y);
					flowe.setPosZ(n, z);
					n++;
					GameObject pipe = GameObject.CreatePrimitive(PrimitiveType.Cube);
					pipe.name = "x" + x + "y" + y;
					pipe.transform.position = new Vector3(x - 6, 7.3f - y, -z);
					pipe.transform.rotation = Quaternion.Euler(rot * -90 - 180, 90, 270);
					pipe.renderer.material.SetTexture("_harom", tex.getPipeTexture(value % 100, rot, flowe.getInOut(z, y, x, rot, true), 1, false));
					flowe.setPipeMatrix(z, y, x, pipe);
				}
			}
		}
		flowe.setPosCount(n);
		BuildScenery(age);
	}

	private List<AnimScript> sceneAnims = new List<AnimScript>();	// every anim: the tappable ones ("a<n>" in Game2Script.anims) and the rest
	private List<int> replay = new List<int>(), replayWait = new List<int>();
	private List<runLight> lights = new List<runLight>();
	private List<Vector3> layerPlace = new List<Vector3>();	// where each far layer was built, and the camera then
	private Vector3 camPlace;

	// The age's scenery from Resources "Scenery/<age>" (README "Scenery"): one object a line, "<kind> x y z w h ...".
	private void BuildScenery(string age) {
		Game2Script.anims = new GameObject[10];
		camPlace = transform.position;
		birdSo.audio.mute = PlayerPrefs.GetInt("sound") == 0;
		TextAsset data = Resources.Load("Scenery/" + age) as TextAsset;
		if (data == null) {
			return;
		}
		int a = 0, c = 0;
		foreach (string line in data.text.Split('\n')) {
			string[] f = line.Trim().Split(' ');
			if (f[0] == "cavetex") {
				for (int i = 0; i < cavetex.Length; i++) {
					cavetex[i] = Resources.Load(f[1] + i) as Texture2D;
				}
			}
			if (f.Length < 6) {
				continue;
			}
			GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
			go.name = f[0];
			go.transform.position = new Vector3(F(f[1]), F(f[2]), F(f[3]));
			go.transform.localScale = new Vector3(F(f[4]), F(f[5]), 1);
			if (f[0] != "anim" || f[6] != "a") {
				Destroy(go.collider);	// only the "a<n>" anims are tapped
			}
			if (f[0] == "bg") {
				go.renderer.material.mainTexture = Resources.Load(f[6]) as Texture2D;
				layers.Add(go.transform);
				layerPlace.Add(go.transform.position);
			} else if (f[0] == "cave") {
				caveanims[c++] = go;
			} else if (f[0] == "lamp") {
				go.AddComponent<lampScript>().Start_Init();
			} else if (f[0] == "taxi") {
				go.AddComponent<TaxiScript>().Start_Init(F(f[6]), int.Parse(f[7]), int.Parse(f[8]));
			} else if (f[0] == "light") {
				runLight l = go.AddComponent<runLight>();
				int type = int.Parse(f[6]);
				go.name = "light" + type;
				go.renderer.material.mainTexture = Resources.Load(f[9] + (type == 3 || type == 4 ? "0" : "")) as Texture2D;
				if (type == 3) {
					l.flame = Frames(f[9], 6);
				} else if (type == 4) {
					l.bird = Frames(f[9], 5);
				}
				if (type == 6) {	// the note's puff, out of sight: only its clones show
					l.puffPref = GameObject.CreatePrimitive(PrimitiveType.Cube);
					l.puffPref.name = "puff";
					l.puffPref.transform.position = new Vector3(0, 1000, 0);
					Destroy(l.puffPref.collider);
				}
				l.Start_Init(type);
				l.setPivot(new Vector3(F(f[7]), F(f[8]), go.transform.position.z));
				lights.Add(l);
			} else if (f[0] == "anim") {
				go.name = (f[6] == "a") ? "a" + a : f[6];
				AnimScript s = go.AddComponent<AnimScript>();
				s.Start_Init(int.Parse(f[8]), int.Parse(f[13]), int.Parse(f[9]), int.Parse(f[14]), f[10] == "1", go.transform.position, f[7]);
				s.AddPosition(go.transform.position);
				s.LoadIdle(f[12], f[11] == "1");
				if (int.Parse(f[13]) > 0) {
					s.LoadAction(f[15], f[11] == "1");
				}
				go.renderer.material.mainTexture = s.idle[0];
				if (f[6] == "a") {
					Game2Script.anims[a++] = go;
				}
				sceneAnims.Add(s);
				replay.Add(int.Parse(f[16]));
				replayWait.Add(int.Parse(f[16]));
			}
		}
	}

	private static float F(string s) {
		return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
	}

	private static Texture2D[] Frames(string path, int count) {
		Texture2D[] t = new Texture2D[count];
		for (int i = 0; i < count; i++) {
			t[i] = Resources.Load(path + i) as Texture2D;
		}
		return t;
	}

	public TextureHandler Textures(string age) {
		GameObject t = GameObject.Find("Textures");
		if (age == "Antic_Age") {
			return t.GetComponent<TextureHandler2>();
		} else if (age == "Medieval_Age") {
			return t.GetComponent<TextureHandler3>();
		} else if (age == "Western_Age") {
			return t.GetComponent<TextureHandler4>();
		} else if (age == "Maffia_Age") {
			return t.GetComponent<TextureHandler5>();
		} else if (age == "Oil_Age") {
			return t.GetComponent<TextureHandler6>();
		}
		return t.GetComponent<TextureHandler1>();
	}

	// The callers move the camera first (a drag; a jump to a leak with 1000s): the far layers keep half its way from where
	// they were built, so they follow a drag at half pace and stay put at a border.
	public void Scroll(float dx, float dy, int borderX, int borderY) {
		for (int i = 0; i < layers.Count; i++) {
			layers[i].position = layerPlace[i] + (transform.position - camPlace) * 0.5f;
		}
	}

	// After a drag the cave animations show only inside the camera's frame of cells, as the pipes do.
	public void CheckTouch() {
		Rect f = GetComponent<Game2Script>().ScrollerFrame;
		foreach (GameObject c in caveanims) {
			if (c != null) {
				float x = c.transform.position.x + 6;
				float y = 7.3f - c.transform.position.y;
				c.renderer.enabled = x >= f.x - 1 && x <= f.x - 1 + f.width && y >= f.y - 1 && y <= f.y - 1 + f.height;
			}
		}
	}

	// One frame of the scenery's animations; an anim with a replay wait starts its idle again after that many frames.
	public void AnimPlay() {
		for (int i = 0; i < sceneAnims.Count; i++) {
			sceneAnims[i].ChangeFrame(false);
			if (replay[i] > 0 && --replayWait[i] <= 0) {
				sceneAnims[i].ChangeState(0, 0);
				replayWait[i] = replay[i];
			}
		}
		foreach (runLight l in lights) {
			l.FoxUpdate();
		}
	}
}
