/*
 * Runs one timed challenge level of a pipe-rotating puzzle. Start builds the level through
 * BuildLevelScript and the flow engine, caches each pipe's material, and loads the digit and hint
 * textures. FixedUpdate turns drags into camera scrolling and a tap with no movement into a pipe
 * rotation or an animation trigger. Once a five-second countdown ends, it also advances the flow
 * engine and calls PipeGraphicUpdate, which updates frame counters, textures, outlines, the win
 * flag and the saved score. OnGUI draws the HUD, pause menu and end screen, reading timers and
 * flags that the other methods share. Start must run first because the cached materials and digit
 * textures are created there.
 */
using UnityEngine;

public class Game2ScriptC2 : Game2Script
{
    /// <summary>
    /// Builds the level, scrolls it, checks touches and owns the cave animation objects and
    /// textures.
    /// </summary>
    private BuildLevelScript builder;
    /// <summary>
    /// Flow engine holding the level, rotation, frame, flow and outline grids that every method
    /// here reads and writes.
    /// </summary>
    private FlowEngineC2 flowe;
    private TextureHandler1 texClass1;
    private TextureHandler2 texClass2;
    private TextureHandler3 texClass3;
    private TextureHandler4 texClass4;
    private TextureHandler5 texClass5;
    /// <summary>
    /// Texture source for pipe frames and outlines, chosen in Start from the age name; any age
    /// other than the five checked leaves it unassigned.
    /// </summary>
    private TextureHandler texClass;
    /// <summary>
    /// Slide distance of the hint panel in virtual pixels. It moves 6 per OnGUI call, so it climbs
    /// 0, 6, …, 126, 132 and stops at 132, then falls back to exactly 0.
    /// </summary>
    private int hintOffset;
    /// <summary>
    /// hint toggles the overlay textures that DoShowHint applies; showHint slides the hint panel
    /// in; hintX records that the panel was closed, so the pause menu offers the hint button again.
    /// </summary>
    private bool showHint, hintX, hint;
    /// <summary>
    /// eltoily, slowil and becsap drive the end-screen sprite animation stepped in FixedUpdate and
    /// drawn in OnGUI.
    /// </summary>
    private float eltoily;
    private int slowil, becsap;
    /// <summary>
    /// Static timers: gui_time counts down whole seconds before the flow starts, and gui_time2
    /// counts elapsed play seconds that are added to the "sumtime" pref on leaving. Each start_*
    /// value is the Time.time of its timer's last tick.
    /// </summary>
    private static float start_time, start_time2, gui_time, gui_time2;
    /// <summary>
    /// Set when RunGameEngine reports the end; PipeGraphicUpdate then treats the level as over even
    /// if win was cleared.
    /// </summary>
    public bool win2;
    /// <summary>
    /// Guards the one-time save, score report and sound at the end, so they run only once per level
    /// load.
    /// </summary>
    private bool trulyWin;
    /// <summary>
    /// Copy of the level number for the HUD. It is refreshed only while no scene is loading, so the
    /// old level stays on screen after LevelToLoad is raised for the next one.
    /// </summary>
    private static int thislevel;
    /// <summary>
    /// Score shown on the end screen; it counts up toward points over several OnGUI calls.
    /// </summary>
    private int pointsC;
    /// <summary>
    /// waitforit marks the 60-step blink phase after the engine ends, and waiter counts its fixed
    /// steps.
    /// </summary>
    private bool waitforit;
    private int waiter;
    private bool scrolling;
    /// <summary>
    /// posi is the pointer position at the previous step and gives the camera delta; lastposi gives
    /// the delta passed to builder.Scroll. savedposi holds the camera position at drag start and is
    /// used to tell a tap from a drag.
    /// </summary>
    private static Vector2 posi, lastposi, savedposi;
    /// <summary>
    /// Set after the result is saved; the end-screen buttons respond only when it is true.
    /// </summary>
    private bool endSaved;
    /// <summary>
    /// dropel, pl and the eltoily step drive the end sprite. bannerLater is the number of fixed
    /// steps before the end animation starts and the banner becomes clickable. caveslow is the
    /// number of steps between cave animation frames.
    /// </summary>
    private int dropel = 16, bannerLater = 30, pl = 4, caveslow = 2;
    /// <summary>
    /// Filled by RunGameEngine through ref; its x, y and z are used as the layer, row and column of
    /// the pipe to blink.
    /// </summary>
    private Vector3 xvektor = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Tells MaskAll that a pipe was rotated since its last call; it starts true so the first
    /// MaskAll gets a full update.
    /// </summary>
    private static bool updateRotated = true;
    /// <summary>
    /// Step dividers: idleslow paces idle frames, flowslow paces flow frames and scoring, and
    /// flowslow2 is the value flowslow is reset to.
    /// </summary>
    private static int idleslow = 3, flowslow = 2, flowslow2 = 2;

    /// <summary>
    /// Draws all GUI on a 640x960 virtual canvas. It also advances the countdown and play timers,
    /// the hint slide and the score count-up, so these advance once per OnGUI call, and Unity can
    /// call OnGUI more than once per frame.
    /// </summary>
    void OnGUI()
    {
        // Scales virtual coordinates to the screen; on a 320x480 screen both factors are 0.5, so a
        // 128-wide rectangle draws 64 pixels wide.
        GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(Screen.width / 640.0f, Screen.height / 960.0f, 1));

        GUI.DrawTexture(new Rect(5, 15, 128, 64), timeGui);

        if (!Application.isLoadingLevel)
            thislevel = challengemenuscript.LevelToLoad;

        // Draws the level label as 1, a dash, then the number within the current block of 20.
        // Level 33 gives 13 and shows "1-13"; level 40 gives 0 and shows "1-20"; level 27 shows
        // "1-7".
        GUI.DrawTexture(new Rect(120, 15, 32, 32), smallNums[11]);
        if (thislevel % 20 >= 10)
        {
            GUI.DrawTexture(new Rect(95, 15, 32, 32), smallNums[1]);
            GUI.DrawTexture(new Rect(145, 15, 32, 32), smallNums[1]);
            GUI.DrawTexture(new Rect(170, 15, 32, 32), smallNums[thislevel % 20 % 10]);
        }else if(thislevel % 20 == 0)
        {
            GUI.DrawTexture(new Rect(95, 15, 32, 32), smallNums[1]);
            GUI.DrawTexture(new Rect(145, 15, 32, 32), smallNums[2]);
            GUI.DrawTexture(new Rect(170, 15, 32, 32), smallNums[0]);
        }
        else
        {
            GUI.DrawTexture(new Rect(95, 15, 32, 32), smallNums[1]);
            GUI.DrawTexture(new Rect(145, 15, 32, 32), smallNums[thislevel % 20 % 10]);
        }

        // Draws the best score one digit at a time by turning it into a string and parsing each
        // character as an index into smallNums; for example, 305 draws 3, 0 and 5.
        for (int i = 0; i < (best_time+"").Length; i++)
        {
            GUI.DrawTexture(new Rect(80 + i * 20, 45, 32, 32), smallNums[int.Parse((best_time + "")[i] + "")]);
        }

        // Lowers the countdown by one for each full second of unpaused play. start_time is not
        // moved during a pause, so the first tick after resuming comes at once.
        if (!isPaused && !win && !tutorial && Time.time - start_time >= 1.0 && gui_time > 0)
        {
            gui_time--;
            start_time = Time.time;
        }
        // Counts elapsed play seconds with the same pacing; this total is what the exit buttons
        // add to "sumtime".
        if (!isPaused && !win && !tutorial && Time.time - start_time2 >= 1.0)
        {
            gui_time2++;
            start_time2 = Time.time;
        }

        // After the countdown reaches zero, the HUD shows the running score in place of the timer.
        if (gui_time <= 0)
        {
            for (int i = 0; i < (points + "").Length; i++)
            {
                GUI.DrawTexture(new Rect(255 + i * 30, 15, 64, 64), big2Nums[int.Parse((points + "")[i] + "")]);
            }
        }else
        {

            // Formats gui_time as mm:ss, padding the seconds when they are below 10. At 5 it draws
            // 0, 0, colon, 0, 5; at 75 the minutes are 1 and the seconds 1 and 5, giving "01:15".
            if (Mathf.Round(gui_time%60) < 10)
            {
                GUI.DrawTexture(new Rect(225, 15, 64, 64), bigNums[(int)((gui_time / 60)) / 10]);
                GUI.DrawTexture(new Rect(275, 15, 64, 64), bigNums[(int)((gui_time / 60)) % 10]);
                GUI.DrawTexture(new Rect(325, 15, 64, 64), bigNums[10]);
                GUI.DrawTexture(new Rect(375, 15, 64, 64), bigNums[0]);
                GUI.DrawTexture(new Rect(425, 15, 64, 64), bigNums[(int)(gui_time % 60) % 10]);
            }
            else
            {
                GUI.DrawTexture(new Rect(225, 15, 64, 64), bigNums[(int)((gui_time / 60)) / 10]);
                GUI.DrawTexture(new Rect(275, 15, 64, 64), bigNums[(int)((gui_time / 60)) % 10]);
                GUI.DrawTexture(new Rect(325, 15, 64, 64), bigNums[10]);
                GUI.DrawTexture(new Rect(375, 15, 64, 64), bigNums[(int)(((gui_time % 60) / 10))]);
                GUI.DrawTexture(new Rect(425, 15, 64, 64), bigNums[(int)(((gui_time % 60) % 10))]);
            }
        }

        // The pause button is ignored once the level is won.
        if (GUI.Button(new Rect(520, -16, 128, 128 ), null, btnSkins.customStyles[0]))
        {
            if (!win)
                isPaused = !isPaused;
        }
        //the hintgui play button
        if (!win)
        {
            if (!isPaused)
            {
                // The panel keeps sliding while shown, or while hidden but not yet fully out of
                // view.
                if(showHint || (!showHint && hintOffset > 0))
                {
                    if (showHint && hintOffset < 130)
                    {
                        hintOffset += 6;
                    }

                    if(!showHint && hintOffset > 0)
                    {
                        hintOffset -= 6;
                    }
                    // Panel y is 1000 minus the offset, so at offset 0 it sits below the 960-high
                    // canvas and cannot be seen.
                    if (GUI.Button(new Rect(514, 1000 - hintOffset, 128, 64), null, hintGui.customStyles[0]))
                    {
                        // Flips the hint overlay, and DoShowHint then sets or clears the overlay
                        // textures on every pipe.
                        hint = !hint;
                        DoShowHint();
                    }
                    if (GUI.Button(new Rect(450, 1000 - hintOffset, 64, 64), null, hintGui.customStyles[1]))
                    {
                        // Closing the panel sets hintX, so the pause menu shows the hint button.
                        showHint = false;
                        hintX = true;
                    }
                }
            }
        }

        if (isPaused)
        {
            GUI.DrawTexture(new Rect(0, 0, 1024, 1024), blackBg);

            // Offers the hint from the pause menu; pressing it also brings the slide-in panel
            // back.
            if (showHint || hintX)
            {
                if (GUI.Button(new Rect(272, 640, 128, 64), null, hintGui.customStyles[0]))
                {
                    hintX = false;
                    showHint = true;
                    hint = !hint;
                    DoShowHint();
                }
            }

            // Restart button: adds the elapsed seconds to "sumtime", then reloads the scene for
            // the current age. LevelToLoad is unchanged, so the same level is rebuilt; an age that
            // none of the branches match loads nothing.
            if (GUI.Button(new Rect(110, 480, 128, 128), null, btnSkins.customStyles[1]))
            {
                if (PlayerPrefs.HasKey("sumtime"))
                {
                    PlayerPrefs.SetInt("sumtime", (int)(PlayerPrefs.GetInt("sumtime") + gui_time2));
                }
                else
                {
                    PlayerPrefs.SetInt("sumtime", (int)(gui_time2));
                }

                if (challengemenuscript.AgeToLoad == "Rock_Age")
                {
                    Application.LoadLevel("Piperoll2pC1");
                }
                else if (challengemenuscript.AgeToLoad == "Antic_Age")
                {
                    Application.LoadLevel("Piperoll2aC2");
                }
                else if (challengemenuscript.AgeToLoad == "Medieval_Age")
                {
                    Application.LoadLevel("Piperoll2meC3");
                }
                else if (challengemenuscript.AgeToLoad == "Western_Age")
                {
                    Application.LoadLevel("Piperoll2wC4");
                }
                else if (challengemenuscript.AgeToLoad == "Maffia_Age")
                {
                    Application.LoadLevel("Piperoll2ma");
                }
            }
            else if (GUI.Button(new Rect(270, 480, 128, 128), null, btnSkins.customStyles[2]))
            {
                if (PlayerPrefs.HasKey("sumtime"))
                {
                    PlayerPrefs.SetInt("sumtime", (int)(PlayerPrefs.GetInt("sumtime") + gui_time2));
                }
                else
                {
                    PlayerPrefs.SetInt("sumtime", (int)(gui_time2));
                }

                Application.LoadLevel("challengemenu");
            }
            else if (GUI.Button(new Rect(430, 480, 128, 128), null, btnSkins.customStyles[3]))
            {
                isPaused = !isPaused;
            }

            if (Application.isLoadingLevel)
                GUI.DrawTexture(new Rect(192, 416, 256, 128), loading);
        }

        // The end screen waits until the blink phase in FixedUpdate has finished.
        if (win && !waitforit)
        {
            if (!Application.isLoadingLevel)
            {
                GUI.DrawTexture(new Rect(0, -276, 1024, 1024), blackBg);
                // A positive score selects one result panel; zero selects another panel drawn 40
                // pixels lower.
                if (points > 0)
                {
                    GUI.DrawTexture(new Rect(72, 230, 512, 512), btnSkins.customStyles[8].normal.background);
                }
                else
                {
                    GUI.DrawTexture(new Rect(72, 270, 512, 512), btnSkins.customStyles[9].normal.background);
                }
                // The end buttons respond only after PipeGraphicUpdate has saved the result, so
                // the time and score are stored before any scene change.
                if (endSaved && GUI.Button(new Rect(120, 578, 128, 128), null, btnSkins.customStyles[4]))
                {

                    if (PlayerPrefs.HasKey("sumtime"))
                    {
                        PlayerPrefs.SetInt("sumtime", (int)(PlayerPrefs.GetInt("sumtime") + gui_time2));
                    }
                    else
                    {
                        PlayerPrefs.SetInt("sumtime", (int)(gui_time2));
                    }

                    if (challengemenuscript.AgeToLoad == "Rock_Age")
                    {
                        Application.LoadLevel("Piperoll2pC1");
                    }
                    else if (challengemenuscript.AgeToLoad == "Antic_Age")
                    {
                        Application.LoadLevel("Piperoll2aC2");
                    }
                    else if (challengemenuscript.AgeToLoad == "Medieval_Age")
                    {
                        Application.LoadLevel("Piperoll2meC3");
                    }
                    else if (challengemenuscript.AgeToLoad == "Western_Age")
                    {
                        Application.LoadLevel("Piperoll2wC4");
                    }
                    else if (challengemenuscript.AgeToLoad == "Maffia_Age")
                    {
                        Application.LoadLevel("Piperoll2ma");
                    }   
                }

                if (endSaved && GUI.Button(new Rect(260, 578, 128, 128), null, btnSkins.customStyles[6]))
                {
                    if (PlayerPrefs.HasKey("sumtime"))
                    {
                        PlayerPrefs.SetInt("sumtime", (int)(PlayerPrefs.GetInt("sumtime") + gui_time2));
                    }
                    else
                    {
                        PlayerPrefs.SetInt("sumtime", (int)(gui_time2));
                    }

                    Application.LoadLevel("challengemenu");
                }

                // The next-level button appears when the next level's key already exists or this
                // run scored. PipeGraphicUpdate creates that key on a scoring finish below level
                // 60.
                if (PlayerPrefs.HasKey("pointsC" + (challengemenuscript.LevelToLoad + 1)) || points > 0)
                {
                    if (endSaved && GUI.Button(new Rect(410, 578, 128, 128), null, btnSkins.customStyles[5]))
                    {
                        if (PlayerPrefs.HasKey("sumtime"))
                        {
                            PlayerPrefs.SetInt("sumtime", (int)(PlayerPrefs.GetInt("sumtime") + gui_time2));
                        }
                        else
                        {
                            PlayerPrefs.SetInt("sumtime", (int)(gui_time2));
                        }

                        // A level that is a multiple of 20 is the last of its block, so this
                        // button returns to the menu instead of loading the next level.
                        if (challengemenuscript.LevelToLoad % 20 == 0)
                        {
                            Application.LoadLevel("challengemenu");
                        }
                        else
                        {
                            challengemenuscript.LevelToLoad++;
                            if (challengemenuscript.AgeToLoad == "Rock_Age")
                            {
                                Application.LoadLevel("Piperoll2pC1");
                            }
                            else if (challengemenuscript.AgeToLoad == "Antic_Age")
                            {
                                Application.LoadLevel("Piperoll2aC2");
                            }
                            else if (challengemenuscript.AgeToLoad == "Medieval_Age")
                            {
                                Application.LoadLevel("Piperoll2meC3");
                            }
                            else if (challengemenuscript.AgeToLoad == "Western_Age")
                            {
                                Application.LoadLevel("Piperoll2wC4");
                            }
                            else if (challengemenuscript.AgeToLoad == "Maffia_Age")
                            {
                                Application.LoadLevel("Piperoll2ma");
                            }
                        }
                    }
                }
                // Draws the same "1-N" level label as the HUD, in larger digits, moved 66 pixels
                // down when the score is zero.
                GUI.DrawTexture(new Rect(260, 420 + ((points > 0) ? 0 : 66), 64, 64), big2Nums[11]);

                if (challengemenuscript.LevelToLoad % 20 >= 10)
                {
                    GUI.DrawTexture(new Rect(230, 420 + ((points > 0) ? 0 : 66), 64, 64), big2Nums[1]);
                    GUI.DrawTexture(new Rect(290, 420 + ((points > 0) ? 0 : 66), 64, 64), big2Nums[1]);
                    GUI.DrawTexture(new Rect(320, 420 + ((points > 0) ? 0 : 66), 64, 64), big2Nums[challengemenuscript.LevelToLoad % 20 % 10]);
                }
                else if (challengemenuscript.LevelToLoad % 20 == 0)
                {
                    GUI.DrawTexture(new Rect(230, 420 + ((points > 0) ? 0 : 66), 64, 64), big2Nums[1]);
                    GUI.DrawTexture(new Rect(290, 420 + ((points > 0) ? 0 : 66), 64, 64), big2Nums[2]);
                    GUI.DrawTexture(new Rect(320, 420 + ((points > 0) ? 0 : 66), 64, 64), big2Nums[0]);
                }
                else
                {
                    GUI.DrawTexture(new Rect(230, 420 + ((points > 0) ? 0 : 66), 64, 64), big2Nums[1]);
                    GUI.DrawTexture(new Rect(290, 420 + ((points > 0) ? 0 : 66), 64, 64), big2Nums[challengemenuscript.LevelToLoad % 20 % 10]);
                }


                // Counts the shown score up by a tenth of the total per call, or by 10 when the
                // total is below 10, then snaps to the total. For 250 it goes 0, 25, …, 250; for 7
                // it jumps to 10, then is set back to 7 on the next call.
                if (pointsC < points)
                {
                    pointsC += (points / 10 != 0) ? points / 10 : 10;
                }
                else
                {
                    pointsC = points;
                }

                if (points > 0)
                {
                    for (int i = 0; i < (pointsC + "").Length; i++)
                    {
                        GUI.DrawTexture(new Rect(255 + i * 30, 485, 64, 64), big2Nums[int.Parse((pointsC + "")[i] + "")]);
                    }
                }

                // Invisible full-width button over the banner area; it opens the external page
                // only after bannerLater has counted down to zero.
                if (GUI.Button(new Rect(-192, 703, 1024, 256), null, new GUIStyle()) && bannerLater<=0)
                {
                    Application.OpenURL("http://store.example/app/id0000000");
                }
            
                if (slowil<0)
                {
                    // As dropel falls from 16 to 0, the sprite grows from 16 to 32 pixels while
                    // the dropel/2 offset keeps its centre still; becsap trims its height, and
                    // eltoily moves it down.
                    GUI.DrawTexture(new Rect(426 + dropel/2+90, 120+eltoily+dropel/2 + 670, 32 - dropel, 32 - dropel - becsap ), btnSkins.customStyles[11].normal.background);
                }    
            
                // Drawn over the lower banner edge, so the sprite drawn before it is covered
                // there.
                GUI.DrawTexture(new Rect(-192, 896, 1024,64), bannermask);

                //bird drop
                GUI.DrawTexture(new Rect(426 + dropel/2+90, 120+eltoily+dropel/2 + 670, 32 - dropel, 32 - dropel - becsap ), btnSkins.customStyles[11].normal.background);

            }
            else
            {
                // While the next scene loads, only the loading image is shown.
                GUI.DrawTexture(new Rect(192, 416, 256, 128), loading);
            }
        }
    }

    void Start()
    {

        // OnGUI uses only fixed rectangles, so GUILayout is not needed.
        useGUILayout = false;

        trulyWin = false;
        // The builder and flow engine must be on the same GameObject as this script.
        builder = GetComponent<BuildLevelScript>();

        Debug.Log(world_width + "," + world_height);
        flowe = GetComponent<FlowEngineC2>();
        // The flow engine is set up in two parts: Start_Init0 runs before the level is built and
        // Start_Init after it, with best_time read in between.
        flowe.Start_Init0();
        if (challengemenuscript.AgeToLoad == "Rock_Age")
        {
            texClass = GameObject.Find("Textures").GetComponent<TextureHandler1>();
        }
        else if (challengemenuscript.AgeToLoad == "Antic_Age")
        {
            texClass = GameObject.Find("Textures").GetComponent<TextureHandler2>();
        }
        else if (challengemenuscript.AgeToLoad == "Medieval_Age")
        {
            texClass = GameObject.Find("Textures").GetComponent<TextureHandler3>();
        }
        else if (challengemenuscript.AgeToLoad == "Western_Age")
        {
            texClass = GameObject.Find("Textures").GetComponent<TextureHandler4>();
        }
        else if (challengemenuscript.AgeToLoad == "Maffia_Age")
        {
            texClass = GameObject.Find("Textures").GetComponent<TextureHandler5>();
        }
        
        // This GameObject is the camera that drag scrolling moves.
        mcamera = gameObject;
        // Starting visible window in grid cells (x, y, width, height); the scroll code recomputes
        // it from the camera position.
        ScrollerFrame = new Rect(0, 0, 12, 16);

        sumTap = 0;
        builder.SetTheScripts(2);
        // Loads the level numbered LevelToLoad from the "Challenge2/" set for the current age.
        builder.BuildLevel("Challenge2/", challengemenuscript.LevelToLoad, challengemenuscript.AgeToLoad);

        Debug.Log("POINTS: " + points);




        // The best score is the saved score for this level, or 0 if there is none.
        best_time = 0;
        if (PlayerPrefs.HasKey("pointsC" + challengemenuscript.LevelToLoad))
            best_time = PlayerPrefs.GetInt("pointsC" + challengemenuscript.LevelToLoad);

        flowe.Start_Init();

        // Material cache indexed [layer][row][column] for both layers, sized from the level
        // dimensions set by BuildLevel. Cells with no pipe keep a null entry. The later texture
        // swaps go through this cache.
        pipeMatrixMaterial = new Material[2][][];

        pipeMatrixMaterial[0] = new Material[world_height][];
        pipeMatrixMaterial[1] = new Material[world_height][];
        for (int a = 0; a < world_height; a++)
        {
            pipeMatrixMaterial[0][a] = new Material[world_width];
            pipeMatrixMaterial[1][a] = new Material[world_width];
        }

        for (int y = 0; y < world_height; y++)
        {
            for (int x = 0; x < world_width; x++)
            {
                if (flowe.getPipeMatrix(0, y, x) != null)
                {
                    pipeMatrixMaterial[0][y][x] = flowe.getPipeMatrix(0, y, x).renderer.material;
                }
                if (flowe.getPipeMatrix(1, y, x) != null)
                {
                    pipeMatrixMaterial[1][y][x] = flowe.getPipeMatrix(1, y, x).renderer.material;
                }
            }
        }



        // Digit textures are loaded only while numsLoaded is false. In each array, indices 0–9 are
        // digits, 10 is the colon and 11 (where present) is the dash.
        if (!numsLoaded)
        {
            for (int a = 0; a < 10; a++)
            {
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

        // Gives five seconds of countdown, during which the player can rotate pipes before the
        // flow engine runs.
        gui_time = 5;
        gui_time2 = 0;

        // A width of zero becomes 34. The width then grows by 2 and the height by 1, and these
        // values bound the camera: with 34 the right limit is -3.5 + 36 - 8 = 24.5.
        if (scroll_world_width == 0)
        {
            scroll_world_width = 34;
        }

        scroll_world_width += 2;
        scroll_world_height++;

        win = false;
        // Each sound source is muted when the "sound" pref is 0. PlayerPrefs.GetInt returns 0 for
        // a missing key, so sound stays off until that pref is set to another value.
        closedSo.audio.mute = (PlayerPrefs.GetInt("sound") == 0) ? true : false;
        endSo.audio.mute = (PlayerPrefs.GetInt("sound") == 0) ? true : false;
        rollSo.audio.mute = (PlayerPrefs.GetInt("sound") == 0) ? true : false;
        GameObject.Find("kisvaros").audio.mute = (PlayerPrefs.GetInt("sound") == 0) ? true : false;

        Debug.Log(scroll_world_height + " width: " + scroll_world_width);

        hintGui = Resources.Load("Hint/hintGUI") as GUISkin;
        hintText = Resources.Load("Hint/hinttext") as Texture2D;

        // Hint textures fill indices 1 to 15; index 0 is left unset and DoShowHint never reads it.
        for (int i = 1; i < 16; i++)
        {
            hintek[i] = Resources.Load("Hint/water/water" + i) as Texture2D;
        }

        // Resets the divider that PipeGraphicUpdate copies into flowslow, so each flow period is
        // two calls.
        flowslow2 = 2;

        bannermask = Resources.Load("GUI/banner2") as Texture2D;

        // Clears points after level building, so every run starts from zero.
        points=0;
        pointsC=0;



    }


    /// <summary>
    /// Runs once per fixed step. After a win it only steps the end animation. During play it
    /// handles scrolling and taps, rotation masking, the engine run, graphics updates and cave
    /// frames, and after the engine ends it runs the blink phase.
    /// </summary>
    void FixedUpdate()
    {

    // For the first 30 fixed steps after the end, only bannerLater counts down.
    if(win && bannerLater >0 && !waitforit)
    {

            bannerLater--;

    }else if (win && !waitforit)
    {

        // End sprite cycle. slowil starts at 0, so one step takes it to -1. eltoily then grows by
        // (eltoily + 1)/pl: 0.25, then 0.5, with pl rising to 6. It is held at 315 while becsap
        // counts to 16, then set to 316. The next step jumps past 350 (316 + 317/6 ≈ 368.8), which
        // resets everything and the cycle repeats.
        if (slowil < 0 && eltoily != 315)
        {

            if (eltoily + (eltoily + 1) / pl > 315 && becsap != 16)
            {
                eltoily = 315;
            }
            else
            {
                eltoily += (eltoily + 1) / pl;
            }

            if (becsap == 16)
            {
                becsap = 0;
            }

            if (pl < 6)
            {
                pl++;
            }

            if (dropel > 0)
            {
                dropel--;
            }

            if (eltoily > 350)
            {
                eltoily = 0;
                slowil = 0;
                pl = 4;
                dropel = 16;

            }

        }
        else if (eltoily != 315)
        {

            slowil--;

        }
        else
        {

            becsap++;

            if (becsap == 16)
            {

                eltoily = 316;

            }

        }
        


    }

        // Input and simulation run only during active, unpaused play and not during the blink
        // phase.
        if (!isPaused && !win && !tutorial && !waitforit)
        {

            if (Input.GetMouseButton(0))
            {
                // At drag start, stores the pointer and camera positions so that tap detection and
                // the deltas start from here.
                if (!scrolling)
                {
                    posi = Input.mousePosition;
                    savedposi = mcamera.transform.position;
                    lastposi = Input.mousePosition;
                }
                scrolling = true;
                // Moves the camera against the finger. The divisor is 32 × (screen height / 480),
                // so on a 960-high screen 64 pixels of finger travel move the camera one world
                // unit.
                mcamera.transform.position = new Vector3(mcamera.transform.position.x - (Input.mousePosition.x - posi.x) / (32 * (Screen.height / 480f)), mcamera.transform.position.y - (Input.mousePosition.y - posi.y) / (32 * (Screen.height / 480f)), mcamera.transform.position.z);

                // left and top report a clamp to builder.Scroll: 1 at the low limit, 2 at the high
                // limit, 0 inside.
                int left = 0, top = 0;
                if (mcamera.transform.position.x <= -3.5f)
                {
                    mcamera.transform.position = new Vector3(-3.5f, mcamera.transform.position.y, mcamera.transform.position.z);
                    left = 1;
                }
                else if (mcamera.transform.position.x >= -3.5f + scroll_world_width - 8)
                {
                    mcamera.transform.position = new Vector3(-3.5f + scroll_world_width - 8, mcamera.transform.position.y, mcamera.transform.position.z);
                    left = 2;
                }
                // The vertical range runs from 2 at the top down to 6 minus the scroll height; a
                // height of 17 gives a lower limit of -11.
                if (mcamera.transform.position.y >= 2)
                {
                    mcamera.transform.position = new Vector3(mcamera.transform.position.x, 2, mcamera.transform.position.z);
                    top = 1;
                }
                else if (mcamera.transform.position.y <= -9 - scroll_world_height + 15)
                {
                    mcamera.transform.position = new Vector3(mcamera.transform.position.x, -9 - scroll_world_height + 15, mcamera.transform.position.z);
                    top = 2;
                }
                builder.Scroll(Input.mousePosition.x - lastposi.x, Input.mousePosition.y - lastposi.y, left, top);

                posi = Input.mousePosition;
                // Turns the camera position into a grid window: a camera at (-3.5, 2) gives x =
                // floor(-1) = -1 and y = |floor(2)| - 1 = 1.
                ScrollerFrame = new Rect(Mathf.Floor(mcamera.transform.position.x + 2.5f), MyAbs(Mathf.Floor(mcamera.transform.position.y)) - 1, 12, 16);
                // Tells PipeGraphicUpdate to redo pipe visibility for the new window on its next
                // call.
                ScrollChecked = true;

                builder.CheckTouch();

                lastposi = Input.mousePosition;

            }
            else if (!Input.GetMouseButton(0) && scrolling)
            {
                scrolling = false;
                ScrollChecked = false;
                // The release counts as a tap only if the camera ended within 0.3 units of where
                // the drag began on both axes.
                if (savedposi.x - 0.3f < mcamera.transform.position.x && savedposi.x + 0.3f > mcamera.transform.position.x && savedposi.y - 0.3f < mcamera.transform.position.y && savedposi.y + 0.3f > mcamera.transform.position.y)
                {
                    // rotating
                    Ray ray = mcamera.camera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;

                    if (Physics.Raycast(ray, out hit, 100))
                    {
                        int x = 0, y = 0;
                        string s = string.Empty;

                        // Collider names starting with 'a' select an animation by the single digit
                        // that follows, so only indexes 0 to 9 can be reached.
                        if (hit.collider.name[0] == 'a')
                        {
                            Game2Script.anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().ChangeState(1, 2);
                            string tmp = Game2Script.anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().sName;
                            if (tmp == "bird" || tmp == "cbird")
                            {
                                builder.birdSo.audio.Play();
                            }
                            // In the Rock age both animation kinds switch to a second idle
                            // sequence and stop playing; in other ages birds and police each
                            // reload their own idle.
                            if (tmp == "bird" || tmp == "police")
                            {
                                if(challengemenuscript.AgeToLoad == "Rock_Age")
                                {
                                    Game2Script.anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().LoadIdle(challengemenuscript.AgeToLoad + "/Anims/Bird/bird_i2_f", false);
                                    Game2Script.anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().play = false;
                                }else if(tmp == "bird")
	                            Game2Script.anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().LoadIdle(challengemenuscript.AgeToLoad + "/Anims/Bird/bird_i_f", false);
                                else
                                Game2Script.anims[int.Parse(hit.collider.name[1] + "")].GetComponent<AnimScript>().LoadIdle(challengemenuscript.AgeToLoad + "/Anims/Policeman/police_i_f", false);
                            }
                        }
                        else
                        {
                            // Other collider names are parsed as numbers separated by letters: 'x'
                            // is skipped and 'y' ends the column. For "x3y7" this gives x = 3 and
                            // y = 7.
                            for (int i = 0; i < hit.collider.name.Length; i++)
                            {
                                if (hit.collider.name[i] != 'x' && hit.collider.name[i] != 'y')
                                {
                                    s += hit.collider.name[i];
                                }
                                else if (hit.collider.name[i] == 'y')
                                {
                                    x = int.Parse(s);
                                    s = string.Empty;
                                }
                            }

                            y = int.Parse(s);

                            // Cell values hold fluid × 100 + type, so % 100 is the type. Layer-0
                            // pipes of type 0, 4 or 6, or of the same type as the layer-1 pipe in
                            // that cell, cannot be rotated.
                            if (flowe.levelMatrix[0][y][x] % 100 != 4 && flowe.levelMatrix[0][y][x] % 100 != flowe.levelMatrix[1][y][x] % 100 && flowe.levelMatrix[0][y][x] % 100 != 0 && flowe.levelMatrix[0][y][x] % 100 != 6)
                            {
                                // Rotation steps by one and wraps from 3 back to 0.
                                flowe.setRotation(0, y, x, flowe.getRotation(0, y, x) + 1, false);
                                sumTap++;
                                if (FlowEngine.rotationMatrix[0][y][x] > 3)
                                {
                                    flowe.setRotation(0, y, x, 0, false);
                                }
                                // Clears the tapped pipe's flow entry, overlay texture and frame,
                                // so it counts as empty until flow reaches it again.
                                flowe.setFlowInMatrix(0, y, x, -1);

                                flowe.getPipeMatrix(0, y, x).renderer.material.SetTexture("_ketto", null);

                                if (FlowEngine.rotationMatrix[0][y][x] > 3)
                                {
                                    flowe.setRotation(0, y, x, 0, false);
                                }
                                // Turns the quarter-turn index into a mesh angle: index 0 gives
                                // -180 on the first axis and index 1 gives -270.
                                flowe.getPipeMatrix(0, y, x).transform.rotation = Quaternion.Euler(-(FlowEngine.rotationMatrix[0][y][x]) * 90 - 180, 90.0f, 270.0f);
                                flowe.getPipeMatrix(0, y, x).renderer.material.SetTexture("_ketto", null);
                                flowe.setFrameMatrix(0, y, x, -1);
                                updateRotated = true;

                                flowe.nullmask(0, y, x);

                                // Each rotation also adds one to the persistent tap total.
                                PlayerPrefs.SetInt("sumtap", PlayerPrefs.GetInt("sumtap") + 1);
                                rollSo.audio.Play();
                            }

                        }
                    }
                }
            }

            // Counts down toward the next cave animation frame.
            caveslow--;

            // Each debug flag skips one stage: masking, the engine run or the graphics update.
            if (!debug1)
            {
                flowe.MaskAll(updateRotated);
                updateRotated = false;
            }

            // The engine runs only after the countdown. When it reports the end, the score becomes
            // 0 and the blink phase starts. PipeGraphicUpdate, called in the same step, then saves
            // that result because win2 is set.
            if (!debug2 && ((gui_time <= 0 && flowe.RunGameEngine(ref xvektor))))
            {
                trulyWin = false;
                win2 = true;
                waitforit = true;
                points = 0;
                Debug.Log("vége");
            }
            if (!debug3 && gui_time <= 0)
            {
                PipeGraphicUpdate();
            }

            // Every third step, each cave animation moves to its next texture, cycling through
            // frames 0 to 8.
            if (caveslow < 0)
            {
                for (int a = 0; a < 5; a++)
                {
                    if (builder.caveanims[a] != null)
                    {
                        builder.caveanims[a].renderer.material.SetTexture("_egy", builder.cavetex[builder.caveanimsidle[a]]);
                        builder.caveanimsidle[a]++;
                        if (builder.caveanimsidle[a] == 9)
                        {
                            builder.caveanimsidle[a] = 0;
                        }
                    }
                }
                caveslow = 2;
            }

            builder.AnimPlay();
        }
        // On the blink phase's first step, if the target pipe lies outside the window, every pipe
        // is shown and retextured. The camera is then centred on the pipe: column 20, row 8 gives
        // a camera at (7.5, -7).
        if (waitforit)
        {
            if (waiter == 0)
            {
                int z = (int)xvektor.x, y = (int)xvektor.y, x = (int)xvektor.z;
                if (y < ScrollerFrame.y || y > ScrollerFrame.y + ScrollerFrame.height - 2 || x < ScrollerFrame.x || x > (ScrollerFrame.x) - 2 + ScrollerFrame.width)
                {
                    for (int i = 0; i < flowe.getPosCount(); i++)
                    {
                        z = flowe.getPosZ(i);
                        y = flowe.getPosY(i);
                        x = flowe.getPosX(i);
                        flowe.getPipeMatrix(z, y, x).renderer.enabled = true;
                        if (flowe.getFrameMatrix(z, y, x) >= 0)
                        {
                            pipeMatrixMaterial[z][y][x].SetTexture("_ketto", texClass.getTexture((flowe.levelMatrix[z][y][x] - flowe.levelMatrix[z][y][x] % 100) / 100, flowe.levelMatrix[z][y][x] % 100, (flowe.getFlowInMatrix(z, y, x) < 0) ? flowe.getRotation(z, y, x) : flowe.getFlowInMatrix(z, y, x), flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), false), flowe.getFrameMatrix(z, y, x) - 1));
                        }

                        builder.Scroll(1000.0f, 1000.0f, 0, 0);
                        mcamera.transform.position = new Vector3(-2.5f + xvektor.z / 2.0f, -5f - (xvektor).y / 4, mcamera.transform.position.z);
                        Debug.Log(xvektor + " xvektor");
                    }
                }
            }
            
            // The target pipe's renderer toggles every 5 steps, so it blinks 12 times over the
            // 60-step phase.
            waiter++;
            if (waiter % 5 == 0)
            {
                flowe.getPipeMatrix((int)xvektor.x, (int)xvektor.y, (int)xvektor.z).renderer.enabled = !flowe.getPipeMatrix((int)xvektor.x, (int)xvektor.y, (int)xvektor.z).renderer.enabled;
            }
            // After 60 steps the end screen appears. The pump and banner are placed at points
            // given on a 320x480 reference screen and converted to world space. This is the path
            // that spawns them for a zero score.
            if (waiter >= 60)
            {
                waitforit = false;
                Vector3 p = mcamera.camera.ScreenToWorldPoint(new Vector3(65 * (Screen.width / 320f), 24 * (Screen.height / 480f), camera.nearClipPlane));
                GameObject pump = (GameObject)Instantiate(pump1prefab, new Vector3(p.x, p.y, -6f), Quaternion.Euler(0.0f, 180.0f, 0.0f));
                pump.transform.localScale = new Vector3(1f, 1f, 1f);

                p = mcamera.camera.ScreenToWorldPoint(new Vector3(160 * (Screen.width / 320f), 64 * (Screen.height / 480f), camera.nearClipPlane));
                GameObject banner = (GameObject)Instantiate(bannerprefab, new Vector3(p.x, p.y, -5f), Quaternion.Euler(90.0f, 180.0f, 0.0f));
                banner.transform.localScale = new Vector3(1280f, 1f, 320f);
            }
        }

    }
    /// <summary>
    /// Walks every pipe position in the flow engine. It keeps visibility in step with the scroll
    /// window, recolours fluids, sets frame textures and outlines, advances the frame counters and
    /// decides the win. On the first finish it saves the scores and reports their total.
    /// </summary>
    private void PipeGraphicUpdate()
    {
        // Both dividers count down once per call; when they reach zero, frames advance and a
        // scoring tick happens.
        idleslow--;
        flowslow--;
        int rot = 0;

        // Win is assumed true here, and any pipe that is still unfinished clears it below.
        win = true;

        bool closed = false;


        // After a scroll, shows layer-0 pipes with rows from Fy to Fy+1+H and columns from Fx-1 to
        // Fx-1+W, and layer-1 pipes with rows from Fy-1 to Fy-1+H; all others are hidden.
        if (ScrollChecked)
        {
            for (int a = 0; a < flowe.getPosCount(); a++)
            {
                int y = flowe.getPosY(a), x = flowe.getPosX(a);
                if (flowe.levelMatrix[0][y][x] > 0)
                {
                    if (y >= ScrollerFrame.y && y <= ScrollerFrame.y + 1 + ScrollerFrame.height && x >= ScrollerFrame.x - 1 && x <= (ScrollerFrame.x - 1) + ScrollerFrame.width)
                    {
                        if (!flowe.getPipeMatrix(0, y, x).renderer.enabled)
                        {
                            flowe.getPipeMatrix(0, y, x).renderer.enabled = true;
                        }
                    }
                    else
                    {
                        if (flowe.getPipeMatrix(0, y, x).renderer.enabled)
                        {
                            flowe.getPipeMatrix(0, y, x).renderer.enabled = false;
                        }
                    }
                }
                if (flowe.levelMatrix[1][y][x] > 0 && flowe.getPipeMatrix(1, y, x))
                {
                    if (y >= ScrollerFrame.y - 1 && y <= ScrollerFrame.y - 1 + ScrollerFrame.height && x >= ScrollerFrame.x - 1 && x <= (ScrollerFrame.x - 1) + ScrollerFrame.width)
                    {
                        if (!FlowEngine.pipeMatrix[1][y][x].renderer.enabled)
                        {
                            FlowEngine.pipeMatrix[1][y][x].renderer.enabled = true;
                        }
                    }
                    else
                    {
                        if (FlowEngine.pipeMatrix[1][y][x].renderer.enabled)
                        {
                            FlowEngine.pipeMatrix[1][y][x].renderer.enabled = false;
                        }
                    }
                }
            }
        }

        if (!trulyWin)
        {
            for (int a = 0; a < flowe.getPosCount(); a++)
            {
                int z = flowe.getPosZ(a), y = flowe.getPosY(a), x = flowe.getPosX(a);
                // A type-6 pipe blocks the win unless its frame is between 0 and 99.
                if (flowe.levelMatrix[z][y][x] % 100 == 6)
                {
                    if (flowe.getFrameMatrix(z, y, x) > 99 || flowe.getFrameMatrix(z, y, x) < 0)
                    {
                        win = false;
                    }
                }

                // Only pipes with a running frame counter (above 0) are updated here.
                if (flowe.getFrameMatrix(z, y, x) > 0)
                {
                    int i = 0, inClosedSystem = 0;
                    bool reached = false;
                    // need is the hundreds part of the cell value: 305 gives 3.
                    int need = (flowe.levelMatrix[z][y][x] - flowe.levelMatrix[z][y][x] % 100) / 100;
                    int newFluid = -2;
                    // The fluid grids are three times finer than the pipe grid, and y*3+1, x*3+1
                    // is the centre of a pipe's 3x3 block: pipe (2, 4) reads fluid cell (7, 13). A
                    // value of -1 in newFluid stops later starts from changing the colour.
                    if (flowe.levelMatrix[z][y][x] % 100 != 0)
                    {
                        for (int st = 0; st < flowe.startCount; st++)
                        {
                            Vector3 start = flowe.startPipes[st];
                            if (MyAbs(flowe.getFluidsMatrix(i, z, y * 3 + 1, x * 3 + 1)) > 150)
                            {
                                if (newFluid != -1 && flowe.getSmallFluidsMatrix(i, z, y * 3 + 1, x * 3 + 1) < 100)
                                {

                                    for (int o = 0; o < flowe.startCount; o++)
                                    {
                                        if (flowe.getFluidsMatrix(i, z, y * 3 + 1, x * 3 + 1) < -150)
                                        {
                                            newFluid = MyAbs(flowe.getFluidsMatrix(i, (int)start.z, (int)start.y * 3 + 1, (int)start.x * 3 + 1)) - 150;
                                        }
                                        break;
                                    }
                                }
                                else
                                {
                                    if (flowe.getSmallFluidsMatrix(i, z, y * 3 + 1, x * 3 + 1) - 150 == need)
                                    {
                                        newFluid = -1;
                                    }
                                }
                            }

                            i++;
                        }
                    }

                    // Keeps the type and replaces the hundreds part: value 305 with newFluid 2
                    // becomes 205.
                    if (newFluid >= 0)
                        flowe.levelMatrix[z][y][x] = newFluid * 100 + flowe.levelMatrix[z][y][x] % 100;


                    i = 0;
                    reached = false;
                    // A pipe counts as reached when the small-fluid value has magnitude 100 or
                    // more, or when it has a flow direction and a frame of 100 or above.
                    for (int o = 0; o < flowe.startCount; o++)
                    {
                        if (!reached && flowe.getFluidsMatrix(i, z, y * 3 + 1, x * 3 + 1) < 100 && flowe.getFluidsMatrix(i, z, y * 3 + 1, x * 3 + 1) > 50 && flowe.getFrameMatrix(z, y, x) > 0)
                        {
                            reached = false;
                        }
                        else if (MyAbs(flowe.getSmallFluidsMatrix(i, z, y * 3 + 1, x * 3 + 1)) >= 100 || (flowe.getFlowInMatrix(z, y, x) > -1 && flowe.getFrameMatrix(z, y, x) >= 100))
                        {
                            reached = true;
                        }
                        i++;
                    }

                    // Any start whose system is not closed prevents the win. The first closed
                    // start whose fluid is in this pipe marks it as part of a closed system. If
                    // the pipe had no outline, it is set to 2 and the closing sound is queued.
                    for (int o = 0; o < flowe.startCount; o++)
                    {
                        if (!flowe.closedSystem[o])
                        {
                            win = false;
                        }

                        if (inClosedSystem == 0 && flowe.closedSystem[o] && flowe.getSmallFluidsMatrix(o, z, y * 3 + 1, x * 3 + 1) > 150)
                        {
                            if (flowe.getOutline(z, y, x) < 1)
                            {
                                flowe.setOutline(z, y, x, 2);
                                closed = true;
                            }
                            inClosedSystem = 1;
                        }
                    }

                    // An unreached pipe with a frame goes back to -1 and its flow overlay is
                    // cleared.
                    if (!reached && flowe.getFrameMatrix(z, y, x) > -1)
                    {
                        flowe.setFrameMatrix(z, y, x, -1);
                        if (pipeMatrixMaterial[z][y][x].GetTexture("_ketto") != null)
                        {
                            pipeMatrixMaterial[z][y][x].SetTexture("_ketto", null);
                        }
                    }

                    // A pipe without a frame but with an outline gets its plain outline texture
                    // back, and its outline flag is cleared.
                    if (flowe.getFrameMatrix(z, y, x) == -1 && flowe.getOutline(z, y, x) != 0)
                    {
                        flowe.getPipeMatrix(z, y, x).renderer.material.SetTexture("_harom", texClass.getPipeTexture(flowe.levelMatrix[z][y][x] % 100, flowe.getRotation(z, y, x), flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), true), 1, false));

                        flowe.setOutline(z, y, x, 0);
                    }

                    // Visible pipes with a frame get the flow frame texture. Direction is the
                    // flow-in side when there is one, otherwise the rotation, and the texture
                    // index is the frame minus 1.
                    if (y >= (int)ScrollerFrame.y - 1 && y <= (int)ScrollerFrame.y - 1 + (int)ScrollerFrame.height && x >= (int)ScrollerFrame.x - 1 && x <= (int)ScrollerFrame.x - 1 + (int)ScrollerFrame.width && flowe.getFrameMatrix(z, y, x) >= 0)
                    {
                        pipeMatrixMaterial[z][y][x].SetTexture("_ketto", texClass.getTexture((flowe.levelMatrix[z][y][x] - flowe.levelMatrix[z][y][x] % 100) / 100, flowe.levelMatrix[z][y][x] % 100, (flowe.getFlowInMatrix(z, y, x) < 0) ? flowe.getRotation(z, y, x) : flowe.getFlowInMatrix(z, y, x), flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), false), flowe.getFrameMatrix(z, y, x) - 1));

                        // Outside a closed system the plain outline is restored. Inside, a pipe
                        // with outline 2 gets the highlighted outline once and is then marked 1,
                        // so it is not repainted.
                        if (inClosedSystem == 0 && flowe.getOutline(z, y, x) > 0)
                        {
                            pipeMatrixMaterial[z][y][x].SetTexture("_harom", texClass.getPipeTexture(flowe.levelMatrix[z][y][x] % 100, flowe.getRotation(z, y, x), flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), true), 1, false));
                            flowe.setOutline(z, y, x, 0);
                        }
                        else if (inClosedSystem == 1 && flowe.getOutline(z, y, x) == 2)
                        {
                            pipeMatrixMaterial[z][y][x].SetTexture("_harom", texClass.getPipeTexture(flowe.levelMatrix[z][y][x] % 100, flowe.getRotation(z, y, x), flowe.getInOut(z, y, x, flowe.getRotation(z, y, x), true), 1, true));
                            flowe.setOutline(z, y, x, 1);
                        }
                    }
                }


                // Any pipe with a frame that is not in a closed system's outline blocks the win.
                if (flowe.getOutline(z,y,x) <1 && flowe.getFrameMatrix(z,y,x) >-1)
                {
                    win = false;
                }

                // Frames 1 to 8 step on the idle divider. Frame 9 and other values step on the
                // flow divider and block the win. 10 and 110 wrap to 1, so 1 to 9 loop and 100 to
                // 109 drop back into that loop.
                if (flowe.getFrameMatrix(z, y, x) > 0)
                {
                    if (flowe.getFrameMatrix(z, y, x) == 10)
                    {
                        flowe.setFrameMatrix(z, y, x, 1);
                    }
                    else if (flowe.getFrameMatrix(z, y, x) == 110)
                    {
                        flowe.setFrameMatrix(z, y, x, 1);
                    }
                    else if (flowe.getFrameMatrix(z, y, x) < 9)
                    {
                        if (idleslow <= 0)
                        {
                            flowe.setFrameMatrix(z, y, x, flowe.getFrameMatrix(z, y, x) + 1);
                        }
                    }
                    else
                    {
                        if (flowslow <= 0)
                        {
                            flowe.setFrameMatrix(z, y, x, flowe.getFrameMatrix(z, y, x) + 1);
                        }
                        win = false;
                        // Pipe types 0, 1 and 6 turn to match their flow-in side using rotHelp.
                        if (flowe.levelMatrix[z][y][x] % 100 == 1 || flowe.levelMatrix[z][y][x] % 100 == 6 || flowe.levelMatrix[z][y][x] % 100 == 0)
                        {
                            rot = rotHelp[flowe.levelMatrix[z][y][x] % 100, flowe.getFlowInMatrix(z, y, x)];

                            //if the pipe is the frontally glass tube
                            if (flowe.levelMatrix[1][y][x] % 100 == 1 && rot == 1)
                            {
                                flowe.getPipeMatrix(z, y, x).transform.rotation = Quaternion.Euler(90.0f, 180.0f, 0.0f);
                                rot = -1;
                            }

                            if (rot != -1 && FlowEngine.rotationMatrix[z][y][x] != rot)
                            {
                                flowe.setRotation(z, y, x, rot, false);
                                flowe.getPipeMatrix(z, y, x).transform.rotation = Quaternion.Euler(-(FlowEngine.rotationMatrix[z][y][x]) * 90 - 180, 90.0f, 270.0f);
                            }
                        }
                        else if (flowe.levelMatrix[z][y][x] % 100 == 4)
                        {
                            rot = rotHelp[flowe.levelMatrix[z][y][x] % 100, flowe.getFlowInMatrix(z, y, x)];

                            if (rot != -1 && FlowEngine.rotationMatrix[z][y][x] != rot)
                            {
                                flowe.setRotation(z, y, x, rot, false);
                                flowe.getPipeMatrix(z, y, x).transform.rotation = Quaternion.Euler(-(FlowEngine.rotationMatrix[z][y][x]) * 90 - 180, 90.0f, 270.0f);
                            }

                        }
                    }
                }
            }
        }
        // Clearing the flag makes the visibility pass run only once per scroll step.
        if (ScrollChecked)
        {
            ScrollChecked = false;
        }
        if (idleslow <= 0)
        {
            idleslow = 2;
        }
        // Each flow period of two calls adds a point while the level is still running, so the
        // score grows with survival time.
        if (flowslow <= 0)
        {
            flowslow = flowslow2;
            if (!isPaused && !win && !tutorial && !win2)
            {
                points++;
            }
        }

        // Runs the end handling once: it sets both win flags, saves the score and plays the end
        // sound.
        if (win || win2)
        {
            if (!trulyWin)
            {
                trulyWin = true;
                win = true;
                win2 = true;

                int sum = 0;
                // Saves when there is no record or when points are at least the record; a tie
                // rewrites the same value.
                if (!PlayerPrefs.HasKey("pointsC" + (challengemenuscript.LevelToLoad)))
                {
                    PlayerPrefs.SetInt("pointsC" + (challengemenuscript.LevelToLoad), points);
                }
                else if (PlayerPrefs.GetInt("pointsC" + (challengemenuscript.LevelToLoad)) <= points)
                {
                    PlayerPrefs.SetInt("pointsC" + (challengemenuscript.LevelToLoad), points);
                }

                // Unlocks the next level by storing a 0 score, but only after a scoring finish
                // below level 60.
                if (challengemenuscript.LevelToLoad < 60 && points > 0 && !PlayerPrefs.HasKey("pointsC" + (challengemenuscript.LevelToLoad + 1)))
                {
                    //unlock the next level
                    PlayerPrefs.SetInt("pointsC" + (challengemenuscript.LevelToLoad + 1), 0);
                }

                // Adds up the saved scores of levels 1 to 120 in both sets, plus the 20 pack
                // levels if "Pack1" exists. The total is reported only outside the editor.
                for (int a = 1; a < 121; a++)
                {
                    sum += PlayerPrefs.GetInt("points" + a);
                    if (PlayerPrefs.HasKey("pointsC" + a))
                    {
                        sum += PlayerPrefs.GetInt("pointsC" + (a ));
                    }
                }
                if (PlayerPrefs.HasKey("Pack1"))
                {
                    for (int a = 1; a < 21; a++)
                    {
                        sum += PlayerPrefs.GetInt("pointsPack1" + a);
                    }
                }


                if (!Application.isEditor)
                {
                    Game2Script._reportScore(sum, 0);
                }

                endSo.audio.Play();
                endSaved = true;

                // A scoring finish spawns the pump and banner here; a zero finish spawns them when
                // FixedUpdate's blink phase ends.
                if (points > 0)
                {
                    Vector3 p = mcamera.camera.ScreenToWorldPoint(new Vector3(65 * (Screen.width / 320f), 24 * (Screen.height / 480f), camera.nearClipPlane));
                    GameObject pump = (GameObject)Instantiate(pump1prefab, new Vector3(p.x, p.y, -6f), Quaternion.Euler(0.0f, 180.0f, 0.0f));
                    pump.transform.localScale = new Vector3(1f, 1f, 1f);

                    p = mcamera.camera.ScreenToWorldPoint(new Vector3(160 * (Screen.width / 320f), 64 * (Screen.height / 480f), camera.nearClipPlane));
                    GameObject banner = (GameObject)Instantiate(bannerprefab, new Vector3(p.x, p.y, -5f), Quaternion.Euler(90.0f, 180.0f, 0.0f));
                    banner.transform.localScale = new Vector3(1280f, 1f, 320f);
                }
            }
        }
        // Plays the closing sound at most once per call, however many pipes joined a closed
        // system.
        if (closed)
        {
            closedSo.audio.Play();
        }

    }

    private float MyAbs(float f)
    {
        if (f < 0)
            return -f;
        else
            return f;
    }
    private int MyAbs(int f)
    {
        if (f < 0)
            return -f;
        else
            return f;
    }

    /// <summary>
    /// Sets the hint overlay on every pipe from its type and hint rotation. Types 0, 1 and 6 use
    /// water1 for rotation 0 or 2 and water2 otherwise; types 2, 3 and 5 each map their four
    /// rotations to four textures; type 4 uses water11. With hint off, tex stays null and every
    /// overlay is cleared.
    /// </summary>
    private void DoShowHint()
    {
        Texture2D tex = null;
        for (int a = 0; a < flowe.getPosCount(); a++)
        {
            int z = flowe.getPosZ(a), y = flowe.getPosY(a), x = flowe.getPosX(a);


            if (hint)
            {
                if (flowe.levelMatrix[z][y][x] % 100 == 1 || flowe.levelMatrix[z][y][x] % 100 == 0 || flowe.levelMatrix[z][y][x] % 100 == 6)
                {
                    if (flowe.getHintRotation(z, y, x) == 0 || flowe.getHintRotation(z, y, x) == 2)
                    {
                        tex = hintek[1];
                    }
                    else
                    {
                        tex = hintek[2];
                    }
                }
                else if (flowe.levelMatrix[z][y][x] % 100 == 2)
                {
                    if (flowe.getHintRotation(z, y, x) == 3)
                    {
                        tex = hintek[3];
                    }
                    else if (flowe.getHintRotation(z, y, x) == 0)
                    {
                        tex = hintek[4];
                    }
                    else if (flowe.getHintRotation(z, y, x) == 1)
                    {
                        tex = hintek[5];
                    }
                    else if (flowe.getHintRotation(z, y, x) == 2)
                    {
                        tex = hintek[6];
                    }
                }
                else if (flowe.levelMatrix[z][y][x] % 100 == 3)
                {
                    if (flowe.getHintRotation(z, y, x) == 2)
                    {
                        tex = hintek[7];
                    }
                    else if (flowe.getHintRotation(z, y, x) == 3)
                    {
                        tex = hintek[8];
                    }
                    else if (flowe.getHintRotation(z, y, x) == 0)
                    {
                        tex = hintek[9];
                    }
                    else if (flowe.getHintRotation(z, y, x) == 1)
                    {
                        tex = hintek[10];
                    }
                }
                else if (flowe.levelMatrix[z][y][x] % 100 == 4)
                {
                    tex = hintek[11];
                }
                else if (flowe.levelMatrix[z][y][x] % 100 == 5)
                {
                    if (flowe.getHintRotation(z, y, x) == 3)
                    {
                        tex = hintek[12];
                    }
                    else if (flowe.getHintRotation(z, y, x) == 0)
                    {
                        tex = hintek[13];
                    }
                    else if (flowe.getHintRotation(z, y, x) == 1)
                    {
                        tex = hintek[14];
                    }
                    else if (flowe.getHintRotation(z, y, x) == 2)
                    {
                        tex = hintek[15];
                    }
                }
            }

            // A negative hint rotation always clears this pipe's overlay.
            if (flowe.getHintRotation(z, y, x) < 0)
            {
                tex = null;
            }

            pipeMatrixMaterial[z][y][x].SetTexture("_negy", tex);

            // Where the layer-1 pipe is type 1, extra overlays are set on both layers: rotation 0
            // sets both, -2 sets only layer 0 and -3 sets only layer 1.
            if (flowe.levelMatrix[1][y][x] % 100 == 1)
            {
                if (hint)
                {
                    if (flowe.getHintRotation(z, y, x) == 0)
                    {
                        pipeMatrixMaterial[0][y][x].SetTexture("_negy", Resources.Load("Hint/water/water2") as Texture2D);
                        pipeMatrixMaterial[1][y][x].SetTexture("_negy", Resources.Load("Hint/water/water1") as Texture2D);
                    }
                    if (flowe.getHintRotation(z, y, x) == -2)
                    {
                        pipeMatrixMaterial[0][y][x].SetTexture("_negy", Resources.Load("Hint/water/water2") as Texture2D);
                    }
                    if (flowe.getHintRotation(z, y, x) == -3)
                    {
                        pipeMatrixMaterial[1][y][x].SetTexture("_negy", Resources.Load("Hint/water/water1") as Texture2D);
                    }
                }
            }

        }
    }

}
