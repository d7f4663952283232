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
	}

	private TextureHandler Textures(string age) {
		GameObject t = GameObject.Find("Textures");
		if (age == "Antic_Age") {
			return t.GetComponent<TextureHandler2>();
		} else if (age == "Medieval_Age") {
			return t.GetComponent<TextureHandler3>();
		} else if (age == "Western_Age") {
			return t.GetComponent<TextureHandler4>();
		} else if (age == "Maffia_Age") {
			return t.GetComponent<TextureHandler5>();
		}
		return t.GetComponent<TextureHandler1>();
	}

	// The camera was dragged by (dx, dy) screen pixels; on an axis not at its border the far layers follow at half pace.
	public void Scroll(float dx, float dy, int borderX, int borderY) {
		float unit = 32 * (Screen.height / 480);
		foreach (Transform l in layers) {
			l.position = new Vector3(l.position.x - (borderX == 0 ? dx / unit / 2 : 0), l.position.y - (borderY == 0 ? dy / unit / 2 : 0), l.position.z);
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

	// One frame of the scenery's animations.
	public void AnimPlay() {
		foreach (GameObject a in Game2Script.anims) {
			if (a != null) {
				a.GetComponent<AnimScript>().ChangeFrame(false);
			}
		}
	}
}
