/*
 * Draws and runs the main menu with Unity's immediate-mode GUI on a 640×960 virtual canvas. The
 * about and ocsi flags, which OnGUI reads each frame, switch it between three views: the main
 * buttons, an about/credits panel and a scrolling achievements list. Start runs first: it seeds
 * missing PlayerPrefs progress keys from the level text resources and restores the sound and music
 * settings. It also creates the persistent music object once per application run, picks the
 * background, and fills ocsik from stored stars, tap and time totals. FixedUpdate turns mouse or
 * single-touch drags into the eltoly offset and its decaying inertia, which OnGUI uses to place
 * the list rows.
 */
using UnityEngine;
 
public class mainmenuscript : MonoBehaviour
{
	public bool sound;
	public bool music;
	public bool about;
	public bool ocsi;
	public bool reset;
	public Texture2D bg;
	public Texture2D credits;
	public Texture2D restart;
	public Texture2D logo;
	public static GameObject musicGO;
	public static bool texsLoaded;
	public static bool alwaysMusic;
	public GUISkin btnSkins;
	public GUISkin challengeSkins; 
	/// <summary>
	/// Achievement flags; Start sets indices 2 to 15 and list row k reads index k + 2, so entries
	/// 0, 1 and 16 are not read here.
	/// </summary>
	private bool [] ocsik = new bool[17];
	/// <summary>
	/// Vertical scroll offset of the achievements list, changed by FixedUpdate and reset to 0
	/// whenever the list opens; more negative values move the rows up.
	/// </summary>
	private int eltoly;
	private bool scrolling;
	public bool ScrollChecked;
	/// <summary>
	/// Last per-step drag delta, already scaled; after release FixedUpdate keeps applying it as
	/// inertia. Being static, it survives reloads of this scene.
	/// </summary>
	private static Vector2 posi; 
	private static Vector2 lastposi; 
	private static Vector2 savedposi;
	
	void OnGUI()
    {
    		
		// Scales the fixed 640×960 layout to the real screen; on a 320×480 screen both factors are
		// 0.5, so a Rect at (64, 310) lands at (32, 155).
		GUI.matrix = Matrix4x4.TRS (new Vector3(0,0,0), Quaternion.identity, new Vector3 (Screen.width / 640.0f, Screen.height / 960.0f, 1));
		
        GUI.DrawTexture(new Rect(0, 0, 640, 960), bg) ;  
        
		// Logo
		if (!ocsi) GUI.DrawTexture(new Rect(64, 50, 512, 256), logo);
		
		// Only one view draws per frame: the about panel first, then the achievements list,
		// otherwise the main buttons.
		if(about)
		{
			// Vissza
			if (GUI.Button(new Rect(0, 832, 128, 128), new GUIContent(""), btnSkins.customStyles[4]))
			{
				about = false;
				reset = false;
			}
			// Either dialog button clears reset, which returns the panel to the credits image.
			if(reset == true)
			{
				// A progress és a hangsebesség visszaállítása előtt kérdés.
				GUI.DrawTexture(new Rect(64, 224, 512, 512), restart) ;  
				if (GUI.Button(new Rect(160, 492, 128, 128), new GUIContent(""), btnSkins.customStyles[33]))
				{
					reset = false;
				}
				if (GUI.Button(new Rect(335, 492, 128, 128), new GUIContent(""), btnSkins.customStyles[34]))
				{
					reset = false;
				}
			}
			else
			{
				// Kapcsolat
 				GUI.DrawTexture(new Rect(64, 224, 512, 512), credits);  
			}
		}
		
		// challengek
		else if(ocsi)
		{
			// Counts the completed achievements drawn, for the total shown under the list.
			int i = 0;
			// The group clips rows to the top 815 canvas pixels so scrolled rows do not overlap
			// the bottom bar.
			GUI.BeginGroup(new Rect(0, 0, 640, 815));
			
			// Rows are 120 pixels apart and shifted by eltoly; row k uses title style 2 + k and
			// flag ocsik[k + 2], so the 14 rows cover flags 2 to 15. With eltoly at -240, row 2's
			// title sits at y 40.
			for(int k = 0; k < 14; k++)
			{
				GUI.DrawTexture(new Rect(-182, -50 + k*120 + eltoly, 1024, 256), challengeSkins.customStyles[0].normal.background);
				GUI.DrawTexture(new Rect(64, 40 + k*120 + eltoly, 512, 64), challengeSkins.customStyles[2 + k].normal.background);
				
				if (ocsik[k + 2] == true)
				{
					GUI.DrawTexture(new Rect(468, 40 + k*120 + eltoly, 128, 64), challengeSkins.customStyles[1].normal.background);
					i++;
				}
			}	
			GUI.EndGroup();
			
			// maszk
			GUI.DrawTexture(new Rect(-192, 780, 1024, 64), challengeSkins.customStyles[16].normal.background);
			
			
			// sizedif is 10, so every x below subtracts 64; the ones digit lands at x 446 and a
			// tens digit, when i is 10 or more, at x 416.
			int sizedif = 10;
			// Digits map to btnSkins styles 14 to 23 by adding 14; for i = 12 the ones digit 2
			// uses style 16 and the tens digit 1 uses style 15.
			if(i >= 10)
			{
				GUI.DrawTexture(new Rect(510 - (sizedif == 60 ? 32 : 64), 860, 64, 64), btnSkins.customStyles[int.Parse(i.ToString()[1].ToString()) % 10 + 14].normal.background);
				GUI.DrawTexture(new Rect(480 - (sizedif == 60 ? 32 : 64), 860, 64, 64), btnSkins.customStyles[int.Parse(i.ToString()[0].ToString()) % 10 + 14].normal.background);
			}
			else
			{
				GUI.DrawTexture(new Rect(510 - (sizedif == 60 ? 32 : 64), 860, 64, 64), btnSkins.customStyles[int.Parse(i.ToString()[0].ToString()) % 10 + 14].normal.background);
			}
			// Fixed trailing images at x 476, 506 and 536; styles 15 and 18 are the same images
			// the digit lookup uses for 1 and 4.
			GUI.DrawTexture(new Rect(540 - (sizedif == 60 ? 32 : 64), 860, 64, 64), btnSkins.customStyles[37].normal.background);
			GUI.DrawTexture(new Rect(570 - (sizedif == 60 ? 32 : 64), 860, 64, 64), btnSkins.customStyles[15].normal.background);
			GUI.DrawTexture(new Rect(600 - (sizedif == 60 ? 32 : 64), 860, 64, 64), btnSkins.customStyles[18].normal.background);
			
			// Vissza
			if (GUI.Button(new Rect(0, 832, 128, 128), new GUIContent(""), btnSkins.customStyles[4]))
			{
				ocsi = false;
			}
			
		}
        else
        {
        	// Normál főmenü
        	if (GUI.Button(new Rect(64, 310, 512, 130), new GUIContent(""), btnSkins.customStyles[0]))
			{
				// LoadLevel replaces the scene; the music object survives because Start marked it
				// DontDestroyOnLoad.
				Application.LoadLevel ("levelmenu");
			}   
			if (GUI.Button(new Rect(0, 460, 600, 120), new GUIContent(""), btnSkins.customStyles[41]))
			{
				Application.LoadLevel ("challengemenu");
			}
			if (GUI.Button(new Rect(0, 620, 600, 120), new GUIContent(""), btnSkins.customStyles[42]))
			{
				// Opening the list always starts it scrolled to the top.
				ocsi = true;
				eltoly = 0;
			}
			
			// Ranglista
			if (GUI.Button(new Rect(476, 796, 128, 128), new GUIContent(""), btnSkins.customStyles[40]))
			{
				// Game Center calls go to native __Internal entry points, so they are skipped
				// inside the editor.
				if (!Application.isEditor){
					_showLeaderboard();
				}
			}
			
			if(GUI.Button(new Rect(15, 805, 128, 128), new GUIContent(""), btnSkins.customStyles[1]))
			{
				about = true;
			}
			//sound
			if(GUI.Button(new Rect(155, 805, 128, 128), new GUIContent(""), btnSkins.customStyles[2]))
			{
				// Toggles and saves sound as 1 or 0; the button shows sound0 while on and sound1
				// while off. The texture is written into the shared GUISkin style, so it stays for
				// later frames.
				if(sound == true)
				{
					sound = false;
					PlayerPrefs.SetInt("sound", 0);
					btnSkins.customStyles[2].normal.background = Resources.Load("Menu/sound1") as Texture2D;
				}
				else if(sound == false)
				{
					sound = true;
					PlayerPrefs.SetInt("sound", 1);
					btnSkins.customStyles[2].normal.background = Resources.Load("Menu/sound0") as Texture2D;
				}
			}
			// music
			if(GUI.Button(new Rect(295, 805, 128, 128), new GUIContent(""), btnSkins.customStyles[3]))
			{
				// Same toggle for music, also muting or unmuting the persistent music object so
				// the change is heard at once.
				if(music == true)
				{
					music = false;
					PlayerPrefs.SetInt("music", 0);
					musicGO.audio.mute = true;
					btnSkins.customStyles[3].normal.background = Resources.Load("Menu/music1") as Texture2D;
				}
				else if(music == false)
				{
					music = true;
					PlayerPrefs.SetInt("music", 1);
					musicGO.audio.mute = false;
					btnSkins.customStyles[3].normal.background = Resources.Load("Menu/music0") as Texture2D;
				}
			}
        }		
			
    }	
	/// <summary>
	/// Runs once before the first OnGUI; OnGUI and getAchieves rely on the PlayerPrefs keys it
	/// creates and the flags it sets.
	/// </summary>
	void Start()
	{		
		TouchScreenKeyboard.autorotateToPortrait = false;
		TouchScreenKeyboard.autorotateToPortraitUpsideDown = false;
		TouchScreenKeyboard.autorotateToLandscapeRight = false;
		TouchScreenKeyboard.autorotateToLandscapeLeft = false;
		
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		useGUILayout = false;
		if (! Application.isEditor){
			_authenticateLocalPlayer();
		}
		about = false;
		ocsi = false;
		reset = false;

		// adatok, ha meghivjuk a szintet				
		for (int i = 1; i < 121; i++)
		{

			// For levels 1 to 120, a level missing any of its stars, points or time keys gets
			// defaults only for the missing ones: stars 0 for level 1 and -1 for the rest, points
			// -1, time from its level file. A level with all three keys only has a points value
			// below -1 raised to 0.
			if(PlayerPrefs.HasKey("stars" + i) == false || PlayerPrefs.HasKey("points" + i) == false || PlayerPrefs.HasKey("time" + i) == false )
			{
				
				if(i == 1)
				{
					if(PlayerPrefs.HasKey("stars" + i) == false)PlayerPrefs.SetInt("stars" + 1, 0);
				}
				else
				{
					if(PlayerPrefs.HasKey("stars" + i) == false)PlayerPrefs.SetInt("stars" + i, -1);
				}

				// The resource text is split on newlines; its first line, minus the first
				// character, must parse as an integer or int.Parse throws and the rest of Start is
				// skipped.
				string []lvlelements = Resources.Load("Levels/level" + i).ToString().Split("\n"[0]);
				
				if(PlayerPrefs.HasKey("time" + i) == false)PlayerPrefs.SetInt("time" + i, int.Parse(lvlelements[0].Substring(1,lvlelements[0].Length-1)));
				
				// deftime is rewritten whenever this branch runs, unlike time, which keeps any
				// stored value.
				PlayerPrefs.SetInt("deftime" + i, int.Parse(lvlelements[0].Substring(1,lvlelements[0].Length-1)));
				
				if(PlayerPrefs.HasKey("points" + i) == false)PlayerPrefs.SetInt("points" + i, -1);
			}
			else if(PlayerPrefs.GetInt("points" + i) < -1)PlayerPrefs.SetInt("points" + i, 0);	
				
			
		}
		// adatok, ha meghivjuk a szintet Pack1
				
		if(PlayerPrefs.HasKey ("Pack1") == true)
		{
			// Pack1 levels 1 to 20 are seeded only when a Pack1 key exists; every Start rewrites
			// deftimePack1, and stars default to 0 for all 20 levels, unlike the main levels.
			for (int i = 1; i < 21; i++)
			{
					
				
					if(i == 1)
					{
						if(PlayerPrefs.HasKey("starsPack1" + i) == false)PlayerPrefs.SetInt("starsPack1" + 1, 0);
					}
					else
					{
						if(PlayerPrefs.HasKey("starsPack1" + i) == false)PlayerPrefs.SetInt("starsPack1" + i, 0);
					}
					

					string []lvlelements2 = Resources.Load("Levels/levelpack1/level" + i).ToString().Split("\n"[0]);
					
					if(PlayerPrefs.HasKey("timePack1" + i) == false)PlayerPrefs.SetInt("timePack1" + i, int.Parse(lvlelements2[0].Substring(1,lvlelements2[0].Length-1)));
					
					PlayerPrefs.SetInt("deftimePack1" + i, int.Parse(lvlelements2[0].Substring(1,lvlelements2[0].Length-1)));
					
					if(PlayerPrefs.HasKey("pointsPack1" + i) == false)PlayerPrefs.SetInt("pointsPack1" + i, -1);
			}
		}
		
		// Each lock key is created as 0 once the last level of the previous twenty has positive
		// stars, e.g. lockAntic_Age after stars20 > 0; lockRock_Age is created unconditionally.
		// Existing values are not overwritten.
		if(PlayerPrefs.HasKey("lockRock_Age") == false)PlayerPrefs.SetInt("lockRock_Age",0);
		if(PlayerPrefs.GetInt("stars20") > 0) if(PlayerPrefs.HasKey("lockAntic_Age") == false)PlayerPrefs.SetInt("lockAntic_Age",0);
		if(PlayerPrefs.GetInt("stars40") > 0) if(PlayerPrefs.HasKey("lockMedieval_Age") == false)PlayerPrefs.SetInt("lockMedieval_Age",0);
		if(PlayerPrefs.GetInt("stars60") > 0) if(PlayerPrefs.HasKey("lockWestern_Age") == false)PlayerPrefs.SetInt("lockWestern_Age",0);
		if(PlayerPrefs.GetInt("stars80") > 0) if(PlayerPrefs.HasKey("lockMaffia_Age") == false)PlayerPrefs.SetInt("lockMaffia_Age",0);
		if(PlayerPrefs.GetInt("stars100") > 0) if(PlayerPrefs.HasKey("lockOil_Age") == false)PlayerPrefs.SetInt("lockOil_Age",0);
		if(PlayerPrefs.GetInt("stars120") > 0) if(PlayerPrefs.HasKey("lockComing") == false)PlayerPrefs.SetInt("lockComing",0);
		
		if(PlayerPrefs.HasKey("sumtap") == false)PlayerPrefs.SetInt("sumtap",0);
		if(PlayerPrefs.HasKey("sumtime") == false)PlayerPrefs.SetInt("sumtime",0);
		
		if(PlayerPrefs.HasKey("pointsC1") == false)PlayerPrefs.SetInt("pointsC1",0);
		if(PlayerPrefs.HasKey("pointsC21") == false)PlayerPrefs.SetInt("pointsC21",0);
		if(PlayerPrefs.HasKey("pointsC41") == false)PlayerPrefs.SetInt("pointsC41",0);
			
		// Zene
		if(alwaysMusic == false)
		{
			// alwaysMusic is static, so only the first Start of the application run builds the
			// music object; later menu loads reuse musicGO.
			alwaysMusic = true;
			musicGO = new GameObject();
			musicGO.name  = "Music";
			musicGO.AddComponent("AudioSource");
			musicGO.audio.loop = true;
			musicGO.audio.playOnAwake = true;
			musicGO.audio.clip = Resources.Load("Music/Menu") as AudioClip;
			
			// Keeps the music object, and so the music, alive across scene loads.
			DontDestroyOnLoad(musicGO);
		}
		

		// Hang/Zene állapota
		if(PlayerPrefs.HasKey("sound"))
		{
			// Any stored value other than 1 means off.
			sound = PlayerPrefs.GetInt("sound") == 1 ? true : false;
			
			if(sound == true)
			{
				btnSkins.customStyles[2].normal.background = Resources.Load("Menu/sound0") as Texture2D;
			}
			else
			{
				btnSkins.customStyles[2].normal.background = Resources.Load("Menu/sound1") as Texture2D;
			}
		}
		else
		{
			// With no saved setting, sound defaults to on and that default is saved.
			PlayerPrefs.SetInt("sound", 1);
			
			sound = true;
			
			if(sound == true)
			{
				btnSkins.customStyles[2].normal.background = Resources.Load("Menu/sound0") as Texture2D;
			}
		}
		
		if(PlayerPrefs.HasKey("music"))
		{
			music = PlayerPrefs.GetInt("music") == 1 ? true : false;
			
			// Applies the saved setting to the shared music object, which may have been created on
			// an earlier load.
			musicGO.audio.mute = !music;
			
			if(music == true)
			{
				btnSkins.customStyles[3].normal.background = Resources.Load("Menu/music0") as Texture2D;
			}
			else
			{
				btnSkins.customStyles[3].normal.background = Resources.Load("Menu/music1") as Texture2D;
			}
		}
		else
		{
			// Defaults music to on and saves it; mute is left as it is.
			PlayerPrefs.SetInt("music", 1);
			
			music = true;
			
			if(music == true)
			{
				btnSkins.customStyles[3].normal.background = Resources.Load("Menu/music0") as Texture2D;
			}
		}
		
		// Háttér a kalandból való továbbhaladással
		
		if(PlayerPrefs.GetInt("stars120") > 0)
		{
			// Picks the background of the furthest world reached: stars120 > 0 first, then the
			// first of levels 101, 81, 61, 41, 21 and 1 whose stars value is 0 or more. Unreached
			// levels hold -1, so with level 41 at 0 and level 61 at -1 the result is bg_w3.
			bg = Resources.Load("Menu/bg_w_coming") as Texture2D;
		}
		else if(PlayerPrefs.GetInt("stars101") >= 0)
		{
			bg = Resources.Load("Menu/bg_w6") as Texture2D;
		}
		else if(PlayerPrefs.GetInt("stars81") >= 0)
		{
			bg = Resources.Load("Menu/bg_w5") as Texture2D;
		}
		else if(PlayerPrefs.GetInt("stars61") >= 0)
		{
			bg = Resources.Load("Menu/bg_w4") as Texture2D;
		}
		else if(PlayerPrefs.GetInt("stars41") >= 0)
		{
			bg = Resources.Load("Menu/bg_w3") as Texture2D;
		}
		else if(PlayerPrefs.GetInt("stars21") >= 0)
		{
			bg = Resources.Load("Menu/bg_w2") as Texture2D;
		}
		else if(PlayerPrefs.GetInt("stars1") >= 0)
		{
			bg = Resources.Load("Menu/bg_w1") as Texture2D;
		}

		// jutalmak és acm kiosztása
		if(getAchieves("stars",1) == 60)
		{
			// Flags 10 to 15 mark worlds 1 to 6 whose positive star values sum to exactly 60.
			ocsik[10] = true;
		}
		if(getAchieves("stars",2) == 60)
		{
			ocsik[11] = true;
		}
		if(getAchieves("stars",3) == 60)
		{
			ocsik[12] = true;
		}
		if(getAchieves("stars",4) == 60)
		{
			ocsik[13] = true;
		}
		if(getAchieves("stars",5) == 60)
		{
			ocsik[14] = true;
		}
		if(getAchieves("stars",6) == 60)
		{
			ocsik[15] = true;
		}
		
		if(PlayerPrefs.GetInt("sumtap") > 100)
		{
			// Tap totals above 100, 500, 1000, 5000 and 10000 set flags 5 to 9; thresholds are
			// strict, so exactly 100 taps sets none.
			ocsik[5] = true;
		}
		if(PlayerPrefs.GetInt("sumtap") > 500)
		{
			ocsik[6] = true;
		}
		if(PlayerPrefs.GetInt("sumtap") > 1000)
		{
			ocsik[7] = true;
		}
		if(PlayerPrefs.GetInt("sumtap") > 5000)
		{
			ocsik[8] = true;
		}
		if(PlayerPrefs.GetInt("sumtap") > 10000)
		{
			ocsik[9] = true;
		}		
		
		if(PlayerPrefs.GetInt("sumtime") > 3600)
		{
			// sumtime above 3600, 7200 and 18000 sets flags 2 to 4.
			ocsik[2] = true;
		}
		if(PlayerPrefs.GetInt("sumtime") > 7200)
		{
			ocsik[3] = true;
		}
		if(PlayerPrefs.GetInt("sumtime") > 18000)
		{
			ocsik[4] = true;
		}
		
	}
	
	// mozgatás
	void FixedUpdate()
    {
        // Scrolling runs in fixed steps and only while the list is open; a single touch also
        // reports as mouse button 0 on touch devices.
        if(ocsi == true)
        {
			// "Érintések" számolása
			if(Input.touchCount <= 1 && Input.GetMouseButton(0))
			{
		        // On the first step of a drag lastposi is reset, so an old position does not cause
		        // a jump.
		        if(scrolling == false)
				{
					lastposi = Input.mousePosition;
				}
				scrolling = true;
				
		
				// Converts the screen delta to units of a 480-high screen; mouse y grows upward,
				// so dragging up lowers eltoly and moves rows up. On a 960-pixel screen a 40-pixel
				// upward drag gives 40 / 2 = 20, so eltoly drops by 20.
				eltoly -= (int)((Input.mousePosition.y - lastposi.y)/(Screen.height/480f));
				posi = new Vector2(0,(Input.mousePosition.y - lastposi.y)/(Screen.height/480f));

				// Ha az első vagy az utolsó sor, nem ugrál tovább, hanem megmarad pozicióban.
				if(eltoly >= 20)
					eltoly = 20;
				// While dragging, eltoly stays within -910 to 20, wider than the release range
				// below, so a released list snaps back inside -890 to 0.
				if(eltoly <= -910)
					eltoly = -910;
				
				lastposi = Input.mousePosition;
			}
			// Lendület után inercia szabályozása.
			else if(!Input.GetMouseButton(0))
			{
				// After release the last delta keeps moving the list and shrinks by 4 per step;
				// released with posi.y at 10, eltoly drops by 10 then 6 and stops once posi.y is
				// 2, 16 in total.
				if(scrolling == true || posi.y > 4f || posi.y < -4f)
				{
					eltoly -= (int)posi.y;
					
					if(eltoly >= 0)
						eltoly = 0;
					if(eltoly <= -890)
						eltoly = -890;
					
					if(posi.y > 0)
						posi.y -= 4;
					else if(posi.y < 0)
						posi.y += 4;
					scrolling = false;	
				}
			}
		}
	}
	
	// Eredmények
	public int getAchieves(string mit, int world)
	{
		int db = 0;
		// Only mit "stars" with world 1 to 6 is handled; anything else returns 0. World w sums the
		// positive stars of levels 20w − 19 to 20w, so the -1 of an unreached level adds nothing;
		// world 2 covers levels 21 to 40.
		if(mit == "stars")
		{
			if(world == 1)
			{
				for(int i = 1; i <= 20; i++)
				{
					if(PlayerPrefs.GetInt("stars" + i) > 0)
					{
						db += PlayerPrefs.GetInt("stars" + i);
					}
				}
				return db;
			}
			else if(world == 2)
			{
				for(int i = 21; i <= 40; i++)
				{
					if(PlayerPrefs.GetInt("stars" + i) > 0)
					{
						db += PlayerPrefs.GetInt("stars" + i);
					}
				}
				return db;
			}
			else if(world == 3)
			{
				for(int i = 41; i <= 60; i++)
				{
					if(PlayerPrefs.GetInt("stars" + i) > 0)
					{
						db += PlayerPrefs.GetInt("stars" + i);
					}
				}
				return db;
			}
			else if(world == 4)
			{
				for(int i = 61; i <= 80; i++)
				{
					if(PlayerPrefs.GetInt("stars" + i) > 0)
					{
						db += PlayerPrefs.GetInt("stars" + i);
					}
				}
				return db;
			}
			else if(world == 5)
			{
				for(int i = 81; i <= 100; i++)
				{
					if(PlayerPrefs.GetInt("stars" + i) > 0)
					{
						db += PlayerPrefs.GetInt("stars" + i);
					}
				}
				return db;
			}
			else if(world == 6)
			{
				for(int i = 101; i <= 120; i++)
				{
					if(PlayerPrefs.GetInt("stars" + i) > 0)
					{
						db += PlayerPrefs.GetInt("stars" + i);
					}
				}
				return db;
			}
		}
		return 0;
	}
	
	// iOS Game Center

        [System.Runtime.InteropServices.DllImport ("__Internal", EntryPoint="_showLeaderboard")]
        private static extern void _showLeaderboard();
        /// <summary>
        /// Both functions are native entry points resolved from the app binary through __Internal;
        /// callers skip them in the editor.
        /// </summary>
        [System.Runtime.InteropServices.DllImport ("__Internal", EntryPoint="_authenticateLocalPlayer")]
        private static extern void _authenticateLocalPlayer();
}
