/*
 * Runs one challenge level of a pipe-rotation puzzle. Start builds the level through
 * BuildLevelScript and FlowEngineC1, caches each pipe's material and loads the digit and hint
 * textures. FixedUpdate drives the win-screen drip animation, finger scrolling and tap-to-rotate,
 * then each tick runs the flow engine and PipeGraphicUpdate. PipeGraphicUpdate decides the win,
 * saves the scores and sets endSaved, which OnGUI needs before it enables the win-screen buttons.
 * The countdown gui_time2 and the elapsed counter gui_time are static, so every instance of this
 * class shares them.
 */
using UnityEngine;
using System;

public class Game2ScriptC1 : Game2Script {
	
	/// <summary>
	/// Builds the level, scrolls the background, checks touches and plays the cave and other
	/// animations.
	/// </summary>
	private BuildLevelScript builder;
	/// <summary>
	/// Flow engine on the same GameObject; it owns the level, rotation, frame, fluid and outline
	/// matrices that this class reads and writes.
	/// </summary>
	private FlowEngineC1 flowe;
	private TextureHandler1 texClass1;
	private TextureHandler2 texClass2;
	private TextureHandler3 texClass3;
	private TextureHandler4 texClass4;
	private TextureHandler5 texClass5;
	/// <summary>
	/// Texture source chosen by age in Start; assigning TextureHandler1..5 here compiles only
	/// because each derives from TextureHandler.
	/// </summary>
	private TextureHandler texClass;
	/// <summary>
	/// Pixels the hint buttons have slid up from y=1000; it rises 6 per OnGUI call while below 130,
	/// so it stops at 132 (0, 6, …, 126, 132).
	/// </summary>
	private int hintOffset = 0;
	private bool showHint = false;
	/// <summary>
	/// Set when the hint panel is closed with its X button, so the pause menu still offers the hint
	/// button.
	/// </summary>
	private bool hintX = false;
	/// <summary>
	/// Whether hint overlays are currently applied; DoShowHint reads it to set or clear them.
	/// </summary>
	private bool hint = false;
	/// <summary>
	/// Vertical offset of the win-screen drip; it falls to 315, pauses there, then passes 350 and
	/// restarts from 0.
	/// </summary>
	private float eltoily;
	/// <summary>
	/// Delay counter for the drip; the drip moves and is drawn above the banner mask only while it
	/// is negative.
	/// </summary>
	private int slowil;
	/// <summary>
	/// Drip shrink amount: the drawn size is 32 - dropel, so it grows from 16 px to 32 px as this
	/// counts down to 0.
	/// </summary>
	private int dropel = 16;
	/// <summary>
	/// Squash counter at the landing point; it is subtracted from the drip height and counts up to
	/// 16.
	/// </summary>
	private int becsap;
	/// <summary>
	/// Fixed ticks after the win before the drip starts and the banner button reacts.
	/// </summary>
	private int bannerLater = 30;
	/// <summary>
	/// Divisor for the drip's accelerating step; raised one per tick up to 6.
	/// </summary>
	private int pl = 4;
	/// <summary>
	/// Counts down each playing tick; cave animation frames advance when it drops below 0.
	/// </summary>
	private int caveslow = 2;
	/// <summary>
	/// Set once the win has been handled and the scores saved; the win-screen buttons work only
	/// after that.
	/// </summary>
	private bool endSaved;
	private static float start_time;
	private static float gui_time;
	private static float gui_time2;

	void OnGUI () 
	{
		// Scales every GUI rect from a 640x960 layout to the real screen, so all coordinates below
		// are in that layout.
		GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3((float)Screen.width / 640, (float)Screen.height / 960, 1));
		GUI.DrawTexture(new Rect(5, 15, 128, 64), timeGui, ScaleMode.ScaleToFit, true);
		if(!Application.isLoadingLevel){
			// Kept from the previous frame while a scene is loading, so the label does not change
			// during the load.
			thislevel = challengemenuscript.LevelToLoad;
		}
		// Draws a level label built as "2", dash, number; for example thislevel 13 gives 13 % 20 =
		// 13, so "2-13"; 20 gives "2-20"; 7 gives "2-7".
		GUI.DrawTexture(new Rect(120, 15, 32, 32), smallNums[11], ScaleMode.ScaleToFit, true);
		if(thislevel % 20 >= 10) {
			GUI.DrawTexture(new Rect(95, 15, 32, 32), smallNums[2], ScaleMode.ScaleToFit, true);
			GUI.DrawTexture(new Rect(145, 15, 32, 32), smallNums[1], ScaleMode.ScaleToFit, true);	
			GUI.DrawTexture(new Rect(170, 15, 32, 32), smallNums[thislevel % 20 % 10], ScaleMode.ScaleToFit, true);
		} else if(thislevel % 20 == 0) {
			GUI.DrawTexture(new Rect(95, 15, 32, 32), smallNums[2], ScaleMode.ScaleToFit, true);
			GUI.DrawTexture(new Rect(145, 15, 32, 32), smallNums[2], ScaleMode.ScaleToFit, true);
			GUI.DrawTexture(new Rect(170, 15, 32, 32), smallNums[0], ScaleMode.ScaleToFit, true);
		} else {
			GUI.DrawTexture(new Rect(95, 15, 32, 32), smallNums[2], ScaleMode.ScaleToFit, true);
			GUI.DrawTexture(new Rect(145, 15, 32, 32), smallNums[thislevel % 20 % 10], ScaleMode.ScaleToFit, true);	
		}
		
		// Draws each decimal digit of best_time, 20 px apart, by parsing the characters of its
		// string form.
		for (int i = 0; i < (best_time+ "").Length; i++) 
		{
			GUI.DrawTexture(new Rect(80 + i * 20, 45, 32, 32), smallNums[Int32.Parse((best_time+ "")[i] + "")], ScaleMode.ScaleToFit, true);
		}
		
		// Once per real second of play, gui_time counts elapsed seconds up and gui_time2 counts
		// the countdown down, clamped at 0.
		if(!isPaused && !win && !tutorial && (Time.time - start_time >= 1)) {
			gui_time++;
			gui_time2--;
			if (gui_time2 < 0) gui_time2 = 0;
			start_time = Time.time;
		}
		
		// At 0 the clock blinks: start_time still moves on every second, so 00:00 shows only in
		// the first half second of each; it always shows when won or paused.
		if((gui_time2 == 0 && (Time.time - start_time) >= 0 && (Time.time - start_time) <= 0.5) || gui_time2 > 0 || win || isPaused)
		{
			// Formats gui_time2 as mm:ss; 65 gives minutes 1 (digits 0,1), colon bigNums[10], then
			// "0" and 5, so 01:05; 75 takes the else branch and gives 01:15.
			if((int)Mathf.Round(gui_time2 % 60) < 10)
			{
				GUI.DrawTexture(new Rect(225, 15, 64, 64), bigNums[(int)(gui_time2 / 60) / 10], ScaleMode.ScaleToFit, true);
				GUI.DrawTexture(new Rect(275, 15, 64, 64), bigNums[(int)(gui_time2 / 60) % 10], ScaleMode.ScaleToFit, true);
				GUI.DrawTexture(new Rect(325, 15, 64, 64), bigNums[10], ScaleMode.ScaleToFit, true);
				GUI.DrawTexture(new Rect(375, 15, 64, 64), bigNums[0], ScaleMode.ScaleToFit, true);
				GUI.DrawTexture(new Rect(425, 15, 64, 64), bigNums[(int)(gui_time2 % 60) % 10], ScaleMode.ScaleToFit, true);
			} else {
				GUI.DrawTexture(new Rect(225, 15, 64, 64), bigNums[(int)(gui_time2 / 60) / 10], ScaleMode.ScaleToFit, true);
				GUI.DrawTexture(new Rect(275, 15, 64, 64), bigNums[(int)(gui_time2 / 60) % 10], ScaleMode.ScaleToFit, true);
				GUI.DrawTexture(new Rect(325, 15, 64, 64), bigNums[10], ScaleMode.ScaleToFit, true);
				GUI.DrawTexture(new Rect(375, 15, 64, 64), bigNums[(int)((gui_time2 % 60) / 10)], ScaleMode.ScaleToFit, true);
				GUI.DrawTexture(new Rect(425, 15, 64, 64), bigNums[(int)((gui_time2 % 60) % 10)], ScaleMode.ScaleToFit, true);
			}
		}
		
		// Pause toggle; ignored after a win so the win screen cannot be paused.
		if(GUI.Button(new Rect(520, -16, 128, 128), null, btnSkins.customStyles[0])){
			if(!win){isPaused = !isPaused;}
		}
		
		if(!win && !isPaused) {
			
			// The hint panel is drawn while shown or while it is still sliding back down to offset
			// 0.
			if((showHint) || (!(showHint) && hintOffset > 0)){
				if(showHint && hintOffset < 130){
					hintOffset += 6;
				}
				
				if(!(showHint) && hintOffset > 0){
					hintOffset -= 6;
				}
				
				// Toggles the hint overlays on or off and reapplies them to every pipe.
				if(GUI.Button(new Rect(514, 1000 - hintOffset, 128, 64), null, hintGui.customStyles[0])){
					hint = !hint;
					DoShowHint();
					
				}
				
				// The X button hides the panel and records hintX so the pause menu can bring the
				// hint back.
				if(GUI.Button(new Rect(450, 1000 - hintOffset, 64, 64), null, hintGui.customStyles[1])){
						showHint = false;
						hintX = true;
				}
			}
		}
			
		if(isPaused) {
			// Dims the whole screen behind the pause menu.
			GUI.DrawTexture(new Rect(0, 0, 640 * 1.6f, 640 * 1.6f), blackBg, ScaleMode.ScaleToFit, true);
			
			if(showHint || hintX) {
				// Reopens the hint panel and toggles the overlays from inside the pause menu.
				if(GUI.Button(new Rect(272, 640, 128, 64), null, hintGui.customStyles[0])){
					hintX = false;
					showHint = true;
					hint = !hint;
					DoShowHint();
					
				}
			}
			
			// Restart: first adds this attempt's elapsed seconds to the running "sumtime" total,
			// then reloads the scene for the current age.
			if(GUI.Button(new Rect(110, 480, 128, 128), null, btnSkins.customStyles[1])){
				if(PlayerPrefs.HasKey("sumtime")) {
					PlayerPrefs.SetInt("sumtime", (int)(PlayerPrefs.GetInt("sumtime") + gui_time));
				} else {
					PlayerPrefs.SetInt("sumtime", (int)gui_time);
				}
				// The scene is picked by the age string; an age not listed here loads nothing.
				if(challengemenuscript.AgeToLoad == "Rock_Age") {
					Application.LoadLevel("Piperoll2pC1");
				} else if(challengemenuscript.AgeToLoad == "Antic_Age") {
					Application.LoadLevel("Piperoll2aC2");
				} else if(challengemenuscript.AgeToLoad == "Medieval_Age") {
					Application.LoadLevel("Piperoll2meC3");
				} else if(challengemenuscript.AgeToLoad == "Western_Age") {
					Application.LoadLevel("Piperoll2w");
				} else if(challengemenuscript.AgeToLoad == "Maffia_Age") {
					Application.LoadLevel("Piperoll2ma");
				}
			} else if(GUI.Button(new Rect(270, 480, 128, 128), null, btnSkins.customStyles[2])){
				if(PlayerPrefs.HasKey("sumtime")) {
					PlayerPrefs.SetInt("sumtime", (int)(PlayerPrefs.GetInt("sumtime") + gui_time));
				} else {
					PlayerPrefs.SetInt("sumtime", (int)gui_time);
				}
				Application.LoadLevel("challengemenu");
			} else if(GUI.Button(new Rect(430, 480, 128, 128), null, btnSkins.customStyles[3])){
				isPaused = !isPaused;
			}
			if(Application.isLoadingLevel) {
				GUI.DrawTexture(new Rect(192, 416, 256, 128), loading, ScaleMode.ScaleToFit);
			}
		}
		
		if(win){
			if(!Application.isLoadingLevel){
				// Win screen; while a level is loading only the loading image is drawn.
				GUI.DrawTexture(new Rect(0, 0 - 276, 640 * 1.6f, 640 * 1.6f), blackBg, ScaleMode.ScaleToFit, true);
				// points > 0 picks the success panel (style 8), otherwise the failure panel (style
				// 9), which sits 40 px lower.
				if(points > 0){
					GUI.DrawTexture(new Rect(72, 230, 512, 512), btnSkins.customStyles[8].normal.background, ScaleMode.ScaleToFit, true);
				} else {
					GUI.DrawTexture(new Rect(72, 270, 512, 512), btnSkins.customStyles[9].normal.background, ScaleMode.ScaleToFit, true);
				}
				// Replay the same level; works only after PipeGraphicUpdate has saved the score.
				if(endSaved && GUI.Button(new Rect(120, 578, 128, 128), null, btnSkins.customStyles[4])){
					if(PlayerPrefs.HasKey("sumtime")) {
						PlayerPrefs.SetInt("sumtime", (int)(PlayerPrefs.GetInt("sumtime") + gui_time));
					} else {
						PlayerPrefs.SetInt("sumtime", (int)gui_time);
					}
					if(challengemenuscript.AgeToLoad == "Rock_Age") {
						Application.LoadLevel("Piperoll2pC1");
					} else if(challengemenuscript.AgeToLoad == "Antic_Age") {
						Application.LoadLevel("Piperoll2aC2");
					} else if(challengemenuscript.AgeToLoad == "Medieval_Age") {
						Application.LoadLevel("Piperoll2meC3");
					} else if(challengemenuscript.AgeToLoad == "Western_Age") {
						Application.LoadLevel("Piperoll2w");
					} else if(challengemenuscript.AgeToLoad == "Maffia_Age") {
						Application.LoadLevel("Piperoll2ma");
					}
				} 
				
				if(endSaved && GUI.Button(new Rect(260, 578, 128, 128), null, btnSkins.customStyles[6])){
					if(PlayerPrefs.HasKey("sumtime")) {
						PlayerPrefs.SetInt("sumtime", (int)(PlayerPrefs.GetInt("sumtime") + gui_time));
					} else {
						PlayerPrefs.SetInt("sumtime", (int)gui_time);
					}
					Application.LoadLevel("challengemenu");
				} 
				
				// The next-level button appears only if the next level already has a saved key or
				// this run scored.
				if(PlayerPrefs.HasKey("pointsC" + (challengemenuscript.LevelToLoad + 1)) || points > 0){
					if(endSaved && GUI.Button(new Rect(410, 578, 128, 128), null, btnSkins.customStyles[5])){
						if(PlayerPrefs.HasKey("sumtime")) {
							PlayerPrefs.SetInt("sumtime", (int)(PlayerPrefs.GetInt("sumtime") + gui_time));
						} else {
							PlayerPrefs.SetInt("sumtime", (int)gui_time);
						}
						// Levels that are multiples of 20 end a set, so the button returns to the
						// menu; for example 19 moves on to 20, but 20 goes to the menu.
						if(challengemenuscript.LevelToLoad % 20 == 0){
							Application.LoadLevel("challengemenu");
						} else {
							challengemenuscript.LevelToLoad++;
							if(challengemenuscript.AgeToLoad == "Rock_Age") {
								Application.LoadLevel("Piperoll2pC1");
							} else if(challengemenuscript.AgeToLoad == "Antic_Age") {
								Application.LoadLevel("Piperoll2aC2");
							} else if(challengemenuscript.AgeToLoad == "Medieval_Age") {
								Application.LoadLevel("Piperoll2meC3");
							} else if(challengemenuscript.AgeToLoad == "Western_Age") {
								Application.LoadLevel("Piperoll2w");
							} else if(challengemenuscript.AgeToLoad == "Maffia_Age") {
								Application.LoadLevel("Piperoll2ma");
							}
						}
					} 
				} 
				
				// Same "2-N" level label as the HUD, drawn in large digits and moved 66 px down on
				// the failure panel.
				GUI.DrawTexture(new Rect(260, 420 + (points>0?0:66), 64, 64), big2Nums[11], ScaleMode.ScaleToFit, true);
				
				if(challengemenuscript.LevelToLoad % 20 >= 10) {
					GUI.DrawTexture(new Rect(230, 420 + (points>0?0:66), 64, 64), big2Nums[2], ScaleMode.ScaleToFit, true);
					GUI.DrawTexture(new Rect(290, 420 + (points>0?0:66), 64, 64), big2Nums[1], ScaleMode.ScaleToFit, true);	
					GUI.DrawTexture(new Rect(320, 420 + (points>0?0:66), 64, 64), big2Nums[challengemenuscript.LevelToLoad % 20 % 10], ScaleMode.ScaleToFit, true);
				} else if(challengemenuscript.LevelToLoad % 20 == 0) {
					GUI.DrawTexture(new Rect(230, 420 + (points>0?0:66), 64, 64), big2Nums[2], ScaleMode.ScaleToFit, true);
					GUI.DrawTexture(new Rect(290, 420 + (points>0?0:66), 64, 64), big2Nums[2], ScaleMode.ScaleToFit, true);
					GUI.DrawTexture(new Rect(320, 420 + (points>0?0:66), 64, 64), big2Nums[0], ScaleMode.ScaleToFit, true);
				} else {
					GUI.DrawTexture(new Rect(230, 420 + (points>0?0:66), 64, 64), big2Nums[2], ScaleMode.ScaleToFit, true);
					GUI.DrawTexture(new Rect(290, 420 + (points>0?0:66), 64, 64), big2Nums[challengemenuscript.LevelToLoad % 20 % 10], ScaleMode.ScaleToFit, true);	
				}

				// Counts the shown score up by a tenth of points per call, or 10 when points is
				// below 10; for example 1250 climbs 125 per call and is reached after 10 calls.
				if(pointsC < points){ pointsC += (points/10 != 0) ? points / 10 : 10; }
				else { pointsC = points; }
				
				// The score digits are drawn only for a scoring run; each character of pointsC is
				// parsed into a digit index.
				if(points > 0) {
					for (int i = 0; i < (pointsC + ""). Length; i++) 
					{
						GUI.DrawTexture(new Rect(255 + i * 30, 485, 64, 64), big2Nums[Int32.Parse((pointsC + "")[i] + "")], ScaleMode.ScaleToFit, true);
					}
				}

				// An invisible full-width button over the banner opens a store page, but only once
				// bannerLater has reached 0.
				if(GUI.Button(new Rect(-192, 703 ,1024, 256), null, new GUIStyle()) && bannerLater <= 0) {
					Application.OpenURL("http://itunes.apple.com/us/app/piperoll-oil/id505093409");
				}
				
				// While the drip is moving it is drawn once under the banner mask and once over
				// it; the rect shrinks by dropel and loses becsap pixels in height.
				if(slowil < 0){
					GUI.DrawTexture(new Rect(426 + dropel/2 + 90, 120 + 0 + eltoily + (dropel / 2) + 670, 32 - dropel, (32 - dropel) - becsap), btnSkins.customStyles[11].normal.background, ScaleMode.ScaleToFit, true);
				}
				GUI.DrawTexture(new Rect(-192, 896, 1024, 64), bannermask, ScaleMode.ScaleToFit, true);
				GUI.DrawTexture(new Rect(426 + dropel/2 + 90, 120 + 0 + eltoily + (dropel / 2) + 670, 32 - dropel, (32 - dropel) - becsap), btnSkins.customStyles[11].normal.background, ScaleMode.ScaleToFit, true);
			} else {
				GUI.DrawTexture(new Rect(192, 416, 256, 128), loading, ScaleMode.ScaleToFit);
			}
		}
		
	}
	
	void Start () {
		// Turns off the GUI layout pass; OnGUI uses only fixed rects.
		useGUILayout = false;
		trulyWin = false;
		builder = GetComponent<BuildLevelScript>();
		flowe = GetComponent<FlowEngineC1>();
		
		// Start_Init0 must run before BuildLevel and Start_Init after it; the matrices read below
		// exist only after that order.
		flowe.Start_Init0();
		
		// An age string not listed here leaves texClass null, and PipeGraphicUpdate would then
		// fail when it asks for textures.
		if (challengemenuscript.AgeToLoad == "Rock_Age") {
			texClass = GameObject.Find ("Textures").GetComponent<TextureHandler1>();
		} else if (challengemenuscript.AgeToLoad == "Antic_Age") {
			texClass = GameObject.Find ("Textures").GetComponent<TextureHandler2>();
		} else if (challengemenuscript.AgeToLoad == "Medieval_Age") {
			texClass = GameObject.Find ("Textures").GetComponent<TextureHandler3>();
		} else if (challengemenuscript.AgeToLoad == "Western_Age") {
			texClass = GameObject.Find ("Textures").GetComponent<TextureHandler4>();
		} else if (challengemenuscript.AgeToLoad == "Maffia_Age") {
			texClass = GameObject.Find ("Textures").GetComponent<TextureHandler5>();
		}
		
		// The camera is on this same GameObject; scrolling moves this transform.
		mcamera = this.gameObject;
		
		// Initial visible cell window: x 0, y 0, 12 wide, 16 tall.
		ScrollerFrame = new Rect(0, 0, 12, 16);
		
		sumTap = 0;
		builder.SetTheScripts(1);
		// Loads the level layout from the "Challenge1/" resources for the chosen level and age.
		builder.BuildLevel("Challenge1/", challengemenuscript.LevelToLoad, challengemenuscript.AgeToLoad);
		
		// The countdown starts from whatever best_time holds after BuildLevel, and the starting
		// score is 25 per second, so 90 seconds gives 2250 points.
		gui_time2 = best_time;
		points = (int)gui_time2 * 25; 
		
		// best_time is then reused to hold the saved best score for this level, which the HUD
		// shows.
		best_time = 0;
		
		if(PlayerPrefs.HasKey("pointsC" + (challengemenuscript.LevelToLoad))) { 
			best_time = PlayerPrefs.GetInt("pointsC" + (challengemenuscript.LevelToLoad));
		}

		flowe.Start_Init();
		
		// Caches each pipe's material per layer, row and column; cells without a pipe object keep
		// a null entry.
		pipeMatrixMaterial = new Material[2][][];
		pipeMatrixMaterial[0] = new Material[world_height][];
		pipeMatrixMaterial[1] = new Material[world_height][];
		for(int a = 0; a < world_height; a++) {
			pipeMatrixMaterial[0][a] = new Material[world_width];
			pipeMatrixMaterial[1][a] = new Material[world_width];
		}
		
		for(int a = 0; a < world_height; a++) {
			for(int b = 0; b < world_width; b++) {
				if (flowe.getPipeMatrix(0, a, b) != null) {
					pipeMatrixMaterial[0][a][b] = flowe.getPipeMatrix(0, a, b).renderer.material;
				}
				if (flowe.getPipeMatrix(1, a, b) != null) {
					pipeMatrixMaterial[1][a][b] = flowe.getPipeMatrix(1, a, b).renderer.material;
				}
			}
		}
		
		// Digit textures load only once while numsLoaded is unset: indices 0-9 are digits, 10 is
		// the colon and 11 the dash.
		if(!numsLoaded) {
			for(int a = 0; a < 10; a++) {
				smallNums[a] = Resources.Load("GUI/gui_num_small" + a) as Texture2D;
				bigNums[a] = Resources.Load("GUI/gui_num_big" + a) as Texture2D;
				big2Nums[a] = Resources.Load("Menu/num" + a) as Texture2D;
				small2Nums[a] = Resources.Load("GUI/numsmall" + a) as Texture2D;
			}
			smallNums[10] = Resources.Load("GUI/gui_num_small_doubledot") as Texture2D;
			smallNums[11] = Resources.Load("GUI/gui_num_small_dash") as Texture2D;
			bigNums[10] = Resources.Load("GUI/gui_num_big_doubledot") as Texture2D;
			small2Nums[10] = Resources.Load("GUI/numsmall_doubledot") as Texture2D;
			big2Nums[10] = Resources.Load("GUI/num_doubledot") as Texture2D;
			big2Nums[11] = Resources.Load("GUI/num_dash") as Texture2D;
			numsLoaded = true;
		}
		
		start_time = Time.time;
		gui_time = 0;
		
		// A width of 0 falls back to 34; the +2 and +1 widen the scroll limits used in
		// FixedUpdate.
		if (scroll_world_width == 0) {
			scroll_world_width = 34;
		}		
		scroll_world_width = scroll_world_width + 2;
		scroll_world_height++;
		
		win = false;
		
		// Sound is muted when the "sound" pref is 0, which is also what GetInt returns when the
		// key is missing.
		closedSo.audio.mute = PlayerPrefs.GetInt("sound") == 0 ? true : false;
		endSo.audio.mute = PlayerPrefs.GetInt("sound") == 0 ? true : false;
		rollSo.audio.mute = PlayerPrefs.GetInt("sound") == 0 ? true : false;
		GameObject.Find("kisvaros").audio.mute = PlayerPrefs.GetInt("sound") == 0 ? true : false;
		
		hintGui = Resources.Load("Hint/hintGUI") as GUISkin;
		hintText = Resources.Load("Hint/hinttext") as Texture2D;
		
		// Fills hint overlays 1..15; DoShowHint never uses index 0.
		for(int a = 1; a < 16; a++){
			hintek[a] = Resources.Load("Hint/water/water" + a) as Texture2D;
		}
		
		bannermask = Resources.Load("GUI/banner2") as Texture2D;
	}
	
	/// <summary>
	/// Static flag; true makes the next MaskAll redo the masks after a rotation, then FixedUpdate
	/// clears it.
	/// </summary>
	private static bool updateRotated = true;
	/// <summary>
	/// Throttle for loading-frame animation; PipeGraphicUpdate advances those frames only when it
	/// reaches 0 and then resets it to 2.
	/// </summary>
	private static int idleslow = 3;
	
	void FixedUpdate () {
		
		// Win-screen drip: wait bannerLater ticks, then with slowil 0 the else branch sets slowil
		// to -1 and the fall begins.
		if(win && bannerLater > 0){
			bannerLater--;
		} else if (win) {
			// The fall accelerates by (eltoily+1)/pl; from 0 with pl 4 the first step is 0.25, and
			// the value snaps to 315 when the next step would pass it.
			if(slowil < 0 && eltoily != 315){
				if(eltoily + (eltoily + 1) / pl > 315 && becsap != 16){
					eltoily = 315;
				} else {
					eltoily += (eltoily+1)/pl;
				}


				if(becsap == 16){becsap = 0;}

				if(pl < 6){
					pl++;
				}

				if(dropel > 0){
					dropel--;
				}
				
				// Past 350 the drip resets and slowil 0 gives one idle tick before the next fall.
				if(eltoily > 350){
					eltoily = 0;
					slowil = 0;
					pl = 4;
					dropel = 16;
				}
			} else {
				// While at 315 becsap squashes up to 16, then eltoily becomes 316 so the fall
				// resumes; with pl 6 the next step (317/6) goes past 350 and resets it.
				if(eltoily != 315){
					slowil--;
				} else {
					becsap++;
					if(becsap == 16){
						eltoily = 316;
					}
				}
			}
		}
		
		// This updates the PipeGraphics, the ScreenScrolling and the GraphicsEngine
		if(!isPaused && !win && !tutorial) {
			
			
			// First we check if you move the screen with the finger
			if (Input.GetMouseButton(0)) {
				// On the first touch frame, records the finger position and the camera position so
				// the release can tell a tap from a drag.
				if (!scrolling){posi = Input.mousePosition; savedposi = mcamera.transform.position; lastposi = Input.mousePosition;}
				scrolling = true;
				// Moves the camera against the finger; pixels are divided by 32*(height/480), so
				// on a 960 px tall screen 64 px equals one world unit.
				mcamera.transform.position = new Vector3(mcamera.transform.position.x - ((Input.mousePosition.x - posi.x) / (32 * (Screen.height / 480f))), mcamera.transform.position.y - ((Input.mousePosition.y - posi.y) / (32 * (Screen.height / 480f))), mcamera.transform.position.z);
				int borderX = 0;
				int borderY = 0;

				// Clamps x to [-3.5, scroll_world_width - 11.5]; with width 36 the right edge is
				// 24.5. borderX (1 left, 2 right) tells builder.Scroll which edge was hit.
				if(mcamera.transform.position.x <= -3.5f) {
					mcamera.transform.position = new Vector3(-3.5f, mcamera.transform.position.y, mcamera.transform.position.z);
					borderX = 1;
				} else if(mcamera.transform.position.x >= -3.5f + scroll_world_width - 8) {
					mcamera.transform.position = new Vector3(-3.5f + scroll_world_width - 8, mcamera.transform.position.y, mcamera.transform.position.z);
					borderX = 2;
				}
				
				// Clamps y between 6 - scroll_world_height and 2; borderY 1 is the top and 2 the
				// bottom.
				if(mcamera.transform.position.y >= 2) {
					mcamera.transform.position = new Vector3(mcamera.transform.position.x, 2, mcamera.transform.position.z);
					borderY = 1;
				} else if(mcamera.transform.position.y <= -9 - scroll_world_height + 15) {
					mcamera.transform.position = new Vector3(mcamera.transform.position.x, -9 - scroll_world_height + 15, mcamera.transform.position.z);
					borderY = 2;
				}
			
				builder.Scroll(Input.mousePosition.x - lastposi.x, Input.mousePosition.y - lastposi.y, borderX, borderY);
			
				posi = Input.mousePosition;
				// Visible cell window derived from the camera: x = floor(camX + 2.5), y =
				// |floor(camY)| - 1. ScrollChecked makes PipeGraphicUpdate redo culling for it.
				ScrollerFrame = new Rect(Mathf.Floor(mcamera.transform.position.x + 2.5f), MyAbs(Mathf.Floor(mcamera.transform.position.y)) - 1, 12, 16);
				ScrollChecked = true;
				builder.CheckTouch();
				lastposi = Input.mousePosition;
				
				
			} else if(!Input.GetMouseButton(0) && scrolling) {
				scrolling = false;
				ScrollChecked = false;
				
				// If we don't move the world, maybe we want to rotate the pipe?
				if(savedposi.x - 0.3f < mcamera.transform.position.x){
					if(savedposi.x + 0.3f > mcamera.transform.position.x){
						if(savedposi.y - 0.3f < mcamera.transform.position.y){
							if(savedposi.y + 0.3f > mcamera.transform.position.y){
								Ray ray =  mcamera.camera.ScreenPointToRay(Input.mousePosition);
								RaycastHit hit;
								// Taps do nothing once the countdown has reached 0.
								if(gui_time2 > 0) {
									if(Physics.Raycast(ray, out hit, 100)) {
										int x = 0;
										int y = 0;
										string temps = string.Empty;
										// Colliders named with a leading 'a' are animations; the
										// single digit after it indexes anims, so only indices 0-9
										// can be reached.
										if(hit.collider.name[0] == 'a') {
											anims[Int32.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().ChangeState(1, 2);
											string tsn = anims[Int32.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().sName;
											if(tsn == "bird" || tsn == "cbird") {
												builder.birdSo.audio.Play();
											}
											// Birds and policemen switch to a different idle
											// animation after a tap; in the Rock age the bird's
											// animation also stops playing.
											if(tsn == "bird" || tsn == "police") {
												if(challengemenuscript.AgeToLoad == "Rock_Age") {
													anims[Int32.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().LoadIdle(challengemenuscript.AgeToLoad + "/Anims/Bird/bird_i2_f", false);
													anims[Int32.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().play = false;
												} else if (tsn == "bird") {
													anims[Int32.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().LoadIdle(challengemenuscript.AgeToLoad + "/Anims/Bird/bird_i_f", false);
												} else {
													anims[Int32.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().LoadIdle(challengemenuscript.AgeToLoad + "/Anims/Policeman/police_i_f", false);
												}
											}
										} else { 
											// Other names are read as "x<col>y<row>": the 'x' is
											// skipped, digits collect, 'y' closes the column, and
											// the rest is the row; for example "x12y5" gives x 12
											// and y 5.
											for(int i = 0; i < hit.collider.name.Length; i++){
												if(hit.collider.name[i] != 'x' && hit.collider.name[i] != 'y'){
													temps += hit.collider.name[i];
												} else if(hit.collider.name[i] == 'y') {
													x = Int32.Parse(temps);
													temps = string.Empty;
												}
											}
											y = Int32.Parse(temps);
										
											// levelMatrix values hold the pipe type in value % 100
											// and a fluid id in the hundreds. Types 0, 4 and 6,
											// and cells whose type equals the layer-1 type, cannot
											// be rotated.
											if(flowe.levelMatrix[0][y][x] % 100 != 4 && flowe.levelMatrix[0][y][x] % 100 != flowe.levelMatrix[1][y][x] % 100 &&
											  flowe.levelMatrix[0][y][x] % 100 != 0 && flowe.levelMatrix[0][y][x] % 100 != 6) 
											{
												// Rotation steps by one and wraps from 4 back to 0,
												// so it cycles 0-3.
												flowe.setRotation(0, y, x, flowe.getRotation(0, y, x) + 1, false);
												sumTap++;
												if(FlowEngine.rotationMatrix[0][y][x] > 3){
													flowe.setRotation(0, y, x, 0, false);
												}
											
												// Resets flow entry, overlay and frame so the engine
												// recomputes this cell; updateRotated and nullmask
												// force its mask to be rebuilt.
												flowe.setFlowInMatrix(0, y, x, -1);
												flowe.getPipeMatrix(0, y, x).renderer.material.SetTexture("_ketto", null);
											
												// Orientation from rotation r is Euler(-90r - 180,
												// 90, 270); for example r 1 gives -270 on x.
												flowe.getPipeMatrix(0, y, x).transform.rotation = Quaternion.Euler((FlowEngine.rotationMatrix[0][y][x] * -90) - 180, 90, 270);
											
												flowe.getPipeMatrix(0, y, x).renderer.material.SetTexture("_ketto", null);
											
												flowe.setFrameMatrix(0, y, x, -1);
												updateRotated = true;
												flowe.nullmask(0, y, x);
												PlayerPrefs.SetInt("sumtap",PlayerPrefs.GetInt("sumtap") + 1);
												rollSo.audio.Play();
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Cave animations advance every third tick: caveslow goes 2, 1, 0, -1, fires, and is
			// reset to 2; each cave cycles frames 0-8.
			caveslow--;
			// Order matters: masks, then the flow engine, then PipeGraphicUpdate, which reads this
			// tick's engine results. The debug flags skip single stages.
			if(!debug1){flowe.MaskAll(updateRotated);updateRotated = false;}
			if(!debug2){flowe.RunGameEngine();}
			if(!debug3){PipeGraphicUpdate();}
			if(caveslow < 0){
				for(int i = 0; i < 5; i++){
					if(builder.caveanims[i] != null){
						builder.caveanims[i].renderer.material.SetTexture("_egy", builder.cavetex[builder.caveanimsidle[i]]);
						builder.caveanimsidle[i]++;
						if(builder.caveanimsidle[i] == 9){
							builder.caveanimsidle[i] = 0;
						}
					}
				}
				caveslow = 2;
			}
			builder.AnimPlay();
		}
	}
	
	private bool trulyWin = false;
	private static int thislevel;
	private int pointsC = 0;
	
	private bool scrolling = false;
	private static Vector2 posi;
	private static Vector2 lastposi;
	private static Vector2 savedposi;
	
	/// <summary>
	/// Once per tick: culls pipe renderers to the visible window, recolors and animates flowing
	/// segments, keeps closed-system outlines up to date, and decides whether the level is won. win
	/// starts true and any unfinished condition clears it.
	/// </summary>
	private void PipeGraphicUpdate(){
	// The usual procedure for updating the rotation and windows of the root pipes
		idleslow--;
		int rot = 0;
		win = true;
		bool tru = false;
		bool closed = false;
		// Culling runs only on ticks after a scroll; layer 0 uses rows from y to y+1+height, and
		// layer 1 is shifted one row up.
		if(ScrollChecked){
			for(int i = 0; i < flowe.getPosCount(); i++){
				int y = flowe.getPosY(i);
				int x = flowe.getPosX(i);
				if(flowe.levelMatrix[0][y][x] > 0) {
					if(y >= ScrollerFrame.y && y <= ScrollerFrame.y + 1 + ScrollerFrame.height
						&& x >= ScrollerFrame.x - 1 && x <= ScrollerFrame.x - 1 + ScrollerFrame.width) {
						if(!(flowe.getPipeMatrix(0, y, x).renderer.enabled)){
							flowe.getPipeMatrix(0, y, x).renderer.enabled = true;
						}
					} else {
						if(flowe.getPipeMatrix(0, y, x).renderer.enabled){
							flowe.getPipeMatrix(0, y, x).renderer.enabled = false;
						}
					}
				}
				// The pipe object is used as a bool here, which for Unity objects means it exists
				// and has not been destroyed.
				if(flowe.levelMatrix[1][y][x] > 0 && flowe.getPipeMatrix(1, y, x)) {
					if(y >= ScrollerFrame.y - 1 && y <= ScrollerFrame.y - 1 + ScrollerFrame.height
						&& x >= ScrollerFrame.x - 1 && x <= ScrollerFrame.x - 1 + ScrollerFrame.width) {
						if(!(FlowEngine.pipeMatrix[1][y][x].renderer.enabled)){
							FlowEngine.pipeMatrix[1][y][x].renderer.enabled = true;
						}
					} else {
						if(FlowEngine.pipeMatrix[1][y][x].renderer.enabled){
							FlowEngine.pipeMatrix[1][y][x].renderer.enabled = false;
						}
					}
				}
			}
		}
		// After the win is handled, none of the per-pipe work runs again.
		if(!trulyWin) {
			for(int i = 0; i < flowe.getPosCount(); i++){
				int z = flowe.getPosZ(i);
				int y = flowe.getPosY(i);
				int x = flowe.getPosX(i);
			// If the pipe has a closure, then we check if it is truly closed
				if(flowe.levelMatrix[z][y][x] % 100 == 6){
					if(flowe.getFrameMatrix(z, y, x) > 99 || flowe.getFrameMatrix(z, y, x) < 0){
						win = false;
					}
				}
			// If the pipe has a frame index bigger than 0, then we execute this sequence
				if(flowe.getFrameMatrix(z, y, x) > 0) {
				// Looking for samplePipe for this segment
					int r = 0;
					int inClosedSystem = 0;
					bool reached = false;
					// myMat is the hundreds part of the value, so 305 gives 3.
					int myMat = (flowe.levelMatrix[z][y][x] - flowe.levelMatrix[z][y][x] % 100) / 100;
					int set = -2;
				// If the pipe is a samplePipe, we do nothing
					if(flowe.levelMatrix[z][y][x] % 100 != 0){
					// We search every samplePipe
						for(int c = 0; c < flowe.startCount; c++) {
					 		Vector3 start = new Vector3((int)flowe.startPipes[c].x, (int)flowe.startPipes[c].y, (int)flowe.startPipes[c].z);
					 		// The fluid matrices are three times finer than the grid, so (y*3+1,
					 		// x*3+1) is the cell's centre. Values past ±150 carry an id offset by
					 		// 150.
					 		if(MyAbs(flowe.getFluidsMatrix(r, z, y * 3 + 1, x * 3 + 1)) > 150){
					 			if(set != -1 && flowe.getSmallFluidsMatrix(r, z, y * 3 + 1, x * 3 + 1) < 100) {
					 				for(int i2 = 0; i2 < flowe.startCount; i2++) {
					 					if(flowe.getFluidsMatrix(r, z, y*3+1, x*3+1) < -150) {
							 				set = MyAbs(flowe.getFluidsMatrix(r, (int)start.z, (int)start.y*3+1, (int)start.x*3+1)) - 150;
							 				break;
					 					}
					 				}
					 			} else {
					 				if(flowe.getSmallFluidsMatrix(r, z, y*3+1, x*3+1) - 150 == myMat) {
					 					// set -1 marks that this cell already carries its own id,
					 					// which stops later starts from overwriting it.
					 					set = -1;
					 				}
					 			}
					 		}
							r++;
						}
					}
				// If we found it, we rewrite the number of the segment
					if(set >= 0) {
						// Rewrites the hundreds part with the found id and keeps the type; for
						// example 305 with set 2 becomes 205.
						flowe.levelMatrix[z][y][x] = set * 100 + (flowe.levelMatrix[z][y][x] % 100);
					}
				// Otherwise we just continue
					r = 0;
					reached = false;
					// For each start: an ordinary fluid value between 50 and 100 leaves reached
					// false, while a full small-fluid value or a flowing full frame makes it true.
					for(int c = 0; c < flowe.startCount; c++) {
					// If we found one normal fluid pipeline, or one that is already in frame and it is full, we cancel the frame
						if(!reached && flowe.getFluidsMatrix(r, z, y*3+1, x*3+1) < 100 && flowe.getFluidsMatrix(r, z, y*3+1, x*3+1) > 50 &&
							flowe.getFrameMatrix(z, y, x) > 0) 
						{
							reached = false;
						} else if(MyAbs(flowe.getSmallFluidsMatrix(r, z, y*3+1, x*3+1)) >= 100 ||
								(flowe.getFlowInMatrix(z, y, x) > -1 && flowe.getFrameMatrix(z, y, x) >= 100))
						{
							reached = true;
						}
						// Any start whose system is not closed keeps the level unwon.
						if(!flowe.closedSystem[c]) {
							win = false;
						}
						// Only the first closed system that reaches this cell marks it; outline 2
						// means the closed outline is not drawn yet, and closed triggers the sound
						// after the loop.
						if(inClosedSystem == 0 && flowe.closedSystem[c] && flowe.getSmallFluidsMatrix(c, z, y*3+1, x*3+1) > 150) {
							if(flowe.getOutline(z, y, x) < 1) {
								flowe.setOutline(z, y, x, 2);
								closed = true;
							}
							inClosedSystem = 1;
						}
						r++;
					}
					// A cell that no start reaches stops animating and loses its fluid overlay.
					if(!reached && flowe.getFrameMatrix(z, y, x) > -1) { 
						flowe.setFrameMatrix(z, y, x, -1);
						if(pipeMatrixMaterial[z][y][x].GetTexture("_ketto") != null) {
							pipeMatrixMaterial[z][y][x].SetTexture("_ketto", null);
						}
					}
				// If the frame is -1(No frame), and we still have the closed system outline, we just remove it 
				   if(flowe.getFrameMatrix(z, y, x) == -1 && flowe.getOutline(z, y, x) != 0) {
						flowe.getPipeMatrix(z, y, x).renderer.material.SetTexture("_harom", texClass.getPipeTexture(flowe.levelMatrix[z][y][x] % 100, 
																							flowe.getRotation(z, y, x),
																							flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), true),
																							1,
																							false));
							flowe.setOutline(z, y, x, 0);
			  		}
				// If it is inside the frame, we update the pipe texture
					
					if(y >= ScrollerFrame.y - 1 && y <= ScrollerFrame.y - 1 + ScrollerFrame.height
						&& x >= ScrollerFrame.x - 1 && x <= ScrollerFrame.x - 1 + ScrollerFrame.width && flowe.getFrameMatrix(z, y, x) >= 0) {
				  			pipeMatrixMaterial[z][y][x].SetTexture("_ketto", 
				  					texClass.getTexture((flowe.levelMatrix[z][y][x] - flowe.levelMatrix[z][y][x] % 100) / 100, 
	                           		                  flowe.levelMatrix[z][y][x] % 100, 
	                           		                  flowe.getFlowInMatrix(z, y, x) < 0 ? flowe.getRotation(z, y, x) : flowe.getFlowInMatrix(z, y, x), 
		                              		          flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), false),
		                                 		       (flowe.getFrameMatrix(z, y, x) - 1)));
		    // If the pipe is part of a closed system, we add the outline to the texture
						if(inClosedSystem == 0 && flowe.getOutline(z, y, x) > 0) {
							pipeMatrixMaterial[z][y][x].SetTexture("_harom", texClass.getPipeTexture(flowe.levelMatrix[z][y][x] % 100, 
																							flowe.getRotation(z, y, x),
																							flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), true),
																							1,
																							false));
  							flowe.setOutline(z, y, x, 0);
				   } else if(inClosedSystem == 1 && flowe.getOutline(z, y, x) == 2) {
						pipeMatrixMaterial[z][y][x].SetTexture("_harom", texClass.getPipeTexture(flowe.levelMatrix[z][y][x] % 100, 
																							flowe.getRotation(z, y, x),
																							flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), true),
																							1,
																							true));
				   		flowe.setOutline(z, y, x, 1);
	    			}
	   			}
	  		}
    // If one of the closed systems is still not closed, we check if there is one that should be closed 
      		if(flowe.getOutline(z, y, x) < 1 && flowe.getFrameMatrix(z, y, x) > -1) {
      			win = false;
      		}
	   
	    	if(flowe.getFrameMatrix(z, y, x) > 0) {
				// Frame 10 loops back to 1 and 110 restarts at 1 as well. Frames below 9 step only
				// on idleslow ticks, while 9 and the 100-range step every tick.
				if(flowe.getFrameMatrix(z, y, x) == 10) {
					flowe.setFrameMatrix(z, y, x, 1);
				} else if(flowe.getFrameMatrix(z, y, x) == 110) {
		 		// It is loaded, we have to repeat the frame
					flowe.setFrameMatrix(z, y, x, 1);
					tru = true;
				} else if(flowe.getFrameMatrix(z, y, x) < 9) {
		 		// It is loading frame, and so ongoing. We update the frame index with 1
					if(idleslow <= 0) {
						flowe.setFrameMatrix(z, y, x, flowe.getFrameMatrix(z, y, x) + 1);
					}
				} else {
		 		// It's not the end of the frame so far
					if(flowe.getFrameMatrix(z, y, x) >= 100 && flowe.getFrameMatrix(z, y, x) < 110) {
						// When time runs out, a frame in the full range jumps straight to 110
						// instead of stepping.
						if(gui_time2 <= 0) {
							flowe.setFrameMatrix(z, y, x, 110);
						} else {
							flowe.setFrameMatrix(z, y, x, flowe.getFrameMatrix(z, y, x) + 1);
						}
					} else {
						flowe.setFrameMatrix(z, y, x, flowe.getFrameMatrix(z, y, x) + 1);
					}
				// Of course we mustn't win at this point, however we want to prepare the next frame
					win = false;
					tru = true;
					// While animating, types 0, 1 and 6 turn to the direction rotHelp gives for
					// their entry side so the fluid is drawn the right way.
					if(flowe.levelMatrix[z][y][x] % 100 == 1 || flowe.levelMatrix[z][y][x] % 100 == 6 || 
						flowe.levelMatrix[z][y][x] % 100 == 0) {
		    		// If the pipe is a straight basic pipe, we look out the right position for the next frame
						rot = rotHelp[(flowe.levelMatrix[z][y][x] % 100), flowe.getFlowInMatrix(z, y, x)];
						// Over a straight layer-1 pipe, rot 1 gets a fixed orientation instead,
						// and rot -1 skips the rotation below.
						if(flowe.levelMatrix[1][y][x] % 100 == 1 && rot == 1) {
						// The second layer is a basic straight pipe, so if we rotate this to 180 instead of 0 (same with 90->270)
						// then it is showing correctly (even if it is 0 and 180, binary similar, however the 180 will become 1
						// When we try to match it to the second pipe
							flowe.getPipeMatrix(z, y, x).transform.rotation = Quaternion.Euler(90, 180, 0);
							rot = -1;
						}
						if(rot != -1 && flowe.getRotation(z, y, x) != rot) {
							flowe.setRotation(z, y, x, rot, false);
							flowe.getPipeMatrix(z, y, x).transform.rotation =
								Quaternion.Euler(FlowEngine.rotationMatrix[z][y][x] * -90 -180, 90, 270);
						}
					} else if(flowe.levelMatrix[z][y][x] % 100 == 4) {
						// Same again if it is a sample pipe, except that this must not be affected by the second pipe
						rot = rotHelp[(flowe.levelMatrix[z][y][x] % 100), flowe.getFlowInMatrix(z, y, x)];
						if(rot != -1 && flowe.getRotation(z, y, x) != rot) {
							flowe.setRotation(z, y, x, rot, false);
							flowe.getPipeMatrix(z, y, x).transform.rotation =
								Quaternion.Euler(FlowEngine.rotationMatrix[z][y][x] * -90 -180, 90, 270);
						}
					}
				}
			}
		} // End of the pipes for cycle
		} // End of the truly win check
		if(ScrollChecked) {
			ScrollChecked = false;
		}
		if(idleslow <= 0) {
			idleslow = 2;
		}
		// If nothing is animating and the countdown is 0, the level ends anyway, and with a zero
		// score unless it was already won.
		if(!tru && gui_time2 <= 0) {
			if(!win) {
				points = 0;
			}
			win = true;
		}
		// Runs once per level: marks trulyWin and spawns the pump and the banner at points given
		// in a 320x480 layout; (65,24) on a 640x960 screen becomes (130,48).
		if(win && !trulyWin) {
			trulyWin = true;
			Vector3 pos = mcamera.camera.ScreenToWorldPoint(new Vector3(65 * (Screen.width / 320f), 24 * (Screen.height / 480f), this.camera.nearClipPlane));
			GameObject pump = (GameObject)Instantiate(pump1prefab, new Vector3(pos.x, pos.y, -6), Quaternion.Euler(0, 180, 0));
			pump.transform.localScale = new Vector3(1, 1, 1);
			pos = mcamera.camera.ScreenToWorldPoint(new Vector3(160 * (Screen.width / 320f), 64 * (Screen.height / 480f), this.camera.nearClipPlane));
			GameObject banner = (GameObject)Instantiate(bannerprefab, new Vector3(pos.x, pos.y, -5), Quaternion.Euler(90, 180, 0));
			banner.transform.localScale = new Vector3(1280, 1, 320);
			
			int pointssum = 0;
			
			// Stores the score when none is saved or when it ties or beats the saved one.
			if(!PlayerPrefs.HasKey("pointsC" + (challengemenuscript.LevelToLoad))){
			   		PlayerPrefs.SetInt("pointsC" + (challengemenuscript.LevelToLoad), points);
			   	} else if (PlayerPrefs.GetInt("pointsC" + (challengemenuscript.LevelToLoad)) <= points) {
			   		PlayerPrefs.SetInt("pointsC" + (challengemenuscript.LevelToLoad), points);
			   	}
			
			// Unlocks the next level, for levels below 60, by creating its key with 0 after a
			// scoring run.
			if(challengemenuscript.LevelToLoad < 60 && points > 0 && !PlayerPrefs.HasKey("pointsC" + (challengemenuscript.LevelToLoad + 1))){
				PlayerPrefs.SetInt("pointsC" + (challengemenuscript.LevelToLoad + 1), 0);
			}
			
			// Total for reporting: "points" 1..120 plus any "pointsC" 1..120, plus "pointsPack1"
			// 1..20 when the "Pack1" key exists.
			for (int i = 1; i < 121; i++){
				pointssum += PlayerPrefs.GetInt("points" + i);
				if(PlayerPrefs.HasKey("pointsC" + i)) {
					pointssum += PlayerPrefs.GetInt("pointsC" + i);
				}
			}
			
			if(PlayerPrefs.HasKey("Pack1")){
				for (int i = 1; i < 21; i++){
					pointssum += PlayerPrefs.GetInt("pointsPack1" + i);
				}
			}
			
			// The score is reported only outside the editor.
			if(!Application.isEditor) {
				_reportScore (pointssum, 0);
			}
			

			endSo.audio.Play();
			// Enables the win-screen buttons in OnGUI.
			endSaved = true;
		}
		if(closed){
			closedSo.audio.Play();
		}
	}
	
	private float MyAbs(float f) {
		if(f < 0) {
			return -f;
		} else {
			return f;
		}
	}
	
	private int MyAbs(int f) {
		if(f < 0) {
			return -f;
		} else {
			return f;
		}
	}
	
	/// <summary>
	/// Applies hint overlays to each pipe's "_negy" slot from the hint rotation and pipe type:
	/// types 0, 1 and 6 use water1 for rotations 0 and 2, otherwise water2. Type 2 maps rotations
	/// 3,0,1,2 to 3-6, type 3 maps 2,3,0,1 to 7-10, type 4 uses 11, and type 5 maps 3,0,1,2 to
	/// 12-15. When hint is off, tekit stays null, so every overlay is cleared.
	/// </summary>
	private void DoShowHint () {
		Texture2D tekit = null;
		for(int i = 0; i < flowe.getPosCount(); i++) {
			int z = flowe.getPosZ(i);
			int y = flowe.getPosY(i);
			int x = flowe.getPosX(i);
			if(hint) {
				if(flowe.levelMatrix[z][y][x] % 100 == 1 || flowe.levelMatrix[z][y][x] % 100 == 0
					|| flowe.levelMatrix[z][y][x] % 100 == 6) {
					if(flowe.getHintRotation(z, y, x) == 0 || 
				   		flowe.getHintRotation(z, y, x) == 2) {
				   		tekit = hintek[1];
			   		} else {
				   		tekit = hintek[2];
			   		}
			   	} else if(flowe.levelMatrix[z][y][x] % 100 == 2) {
					if(flowe.getHintRotation(z, y, x) == 3) {
					   	tekit = hintek[3];
			   		} else if(flowe.getHintRotation(z, y, x) == 0) {
					   	tekit = hintek[4];
			   		} else if(flowe.getHintRotation(z, y, x) == 1) {
				   		tekit = hintek[5];
			   		} else if (flowe.getHintRotation(z, y, x) == 2) {
					   	tekit = hintek[6];
			   		}
			   } else if(flowe.levelMatrix[z][y][x] % 100 == 3) {
					if (flowe.getHintRotation(z, y, x) == 2) {
							tekit = hintek[7];
			   		} else if(flowe.getHintRotation(z, y, x) == 3) {
							tekit = hintek[8];
			   		} else if(flowe.getHintRotation(z, y, x) == 0) {
							tekit = hintek[9];
			   		} else if(flowe.getHintRotation(z, y, x) == 1) {
							tekit = hintek[10];
			   		}
			   } else if(flowe.levelMatrix[z][y][x] % 100 == 4) {
					tekit = hintek[11];
			   } else if(flowe.levelMatrix[z][y][x] % 100 == 5) {
					if(flowe.getHintRotation(z, y, x) == 3) {
					   	tekit = hintek[12];
					} else if(flowe.getHintRotation(z, y, x) == 0) {
					   	tekit = hintek[13];
					} else if(flowe.getHintRotation(z, y, x) == 1) {
					   	tekit = hintek[14];
					} else if(flowe.getHintRotation(z, y, x) == 2) {
					    tekit = hintek[15];
			   		}
			   }
			}
			// A negative hint rotation means no hint texture for this cell.
			if(flowe.getHintRotation(z, y, x) < 0) {
				tekit = null;
			}
			pipeMatrixMaterial[z][y][x].SetTexture("_negy", tekit);
			// Over a straight layer-1 pipe, rotation 0 sets both layers, while -2 sets only layer
			// 0 and -3 only layer 1; these replace the null set just above.
			if(flowe.levelMatrix[1][y][x] % 100 == 1 && hint) {
				if(flowe.getHintRotation(z, y, x) == 0) {
					pipeMatrixMaterial[0][y][x].SetTexture("_negy", Resources.Load("Hint/water/water2") as Texture2D);
					pipeMatrixMaterial[1][y][x].SetTexture("_negy", Resources.Load("Hint/water/water1") as Texture2D);
				} 
				if(flowe.getHintRotation(z, y, x) == -2) {
					pipeMatrixMaterial[0][y][x].SetTexture("_negy", Resources.Load("Hint/water/water2") as Texture2D);
				} 
				if(flowe.getHintRotation(z, y, x) == -3) {
					pipeMatrixMaterial[1][y][x].SetTexture("_negy", Resources.Load("Hint/water/water1") as Texture2D);
				}
			}
		}
	}
	
}
