/*
 * Simulates fluid spreading through a two-layer pipe grid and decides, for each start pipe,
 * whether its network is closed. Each coarse cell of the two layers is mirrored by a 3x3 block of
 * subcells, both in fluidMatrix and in per-start copies named systems and smallSystems.
 * Start_Init0 allocates the grids. Start_Init must run after it, once levelMatrix and
 * rotationMatrix hold the level: it finds the start pipes, sizes the per-start arrays and calls
 * MaskAll, which uses MaskOne to paint each pipe's openings into the subcell grids. RunGameEngine
 * then walks each start's subcells with the recursive RunFrom. RunFrom marks visited subcells,
 * pushes fluid into adjacent empty pipes, spawns collision objects where two fluid types meet, and
 * clears the shared static closed flag on any leak.
 */
using UnityEngine;
using System.Collections;

public class FlowEngineC1 : FlowEngine {

    /// <summary>
    /// Static, so every instance shares one flag. RunGameEngine sets it true before each start's
    /// walk, and RunFrom clears it on any leak, type mismatch or cell that is still filling.
    /// </summary>
    static bool closed;
    /// <summary>
    /// Set by RunFrom when a walk meets a piece whose code (level % 100) is 6. A start counts as
    /// closed only if this is also true.
    /// </summary>
    static bool reachEnd;
    /// <summary>
    /// Lists other start pipes reached by an earlier start's walk in the current pass, stored as
    /// (column, row, index of the walking start). It is rebuilt on every RunGameEngine call.
    /// </summary>
    ArrayList skipSyss = new ArrayList();
    /// <summary>
    /// Allocates every grid as two layers, index 0 and 1, of world_height rows by world_width
    /// columns. fluidMatrix, outlineMatrix and coll1Matrix get three times as many rows and
    /// columns, so coarse cell (r, c) owns subcell rows 3r..3r+2 and columns 3c..3c+2.
    /// </summary>
    public void Start_Init0() {
        // Collects start pipe positions during Start_Init, before the fixed-size per-start arrays
        // can be sized.
        startPipesH = new ArrayList();
        levelMatrix = new int[2][][];
        frameMatrix = new int[2][][];
        rotationMatrix = new int[2][][];
        rotationHintMatrix = new int[2][][];
        pipeMatrix = new GameObject[2][][];

        flowInMatrix = new int[2][][];
        endPipes = new int[2][][];

        coll2Matrix = new int[2][][];

        levelMatrix[0] = new int[Game2Script.world_height][];
        levelMatrix[1] = new int[Game2Script.world_height][];

        frameMatrix[0] = new int[Game2Script.world_height][];
        frameMatrix[1] = new int[Game2Script.world_height][];

        rotationMatrix[0] = new int[Game2Script.world_height][];
        rotationMatrix[1] = new int[Game2Script.world_height][];

        rotationHintMatrix[0] = new int[Game2Script.world_height][];
        rotationHintMatrix[1] = new int[Game2Script.world_height][];
        
        flowInMatrix[0] = new int[Game2Script.world_height][];
        flowInMatrix[1] = new int[Game2Script.world_height][];

        endPipes[0] = new int[Game2Script.world_height][];
        endPipes[1] = new int[Game2Script.world_height][];

        pipeMatrix[0] = new GameObject[Game2Script.world_height][];
        pipeMatrix[1] = new GameObject[Game2Script.world_height][];

        coll2Matrix[0] = new int[Game2Script.world_height][];
        coll2Matrix[1] = new int[Game2Script.world_height][];

        for (int i = 0; i < Game2Script.world_height; i++) {
            levelMatrix[0][i] = new int[Game2Script.world_width];
            levelMatrix[1][i] = new int[Game2Script.world_width];

            frameMatrix[0][i] = new int[Game2Script.world_width];
            frameMatrix[1][i] = new int[Game2Script.world_width];

            rotationMatrix[0][i] = new int[Game2Script.world_width];
            rotationMatrix[1][i] = new int[Game2Script.world_width];

            rotationHintMatrix[0][i] = new int[Game2Script.world_width];
            rotationHintMatrix[1][i] = new int[Game2Script.world_width];

            flowInMatrix[0][i] = new int[Game2Script.world_width];
            flowInMatrix[1][i] = new int[Game2Script.world_width];

            endPipes[0][i] = new int[Game2Script.world_width];
            endPipes[1][i] = new int[Game2Script.world_width];

            coll2Matrix[0][i] = new int[Game2Script.world_width];
            coll2Matrix[1][i] = new int[Game2Script.world_width];

            pipeMatrix[0][i] = new GameObject[Game2Script.world_width];
            pipeMatrix[1][i] = new GameObject[Game2Script.world_width];
        }
        
        // Unlike the other grids, this one is rectangular rather than jagged, so it is indexed
        // [layer, row, column].
        rotationDefMatrix = new int[2, Game2Script.world_height, Game2Script.world_width];
        fluidMatrix = new int[2][][];
        outlineMatrix = new int[2][][];
        coll1Matrix = new int[2][][];
        
        // Within a block, (3r, 3c+1) is the top opening, (3r+1, 3c) the left, (3r+2, 3c+1) the
        // bottom, (3r+1, 3c+2) the right and (3r+1, 3c+1) the centre. These match side numbers 0,
        // 1, 2 and 3 used by MaskOne and RunFrom.
        fluidMatrix[0] = new int[3 * Game2Script.world_height][];
        fluidMatrix[1] = new int[3 * Game2Script.world_height][];
        
        outlineMatrix[0] = new int[3 * Game2Script.world_height][];
        outlineMatrix[1] = new int[3 * Game2Script.world_height][];

        coll1Matrix[0] = new int[3 * Game2Script.world_height][];
        coll1Matrix[1] = new int[3 * Game2Script.world_height][];

        // Three subcell rows and columns per coarse row and column, for both layers.
        for (int j = 0; j < (3 * Game2Script.world_height); j++) {
            fluidMatrix[0][j] = new int[3 * Game2Script.world_width];
            fluidMatrix[1][j] = new int[3 * Game2Script.world_width];

            outlineMatrix[0][j] = new int[3 * Game2Script.world_width];
            outlineMatrix[1][j] = new int[3 * Game2Script.world_width];

            coll1Matrix[0][j] = new int[3 * Game2Script.world_width];
            coll1Matrix[1][j] = new int[3 * Game2Script.world_width];            
        }

        // Coarse cells start with no pipe object and -1 for frame, entry side and rotation.
        // RunFrom only pushes fluid into an empty neighbouring pipe whose frame is still -1.
        for (int i = 0; i < Game2Script.world_height; i++) {
            for (int j = 0; j < Game2Script.world_width; j++) {
                pipeMatrix[0][i][j] = null;
                pipeMatrix[1][i][j] = null;

                frameMatrix[0][i][j] = -1;
                frameMatrix[1][i][j] = -1;

                flowInMatrix[0][i][j] = -1;
                flowInMatrix[1][i][j] = -1;

                rotationMatrix[0][i][j] = -1;
                rotationMatrix[1][i][j] = -1;

                outlineMatrix[0][i][j] = 0;
                outlineMatrix[1][i][j] = 0;
            }
        }

    }

    /// <summary>
    /// Finds start pieces on layer 0 and makes the neighbour each one faces the actual start pipe.
    /// It then sizes every per-start array and paints the initial masks through MaskAll.
    /// </summary>
    public void Start_Init() {
        // Holds the fluid type of each start, which is the hundreds digit of its level value, in
        // the same order as startPipesH.
        ArrayList pFType = new ArrayList();

        for (int i = 0; i < Game2Script.world_height; i++) {
            for (int j = 0; j < Game2Script.world_width; j++) {
                // A start piece has a level value that is a positive multiple of 100 below 1000,
                // so its piece code (value % 100) is 0 and its type is value / 100. For example,
                // 300 is a type-3 start. The faced neighbour gets a copy of the value and frame 1.
                // No bounds check is made, so a start must not face off the grid.
                if (levelMatrix[0][i][j] % 100 == 0 && levelMatrix[0][i][j] > 0 && levelMatrix[0][i][j] < 1000) {
                    // Rotation picks the neighbour: 0 is the row above, 3 the column to the left,
                    // 2 the row below and 1 the column to the right. Positions are stored as
                    // (column, row, layer 0).
                    if (rotationMatrix[0][i][j] == 0) {
                        frameMatrix[0][i - 1][j] = 1;
                        levelMatrix[0][i - 1][j] = levelMatrix[0][i][j];
                        startPipesH.Add((new Vector3(j, i - 1, 0)));
                        pFType.Add(levelMatrix[0][i - 1][j] / 100);
                    } else
                        if (rotationMatrix[0][i][j] == 3) {
                            frameMatrix[0][i][j - 1] = 1;
                            levelMatrix[0][i][j - 1] = levelMatrix[0][i][j];
                            startPipesH.Add((new Vector3(j - 1, i, 0)));
                            pFType.Add(levelMatrix[0][i][j - 1] / 100);
                        } else
                            if (rotationMatrix[0][i][j] == 2) {
                                frameMatrix[0][i + 1][j] = 1;
                                levelMatrix[0][i + 1][j] = levelMatrix[0][i][j];
                                startPipesH.Add((new Vector3(j, i + 1, 0)));
                                pFType.Add(levelMatrix[0][i + 1][j] / 100);

                            } else
                                if (rotationMatrix[0][i][j] == 1) {
                                    // The copy written to column j+1 is met on the very next loop
                                    // step, holding the same value. If that cell also has rotation
                                    // 1, this test sees its left neighbour equal to it and stops
                                    // it spawning a further start at j+2.
                                    if(j == 0 || levelMatrix[0][i][j] != levelMatrix[0][i][j-1]) {
                                    frameMatrix[0][i][j + 1] = 1;
                                    levelMatrix[0][i][j + 1] = levelMatrix[0][i][j];
                                    startPipesH.Add((new Vector3(j + 1, i, 0)));
                                    pFType.Add(levelMatrix[0][i][j + 1] / 100);
                                    }
                                }
                }

                //different types of pipes are not checked
            }
        }

        // From here the count is fixed. Every per-start array is indexed in the order the scan
        // found starts: row by row, left to right.
        startCount = startPipesH.Count;
        startPipes = new Vector3[startPipesH.Count];
        vz = new int[startPipesH.Count];
        vy = new int[startPipesH.Count];
        vx = new int[startPipesH.Count];
        startPipesType = new int[startPipesH.Count];
        closedSystem = new bool[startPipesH.Count];

        systems = new int[startCount][][][];
        smallSystems = new int[startCount][][][];

        int sI = 0;
        foreach (Vector3 t in startPipesH) {
            // vx, vy and vz repeat the same coordinates as ints. vz is 0 for every start, since
            // the scan only covers layer 0.
            startPipes[sI] = new Vector3((int)t.x, (int)t.y, (int)t.z);

            vz[sI] = (int)t.z;
            vy[sI] = (int)t.y;
            vx[sI] = (int)t.x;

            // Each start gets its own full-size two-layer subcell grids, so walks of different
            // starts mark visited subcells without touching each other. systems and smallSystems
            // together take 36 ints per coarse cell per start.
            systems[sI] = new int[2][][];
            systems[sI][0] = new int[3 * Game2Script.world_height][];
            systems[sI][1] = new int[3 * Game2Script.world_height][];

            for (int j = 0; j < 3 * Game2Script.world_height; j++) {
                systems[sI][0][j] = new int[3 * Game2Script.world_width];
                systems[sI][1][j] = new int[3 * Game2Script.world_width];
            }

            smallSystems[sI] = new int[2][][];
            smallSystems[sI][0] = new int[3 * Game2Script.world_height][];
            smallSystems[sI][1] = new int[3 * Game2Script.world_height][];

            for (int j = 0; j < 3 * Game2Script.world_height; j++) {
                smallSystems[sI][0][j] = new int[3 * Game2Script.world_width];
                smallSystems[sI][1][j] = new int[3 * Game2Script.world_width];
            }

            closedSystem[sI] = false;
            sI++;
        }

        sI = 0;
        // pFType was filled in the same order as startPipesH, so index sI lines up with
        // startPipes[sI].
        foreach (int t in pFType) {
            startPipesType[sI] = t;

            Debug.Log("start: " + startPipesType[sI]);

            sI++;
        }

        // Paints pipe openings before any RunGameEngine call, so the start subcells already hold
        // fluid values when the first walk begins.
        MaskAll(true);

        Debug.Log("MASKALL FIRST");

    }

    /// <summary>
    /// Repaints every listed position with MaskOne. It then overwrites each start pipe's centre and
    /// inward opening with fluid of its source's type, in fluidMatrix and in every start's systems
    /// and smallSystems.
    /// </summary>
    public void MaskAll(bool go) {
        // posZ, posY and posX give the layer, row and column of each position. This pass also
        // resets the centre of any cell whose frame lies outside 1..110 to the empty value 1.
        for (int i = 0; i < posCount; i++) {
            MaskOne(posZ[i], posY[i], posX[i]);
        }
        Vector3 v;
        // The start overrides come second, so they win over whatever MaskOne wrote into the same
        // subcells.
        for (int i = 0; i < startCount; i++) {
            v = new Vector3((int)startPipes[i].x, (int)startPipes[i].y, (int)startPipes[i].z);


            // The case chooses which neighbour supplies the type and which opening is filled. 0
            // reads the row below and fills the bottom opening, 1 the column to the left and the
            // left opening, 2 the row above and the top opening, 3 the column to the right and the
            // right opening. The value is 50 plus the neighbour's hundreds digit: a neighbour of
            // 300 gives (300 - 0) / 100 = 3, so 53.
            switch (getRotation((int)v.z, (int)v.y, (int)v.x)) {
                case 0:
                    fluidMatrix[(int)v.z][3 * (int)v.y + 2][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y + 1][(int)v.x] - (levelMatrix[(int)v.z][(int)v.y + 1][(int)v.x] % 100)) / 100;
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y + 1][(int)v.x] - (levelMatrix[(int)v.z][(int)v.y + 1][(int)v.x] % 100)) / 100;
                    break;
                case 1:
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x] = 50 + (levelMatrix[(int)v.z][(int)v.y][(int)v.x - 1] - (levelMatrix[(int)v.z][(int)v.y][(int)v.x - 1] % 100)) / 100;
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y][(int)v.x - 1] - (levelMatrix[(int)v.z][(int)v.y][(int)v.x - 1] % 100)) / 100;
                    break;
                case 2:
                    fluidMatrix[(int)v.z][3 * (int)v.y][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y - 1][(int)v.x] - (levelMatrix[(int)v.z][(int)v.y - 1][(int)v.x] % 100)) / 100;
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y - 1][(int)v.x] - (levelMatrix[(int)v.z][(int)v.y - 1][(int)v.x] % 100)) / 100;
                    break;
                case 3:
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y][(int)v.x + 1] - (levelMatrix[(int)v.z][(int)v.y][(int)v.x + 1] % 100)) / 100;
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 2] = 50 + (levelMatrix[(int)v.z][(int)v.y][(int)v.x + 1] - (levelMatrix[(int)v.z][(int)v.y][(int)v.x + 1] % 100)) / 100;
                    break;
            }

            

            // The copy into each start's grids switches on rotationMatrix rather than getRotation
            // and copies whatever fluidMatrix now holds at the two subcells for that rotation.
            // Every start's grids receive it, not only start i's.
            for (int j = 0; j < startCount; j++) {
                switch (rotationMatrix[(int)v.z][(int)v.y][(int)v.x]) {
                    case 0:
                        systems[j][(int)v.z][3 * (int)v.y + 2][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 2][3 * (int)v.x + 1];
                        systems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];

                        smallSystems[j][(int)v.z][3 * (int)v.y + 2][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 2][3 * (int)v.x + 1];
                        smallSystems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        break;
                    case 1:
                        systems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x];
                        systems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        smallSystems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x];
                        smallSystems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        break;
                    case 2:
                        systems[j][(int)v.z][3 * (int)v.y][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y][3 * (int)v.x + 1];
                        systems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        smallSystems[j][(int)v.z][3 * (int)v.y][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y][3 * (int)v.x + 1];
                        smallSystems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        break;
                    case 3:
                        systems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        systems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 2] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 2];
                        smallSystems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        smallSystems[j][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 2] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 2];
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Sets all nine subcells of coarse cell (a2, a3) on layer a1 to 0, in fluidMatrix and in each
    /// start's systems and smallSystems. The fluidMatrix writes sit inside the per-start loop, so
    /// with startCount 0 the body never runs and fluidMatrix keeps its values.
    /// </summary>
    public void nullmask(int a1, int a2, int a3) {
        for (int j = 0; j < startCount; j++) {
            systems[j][a1][3 * a2 + 1][3 * a3 + 1] = 0;
            smallSystems[j][a1][3 * a2 + 1][3 * a3 + 1] = 0;
            fluidMatrix[a1][3 * a2 + 1][3 * a3 + 1] = 0;

            systems[j][a1][3 * a2][3 * a3 + 1] = 0;
            smallSystems[j][a1][3 * a2][3 * a3 + 1] = 0;
            fluidMatrix[a1][3 * a2][3 * a3 + 1] = 0;
            systems[j][a1][3 * a2+1][3 * a3] = 0;
            smallSystems[j][a1][3 * a2+1][3 * a3] = 0;
            fluidMatrix[a1][3 * a2+1][3 * a3] = 0;
            systems[j][a1][3 * a2 + 2][3 * a3 + 1] = 0;
            smallSystems[j][a1][3 * a2 + 2][3 * a3 + 1] = 0;
            fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] = 0;
            systems[j][a1][3 * a2+1][3 * a3 + 2] = 0;
            smallSystems[j][a1][3 * a2+1][3 * a3 + 2] = 0;
            fluidMatrix[a1][3 * a2+1][3 * a3 + 2] = 0;

            systems[j][a1][3 * a2][3 * a3] = 0;
            smallSystems[j][a1][3 * a2][3 * a3] = 0;
            fluidMatrix[a1][3 * a2][3 * a3] = 0;
            systems[j][a1][3 * a2+2][3 * a3] = 0;
            smallSystems[j][a1][3 * a2+2][3 * a3] = 0;
            fluidMatrix[a1][3 * a2+2][3 * a3] = 0;
            systems[j][a1][3 * a2][3 * a3 + 2] = 0;
            smallSystems[j][a1][3 * a2][3 * a3 + 2] = 0;
            fluidMatrix[a1][3 * a2][3 * a3 + 2] = 0;
            systems[j][a1][3 * a2 + 2][3 * a3 + 2] = 0;
            smallSystems[j][a1][3 * a2 + 2][3 * a3 + 2] = 0;
            fluidMatrix[a1][3 * a2 + 2][3 * a3 + 2] = 0;
        }
    }

    /// <summary>
    /// Rebuilds the 3x3 block of one coarse cell from its piece, rotation and frame. The centre and
    /// open sides get the fill value, and closed sides are cleared unless negative. Each open side
    /// also writes a negative marker into the facing opening of its neighbour, in fluidMatrix and
    /// in every start's two grids.
    /// </summary>
    public void MaskOne(int a1, int a2, int a3) {
        // Fill is 50 plus the hundreds digit when frame is 1..110, and otherwise 1 for an empty
        // pipe. For example, frame 101 with level 205 gives (205 - 5) / 100 + 50 = 52, while frame
        // -1 gives 1.
        int fill = (frameMatrix[a1][a2][a3] <= 0 || frameMatrix[a1][a2][a3] > 110) ? 1 : (((levelMatrix[a1][a2][a3]) - (levelMatrix[a1][a2][a3] % 100)) / 100) + 50;

        // An empty cell loses its recorded entry side, so RunFrom's leak test stops treating it as
        // being entered.
        if (fill == 1) {
            flowInMatrix[a1][a2][a3] = -1;
        }

        fluidMatrix[a1][3 * a2 + 1][3 * a3 + 1] = fill;

        // One flag per side: ex0 top, ex1 left, ex2 bottom, ex3 right.
        int ex3 = 0;
        int ex1 = 0;
        int ex0 = 0;
        int ex2 = 0;

        // pipeFluidOut is indexed by piece code (level % 100) and then by the rotation twice, and
        // each entry lists three side numbers; a side is open if any of the three names it.
        // Rotation must be 0..3 here, because -1 is not a valid index.
        if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 0
            || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 0
            || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 0)
            ex0 = 1;

        if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 1
            || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 1
            || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 1)
            ex1 = 1;

        if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 2
            || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 2
            || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 2)
            ex2 = 1;

        if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 3
            || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 3
            || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 3)
            ex3 = 1;

        // The centre gets fill whatever the sides are.
        for (int i = 0; i < startCount; i++) {
            systems[i][a1][3 * a2 + 1][3 * a3 + 1] = fill;
            smallSystems[i][a1][3 * a2 + 1][3 * a3 + 1] = fill;
        }

        
        // The side equal to the rotation is open in addition to any side that pipeFluidOut names.
        if (rotationMatrix[a1][a2][a3] == 0 || ex0 == 1) {
            fluidMatrix[a1][3 * a2][3 * a3 + 1] = fill;

            for (int i = 0; i < startCount; i++) {
                systems[i][a1][3 * a2][3 * a3 + 1] = fill;
                smallSystems[i][a1][3 * a2][3 * a3 + 1] = fill;
            }

            // Marker -1 goes into the bottom opening of the cell above (subcell row 3 * a2 - 1)
            // only if three things hold: that subcell holds no fluid (<= 0), the level above is
            // below 1000, and this piece is not code 6. RunFrom reads -1 there as a link to the
            // other layer.
            if (a2 > 0 && fluidMatrix[a1][3 * a2 - 1][3 * a3 + 1] <= 0 && levelMatrix[a1][a2 - 1][a3] < 1000
                && levelMatrix[a1][a2][a3] % 100 != 6) {
                fluidMatrix[a1][3 * a2 - 1][3 * a3 + 1] = -1;
                for (int i = 0; i < startCount; i++) {
                    systems[i][a1][3 * a2 - 1][3 * a3 + 1] = -1;
                    smallSystems[i][a1][3 * a2 - 1][3 * a3 + 1] = -1;
                }
            }


        } else {
            // A closed side is cleared to 0 unless it holds a negative marker written by a
            // neighbour; that marker must survive a repaint of this cell.
            if (fluidMatrix[a1][3 * a2][3 * a3 + 1] >= 0) {
                fluidMatrix[a1][3 * a2][3 * a3 + 1] = 0;
                for (int i = 0; i < startCount; i++) {
                    systems[i][a1][3 * a2][3 * a3 + 1] = 0;
                    smallSystems[i][a1][3 * a2][3 * a3 + 1] = 0;
                }
            }
        }


        // Left side, mirrored from the top case with marker -2.
        if (rotationMatrix[a1][a2][a3] == 1 || ex1 == 1) {
            fluidMatrix[a1][3 * a2 + 1][3 * a3] = fill;

            for (int i = 0; i < startCount; i++) {
                systems[i][a1][3 * a2 + 1][3 * a3] = fill;
                smallSystems[i][a1][3 * a2 + 1][3 * a3] = fill;
            }

            // 3 * a3 - 1 > 0 holds only for a3 >= 1, so column 0 writes no left marker. The marker
            // lands in the right opening of the cell to the left.
            if (3 * a3 - 1 > 0 && fluidMatrix[a1][3 * a2 + 1][3 * a3 - 1] <= 0 && levelMatrix[a1][a2][a3 - 1] < 1000) {
                fluidMatrix[a1][3 * a2 + 1][3 * a3 - 1] = -2;
                for (int i = 0; i < startCount; i++) {
                    systems[i][a1][3 * a2 + 1][3 * a3 - 1] = -2;
                    smallSystems[i][a1][3 * a2 + 1][3 * a3 - 1] = -2;
                }
            }


        } else {
            if (fluidMatrix[a1][3 * a2 + 1][3 * a3] >= 0) {
                fluidMatrix[a1][3 * a2 + 1][3 * a3] = 0;
                for (int i = 0; i < startCount; i++) {
                    systems[i][a1][3 * a2 + 1][3 * a3] = 0;
                    smallSystems[i][a1][3 * a2 + 1][3 * a3] = 0;

                }
            }
        }

        // Bottom side, with marker -3.
        if (rotationMatrix[a1][a2][a3] == 2 || ex2 == 1) {
            fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] = fill;

            for (int i = 0; i < startCount; i++) {
                systems[i][a1][3 * a2 + 2][3 * a3 + 1] = fill;
                smallSystems[i][a1][3 * a2 + 2][3 * a3 + 1] = fill;
            }

            // 3 * a2 + 3 < 3 * world_height means a2 is not the last row, and the column test
            // holds for any valid a3. Marker -3 lands in the top opening of the cell below.
            if (3 * a2 + 3 < 3 * Game2Script.world_height && 3 * a3 + 1 < 3 * Game2Script.world_width && fluidMatrix[a1][3 * a2 + 3][3 * a3 + 1] <= 0 && levelMatrix[a1][a2 + 1][a3] < 1000) {
                fluidMatrix[a1][3 * a2 + 3][3 * a3 + 1] = -3;
                for (int i = 0; i < startCount; i++) {
                    systems[i][a1][3 * a2 + 3][3 * a3 + 1] = -3;
                    smallSystems[i][a1][3 * a2 + 3][3 * a3 + 1] = -3;
                }
            }


        } else {
            if (fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] >= 0) {
                fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] = 0;
                for (int i = 0; i < startCount; i++) {
                    systems[i][a1][3 * a2 + 2][3 * a3 + 1] = 0;
                    smallSystems[i][a1][3 * a2 + 2][3 * a3 + 1] = 0;
                }
            }
        }

        // Right side, with marker -4.
        if (rotationMatrix[a1][a2][a3] == 3 || ex3 == 1) {
            fluidMatrix[a1][3 * a2 + 1][3 * a3 + 2] = fill;

            for (int i = 0; i < startCount; i++) {
                systems[i][a1][3 * a2 + 1][3 * a3 + 2] = fill;
                smallSystems[i][a1][3 * a2 + 1][3 * a3 + 2] = fill;
            }

            // Only when a3 is not the last column. Marker -4 lands in the left opening of the cell
            // to the right.
            if (3 * a3 + 3 < 3 * Game2Script.world_width && fluidMatrix[a1][3 * a2 + 1][3 * a3 + 3] <= 0 && levelMatrix[a1][a2][a3 + 1] < 1000) {
                fluidMatrix[a1][3 * a2 + 1][3 * a3 + 3] = -4;
                for (int i = 0; i < startCount; i++) {
                    systems[i][a1][3 * a2 + 1][3 * a3 + 3] = -4;
                    smallSystems[i][a1][3 * a2 + 1][3 * a3 + 3] = -4;
                }
            }


        } else {
            if (fluidMatrix[a1][3 * a2 + 1][3 * a3 + 2] >= 0) {
                fluidMatrix[a1][3 * a2 + 1][3 * a3 + 2] = 0;
                for (int i = 0; i < startCount; i++) {
                    systems[i][a1][3 * a2 + 1][3 * a3 + 2] = 0;
                    smallSystems[i][a1][3 * a2 + 1][3 * a3 + 2] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Walks the network of every start in index order and records in closedSystem whether it is
    /// closed. A start is closed only when closed stays true (no leak or mismatch seen) and
    /// reachEnd was set.
    /// </summary>
    public void RunGameEngine() {

        // skipSyss holds only entries added during this pass, as earlier walks reach other starts.
        if (skipSyss.Count != 0) {
            skipSyss.Clear();
        }

        bool toSkip = false;

        for (int i = 0; i < startCount; i++) {
            toSkip = false;
            // A start already reached by an earlier walk in this pass is not walked again. It
            // takes the closedSystem value of the walk that reached it, whose index is stored in
            // v.z; that walk has finished, so its value is set. Only column and row are compared,
            // not layer.
            foreach (Vector3 v in skipSyss) {
                if ((int)(v.x) == (int)startPipes[i].x && (int)(v.y) == (int)startPipes[i].y) {
                    toSkip = true;
                    closedSystem[i] = closedSystem[(int)v.z];
                }
            }

            // Reset before each start. RunFrom reports only through these two static flags, so
            // each walk must finish before the next reset.
            closed = true;
            reachEnd = false;

            if (!toSkip) {
                // The walk starts at the start pipe's centre subcell with from = 2, as if entered
                // from the bottom. small = true, so the per-start small grid is marked as well.
                RunFrom((int)startPipes[i].z, 3 * (int)startPipes[i].y + 1, 3 * (int)startPipes[i].x + 1, i, smallSystems[i], systems[i], 2, true);

                if (closed && reachEnd) {
                    closedSystem[i] = true;
                } else {
                    closedSystem[i] = false;
                }
            }
        }
    }

    /// <summary>
    /// Magnitude of a subcell value. RunFrom passes ints, which convert to float, so a visited 152
    /// and a negated -152 both pass its &gt; 100 test.
    /// </summary>
    float MyAbs(float f) {
        if (f < 0) {
            return -f;
        }
        return f;
    }

    /// <summary>
    /// Recursive walk over one start's subcells. a1 is the layer, a2 and a3 the subcell row and
    /// column, and sys the start index. tombFluid and tombFluidSmall are that start's systems and
    /// smallSystems grids; from is the side of the coarse cell entered (0 top, 1 left, 2 bottom, 3
    /// right), and small says whether the small grid is still marked. Recursion only enters
    /// neighbours holding unvisited fluid (51..99) and a visit always moves that value out of that
    /// range, so each subcell is entered at most once until the masks are repainted.
    /// </summary>
    void RunFrom(int a1, int a2, int a3, int sys, int[][][] tombFluidSmall, int[][][] tombFluid, int from, bool small) {
        int a;

        // b is the other layer. The markers -1..-4 let the walk cross to it at the same subcell.
        int b = a1 == 0 ? 1 : 0;

        // A value in 1..99 is unvisited. Fluid of this start's type (value - 50) is raised by 100,
        // so for type 2, 52 becomes 152. Anything else becomes -(value + 100), so 53 becomes -153
        // and 1 becomes -101, and the start is then not closed.
        if (tombFluid[a1][a2][a3] < 100 && tombFluid[a1][a2][a3] > 0) {
            if ((tombFluid[a1][a2][a3] - 50) == startPipesType[sys]) {
                // Code 6 is an end piece. Reaching it sets reachEnd, and the start stays closed
                // only if both the end's endPipes entry and its hundreds digit match the type.
                if (levelMatrix[a1][a2 / 3][a3 / 3] % 100 == 6) {

                    reachEnd = true;

                    // The start's centre subcell was raised on the first call, so it now holds 150
                    // plus the type. For type 2, 152 - 150 = 2 must equal endPipes here.
                    if (endPipes[a1][a2 / 3][a3 / 3] != (tombFluid[(int)startPipes[sys].z][3 * (int)startPipes[sys].y + 1][3 * (int)startPipes[sys].x + 1] - 150)) {
                        closed = false;
                    }

                    // For example, an end level of 206 gives (206 - 6) / 100 = 2, which passes for
                    // fluid 52.
                    if ((((((levelMatrix[a1][a2 / 3][a3 / 3])) - ((levelMatrix[a1][a2 / 3][a3 / 3]) % 100)) / 100) != tombFluid[a1][a2][a3] - 50)) {
                        closed = false;
                    }
                }

                // Another start piece (code 0) reached anywhere but this start's own cell is
                // queued in skipSyss, so RunGameEngine copies this start's result to it.
                if (levelMatrix[a1][a2 / 3][a3 / 3] % 100 == 0 && ((int)startPipes[sys].y != a2 / 3|| (int)startPipes[sys].x != a3 / 3)) {
                    skipSyss.Add((new Vector3(a3 / 3, a2 / 3, sys)));
                }

                tombFluid[a1][a2][a3] += 100;
            } else if (tombFluid[a1][a2][a3] > 0) {
                tombFluid[a1][a2][a3] += 100;
                tombFluid[a1][a2][a3] *= -1;
                closed = false;
            } else
                closed = false;
        }
        

        // The small grid gets the same marking but only updates reachEnd; it skips the endPipes
        // checks and skipSyss. The whole step is skipped once small is false.
        if (small && tombFluidSmall[a1][a2][a3] < 100 && tombFluidSmall[a1][a2][a3] > 0) {
            if ((tombFluidSmall[a1][a2][a3] - 50) == startPipesType[sys]) {
                tombFluidSmall[a1][a2][a3] += 100;
                
                if (levelMatrix[a1][a2 / 3][a3 / 3] % 100 == 6) {
                    reachEnd = true;   
                }
            } else if (tombFluidSmall[a1][a2][a3] > 0) {
                tombFluidSmall[a1][a2][a3] += 100;
                tombFluidSmall[a1][a2][a3] *= -1;
                closed = false;
            }else
                closed = false;
        }


        // Leak test on neighbouring coarse cells that are still filling (frame 100 or more) and
        // whose entry side faces this cell. That means a cell below entered from its top (0),
        // above from its bottom (2), right from its left (1) or left from its right (3). The up
        // and down tests are skipped on layer 0 where layer 1 holds piece code 1 at this cell.
        if ((a2 / 3 < Game2Script.world_height - 1 && frameMatrix[a1][a2 / 3 + 1][a3 / 3] >= 100 && flowInMatrix[a1][a2 / 3 + 1][a3 / 3] == 0
            && (levelMatrix[1][a2 / 3][a3 / 3] % 100 != 1 || ((levelMatrix[1][a2 / 3][a3 / 3] % 100 == 1) && a1 == 1))) //bot
            || (a2 / 3 > 0 && frameMatrix[a1][a2 / 3 - 1][a3 / 3] >= 100 && flowInMatrix[a1][a2 / 3 - 1][a3 / 3] == 2
            && (levelMatrix[1][a2 / 3][a3 / 3] % 100 != 1 || ((levelMatrix[1][a2 / 3][a3 / 3] % 100 == 1) && a1 == 1))) //top
            || (a3 / 3 < Game2Script.world_width - 1 && frameMatrix[a1][a2 / 3][a3 / 3 + 1] >= 100 && flowInMatrix[a1][a2 / 3][a3 / 3 + 1] == 1) //right
            || (a3 / 3 > 0 && frameMatrix[a1][a2 / 3][a3 / 3 - 1] >= 100 && flowInMatrix[a1][a2 / 3][a3 / 3 - 1] == 3)) { //left
            closed = false;

        }
       

        // A cell still being filled ends the walk here: the start is not closed and no neighbours
        // are visited.
        if (frameMatrix[a1][a2 / 3][a3 / 3] >= 100) {
            closed = false;

            // Only when from matches this cell's entry side on either layer. The five cross
            // subcells are raised by 100 if still unvisited, then any positive one whose value %
            // 50 differs from the type is negated. For type 3, 52 becomes 152, and 152 % 50 = 2,
            // so it ends as -152; 101 survives only for type 1.
            if (from == flowInMatrix[a1][a2 / 3][a3 / 3] || from == flowInMatrix[b][a2 / 3][a3 / 3]) {
                int top = a2 / 3 * 3;
                int left = a3 / 3 * 3;

                if (tombFluid[a1][top][left + 1] > 0 && tombFluid[a1][top][left + 1] < 100) {
                    tombFluid[a1][top][left + 1] += 100;
                }

                if (tombFluid[a1][top][left + 1] > 0 && ((tombFluid[a1][top][left + 1]) % 50) != startPipesType[sys]) {
                    tombFluid[a1][top][left + 1] *= -1;
                }

                if (tombFluid[a1][top + 1][left + 1] > 0 && tombFluid[a1][top + 1][left + 1] < 100) {
                    tombFluid[a1][top + 1][left + 1] += 100;
                }

                if (tombFluid[a1][top + 1][left + 1] > 0 && ((tombFluid[a1][top + 1][left + 1]) % 50) != startPipesType[sys]) {
                    tombFluid[a1][top + 1][left + 1] *= -1;
                }

                if (tombFluid[a1][top + 2][left + 1] > 0 && tombFluid[a1][top + 2][left + 1] < 100) {
                    tombFluid[a1][top + 2][left + 1] += 100;
                }

                if (tombFluid[a1][top + 2][left + 1] > 0 && ((tombFluid[a1][top + 2][left + 1]) % 50) != startPipesType[sys]) {
                    tombFluid[a1][top + 2][left + 1] *= -1;
                }

                if (tombFluid[a1][top + 1][left] > 0 && tombFluid[a1][top + 1][left] < 100) {
                    tombFluid[a1][top + 1][left] += 100;
                }

                if (tombFluid[a1][top + 1][left] > 0 && ((tombFluid[a1][top + 1][left]) % 50) != startPipesType[sys]) {
                    tombFluid[a1][top + 1][left] *= -1;
                }

                if (tombFluid[a1][top + 1][left + 2] > 0 && tombFluid[a1][top + 1][left + 2] < 100) {
                    tombFluid[a1][top + 1][left + 2] += 100;
                }

                if (tombFluid[a1][top + 1][left + 2] > 0 && ((tombFluid[a1][top + 1][left + 2]) % 50) != startPipesType[sys]) {
                    tombFluid[a1][top + 1][left + 2] *= -1;
                }

                
            }

            // The same marking is applied to the small grid while small is true.
            if (small) {
                if (from == flowInMatrix[a1][a2 / 3][a3 / 3] || from == flowInMatrix[b][a2 / 3][a3 / 3]) {
                    int top = a2 / 3 * 3;
                    int left = a3 / 3 * 3;

                    if (tombFluidSmall[a1][top][left + 1] > 0 && tombFluidSmall[a1][top][left + 1] < 100) {
                        tombFluidSmall[a1][top][left + 1] += 100;
                    }

                    if (tombFluidSmall[a1][top][left + 1] > 0 && ((tombFluidSmall[a1][top][left + 1]) % 50) != startPipesType[sys]) {
                        tombFluidSmall[a1][top][left + 1] *= -1;
                    }

                    if (tombFluidSmall[a1][top + 1][left + 1] > 0 && tombFluidSmall[a1][top + 1][left + 1] < 100) {
                        tombFluidSmall[a1][top + 1][left + 1] += 100;
                    }

                    if (tombFluidSmall[a1][top + 1][left + 1] > 0 && ((tombFluidSmall[a1][top + 1][left + 1]) % 50) != startPipesType[sys]) {
                        tombFluidSmall[a1][top + 1][left + 1] *= -1;
                    }

                    if (tombFluidSmall[a1][top + 2][left + 1] > 0 && tombFluidSmall[a1][top + 2][left + 1] < 100) {
                        tombFluidSmall[a1][top + 2][left + 1] += 100;
                    }

                    if (tombFluidSmall[a1][top + 2][left + 1] > 0 && ((tombFluidSmall[a1][top + 2][left + 1]) % 50) != startPipesType[sys]) {
                        tombFluidSmall[a1][top + 2][left + 1] *= -1;
                    }

                    if (tombFluidSmall[a1][top + 1][left] > 0 && tombFluidSmall[a1][top + 1][left] < 100) {
                        tombFluidSmall[a1][top + 1][left] += 100;
                    }

                    if (tombFluidSmall[a1][top + 1][left] > 0 && ((tombFluidSmall[a1][top + 1][left]) % 50) != startPipesType[sys]) {
                        tombFluidSmall[a1][top + 1][left] *= -1;
                    }

                    if (tombFluidSmall[a1][top + 1][left + 2] > 0 && tombFluidSmall[a1][top + 1][left + 2] < 100) {
                        tombFluidSmall[a1][top + 1][left + 2] += 100;
                    }

                    if (tombFluidSmall[a1][top + 1][left + 2] > 0 && ((tombFluidSmall[a1][top + 1][left + 2]) % 50) != startPipesType[sys]) {
                        tombFluidSmall[a1][top + 1][left + 2] *= -1;
                    }
                   
                }
            }
        } else if (MyAbs(tombFluid[a1][a2][a3]) > 100) {
            // Only a visited subcell, positive or negated, spreads to its four neighbours, in the
            // order right, left, down, up. Right enters the neighbour from side 1.
            if (a3 + 1 < Game2Script.world_width * 3) {
                // For unvisited fluid to the right, same type is followed while small is true. A
                // different type while small is a meeting of two fluids and is followed with small
                // = false. Once small is false, any type is followed, so systems also marks and
                // negates foreign fluid while smallSystems keeps only this start's type.
                if (tombFluid[a1][a2][a3 + 1] < 100 && tombFluid[a1][a2][a3 + 1] > 50) {
                    if (small && ((tombFluid[a1][a2][a3 + 1]) % 50) == startPipesType[sys]) {
                        RunFrom(a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
                    } else
                        if (small && ((tombFluid[a1][a2][a3 + 1]) % 50) != startPipesType[sys]) {
                            // A collision object is made only when the pair is not yet flagged
                            // (coll1 here or coll2 there is 0) and the neighbour holds settled
                            // fluid (frame 1..99). Both cells then get both flags. With a3 = 7 and
                            // a2 = 4, the coarse cell is column 2, row 1, so the object sits at
                            // (-7 + 2 + 1.5, -1 + 7.3) = (-3.5, 6.3).
                            if ((coll1Matrix[a1][a2/3][a3/3] == 0) || (coll2Matrix[a1][a2 / 3][(a3 + 1) / 3] == 0)) {
                                if (frameMatrix[a1][a2 / 3][(a3 + 1) / 3] < 100 && frameMatrix[a1][a2 / 3][(a3 + 1) / 3] > 0) {
                                    coll1Matrix[a1][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[a1][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[a1][a2 / 3][(a3 + 1) / 3] = 1;
                                    coll1Matrix[a1][a2 / 3][(a3 + 1) / 3] = 1;

                                    Debug.Log("COLLISION DETETCTED R" + a1 + "," + a2 + "," + a3);
                                    GameObject pGameObject = (GameObject)GameObject.Instantiate(colPrefab, new Vector3(-7 + (a3 / 3) + 1.5f, -(a2 / 3) + 7.3f, -2), Quaternion.Euler(90, 270, 90));
                                    // The first argument is 1 for the horizontal meetings and 0
                                    // for the vertical ones.
                                    pGameObject.GetComponent<CollisionScript1>().Start_Init(1, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1, a2 / 3, (a3 + 1) / 3);
                                }
                            }
                            // Meeting another type means the start is not closed. The walk
                            // continues into the foreign fluid without the small grid.
                            closed = false;
                            RunFrom(a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, false);
                        } else
                            if (!small) {
                                RunFrom(a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
                            }
                } else if (tombFluid[a1][a2][a3 + 1] == 1 && frameMatrix[a1][a2 / 3][a3 / 3 + 1] == -1) {
                        // An empty pipe subcell (value 1) in a cell with frame -1 starts receiving
                        // fluid. Its frame becomes 101 and flowInMatrix records side 1. Its level
                        // keeps its piece code but takes this cell's type, or 1 if this level is
                        // 1000 or more: this level 305 and neighbour 12 give 312.
                        closed = false;
                        frameMatrix[a1][a2 / 3][a3 / 3 + 1] = 101;

                        a = (levelMatrix[a1][a2 / 3][a3 / 3] >= 1000) ? 1 : (((levelMatrix[a1][a2 / 3][a3 / 3]) - (levelMatrix[a1][a2 / 3][a3 / 3] % 100)) / 100);

                        levelMatrix[a1][a2 / 3][a3 / 3 + 1] = (a * 100) + (levelMatrix[a1][a2 / 3][a3 / 3 + 1] % 100);
                        flowInMatrix[a1][a2 / 3][a3 / 3 + 1] = 1;
                } else if (tombFluid[a1][a2][a3 + 1] == -4 && tombFluid[b][a2][a3 + 1] < 100 && tombFluid[b][a2][a3 + 1] > 50) {
                    // -4 sits in an opening that a right-facing side points into. When layer a1
                    // has only that marker and layer b holds unvisited fluid at the same subcell,
                    // the walk crosses to layer b with no type test and with small unchanged.
                    RunFrom(b, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
                } else if (tombFluid[a1][a2][a3 + 1] == -4 && tombFluid[b][a2][a3 + 1] == 1 && frameMatrix[b][a2 / 3][a3 / 3 + 1] == -1) {
                        // The marker is on this layer, but layer b has an empty pipe with frame
                        // -1, so fluid starts entering layer b with the type of this cell on layer
                        // a1.
                        closed = false;
                        frameMatrix[b][a2 / 3][a3 / 3 + 1] = 101;

                        a = (levelMatrix[a1][a2 / 3][a3 / 3] >= 1000) ? 1 : (((levelMatrix[a1][a2 / 3][a3 / 3]) - (levelMatrix[a1][a2 / 3][a3 / 3] % 100)) / 100);

                        levelMatrix[b][a2 / 3][a3 / 3 + 1] = (a * 100) + (levelMatrix[b][a2 / 3][a3 / 3 + 1] % 100);
                        flowInMatrix[b][a2 / 3][a3 / 3 + 1] = 1;
                } else if (tombFluid[a1][a2][a3 + 1] == -4 && tombFluid[b][a2][a3 + 1] < 100) {
                    // Any other value below 100 on layer b behind the marker leaves the opening
                    // unmatched, so the start is not closed.
                    closed = false;
                }
            }

            // Left repeats the right cases mirrored: it enters from side 3, uses marker -2, and
            // places its collision object one unit further left.
            if (a3 - 1 >= 0) {
                if (tombFluid[a1][a2][a3 - 1] < 100 && tombFluid[a1][a2][a3 - 1] > 50) {
                    if (small && ((tombFluid[a1][a2][a3 - 1]) % 50) == startPipesType[sys]) {
                        RunFrom(a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
                    } else
                        if (small && ((tombFluid[a1][a2][a3 - 1]) % 50) != startPipesType[sys]) {
                            if ((coll1Matrix[a1][a2 / 3][a3 / 3] == 0) || (coll2Matrix[a1][a2 / 3][(a3 - 1) / 3] == 0))
                                if (frameMatrix[a1][a2 / 3][(a3 - 1) / 3] < 100 && frameMatrix[a1][a2 / 3][(a3 - 1) / 3] > 0) {
                                    coll1Matrix[a1][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[a1][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[a1][a2 / 3][(a3 - 1) / 3] = 1;
                                    coll1Matrix[a1][a2 / 3][(a3 - 1) / 3] = 1;

                                    Debug.Log("COLLISION DETETCTED L" + a1 + "," + a2 + "," + a3);
                                    // The offset 0.5 instead of 1.5 places the object at the left
                                    // edge of the coarse cell rather than the right.
                                    GameObject pGameObject = (GameObject)GameObject.Instantiate(colPrefab, new Vector3(-7 + (a3 / 3) + 0.5f, -(a2 / 3) + 7.3f, -2), Quaternion.Euler(90, 270, 90));
                                    pGameObject.GetComponent<CollisionScript1>().Start_Init(1, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1, a2 / 3, (a3 - 1) / 3);
                                }

                            closed = false;
                            RunFrom(a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, false);
                        } else
                            if (!small) {
                                RunFrom(a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
                            }
                } else if (tombFluid[a1][a2][a3 - 1] == 1 && frameMatrix[a1][a2 / 3][a3 / 3 - 1] == -1) {
                        closed = false;
                        frameMatrix[a1][a2 / 3][a3 / 3 - 1] = 101;

                        a = (levelMatrix[a1][a2 / 3][a3 / 3] >= 1000) ? 1 : (((levelMatrix[a1][a2 / 3][a3 / 3]) - (levelMatrix[a1][a2 / 3][a3 / 3] % 100)) / 100);

                        levelMatrix[a1][a2 / 3][a3 / 3 - 1] = (a * 100) + (levelMatrix[a1][a2 / 3][a3 / 3 - 1] % 100);
                        // Side 3: the cell to the left was entered from its right.
                        flowInMatrix[a1][a2 / 3][a3 / 3 - 1] = 3;
                } else if (tombFluid[a1][a2][a3 - 1] == -2 && tombFluid[b][a2][a3 - 1] < 100 && tombFluid[b][a2][a3 - 1] > 50) {
                    // -2 bridge to layer b, with the same rules as the -4 case.
                    RunFrom(b, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
                } else if (tombFluid[a1][a2][a3 - 1] == -2 && tombFluid[b][a2][a3 - 1] == 1 && frameMatrix[b][a2 / 3][a3 / 3 - 1] == -1) {
                        closed = false;
                        frameMatrix[b][a2 / 3][a3 / 3 - 1] = 101;

                        a = (levelMatrix[a1][a2 / 3][a3 / 3] >= 1000) ? 1 : (((levelMatrix[a1][a2 / 3][a3 / 3]) - (levelMatrix[a1][a2 / 3][a3 / 3] % 100)) / 100);

                        levelMatrix[b][a2 / 3][a3 / 3 - 1] = (a * 100) + (levelMatrix[b][a2 / 3][a3 / 3 - 1] % 100);
                        flowInMatrix[b][a2 / 3][a3 / 3 - 1] = 3;
                } else if (tombFluid[a1][a2][a3 - 1] == -2 && tombFluid[b][a2][a3 - 1] < 100) {
                    closed = false;
                }
            }

            // Down. On layer 0, vertical steps happen only where layer 1 has level 0 at this cell;
            // on layer 1 they always may. The neighbour is entered from side 0.
            if ((levelMatrix[1][a2 / 3][a3 / 3] == 0 || a1 != 0) && a2 + 1 < Game2Script.world_height * 3) {
                if (tombFluid[a1][a2 + 1][a3] < 100 && tombFluid[a1][a2 + 1][a3] > 50) {
                    // Unlike the horizontal steps, with small false only same-type fluid is
                    // followed downward; a different type is then neither followed nor marked
                    // here.
                    if (small && ((tombFluid[a1][a2 + 1][a3]) % 50) == startPipesType[sys]) {
                        RunFrom(a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
                    } else
                        if (!small && ((tombFluid[a1][a2 + 1][a3]) % 50) == startPipesType[sys]) {
                            RunFrom(a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
                        } else
                            if (small && ((tombFluid[a1][a2 + 1][a3]) % 50) != startPipesType[sys]) {
                                // Vertical collision objects on the same layer are only made on
                                // layer 0.
                                if (a1 == 0) {
                                    if ((coll1Matrix[a1][a2/3][a3/3] == 0) || (coll2Matrix[a1][(a2 + 1) / 3][a3 / 3] == 0)) {
                                        if (frameMatrix[a1][(a2 + 1) / 3][a3 / 3] < 100 && frameMatrix[a1][(a2 + 1) / 3][a3 / 3] > 0) {
                                            coll1Matrix[a1][a2 / 3][a3 / 3] = 1;
                                            coll2Matrix[a1][a2 / 3][a3 / 3] = 1;
                                            coll2Matrix[a1][(a2 + 1) / 3][a3 / 3] = 1;
                                            coll1Matrix[a1][(a2 + 1) / 3][a3 / 3] = 1;

                                            // With a3 = 4 and a2 = 10, the coarse cell is column
                                            // 1, row 3, so the object sits at (-7 + 1 + 1, -3 +
                                            // 6.8) = (-5, 3.8).
                                            GameObject pGameObject = (GameObject)GameObject.Instantiate(colPrefab, new Vector3(-7 + (a3 / 3) + 1f, -(a2 / 3) + 6.8f, -2), Quaternion.Euler(90, 270, 90));
                                            pGameObject.GetComponent<CollisionScript1>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1, (a2 + 1) / 3, a3 / 3);
                                        }
                                    }
                                }

                                closed = false;
                                RunFrom(a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, false);
                            }
                } else if (tombFluid[a1][a2 + 1][a3] == 1 && frameMatrix[a1][a2 / 3 + 1][a3 / 3] == -1) {
                        closed = false;
                        frameMatrix[a1][a2 / 3 + 1][a3 / 3] = 101;

                        a = (levelMatrix[a1][a2 / 3][a3 / 3] >= 1000) ? 1 : (((levelMatrix[a1][a2 / 3][a3 / 3]) - (levelMatrix[a1][a2 / 3][a3 / 3] % 100)) / 100);

                        levelMatrix[a1][a2 / 3 + 1][a3 / 3] = (a * 100) + (levelMatrix[a1][a2 / 3 + 1][a3 / 3] % 100);
                        // Side 0: the cell below was entered from its top.
                        flowInMatrix[a1][a2 / 3 + 1][a3 / 3] = 0;
                } else if (tombFluid[a1][a2 + 1][a3] == -3 && tombFluid[b][a2 + 1][a3] < 100 && tombFluid[b][a2 + 1][a3] > 50) {
                    // -3 sits in a top opening written by the cell above. Here layer b's fluid
                    // follows the same type rules as a same-layer step, with collisions checked on
                    // layer b, and nothing is followed once small is false.
                    if (small && ((tombFluid[b][a2 + 1][a3]) % 50) == startPipesType[sys]) {
                        RunFrom(b, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
                    } else
                        if (small && ((tombFluid[b][a2 + 1][a3]) % 50) != startPipesType[sys]) {
                            if ((coll1Matrix[b][a2/3][a3/3] == 0) || (coll2Matrix[b][(a2 + 1) / 3][a3 / 3] == 0)) {
                                if (frameMatrix[b][(a2 + 1) / 3][a3 / 3] < 100 && frameMatrix[b][(a2 + 1) / 3][a3 / 3] > 0) {
                                    coll1Matrix[b][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[b][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[b][(a2 + 1) / 3][a3 / 3] = 1;
                                    coll1Matrix[b][(a2 + 1) / 3][a3 / 3] = 1;

                                    GameObject pGameObject = (GameObject)GameObject.Instantiate(colPrefab, new Vector3(-7 + (a3 / 3) + 1f, -(a2 / 3) + 6.8f, -2), Quaternion.Euler(90, 270, 90));
                                    pGameObject.GetComponent<CollisionScript1>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, b, a2 / 3, a3 / 3, a1, (a2 + 1) / 3, a3 / 3);
                                }
                            }

                            closed = false;
                            RunFrom(b, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, false);
                        }
                } else if (tombFluid[a1][a2 + 1][a3] == -3 && tombFluid[b][a2 + 1][a3] == 1 && frameMatrix[b][a2 / 3 + 1][a3 / 3] == -1) {
                        // -3 marker with an empty pipe on layer b: fluid starts entering layer b
                        // from side 0.
                        closed = false;
                        frameMatrix[b][a2 / 3 + 1][a3 / 3] = 101;

                        a = (levelMatrix[a1][a2 / 3][a3 / 3] >= 1000) ? 1 : (((levelMatrix[a1][a2 / 3][a3 / 3]) - (levelMatrix[a1][a2 / 3][a3 / 3] % 100)) / 100);

                        levelMatrix[b][a2 / 3 + 1][a3 / 3] = (a * 100) + (levelMatrix[b][a2 / 3 + 1][a3 / 3] % 100);
                        flowInMatrix[b][a2 / 3 + 1][a3 / 3] = 0;
                } else if (tombFluid[a1][a2 + 1][a3] == -3 && tombFluid[b][a2 + 1][a3] < 100) {
                    // Anything else below 100 on layer b behind the marker leaves the opening
                    // unmatched.
                    closed = false;
                }
            }
            // Up uses the same layer restriction as down and enters from side 2. Here the empty
            // pipe on layer b is tested before fluid on layer b.
            if ((levelMatrix[1][a2 / 3][a3 / 3] == 0 || a1 != 0) && a2 - 1 >= 0) {
                if (tombFluid[a1][a2 - 1][a3] < 100 && tombFluid[a1][a2 - 1][a3] > 50) {
                    if (small && ((tombFluid[a1][a2 - 1][a3]) % 50) == startPipesType[sys]) {
                        RunFrom(a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
                    } else
                        if (!small && ((tombFluid[a1][a2 - 1][a3]) % 50) == startPipesType[sys]) {
                            RunFrom(a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
                        } else
                            if (small && ((tombFluid[a1][a2 - 1][a3]) % 50) != startPipesType[sys]) {
                                if (a1 == 0) {
                                    if ((coll1Matrix[a1][a2 / 3][a3 / 3] == 0) || (coll2Matrix[a1][(a2 - 1) / 3][a3 / 3] == 0)) {
                                        if (frameMatrix[a1][(a2 - 1) / 3][a3 / 3] < 100 && frameMatrix[a1][(a2 - 1) / 3][a3 / 3] > 0) {
                                            coll1Matrix[a1][a2 / 3][a3 / 3] = 1;
                                            coll2Matrix[a1][a2 / 3][a3 / 3] = 1;
                                            coll2Matrix[a1][(a2 - 1) / 3][a3 / 3] = 1;
                                            coll1Matrix[a1][(a2 - 1) / 3][a3 / 3] = 1;

                                            GameObject pGameObject = (GameObject)GameObject.Instantiate(colPrefab, new Vector3(-7 + (a3 / 3) + 1f, -(a2 / 3) + 7.8f, -2), Quaternion.Euler(90, 270, 90));
                                            pGameObject.GetComponent<CollisionScript1>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1, (a2 - 1) / 3, a3 / 3);
                                        }
                                    }
                                }
                                closed = false;
                                RunFrom(a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, false);
                            }
                } else if (tombFluid[a1][a2 - 1][a3] == 1 && frameMatrix[a1][a2 / 3 - 1][a3 / 3] == -1) {
                        closed = false;
                        frameMatrix[a1][a2 / 3 - 1][a3 / 3] = 101;

                        // The type comes from the leading digit of this cell's level: 305 gives 30
                        // and then 3. For values 100..999 this equals the hundreds digit used
                        // elsewhere, and for 1000..1999 it gives 1, as the other branches do.
                        a = (levelMatrix[a1][a2 / 3][a3 / 3]);

                        while (a >= 10)
                            a /= 10;

                        levelMatrix[a1][a2 / 3 - 1][a3 / 3] = (a * 100) + (levelMatrix[a1][a2 / 3 - 1][a3 / 3] % 100);
                        flowInMatrix[a1][a2 / 3 - 1][a3 / 3] = 2;
                } else if (tombFluid[b][a2 - 1][a3] == 1 && frameMatrix[b][a2 / 3 - 1][a3 / 3] == -1 && tombFluid[a1][a2 - 1][a3] == -1) {
                    // An empty pipe above on layer b, reached through a -1 marker on layer a1,
                    // starts receiving fluid.
                    closed = false;
                    frameMatrix[b][a2 / 3 - 1][a3 / 3] = 101;

                    a = (levelMatrix[a1][a2 / 3][a3 / 3] >= 1000) ? 1 : (((levelMatrix[a1][a2 / 3][a3 / 3]) - (levelMatrix[a1][a2 / 3][a3 / 3] % 100)) / 100);

                    levelMatrix[b][a2 / 3 - 1][a3 / 3] = (a * 100) + (levelMatrix[b][a2 / 3 - 1][a3 / 3] % 100);
                    flowInMatrix[b][a2 / 3 - 1][a3 / 3] = 2;
                } else if (tombFluid[a1][a2 - 1][a3] == -1 && tombFluid[b][a2 - 1][a3] < 100 && tombFluid[b][a2 - 1][a3] > 50) {
                    // A -1 marker with unvisited fluid on layer b follows the same type and
                    // collision rules as the downward bridge.
                    if (small && ((tombFluid[b][a2 - 1][a3]) % 50) == startPipesType[sys]) {
                        RunFrom(b, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
                    } else
                        if (small && ((tombFluid[b][a2 - 1][a3]) % 50) != startPipesType[sys]) {
                            if ((coll1Matrix[b][a2/3][a3/3] == 0) || (coll2Matrix[b][(a2 - 1) / 3][a3 / 3] == 0)) {
                                if (frameMatrix[b][(a2 - 1) / 3][a3 / 3] < 100 && frameMatrix[b][(a2 - 1) / 3][a3 / 3] > 0) {
                                    coll1Matrix[b][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[b][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[b][(a2 - 1) / 3][a3 / 3] = 1;
                                    coll1Matrix[b][(a2 - 1) / 3][a3 / 3] = 1;

                                    GameObject pGameObject = (GameObject)GameObject.Instantiate(colPrefab, new Vector3(-7 + (a3 / 3) + 1f, -(a2 / 3) + 7.8f, -2), Quaternion.Euler(90, 270, 90));
                                    pGameObject.GetComponent<CollisionScript1>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, b, a2 / 3, a3 / 3, a1, (a2 - 1) / 3, a3 / 3);
                                }
                            }
                            closed = false;
                            RunFrom(b, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, false);
                        }
                } else if (tombFluid[a1][a2 - 1][a3] == -1 && tombFluid[b][a2 - 1][a3] == 1 && frameMatrix[b][a2 / 3 - 1][a3 / 3] == -1) {
                        closed = false;
                        frameMatrix[b][a2 / 3 - 1][a3 / 3] = 101;

                        a = (levelMatrix[a1][a2 / 3][a3 / 3] >= 1000) ? 1 : (((levelMatrix[a1][a2 / 3][a3 / 3]) - (levelMatrix[a1][a2 / 3][a3 / 3] % 100)) / 100);

                        levelMatrix[b][a2 / 3 - 1][a3 / 3] = (a * 100) + (levelMatrix[b][a2 / 3 - 1][a3 / 3] % 100);
                        flowInMatrix[b][a2 / 3 - 1][a3 / 3] = 2;
                } else if (tombFluid[a1][a2 - 1][a3] == -1 && tombFluid[b][a2 - 1][a3] < 100) {
                    // Any other value below 100 on layer b behind a -1 marker leaves the opening
                    // unmatched, so the start is not closed.
                    closed = false;
                }
            }
        }
    }
}
