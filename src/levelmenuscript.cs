using UnityEngine;

// The adventure's level menu (scene "levelmenu"), in the manner of challengemenuscript and with its skins: swipe
// between the ages, an open age (PlayerPrefs lock<Age>) shows its 20 levels, an open level (stars<n> >= 0) loads
// the age's game scene; back goes to the ages, then to the main menu.
public class levelmenuscript : MonoBehaviour {
	public static int LevelToLoad = 1;
	public static string AgeToLoad = "";
	public static string[] Ages = {"Rock_Age", "Antic_Age", "Medieval_Age", "Western_Age", "Maffia_Age", "Oil_Age"};
	public static string[] AgeScenes = {"Piperoll2p", "Piperoll2a", "Piperoll2me", "Piperoll2w", "Piperoll2ma", "Piperoll2o"};
	public Texture2D bg;
	public Texture2D loading;
	public GUISkin btnSkins;
	public int eltolx;
	private bool touched;
	private int startx;
	private float savex;

	void Start () {
		useGUILayout = false;
		bg = Resources.Load("Menu/bg_w1") as Texture2D;
		eltolx = -480 * System.Math.Max(0, System.Array.IndexOf(Ages, AgeToLoad));
	}

	void OnGUI () {
		GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(Screen.width / 640.0f, Screen.height / 960.0f, 1));
		GUI.DrawTexture(new Rect(0, 0, 640, 960), bg, ScaleMode.StretchToFill);
		int age = System.Array.IndexOf(Ages, AgeToLoad);
		if (age < 0) {
			for (int k = 0; k < Ages.Length; k++) {
				bool open = PlayerPrefs.HasKey("lock" + Ages[k]);
				if (GUI.Button(new Rect(64 + 480 * k + eltolx, 96, 512, 512), null, btnSkins.customStyles[43 + k % 3]) && eltolx == -480 * k && open) {
					AgeToLoad = Ages[k];
				}
				if (!open) {
					GUI.DrawTexture(new Rect(256 + 480 * k + eltolx, 224, 128, 256), btnSkins.customStyles[8].normal.background, ScaleMode.StretchToFill);
				}
			}
			if (GUI.Button(new Rect(0, 832, 128, 128), null, btnSkins.customStyles[4])) {
				Application.LoadLevel("mainmenu");
			}
		} else {
			for (int pos = 1; pos <= 20; pos++) {
				int n = 20 * age + pos, stars = PlayerPrefs.HasKey("stars" + n) ? PlayerPrefs.GetInt("stars" + n) : -1;
				Rect r = new Rect((pos - 1) % 5 * 128, (pos - 1) / 5 * 200, 128, 256);
				if (stars < 0) {
					GUI.Button(r, null, btnSkins.customStyles[8]);
					continue;
				}
				if (GUI.Button(r, null, btnSkins.customStyles[9 + age])) {
					LevelToLoad = n;
					Application.LoadLevel(AgeScenes[age]);
				}
				GUI.DrawTexture(new Rect(r.x + 26 + (pos >= 10 ? 12 : 0), r.y + 64, 64, 64), btnSkins.customStyles[pos % 10 + 14].normal.background, ScaleMode.StretchToFill);
				if (pos >= 10) {
					GUI.DrawTexture(new Rect(r.x + 9, r.y + 64, 64, 64), btnSkins.customStyles[pos / 10 + 14].normal.background, ScaleMode.StretchToFill);
				}
				GUI.DrawTexture(new Rect(r.x - 7, r.y + 128, 128, 64), btnSkins.customStyles[stars + 25].normal.background, ScaleMode.StretchToFill);
			}
			if (GUI.Button(new Rect(0, 832, 128, 128), null, btnSkins.customStyles[4])) {
				eltolx = -480 * age;
				AgeToLoad = "";
			}
		}
		if (Application.isLoadingLevel) {
			GUI.DrawTexture(new Rect(192, 360, 256, 128), loading, ScaleMode.StretchToFill);
		}
	}

	// A drag moves the ages; let go, they glide to the nearest age.
	void FixedUpdate () {
		if (AgeToLoad != "") {
			return;
		}
		if (Input.GetMouseButton(0)) {
			if (!touched) {
				savex = Input.mousePosition.x;
				startx = eltolx;
			}
			touched = true;
			eltolx = startx - (int)(savex - Input.mousePosition.x);
		} else {
			touched = false;
			int target = -480 * System.Math.Max(0, System.Math.Min(Ages.Length - 1, (int)Mathf.Round(-eltolx / 480f)));
			eltolx = Mathf.Abs(target - eltolx) <= 48 ? target : eltolx + (target > eltolx ? 48 : -48);
		}
	}
}
