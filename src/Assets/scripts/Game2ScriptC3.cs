/*
 * Runs one timed challenge level on top of Game2Script. Start reads the chosen age and level from
 * challengemenuscript, builds the level with BuildLevelScript, caches the pipe materials, and
 * deals out random position indices into challenge3. Each FixedUpdate moves the countdown score,
 * handles drag scrolling and pipe taps, and then runs the FlowEngineC3 steps in order: MaskAll,
 * RunGameEngine, PipeGraphicUpdate. PipeGraphicUpdate animates the fluid textures, decides whether
 * the level is won, and saves the scores once. OnGUI draws the header, the pause menu, the hint
 * panel and the win screen from the shared flags win, isPaused and endSaved.
 */
using UnityEngine;

public class Game2ScriptC3 : Game2Script {
  private BuildLevelScript builder;
  private FlowEngineC3 flowe;
  private TextureHandler1 texClass1;
  private TextureHandler2 texClass2;
  private TextureHandler3 texClass3;
  private TextureHandler4 texClass4;
  private TextureHandler5 texClass5;
  private TextureHandler texClass;
  /// <summary>
  /// Slide offset of the hint panel, in virtual GUI pixels. It moves by 6 per OnGUI call and stops
  /// once it reaches or passes 130.
  /// </summary>
  private int hintOffset = 0;
  private bool showHint = false;
  private bool hintX = false;
  private bool hint = false;
  /// <summary>
  /// The names eltoily, slowil, becsap and dropel hold the state of the small sprite animated on
  /// the win screen by FixedUpdate. eltoily is its vertical offset, slowil a wait counter (negative
  /// means moving), becsap a squash amount and dropel a size reduction.
  /// </summary>
  private float eltoily = 0;
  private int slowil = 0;
  private int becsap = 0;
  private int dropel = 16;
  /// <summary>
  /// Filled in Start with one random position index for each eligible position of flowe. A value of
  /// 0 means the slot was never assigned.
  /// </summary>
  public int[] challenge3;

  /// <summary>
  /// start_time marks the last whole-second tick; gui_time counts the seconds played and is later
  /// added to the "sumtime" preference.
  /// </summary>
  private static float start_time;
  private static float gui_time;

  /// <summary>
  /// Latches after the first frame that counts as a win, so that the win effects and the score
  /// saving in PipeGraphicUpdate run only once.
  /// </summary>
  private bool trulyWin;
  private static int thislevel;
  /// <summary>
  /// Score shown on the win screen while it counts up towards points.
  /// </summary>
  private int pointsC;
  /// <summary>
  /// True while the mouse button is held. The first held step records posi, savedposi and lastposi.
  /// </summary>
  private bool scrolling;
  /// <summary>
  /// posi is the mouse position at the previous step, used for the camera delta. lastposi is the
  /// same position passed on to builder.Scroll. savedposi is the camera position when the press
  /// began, used to tell a tap from a drag.
  /// </summary>
  private static Vector2 posi;
  private static Vector2 lastposi;
  private static Vector2 savedposi;
  /// <summary>
  /// plmin picks whether points falls or rises each step, and plminTimer counts the steps until
  /// that choice is drawn again.
  /// </summary>
  private int plminTimer;
  private bool plmin;
  private bool tut_level2_5;
  private bool endSaved;

  /// <summary>
  /// Fixed steps to wait after winning before the banner sprite moves and the banner button reacts.
  /// </summary>
  private int bannerLater = 30;
  /// <summary>
  /// Divisor for the sprite's fall speed. It rises from 4 to 6 during each fall.
  /// </summary>
  private int pl = 4;
  /// <summary>
  /// Counts fixed steps between cave animation frames; the frame advances when it drops below 0.
  /// </summary>
  private int caveslow = 2;

  /// <summary>
  /// The order matters here. Start_Init0 runs before the level is built and Start_Init after it,
  /// and the material cache is filled only after both have run. The cache reads whatever pipe
  /// objects flowe holds at that point.
  /// </summary>
  private void Start() {
    useGUILayout = false;

    trulyWin = false;

    builder = GetComponent<BuildLevelScript>();
    flowe = GetComponent<FlowEngineC3>();

    flowe.Start_Init0();

    // If AgeToLoad matches none of these five strings, texClass stays null.
    if (challengemenuscript.AgeToLoad == "Rock_Age") {
      texClass = GameObject.Find("Textures").GetComponent<TextureHandler1>();
    } else if (challengemenuscript.AgeToLoad == "Antic_Age") {
      texClass = GameObject.Find("Textures").GetComponent<TextureHandler2>();
    } else if (challengemenuscript.AgeToLoad == "Medieval_Age") {
      texClass = GameObject.Find("Textures").GetComponent<TextureHandler3>();
    } else if (challengemenuscript.AgeToLoad == "Western_Age") {
      texClass = GameObject.Find("Textures").GetComponent<TextureHandler4>();
    } else if (challengemenuscript.AgeToLoad == "Maffia_Age") {
      texClass = GameObject.Find("Textures").GetComponent<TextureHandler5>();
    }

    mcamera = gameObject;
    // Visible window in grid cells: x, y, 12 columns and 16 rows. FixedUpdate recomputes it while
    // scrolling.
    ScrollerFrame = new Rect(0, 0, 12, 16);

    // The countdown starts at ten times the stored "deftime" value for this level. A missing key
    // gives 0, and with 0 points the level ends at once, because PipeGraphicUpdate treats points
    // <= 0 as a win.
    points = PlayerPrefs.GetInt("deftime" + challengemenuscript.LevelToLoad) * 10;
    sumTap = 0;

    builder.SetTheScripts(3);
    builder.BuildLevel("Challenge3/", challengemenuscript.LevelToLoad, challengemenuscript.AgeToLoad);

    // best_time shows the stored challenge score for this level, or 0 if none has been saved yet.
    best_time = 0;
    if (PlayerPrefs.HasKey("pointsC" + challengemenuscript.LevelToLoad)) {
      best_time = PlayerPrefs.GetInt("pointsC" + challengemenuscript.LevelToLoad);
    }

    flowe.Start_Init();

    // One material per cell on both layers, indexed [layer][y][x]; empty cells stay null. Reading
    // renderer.material gives each renderer its own material instance, so caching it makes later
    // SetTexture calls reach the same instance that is drawn.
    pipeMatrixMaterial = new Material[2][][];
    pipeMatrixMaterial[0] = new Material[world_height][];
    pipeMatrixMaterial[1] = new Material[world_height][];
    for (int y = 0; y < world_height; y++) {
      pipeMatrixMaterial[0][y] = new Material[world_width];
      pipeMatrixMaterial[1][y] = new Material[world_width];
    }
    for (int y = 0; y < world_height; y++) {
      for (int x = 0; x < world_width; x++) {
        if (flowe.getPipeMatrix(0, y, x) != null) {
          pipeMatrixMaterial[0][y][x] = flowe.getPipeMatrix(0, y, x).renderer.material;
        }
        if (flowe.getPipeMatrix(1, y, x) != null) {
          pipeMatrixMaterial[1][y][x] = flowe.getPipeMatrix(1, y, x).renderer.material;
        }
      }
    }

    // The digit textures are loaded only while numsLoaded is false. Slots 0–9 hold digits; slot 10
    // is the colon and slot 11 the dash where they exist.
    if (!numsLoaded) {
      for (int i = 0; i < 10; i++) {
        smallNums[i] = Resources.Load("GUI/gui_num_small" + i) as Texture2D;
        bigNums[i] = Resources.Load("GUI/gui_num_big" + i) as Texture2D;
        big2Nums[i] = Resources.Load("Menu/num" + i) as Texture2D;
        small2Nums[i] = Resources.Load("GUI/numsmall" + i) as Texture2D;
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

    // A width of 0 defaults to 34, then 2 columns and 1 row are added. For example, 0 becomes 36,
    // so the drag clamp in FixedUpdate allows camera x up to -3.5 + 36 - 8 = 24.5.
    if (scroll_world_width == 0) {
      scroll_world_width = 34;
    }
    scroll_world_width += 2;
    scroll_world_height += 1;

    win = false;

    // A missing "sound" key reads as 0, so sound starts muted until the preference is set to
    // something else.
    if (PlayerPrefs.GetInt("sound") == 0) {
      closedSo.audio.mute = true;
      endSo.audio.mute = true;
      rollSo.audio.mute = true;
      GameObject.Find("kisvaros").audio.mute = true;
    } else {
      closedSo.audio.mute = false;
      endSo.audio.mute = false;
      rollSo.audio.mute = false;
      GameObject.Find("kisvaros").audio.mute = false;
    }

    // Hint textures fill slots 1–15 of hintek; DoShowHint never reads slot 0.
    hintGui = Resources.Load("Hint/hintGUI") as GUISkin;
    hintText = Resources.Load("Hint/hinttext") as Texture2D;
    for (int i = 1; i < 16; i++) {
      hintek[i] = Resources.Load("Hint/water/water" + i) as Texture2D;
    }

    // Each position whose layer-0 tile type (value % 100) is not 11, 6 or 1 gets a random index of
    // another such position. The draw is repeated while the candidate slot is already nonzero or
    // has an excluded type, for at most 50 retries. After that the last draw is stored even if it
    // does not qualify.
    challenge3 = new int[flowe.getPosCount()];
    int x2, y2;
    int random;
    int tries = 0;
    for (int i = 0; i < flowe.getPosCount(); i++) {
      y2 = flowe.getPosY(i);
      x2 = flowe.getPosX(i);
      if (challenge3[i] == 0 && flowe.levelMatrix[0][y2][x2] % 100 != 11 &&
          flowe.levelMatrix[0][y2][x2] % 100 != 6 &&
          flowe.levelMatrix[0][y2][x2] % 100 != 1) {
        random = Random.Range(0, flowe.getPosCount());
        tries = 0;
        while ((challenge3[random] != 0 ||
            flowe.levelMatrix[0][flowe.getPosY(random)][flowe.getPosX(random)] % 100 == 11 ||
            flowe.levelMatrix[0][flowe.getPosY(random)][flowe.getPosX(random)] % 100 == 6 ||
            flowe.levelMatrix[0][flowe.getPosY(random)][flowe.getPosX(random)] % 100 == 1) && tries < 50) {
          random = Random.Range(0, flowe.getPosCount());
          tries++;
        }
        challenge3[i] = random;
      }
    }
    
    bannermask = Resources.Load("GUI/banner2") as Texture2D;
  }
  
  /// <summary>
  /// GUI code works in a 640×960 virtual space, scaled to the real screen each call. The header
  /// shows the level, the best score and the running points; the pause and win overlays are drawn
  /// on top.
  /// </summary>
  private void OnGUI() {
    GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity,
                               new Vector3(Screen.width/640f, Screen.height/960f, 1));
    GUI.DrawTexture(new Rect(5, 15, 128, 64), timeGui);
    // While a scene is loading, the level number drawn is the last one cached in thislevel.
    if (!Application.isLoadingLevel) {
      thislevel = challengemenuscript.LevelToLoad;
    }
    GUI.DrawTexture(new Rect(120, 15, 32, 32), smallNums[11]);
    // Levels come in blocks of 20, shown as block-number, dash, position in block. For example, 27
    // gives 27 % 20 = 7, so it draws smallNums[2] and smallNums[7] ("2-7"). 33 gives 13, so it
    // draws 2, then a fixed 1 and 3 ("2-13"). 40 gives 0, which takes the special branch and draws
    // 40/20 = 2 followed by "20".
    if ((thislevel%20) >= 10) {
      GUI.DrawTexture(new Rect(95, 15, 32, 32), smallNums[thislevel/20 + 1]);
      GUI.DrawTexture(new Rect(145, 15, 32, 32), smallNums[1]);
      GUI.DrawTexture(new Rect(170, 15, 32, 32), smallNums[(thislevel%20)%10]);
    } else if ((thislevel%20) == 0 ) {
      GUI.DrawTexture(new Rect(95, 15, 32, 32), smallNums[(thislevel/20)]);
      GUI.DrawTexture(new Rect(145, 15, 32, 32), smallNums[2]);
      GUI.DrawTexture(new Rect(170, 15, 32, 32), smallNums[0]);
    } else {
      GUI.DrawTexture(new Rect(95, 15, 32, 32), smallNums[thislevel/20 + 1]);
      GUI.DrawTexture(new Rect(145, 15, 32, 32), smallNums[(thislevel%20)%10]);
    }

    // Draws each character of the number's decimal string as a digit texture, 20 virtual pixels
    // apart.
    for (int i = 0; i < (best_time + "").Length; i++) {
      GUI.DrawTexture(new Rect(80 + i*20, 45, 32, 32), smallNums[int.Parse((best_time + "")[i] + "")]);
    }

    // The time counter moves at most one second per GUI call. It counts only while the game is not
    // paused, won, or in a tutorial.
    if (!isPaused && !win && !tutorial) {
      if (Time.time - start_time >= 1) {
        gui_time++;
        start_time = Time.time;
      }
    }
    // points never drops below 0, because FixedUpdate decrements it only while it is positive.
    // Each character is therefore a digit index 0–9.
    for (int i = 0; i < (points + "").Length; i++) {
      GUI.DrawTexture(new Rect(255 + i*30, 15, 64, 64), big2Nums[int.Parse((points + "")[i] + "")]);
    }

    // The pause button does nothing once the level is won.
    if (GUI.Button(new Rect(520, -16, 128, 128), (Texture)null, btnSkins.customStyles[0])) {
      if (!win) {
        isPaused = !isPaused;
      }
    }

    // The hint panel slides up while showHint is set and slides back down until hintOffset returns
    // to 0. Its buttons sit at y = 1000 - hintOffset; for example, 132 puts them at 868.
    if (!win && !isPaused) {
      if (showHint || (!showHint && hintOffset > 0)) {
        if (showHint && hintOffset < 130) {
          hintOffset += 6;
        }
        if (!showHint && hintOffset > 0) {
          hintOffset -= 6;
        }
        if (GUI.Button(new Rect(514, 1000 - hintOffset, 128, 64), (Texture)null, hintGui.customStyles[0])) {
          hint = !hint;
          DoShowHint();
        }
        // The close button hides the panel and sets hintX, which lets the pause menu offer the
        // hint button again.
        if (GUI.Button(new Rect(450, 1000 - hintOffset, 64, 64), (Texture)null, hintGui.customStyles[1])) {
          showHint = false;
          hintX = true;
        }
      }
    }

    if (isPaused) {
      GUI.DrawTexture(new Rect(0, 0, 1024, 1024), blackBg);

      // The pause-menu hint button appears only if the panel was open or closed with its close
      // button. It reopens the panel and toggles the overlay in one step.
      if (showHint || hintX) {
        if (GUI.Button(new Rect(272, 640, 128, 64), (Texture)null, hintGui.customStyles[0])) {
          hintX = false;
          showHint = true;
          hint = !hint;
          DoShowHint();
        }
      }

      // The three pause buttons are restart, menu and resume. Both scene-changing buttons first
      // add the seconds played to "sumtime", creating the key if it is missing.
      if (GUI.Button(new Rect(110, 480, 128, 128), (Texture)null, btnSkins.customStyles[1])) {
        if (PlayerPrefs.HasKey("sumtime")) {
          PlayerPrefs.SetInt("sumtime", PlayerPrefs.GetInt("sumtime") + (int)gui_time);
        } else {
          PlayerPrefs.SetInt("sumtime", (int)gui_time);
        }
        // Each age reloads its own scene for the same LevelToLoad. An age that matches none of
        // these loads nothing.
        if (challengemenuscript.AgeToLoad == "Rock_Age") {
          Application.LoadLevel("Piperoll2pC1");
        } else if (challengemenuscript.AgeToLoad == "Antic_Age") {
          Application.LoadLevel("Piperoll2aC2");
        } else if (challengemenuscript.AgeToLoad == "Medieval_Age") {
          Application.LoadLevel("Piperoll2meC3");
        } else if (challengemenuscript.AgeToLoad == "Western_Age") {
          Application.LoadLevel("Piperoll2wC4");
        } else if (challengemenuscript.AgeToLoad == "Maffia_Age") {
          Application.LoadLevel("Piperoll2maC5");
        }
      } else if (GUI.Button(new Rect(270, 480, 128, 128), (Texture)null, btnSkins.customStyles[2])) {
        if (PlayerPrefs.HasKey("sumtime")) {
          PlayerPrefs.SetInt("sumtime", PlayerPrefs.GetInt("sumtime") + (int)gui_time);
        } else {
          PlayerPrefs.SetInt("sumtime", (int)gui_time);
        }
        Application.LoadLevel("challengemenu");
      } else if (GUI.Button(new Rect(430, 480, 128, 128), (Texture)null, btnSkins.customStyles[3])) {
        isPaused = !isPaused;
      }

      if (Application.isLoadingLevel) {
        GUI.DrawTexture(new Rect(192, 416, 256, 128), loading);
      }
    }
    
    // The win overlay is drawn the same way when the timer reaches 0; a points value of 0 picks
    // the other panel texture and shifts the layout down.
    if (win) {
      if (!Application.isLoadingLevel) {
        GUI.DrawTexture(new Rect(0, -276, 1024, 1024), blackBg);
        if (Game2Script.points > 0) {
          GUI.DrawTexture(new Rect(72, 230, 512, 512), btnSkins.customStyles[8].normal.background);
        } else {
          GUI.DrawTexture(new Rect(72, 270, 512, 512), btnSkins.customStyles[9].normal.background);
        }
        // The buttons only respond once endSaved is set, which happens after PipeGraphicUpdate has
        // saved the scores.
        if (endSaved && GUI.Button(new Rect(120, 578, 128, 128), (Texture)null, btnSkins.customStyles[4])) {
          if (PlayerPrefs.HasKey("sumtime")) {
            PlayerPrefs.SetInt("sumtime", PlayerPrefs.GetInt("sumtime") + (int)gui_time);
          } else {
            PlayerPrefs.SetInt("sumtime", (int)gui_time);
          }
          if (challengemenuscript.AgeToLoad == "Rock_Age") {
            Application.LoadLevel("Piperoll2pC1");
          } else if (challengemenuscript.AgeToLoad == "Antic_Age") {
            Application.LoadLevel("Piperoll2aC2");
          } else if (challengemenuscript.AgeToLoad == "Medieval_Age") {
            Application.LoadLevel("Piperoll2meC3");
          } else if (challengemenuscript.AgeToLoad == "Western_Age") {
            Application.LoadLevel("Piperoll2wC4");
          } else if (challengemenuscript.AgeToLoad == "Maffia_Age") {
            Application.LoadLevel("Piperoll2maC5");
          }
        }
        if (endSaved && GUI.Button(new Rect(260, 578, 128, 128), (Texture)null, btnSkins.customStyles[6])) {
          if (PlayerPrefs.HasKey("sumtime")) {
            PlayerPrefs.SetInt("sumtime", PlayerPrefs.GetInt("sumtime") + (int)gui_time);
          } else {
            PlayerPrefs.SetInt("sumtime", (int)gui_time);
          }
          Application.LoadLevel("challengemenu");
        }
        // The next-level button needs either a stored score key for the next level or a positive
        // result. PipeGraphicUpdate creates that key on a positive result below level 60.
        if ((PlayerPrefs.HasKey("pointsC" + (challengemenuscript.LevelToLoad + 1))) || Game2Script.points > 0) {
          if (endSaved && GUI.Button(new Rect(410, 578, 128, 128), (Texture)null, btnSkins.customStyles[5])) {
            if (PlayerPrefs.HasKey("sumtime")) {
              PlayerPrefs.SetInt("sumtime", PlayerPrefs.GetInt("sumtime") + (int)gui_time);
            } else {
              PlayerPrefs.SetInt("sumtime", (int)gui_time);
            }
            // At the last level of a block of 20 the button returns to the menu instead of moving
            // to the next level.
            if (challengemenuscript.LevelToLoad % 20 == 0) {
              Application.LoadLevel("challengemenu");
            } else {
              challengemenuscript.LevelToLoad++;
              if (challengemenuscript.AgeToLoad == "Rock_Age") {
                Application.LoadLevel("Piperoll2pC1");
              } else if (challengemenuscript.AgeToLoad == "Antic_Age") {
                Application.LoadLevel("Piperoll2aC2");
              } else if (challengemenuscript.AgeToLoad == "Medieval_Age") {
                Application.LoadLevel("Piperoll2meC3");
              } else if (challengemenuscript.AgeToLoad == "Western_Age") {
                Application.LoadLevel("Piperoll2wC4");
              } else if (challengemenuscript.AgeToLoad == "Maffia_Age") {
                Application.LoadLevel("Piperoll2maC5");
              }
            }
          }
        }

        // The same block-dash-position layout as the header, using the large digits, 66 pixels
        // lower when points is 0.
        GUI.DrawTexture(new Rect(260, 420 + (Game2Script.points > 0 ? 0 : 66), 64, 64), big2Nums[11]);
        if ((challengemenuscript.LevelToLoad%20) >= 10) {
          GUI.DrawTexture(new Rect(230, 420 + (Game2Script.points > 0 ? 0 : 66), 64, 64), big2Nums[challengemenuscript.LevelToLoad/20 + 1]);
          GUI.DrawTexture(new Rect(290, 420 + (Game2Script.points > 0 ? 0 : 66), 64, 64), big2Nums[1]);
          GUI.DrawTexture(new Rect(320, 420 + (Game2Script.points > 0 ? 0 : 66), 64, 64), big2Nums[(challengemenuscript.LevelToLoad%20)%10]);
        } else if ((challengemenuscript.LevelToLoad%20) == 0 ) {
          GUI.DrawTexture(new Rect(230, 420 + (Game2Script.points > 0 ? 0 : 66), 64, 64), big2Nums[(challengemenuscript.LevelToLoad/20)]);
          GUI.DrawTexture(new Rect(290, 420 + (Game2Script.points > 0 ? 0 : 66), 64, 64), big2Nums[2]);
          GUI.DrawTexture(new Rect(320, 420 + (Game2Script.points > 0 ? 0 : 66), 64, 64), big2Nums[0]);
        } else {
          GUI.DrawTexture(new Rect(230, 420 + (Game2Script.points > 0 ? 0 : 66), 64, 64), big2Nums[challengemenuscript.LevelToLoad/20 + 1]);
          GUI.DrawTexture(new Rect(290, 420 + (Game2Script.points > 0 ? 0 : 66), 64, 64), big2Nums[(challengemenuscript.LevelToLoad%20)%10]);
        }

        // Counts up by a tenth of points per GUI call, or by 10 when points is below 10, and then
        // snaps to points. For example, points = 250 rises by 25 per call and reaches 250 after 10
        // calls.
        if (pointsC < points) {
          pointsC += points/10 != 0 ? points/10 : 10;
        } else {
          pointsC = points;
        }
        if (Game2Script.points > 0) {
          for (int x = 0; x < (pointsC + "").Length; x++) {
            GUI.DrawTexture(new Rect(255 + x*30, 485, 64, 64), big2Nums[int.Parse((pointsC + "")[x] + "")]);
          }
        }
        
        // An invisible full-width button over the banner opens an external link, but only after
        // bannerLater has counted down to 0.
        if (GUI.Button(new Rect(-192, 703, 1024, 256), (Texture)null, new GUIStyle())) {
          if (bannerLater <= 0) {
            Application.OpenURL("http://itunes.apple.com/us/app/piperoll-oil/id505093409");
          }
        }

        // While the sprite is falling it is drawn both below and above the banner mask. Its size
        // is 32 - dropel wide and 32 - dropel - becsap tall, so it grows as dropel shrinks and
        // flattens while becsap rises.
        if (slowil < 0) {
          GUI.DrawTexture(new Rect(426 + dropel/2 + 90, 120 + eltoily + dropel/2 + 670, 32 - dropel, 32 - dropel - becsap),
                          btnSkins.customStyles[11].normal.background);
        }
        GUI.DrawTexture(new Rect(-192, 896, 1024, 64), bannermask);

        GUI.DrawTexture(new Rect(426 + dropel/2 + 90, 120 + eltoily + dropel/2 + 670, 32 - dropel, 32 - dropel - becsap),
                        btnSkins.customStyles[11].normal.background);
      } else {
        GUI.DrawTexture(new Rect(192, 416, 256, 128), loading);
      }
    }
  }

  /// <summary>
  /// Runs at the fixed step and has two parts: the win-screen sprite animation, then all gameplay.
  /// Gameplay runs only while the game is not paused, not won and not in a tutorial.
  /// </summary>
  private void FixedUpdate() {
    // The win animation is a small state machine. First bannerLater counts down. Then slowil drops
    // below 0, which starts the fall, and eltoily grows by (eltoily + 1) / pl each step. It is
    // clamped to 315, where becsap counts to 16; eltoily is then set to 316 so that the fall
    // resumes. Past 350 everything resets and the cycle starts again.
    if (win && bannerLater > 0) {
      bannerLater--;
    } else if (win) {
      if (slowil < 0 && eltoily != 315) {
        // The clamp to 315 is skipped on the step where becsap has just reached 16, so the sprite
        // can move past the stop. becsap is then reset to 0 on that same step.
        if (eltoily + (eltoily + 1) / pl > 315 && becsap != 16) {
          eltoily = 315;
        } else {
          eltoily += (eltoily + 1) / pl;
        }
        if (becsap == 16) {
          becsap = 0;
        }
        if (pl < 6) {
          pl++;
        }
        if (dropel > 0) {
          dropel--;
        }
        
        if (eltoily > 350) {
          eltoily = 0;
          slowil = 0;
          pl = 4;
          dropel = 16;
        }
      } else if (eltoily != 315) {
        slowil--;
      }
      else {
        becsap++;

        if (becsap == 16) {
          eltoily = 316;
        }
      }
    }
    
    // Gameplay part. First the countdown: points moves by 1 per step, down or up depending on
    // plmin, and never while it is 0.
    if (!isPaused && !win && !tutorial) {
      if (points > 0) {
        if (plmin) {
          points--;
        } else {
          points++;
        }
      }
      // A score above 3000 is set back to 1000.
      if (points > 3000) {
        points = 1000;
      }
      // When plminTimer runs out, plmin is redrawn with even odds and the timer is set to 50, 60,
      // 70, 80 or 90 steps, since Random.Range(5, 10) on integers gives 5–9.
      if (plminTimer > 0) {
        plminTimer--;
      } else {
        if (Random.Range(0, 10) < 5) {
          plmin = true;
        } else {
          plmin = false;
        }
        plminTimer = Random.Range(5, 10)*10;
      }
      
      // Dragging: the camera moves against the mouse movement since the previous step. 32 ×
      // Screen.height / 480 pixels equal one world unit, so on a 960-pixel-high screen 64 pixels
      // move it one unit.
      if (Input.GetMouseButton(0)) {
        if (!scrolling) {
          posi = Input.mousePosition;
          savedposi = mcamera.transform.position;
          lastposi = Input.mousePosition;
        }
        scrolling = true;
        mcamera.transform.position = new Vector3(mcamera.transform.position.x - (Input.mousePosition.x - posi.x)/(32*(Screen.height/480f)),
                                                 mcamera.transform.position.y - (Input.mousePosition.y - posi.y)/(32*(Screen.height/480f)), mcamera.transform.position.z);
        int xD = 0;
        int yD = 0;
        // The camera is clamped to the level bounds. xD and yD report which edge was hit: 1 for
        // the left or top limit and 2 for the right or bottom limit, 0 for none. builder.Scroll
        // receives these flags.
        if (mcamera.transform.position.x <= -3.5f) {
          mcamera.transform.position = new Vector3(-3.5f, mcamera.transform.position.y, mcamera.transform.position.z);
          xD = 1;
        } else if (mcamera.transform.position.x >= -3.5f + scroll_world_width - 8) {
          mcamera.transform.position = new Vector3(-3.5f + scroll_world_width - 8, mcamera.transform.position.y, mcamera.transform.position.z);
          xD = 2;
        }
        if (mcamera.transform.position.y >= 2f) {
          mcamera.transform.position = new Vector3(mcamera.transform.position.x, 2f, mcamera.transform.position.z);
          yD = 1;
        } else if (mcamera.transform.position.y <= -9f - scroll_world_height + 15) {
          mcamera.transform.position = new Vector3(mcamera.transform.position.x,
                                                   -9f - scroll_world_height + 15, mcamera.transform.position.z);
          yD = 2;
        }
        builder.Scroll(Input.mousePosition.x - lastposi.x, Input.mousePosition.y - lastposi.y, xD, yD);
        posi = Input.mousePosition;
        // The visible cell window follows the camera: x = floor(cam.x + 2.5) and y =
        // |floor(cam.y)| - 1. For example, a camera at (1.2, -4.6) gives x = 3 and y = 4.
        // ScrollChecked then makes PipeGraphicUpdate cull pipes against this window on its next
        // run.
        ScrollerFrame = new Rect(Mathf.Floor(mcamera.transform.position.x + 2.5f),
                                 MyAbs(Mathf.Floor(mcamera.transform.position.y)) - 1, 12,
                                 16);
        ScrollChecked = true;
        builder.CheckTouch();
        lastposi = Input.mousePosition;
      }
      else if (!Input.GetMouseButton(0) && scrolling) {
        scrolling = false;
        ScrollChecked = false;
        if (savedposi.x - 0.3f < mcamera.transform.position.x) {
          if (savedposi.x + 0.3f > mcamera.transform.position.x) {
            if (savedposi.y - 0.3f < mcamera.transform.position.y) {
              if (savedposi.y + 0.3f > mcamera.transform.position.y) {
                Ray ray = mcamera.camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 100)) {
                  int xz = 0;
                  int yz = 0;
                  string string1 = "";
                  // A collider name starting with 'a' is an animation; its second character is a
                  // single-digit index into anims, so only indices 0–9 can be reached this way.
                  if (hit.collider.name[0] == 'a') {
                    anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().ChangeState(1, 2);
                    string s1 = anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().sName;
                    if (s1 == "bird" || s1 == "cbird") {
                      builder.birdSo.audio.Play();
                    }
                    if (s1 == "bird" || s1 == "police") {
                      if (challengemenuscript.AgeToLoad == "Rock_Age") {
                        anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().LoadIdle(challengemenuscript.AgeToLoad + "/Anims/Bird/bird_i2_f", false);
                        anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().play = false;
                      } else if (s1 == "bird") {
                        anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().LoadIdle(challengemenuscript.AgeToLoad + "/Anims/Bird/bird_i_f", false);
                      } else {
                        anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().LoadIdle(challengemenuscript.AgeToLoad + "/Anims/Policeman/police_i_f", false);
                      }
                    }
                  } else {
                    // Other names are read as grid coordinates. 'x' is skipped, 'y' closes the x
                    // number and the rest is y. For example, "x12y5" gives xz = 12 and yz = 5.
                    for (int i = 0; i < hit.collider.name.Length; i++) {
                      if (hit.collider.name[i] != 'x' && hit.collider.name[i] != 'y') {
                        string1 += hit.collider.name[i];
                      } else if (hit.collider.name[i] == 'y') {
                        xz = int.Parse(string1);
                        string1 = "";
                      }
                    }
                    yz = int.Parse(string1);
                    // A tile can be rotated only if its layer-0 type is not 0, 4 or 6 and differs
                    // from the layer-1 type in the same cell.
                    if (flowe.levelMatrix[0][yz][xz] % 100 != 4 && flowe.levelMatrix[0][yz][xz] % 100 != flowe.levelMatrix[1][yz][xz] % 100 &&
                        flowe.levelMatrix[0][yz][xz] % 100 != 0 && flowe.levelMatrix[0][yz][xz] % 100 != 6) {
                      // The rotation steps 0→1→2→3→0. The flow entry and frame are reset to -1 and
                      // the flow texture is cleared, so the fluid has to find the new path again.
                      flowe.setRotation(0, yz, xz, flowe.getRotation(0, yz, xz) + 1, false);
                      sumTap++;
                      if (FlowEngine.rotationMatrix[0][yz][xz] > 3) {
                        flowe.setRotation(0, yz, xz, 0, false);
                      }
                      flowe.setFlowInMatrix(0, yz, xz, -1);
                      flowe.getPipeMatrix(0, yz, xz).renderer.material.SetTexture("_ketto", null);
                      if (FlowEngine.rotationMatrix[0][yz][xz] > 3) {
                        flowe.setRotation(0, yz, xz, 0, false);
                      }
                      // The transform angle is derived from the rotation: X = rotation × -90 -
                      // 180. For example, rotation 1 gives -270 and rotation 3 gives -450.
                      flowe.getPipeMatrix(0, yz, xz).transform.rotation = Quaternion.Euler(FlowEngine.rotationMatrix[0][yz][xz] * -90 - 180, 90, 270);
                      flowe.getPipeMatrix(0, yz, xz).renderer.material.SetTexture("_ketto", null);

                      flowe.setFrameMatrix(0, yz, xz, -1);
                      // updateRotated tells the next MaskAll call that a tile changed.
                      updateRotated = true;
                      
                      flowe.nullmask(0, yz, xz);

                      // Each tap also turns a random number of other tiles: between 15% and 20% of
                      // the position count, truncated. For example, 40 positions draw from 6 to 8,
                      // which yields 6 or 7.
                      int rand = (int)Random.Range(flowe.getPosCount() * 0.15f, flowe.getPosCount()* 0.2f);
                      for (int i = 0; i < rand; i++) {
                        int rand2 = Random.Range(0, flowe.getPosCount());
                        bool searching = true;
                        bool passedTapped = false;
                        // The search walks forward from a random index and wraps around. It
                        // accepts the first tile that is rotatable on layer 0, has no crossing
                        // type 1 on layer 1, has no running flow frame (frame < 0) and is not the
                        // tapped cell. If the tapped cell is reached a second time the search
                        // gives up, which stops the loop when no tile qualifies.
                        while (searching) {
                          if (flowe.levelMatrix[0][flowe.getPosY(rand2)][flowe.getPosX(rand2)] % 100 != 0 &&
                              flowe.levelMatrix[0][flowe.getPosY(rand2)][flowe.getPosX(rand2)] % 100 != 6 &&
                              flowe.levelMatrix[0][flowe.getPosY(rand2)][flowe.getPosX(rand2)] % 100 != 4 &&
                              flowe.levelMatrix[1][flowe.getPosY(rand2)][flowe.getPosX(rand2)] % 100 != 1 &&
                              flowe.getFrameMatrix(0, flowe.getPosY(rand2), flowe.getPosX(rand2)) < 0) {
                            if (flowe.getPosY(rand2) != yz || flowe.getPosX(rand2) != xz) {
                              int y = flowe.getPosY(rand2);
                              int x2 = flowe.getPosX(rand2);
                              flowe.setRotation(0, y, x2, flowe.getRotation(0, y, x2) + 1, false);
                              flowe.setFlowInMatrix(0, y, x2, -1);
                              flowe.getPipeMatrix(0, y, x2).renderer.material.SetTexture("_ketto", null);
                              flowe.getPipeMatrix(0, y, x2).transform.rotation = Quaternion.Euler(FlowEngine.rotationMatrix[0][y][x2] * -90 - 180, 90, 270);
                              flowe.setFrameMatrix(0, y, x2, -1);
                              searching = false;
                            }
                          }
                          rand2++;
                          if (rand2 >= flowe.getPosCount()) {
                            rand2 = 0;
                          }
                          if (flowe.getPosY(rand2) == yz && flowe.getPosX(rand2) == xz && !passedTapped) {
                            passedTapped = true;
                          } else if (flowe.getPosY(rand2) == yz && flowe.getPosX(rand2) == xz) {
                            if (passedTapped) {
                              searching = false;
                            }
                          }
                        }
                      }
                      
                      // A successful tap is also added to the all-time "sumtap" preference.
                      PlayerPrefs.SetInt("sumtap", PlayerPrefs.GetInt("sumtap") + 1);
                      rollSo.audio.Play();
                    }
                  }
                }
              }
            }
          }
        }
      }

      // The cave animations advance every third step: caveslow goes 2, 1, 0, -1, then the frame
      // advances and it is reset to 2. Each of the five slots cycles through textures 0–8.
      caveslow--;

      // The flow engine steps run in this order each step: masking (told about rotations), then
      // the fluid simulation, then the graphics and win check. The debug flags can skip each step.
      if (!debug1) {
        flowe.MaskAll(updateRotated);
        updateRotated = false;
      }

      if (!debug2) {
        flowe.RunGameEngine();
      }
      if (!debug3) {
        PipeGraphicUpdate();
      }
      if (caveslow < 0) {
        for (int i = 0; i < 5; i++) {
          if (builder.caveanims[i] != null) {
            builder.caveanims[i].renderer.material.SetTexture("_egy", builder.cavetex[builder.caveanimsidle[i]]);
            builder.caveanimsidle[i]++;
            if (builder.caveanimsidle[i] == 9) {
              builder.caveanimsidle[i] = 0;
            }
          }
        }
        caveslow = 2;
      }
      builder.AnimPlay();
    }
  }
  
  /// <summary>
  /// Static, so it starts true and the first MaskAll call after loading is told that tiles have
  /// changed.
  /// </summary>
  private static bool updateRotated = true;
  /// <summary>
  /// Slows the idle frame animation. It counts down at each PipeGraphicUpdate and is reset to 2
  /// when it reaches 0, so after the first two calls idle frames advance every second call.
  /// </summary>
  private static int idleslow = 3;
  /// <summary>
  /// Assumes the level is won and clears win whenever a condition fails. Along the way it culls
  /// pipes to the visible window, carries fluid colour into tiles, animates flow frames and
  /// outlines, and turns gravity-driven tiles. The first time win holds (or points reaches 0), it
  /// runs the one-time win effects and saves the scores.
  /// </summary>
  private void PipeGraphicUpdate() {
    tut_level2_5 = true;
    idleslow--;
    win = true;
    int gravityCalc = 0;
    bool alma = false;
    // Culling runs only on steps where the window moved. Layer 0 shows rows y to y + 1 + height
    // and columns x - 1 to x - 1 + width; layer 1 shows rows y - 1 to y - 1 + height. For example,
    // the window (3, 2, 12, 16) shows layer-0 rows 2–19 and columns 2–14.
    if (ScrollChecked) {
      for (int i = 0; i < flowe.getPosCount(); i++) {
        int y = flowe.getPosY(i);
        int x = flowe.getPosX(i);
        if (flowe.levelMatrix[0][y][x] > 0) {
          if (y >= ScrollerFrame.y && y <= ScrollerFrame.y + 1 + ScrollerFrame.height && 
              x >= ScrollerFrame.x - 1 && x <= ScrollerFrame.x - 1 + ScrollerFrame.width) {
            if (!flowe.getPipeMatrix(0, y, x).renderer.enabled) {
              flowe.getPipeMatrix(0, y, x).renderer.enabled = true;
            }
          } else {
            if (flowe.getPipeMatrix(0, y, x).renderer.enabled) {
              flowe.getPipeMatrix(0, y, x).renderer.enabled = false;
            }
          }
        }
        if (flowe.levelMatrix[1][y][x] > 0 && flowe.getPipeMatrix(1, y, x)) {
          if (y >= ScrollerFrame.y - 1 && y <= ScrollerFrame.y - 1 + ScrollerFrame.height && 
              x >= ScrollerFrame.x - 1 && x <= ScrollerFrame.x - 1 + ScrollerFrame.width) {
            if (!FlowEngine.pipeMatrix[1][y][x].renderer.enabled) {
              FlowEngine.pipeMatrix[1][y][x].renderer.enabled = true;
            }
          } else {
            if (FlowEngine.pipeMatrix[1][y][x].renderer.enabled) {
              FlowEngine.pipeMatrix[1][y][x].renderer.enabled = false;
            }
          }
        }
      }
    }
    // Once trulyWin is set this whole pass is skipped, so flow frames and outlines stop changing.
    if (!trulyWin) {
      for (int i = 0; i < flowe.getPosCount(); i++) {
        int z = flowe.getPosZ(i);
        int y = flowe.getPosY(i);
        int x = flowe.getPosX(i);
        // Every type-6 tile must have a flow frame between 0 and 99; otherwise the level is not
        // won.
        if (flowe.levelMatrix[z][y][x] % 100 == 6) {
          if (flowe.getFrameMatrix(z, y, x) > 99 || flowe.getFrameMatrix(z, y, x) < 0) {
            win = false;
            tut_level2_5 = false;
          }
        }
        if (flowe.getFrameMatrix(z, y, x) > 0) {
          int num = 0;
          int end = 0;
          bool sw = false;
          // A levelMatrix value stores the tile type in its last two digits and a fluid number in
          // the hundreds. For example, 305 means type 5 with fluid 3.
          int pipeChar = (flowe.levelMatrix[z][y][x] - (flowe.levelMatrix[z][y][x] % 100))/100;
          int newFluids = -2;
          if (flowe.levelMatrix[z][y][x] % 100 != 0) {
            Vector3 startPoint;
            for (int i2 = 0; i2 < flowe.startCount; i2++) {
              startPoint = new Vector3(flowe.startPipes[i2].x,
                                     flowe.startPipes[i2].y,
                                     flowe.startPipes[i2].z);
              // The fluid grids have three cells per tile, so (y*3+1, x*3+1) is the centre of tile
              // (y, x). A value beyond ±150 marks fluid present there. Subtracting 150 from the
              // start pipe's centre value gives the fluid number; for example, 153 gives 3.
              if (MyAbs(flowe.getFluidsMatrix(num, z, y * 3 + 1, x * 3 + 1)) > 150) {
                if (newFluids != -1 && flowe.getSmallFluidsMatrix(num, z, y * 3 + 1, x * 3 + 1) < 100) {
                  for (int i3 = 0; i3 < flowe.startCount; i3++) {
                    if (flowe.getFluidsMatrix(num, z, y * 3 + 1, x * 3 + 1) < -150) {
                      newFluids = MyAbs(flowe.getFluidsMatrix(num, (int)startPoint.z,
                                                              (int)startPoint.y * 3 + 1, (int)startPoint.x * 3 + 1)) - 150;
                      break;
                    }
                  }
                } else {
                  // If the small-fluid value already matches this tile's fluid number, newFluids
                  // becomes -1. That locks the tile, so no later source can recolour it in this
                  // pass.
                  if (flowe.getSmallFluidsMatrix(num, z, y * 3 + 1, x * 3 + 1) - 150 == pipeChar) {
                    newFluids = -1;
                  }
                }
              }
              num++;
            }
          }
          // Only the hundreds are rewritten and the tile type is kept. For example, tile 205 with
          // newFluids 3 becomes 305.
          if (newFluids >= 0) {
            flowe.levelMatrix[z][y][x] = newFluids * 100 + flowe.levelMatrix[z][y][x] % 100;
          }

          num = 0;
          sw = false;
          // sw ends true when some source has small fluid of magnitude 100 or more at the centre,
          // or the tile has a flow entry with frame ≥ 100. Any source whose system is not closed
          // rules out a win.
          for (int i2 = 0; i2 < flowe.startCount; i2++) {
            if (!sw &&
                flowe.getFluidsMatrix(num, z, y * 3 + 1, x * 3 + 1) < 100 &&
                flowe.getFluidsMatrix(num, z, y * 3 + 1, x * 3 + 1) > 50 &&
                flowe.getFrameMatrix(z, y, x) > 0) {
              sw = false;
            } else if (MyAbs(flowe.getSmallFluidsMatrix(num, z, y * 3 + 1, x * 3 + 1)) >= 100 ||
                (flowe.getFlowInMatrix(z, y, x) > -1 && flowe.getFrameMatrix(z, y, x) >= 100)) {
              sw = true;
            }
            if (!flowe.closedSystem[i2]) {
              win = false;
            }
            // The first closed source with small fluid above 150 here marks the tile as an end. If
            // the tile has no outline yet, the outline becomes 2 (pending highlight) and alma is
            // set to play the closing sound.
            if (end == 0 && flowe.closedSystem[i2]) {
              if (flowe.getSmallFluidsMatrix(i2, z, y * 3 + 1, x * 3 + 1) > 150) {
                if (flowe.getOutline(z, y, x) < 1) {
                  flowe.setOutline(z, y, x, 2);
                  alma = true;
                }
                end = 1;
              }
            }
            num++;
          }
          // Without flowing fluid the frame is reset to -1 and the flow overlay is removed.
          if (!sw) {
            if (flowe.getFrameMatrix(z, y, x) > -1) {
              flowe.setFrameMatrix(z, y, x, -1);
              if (pipeMatrixMaterial[z][y][x].GetTexture("_ketto") != null) {
                pipeMatrixMaterial[z][y][x].SetTexture("_ketto", null);
              }
            }
          }
          // A tile that stopped flowing gets its plain outline texture back and outline 0.
          if (flowe.getFrameMatrix(z, y, x) == -1 && flowe.getOutline(z, y, x) != 0) {
            flowe.getPipeMatrix(z, y, x).renderer.material.SetTexture("_harom", texClass.getPipeTexture(flowe.levelMatrix[z][y][x] % 100,
                flowe.getRotation(z, y, x), flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), true), 1, false));
            flowe.setOutline(z, y, x, 0);              
          }
          // Flow textures are updated only for tiles inside the visible window. The frame index
          // passed is frame - 1, and the direction is the flow entry, or the rotation if there is
          // no entry.
          if (y >= ScrollerFrame.y - 1 && y <= ScrollerFrame.y - 1 + ScrollerFrame.height && 
              x >= ScrollerFrame.x - 1 && x <= ScrollerFrame.x - 1 + ScrollerFrame.width) {
            if (flowe.getFrameMatrix(z, y, x) >= 0) {
              pipeMatrixMaterial[z][y][x].SetTexture("_ketto", texClass.getTexture((flowe.levelMatrix[z][y][x] - (flowe.levelMatrix[z][y][x] % 100))/100,
                  flowe.levelMatrix[z][y][x] % 100, (flowe.getFlowInMatrix(z, y, x) < 0 ? flowe.getRotation(z, y, x) : flowe.getFlowInMatrix(z, y, x)),
                  flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), false), (flowe.getFrameMatrix(z, y, x) - 1)));
              // Outline states: 0 means plain. 2 means an end that still needs its highlighted
              // texture, which sets it to 1 once drawn. A non-end tile with an outline is set back
              // to plain.
              if (end == 0 && flowe.getOutline(z, y, x) > 0) {
                pipeMatrixMaterial[z][y][x].SetTexture("_harom", texClass.getPipeTexture(flowe.levelMatrix[z][y][x] % 100,
                    flowe.getRotation(z, y, x), flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), true), 1, false));
                flowe.setOutline(z, y, x, 0);
              } else if (end == 1 && flowe.getOutline(z, y, x) == 2) {
                pipeMatrixMaterial[z][y][x].SetTexture("_harom", texClass.getPipeTexture(flowe.levelMatrix[z][y][x] % 100,
                    flowe.getRotation(z, y, x), flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), true), 1, true));
                flowe.setOutline(z, y, x, 1);
              }
            }
          }
        }
        // Any tile that still has a running frame but no outline rules out a win.
        if (flowe.getOutline(z, y, x) < 1 && flowe.getFrameMatrix(z, y, x) > -1) {
          win = false;
        }

        // Frame animation: 1–8 advance only on idleslow steps, up to 9. Frames 9 and 11–109
        // advance every step and block the win. 10 and 110 wrap back to 1.
        if (flowe.getFrameMatrix(z, y, x) > 0) {
          if (flowe.getFrameMatrix(z, y, x) == 10) {
            flowe.setFrameMatrix(z, y, x, 1);
          } else if (flowe.getFrameMatrix(z, y, x) == 110) {
            flowe.setFrameMatrix(z, y, x, 1);
          } else if (flowe.getFrameMatrix(z, y, x) < 9) {
            if (idleslow <= 0) {
              flowe.setFrameMatrix(z, y, x, flowe.getFrameMatrix(z, y, x) + 1);
            }
          } else {
            flowe.setFrameMatrix(z, y, x, flowe.getFrameMatrix(z, y, x) + 1);
            win = false;
            if (flowe.levelMatrix[z][y][x] % 100 == 1 || flowe.levelMatrix[z][y][x] % 100 == 6
                || flowe.levelMatrix[z][y][x] % 100 == 0) {
              // rotHelp maps tile type and flow entry to a rotation, where -1 means leave the tile
              // as it is. Types 0, 1 and 6 and type 4 turn to that rotation.
              gravityCalc = rotHelp[flowe.levelMatrix[z][y][x] % 100, flowe.getFlowInMatrix(z, y, x)];
              // Over a layer-1 crossing of type 1, a result of 1 uses a fixed orientation instead
              // and skips the normal rotation.
              if (flowe.levelMatrix[1][y][x] % 100 == 1 && gravityCalc == 1) {
                flowe.getPipeMatrix(z, y, x).transform.rotation = Quaternion.Euler(90, 180, 0);
                gravityCalc = -1;
              }
              if (gravityCalc != -1 && flowe.getRotation(z, y, x) != gravityCalc) {
                flowe.setRotation(z, y, x, gravityCalc, false);
                flowe.getPipeMatrix(z, y, x).transform.rotation = Quaternion.Euler(FlowEngine.rotationMatrix[z][y][x] * -90 - 180, 90, 270);
              }
            } else if (flowe.levelMatrix[z][y][x] % 100 == 4) {
              gravityCalc = rotHelp[flowe.levelMatrix[z][y][x] % 100, flowe.getFlowInMatrix(z, y, x)];
              if (gravityCalc != -1 && flowe.getRotation(z, y, x) != gravityCalc) {
                flowe.setRotation(z, y, x, gravityCalc, false);
                flowe.getPipeMatrix(z, y, x).transform.rotation = Quaternion.Euler(FlowEngine.rotationMatrix[z][y][x] * -90 - 180, 90, 270);
              }
            }
          }
        }
      }
    }
    if (ScrollChecked) {
      ScrollChecked = false;
    }
    if (idleslow <= 0) {
      idleslow = 2;
    }
    // Only tut_level2_5 is touched here; win itself is not changed.
    if (challengemenuscript.LevelToLoad >= 2 && challengemenuscript.LevelToLoad <= 5) {
      if (win && tut_level2_5) {
        tut_level2_5 = false;
      }
    }

    // Running out of points ends the level through the same win path; OnGUI shows the other panel
    // when points is 0.
    if (points <= 0) {
      win = true;
    }
    if (win && !trulyWin) {
      trulyWin = true;
      // Screen points are given in a 320×480 reference and scaled to the real screen, then
      // converted to world space at the camera's near plane. For example, (65, 24) on a 640×960
      // screen becomes pixel (130, 48).
      Vector3 narray = mcamera.camera.ScreenToWorldPoint(new Vector3(65 * (Screen.width/320f),
                           24 * (Screen.height/480f), camera.nearClipPlane));
      GameObject pt = (GameObject)Instantiate(pump1prefab, new Vector3(narray.x, narray.y, -6),
                                              Quaternion.Euler(0, 180, 0));
      pt.transform.localScale = new Vector3(1, 1, 1);
      narray = mcamera.camera.ScreenToWorldPoint(new Vector3(160 * (Screen.width/320f),
                                                             64 * (Screen.height/480f), camera.nearClipPlane));
      GameObject banner = (GameObject)Instantiate(bannerprefab, new Vector3(narray.x, narray.y, -5),
                                                  Quaternion.Euler(90, 180, 0));
      banner.transform.localScale = new Vector3(1280, 1, 320);

      int allPoints = 0;
      
      // The level's challenge score is saved when it is new or at least as high as the stored one.
      if (!PlayerPrefs.HasKey("pointsC" + challengemenuscript.LevelToLoad)) {
        PlayerPrefs.SetInt("pointsC" + challengemenuscript.LevelToLoad, points);
      } else if (PlayerPrefs.GetInt("pointsC" + challengemenuscript.LevelToLoad) <= points) {
        PlayerPrefs.SetInt("pointsC" + challengemenuscript.LevelToLoad, points);
      }
      // A positive result below level 60 unlocks the next level by creating its score key with 0,
      // if it is missing. The win screen's next button checks for this key.
      if (challengemenuscript.LevelToLoad < 60 && points > 0) {
        if (!PlayerPrefs.HasKey("pointsC" + (challengemenuscript.LevelToLoad + 1))) {
          PlayerPrefs.SetInt("pointsC" + (challengemenuscript.LevelToLoad + 1), 0);
        }
      }

      // The reported total adds up levels 1–120 of both the normal scores ("points") and the
      // challenge scores ("pointsC"), plus 20 pack scores when the "Pack1" key exists.
      for (int i = 1; i < 121; i++) {
        allPoints += PlayerPrefs.GetInt("points" + i);
        if (PlayerPrefs.HasKey("pointsC" + i)) {
          allPoints += PlayerPrefs.GetInt("pointsC" + i);
        }
      }
      if (PlayerPrefs.HasKey("Pack1")) {
        for (int i = 1; i < 21; i++) {
          allPoints += PlayerPrefs.GetInt("pointsPack1" + i);
        }
      }
      if (!Application.isEditor) {
        Game2Script._reportScore(allPoints, 0);
      }
      endSo.audio.Play();
      // endSaved enables the win-screen buttons only after the scores are stored.
      endSaved = true;
    }
    
    if (alma) {
      closedSo.audio.Play();
    }
  }
  
  /// <summary>
  /// The float and int overloads return the magnitude of the value.
  /// </summary>
  private float MyAbs(float f) {
    if (f < 0) {
      return -f;
    } else {
      return f;
    }
  }

  private int MyAbs(int f) {
    if (f < 0) {
      return -f;
    } else {
      return f;
    }
  }

  /// <summary>
  /// Sets or clears the hint overlay ("_negy") on every position. The texture depends on the tile
  /// type and the solution rotation from getHintRotation.
  /// </summary>
  private void DoShowHint() {
    // alma is declared once, outside the loop. A tile whose type and rotation match no branch
    // keeps the texture chosen for the previous tile. When hint is off it stays null, so all
    // overlays are cleared.
    Texture2D alma = null;
    for (int i = 0; i < flowe.getPosCount(); i++) {
      int z = flowe.getPosZ(i);
      int y = flowe.getPosY(i);
      int x = flowe.getPosX(i);

      // Types 0, 1 and 6 use one of two textures (rotation 0 or 2 versus others). Types 2, 3 and 5
      // use four textures each, one per rotation. Type 4 has a single texture.
      if (hint) {
        if (flowe.levelMatrix[z][y][x] % 100 == 1 || flowe.levelMatrix[z][y][x] % 100 == 0 ||
            flowe.levelMatrix[z][y][x] % 100 == 6) {
          if (flowe.getHintRotation(z, y, x) == 0 || flowe.getHintRotation(z, y, x) == 2) {
            alma = hintek[1];
          } else {
            alma = hintek[2];
          }
        } else if (flowe.levelMatrix[z][y][x] % 100 == 2) {
          if (flowe.getHintRotation(z, y, x) == 3) {
            alma = hintek[3];
          } else if (flowe.getHintRotation(z, y, x) == 0) {
            alma = hintek[4];
          } else if (flowe.getHintRotation(z, y, x) == 1) {
            alma = hintek[5];
          } else if (flowe.getHintRotation(z, y, x) == 2) {
            alma = hintek[6];
          }
        } else if (flowe.levelMatrix[z][y][x] % 100 == 3) {
          if (flowe.getHintRotation(z, y, x) == 2) {
            alma = hintek[7];
          } else if (flowe.getHintRotation(z, y, x) == 3) {
            alma = hintek[8];
          } else if (flowe.getHintRotation(z, y, x) == 0) {
            alma = hintek[9];
          } else if (flowe.getHintRotation(z, y, x) == 1) {
            alma = hintek[10];
          }
        } else if (flowe.levelMatrix[z][y][x] % 100 == 4) {
          alma = hintek[11];
        } else if (flowe.levelMatrix[z][y][x] % 100 == 5) {
          if (flowe.getHintRotation(z, y, x) == 3) {
            alma = hintek[12];
          } else if (flowe.getHintRotation(z, y, x) == 0) {
            alma = hintek[13];
          } else if (flowe.getHintRotation(z, y, x) == 1) {
            alma = hintek[14];
          } else if (flowe.getHintRotation(z, y, x) == 2) {
            alma = hintek[15];
          }
        }
      } 
      // A negative hint rotation means no overlay for this position.
      if (flowe.getHintRotation(z, y, x) < 0) {
        alma = null;
      }
      pipeMatrixMaterial[z][y][x].SetTexture("_negy", alma);

      // Cells with a type-1 crossing on layer 1 get extra overlays. Rotation 0 marks both layers,
      // -2 only layer 0 and -3 only layer 1.
      if (flowe.levelMatrix[1][y][x] % 100 == 1) {
        Debug.Log(flowe.getHintRotation(z, y, x) + " rototootot," + z);
        if (hint) {
          if (flowe.getHintRotation(z, y, x) == 0) {
            pipeMatrixMaterial[0][y][x].SetTexture("_negy", Resources.Load("Hint/water/water2") as Texture2D);
            pipeMatrixMaterial[1][y][x].SetTexture("_negy", Resources.Load("Hint/water/water1") as Texture2D);
          }
          if (flowe.getHintRotation(z, y, x) == -2) {
            pipeMatrixMaterial[0][y][x].SetTexture("_negy", Resources.Load("Hint/water/water2") as Texture2D);
          }
          if (flowe.getHintRotation(z, y, x) == -3) {
            pipeMatrixMaterial[1][y][x].SetTexture("_negy", Resources.Load("Hint/water/water1") as Texture2D);
          }
        }
      }
    }
  }
}
