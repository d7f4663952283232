/*
 * Simulates coloured fluid spreading through a grid of pipes with two layers, indexed 0 and 1.
 * Start_Init0 allocates grids with one entry per cell, plus finer grids that give each cell a 3x3
 * block of sub-cells. Start_Init then places a start pipe beside each source cell and gives each
 * one its own pair of fine grids, and MaskAll/MaskOne write each pipe's open edges and fluid code
 * into those grids. RunGameEngine walks each start pipe's grids with the recursive RunFrom. That
 * walk marks the sub-cells it reaches, starts filling dry neighbouring pipes, spawns collision
 * objects where two fluid types meet and reports spills. Results come back through the static
 * flags closed, outflowed and reachEnd and through the skipSyss list: RunFrom writes them and
 * RunGameEngine reads them after each walk.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Grids, tables and helpers used below without a declaration here (levelMatrix, frameMatrix,
/// pipeFluidOut, posCount, getRotation, colPrefab and others) are members inherited from
/// FlowEngine.
/// </summary>
public class FlowEngineC2 : FlowEngine
{
    /// <summary>
    /// Static, so every FlowEngineC2 instance shares it. RunGameEngine sets it true before each
    /// walk, and RunFrom clears it on anything that stops the system from counting as closed: a
    /// different fluid type, a filling cell, a dry pipe starting to fill, a spill or a mismatched
    /// end pipe.
    /// </summary>
    private static bool closed = false;
    /// <summary>
    /// Set by RunFrom when fluid leaves an open edge and nothing on either layer takes it.
    /// RunGameEngine resets it before each system.
    /// </summary>
    private static bool outflowed = false;
    /// <summary>
    /// Set by RunFrom when the walk enters a sub-cell of an EndPipe carrying the system's type. A
    /// system counts as closed only when this and closed are both true.
    /// </summary>
    private static bool reachEnd = false;
    /// <summary>
    /// Written as (layer, row, column): x holds the layer and z the column, the reverse of
    /// startPipes, which store the column in x and the layer in z.
    /// </summary>
    Vector3 outflowPos;
    /// <summary>
    /// Holds (column, row, system index) of start pipes that an earlier system's walk crossed
    /// during the current RunGameEngine pass. The system owning that start pipe copies the closed
    /// result instead of walking again.
    /// </summary>
    ArrayList skipSyss = new ArrayList();
    /// <summary>
    /// Absolute value. RunFrom passes int grid values here, widened to float, to test for visit
    /// marks of either sign.
    /// </summary>
    private float MyAbs(float f)
    {
        if (f < 0) return -f;
        return f;
    }
    /// <summary>
    /// Must run before Start_Init, which adds to the startPipesH list created here. Each grid has
    /// two layers, indexed 0 and 1. Grids with one entry per cell are world_height by world_width,
    /// and cell row r and column c sit at [layer][r][c].
    /// </summary>
    public void Start_Init0()
	{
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
        coll2Matrix[0] = new int[Game2Script.world_height][];
        coll2Matrix[1] = new int[Game2Script.world_height][];

        pipeMatrix[0] = new GameObject[Game2Script.world_height][];
        pipeMatrix[1] = new GameObject[Game2Script.world_height][];
        for (int i = 0; i < Game2Script.world_height; i++)
        {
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

        // Unlike the jagged grids around it, rotationDefMatrix is a rectangular three-dimensional
        // array indexed [layer, row, column].
        rotationDefMatrix = new int[2, Game2Script.world_height, Game2Script.world_width];



        // The fine grids give each cell a 3x3 block: cell (r, c) covers sub-rows 3r to 3r+2 and
        // sub-columns 3c to 3c+2. A world of 10 rows by 8 columns therefore gives 30 by 24
        // sub-cells per layer.
        fluidMatrix = new int[2][][];
        outlineMatrix = new int[2][][];
        coll1Matrix = new int[2][][];

        fluidMatrix[0] = new int[3 * Game2Script.world_height][];
        fluidMatrix[1] = new int[3 * Game2Script.world_height][];
        outlineMatrix[0] = new int[3 * Game2Script.world_height][];
        outlineMatrix[1] = new int[3 * Game2Script.world_height][];
        coll1Matrix[0] = new int[3 * Game2Script.world_height][];
        coll1Matrix[1] = new int[3 * Game2Script.world_height][];

        for (int i = 0; i < 3 * Game2Script.world_height; i++)
        {
            fluidMatrix[0][i] = new int[3 * Game2Script.world_width];
            fluidMatrix[1][i] = new int[3 * Game2Script.world_width];
            outlineMatrix[0][i] = new int[3 * Game2Script.world_width];
            outlineMatrix[1][i] = new int[3 * Game2Script.world_width];
            coll1Matrix[0][i] = new int[3 * Game2Script.world_width];
            coll1Matrix[1][i] = new int[3 * Game2Script.world_width];


        }
        // A value of -1 in frameMatrix, flowInMatrix and rotationMatrix means not set yet. RunFrom
        // starts filling a dry neighbouring pipe only while its frame is still -1, and MaskOne
        // resets flowInMatrix to -1 for dry pipes.
        for (int a = 0; a < Game2Script.world_height; a++)
        {
            for (int j = 0; j < Game2Script.world_width; j++)
            {
                pipeMatrix[0][a][j] = null;
                pipeMatrix[1][a][j] = null;
                frameMatrix[0][a][j] = -1;
                frameMatrix[1][a][j] = -1;
                flowInMatrix[0][a][j] = -1;
                flowInMatrix[1][a][j] = -1;
                rotationMatrix[0][a][j] = -1;
                rotationMatrix[1][a][j] = -1;
                outlineMatrix[0][a][j] = 0;
                outlineMatrix[1][a][j] = 0;
            }
        }
       
    }
    /// <summary>
    /// Scans layer 0 for source cells and places a start pipe in the neighbour each one points at.
    /// A source has a level that is an exact hundred from 100 to 900, and its hundreds digit is the
    /// fluid type. Rotation picks the neighbour: 0 above, 1 right, 2 below, 3 left. The start pipe
    /// gets frame 1 and a copy of the source's level. Example: a source of 300 with rotation 2 at
    /// row 4, column 6 yields a start pipe at row 5, column 6 with level 300 and type 3.
    /// </summary>
    public void Start_Init()
    {


        // Filled in the same order as startPipesH, so index k in both lists describes the same
        // start pipe.
        ArrayList startTypes = new ArrayList();

        for (int i = 0; i < Game2Script.world_height; i++)
        {
            for (int j = 0; j < Game2Script.world_width; j++)
            {
                // The chosen neighbour must lie inside the grid. A source on the top row with
                // rotation 0, for example, would index row -1 and throw.
                if (levelMatrix[0][i][j] % 100 == 0 && levelMatrix[0][i][j] > 0 && levelMatrix[0][i][j] < 1000)
                {
                    if (rotationMatrix[0][i][j] == 0)
                    {
                        frameMatrix[0][i - 1][j] = 1;
                        levelMatrix[0][i - 1][j] = levelMatrix[0][i][j];
                        startPipesH.Add(new Vector3(j, i - 1, 0));
                        startTypes.Add(levelMatrix[0][i - 1][j] / 100);
                    }
                    else if (rotationMatrix[0][i][j] == 3)
                    {
                        frameMatrix[0][i][j - 1] = 1;
                        levelMatrix[0][i][j - 1] = levelMatrix[0][i][j];
                        startPipesH.Add(new Vector3(j - 1, i, 0));
                        startTypes.Add(levelMatrix[0][i][j - 1] / 100);
                    }
                    else if (rotationMatrix[0][i][j] == 2)
                    {
                        frameMatrix[0][i + 1][j] = 1;
                        levelMatrix[0][i + 1][j] = levelMatrix[0][i][j];
                        startPipesH.Add(new Vector3(j, i + 1, 0));
                        startTypes.Add(levelMatrix[0][i + 1][j] / 100);
                    }
                    else if (rotationMatrix[0][i][j] == 1 && (j == 0 || levelMatrix[0][i][j]!=levelMatrix[0][i][j-1]))
                    {
                        frameMatrix[0][i][j + 1] = 1;
                        levelMatrix[0][i][j + 1] = levelMatrix[0][i][j];
                        startPipesH.Add(new Vector3(j + 1, i, 0));
                        startTypes.Add(levelMatrix[0][i][j + 1] / 100);
                    }
                }
            }
        }




        // From here on, each per-system array has one slot per start pipe, in startPipesH order,
        // and that index is the system number used by MaskOne, RunGameEngine and RunFrom.
        startCount = startPipesH.Count;
        startPipes = new Vector3[startPipesH.Count];
        vz = new int[startPipesH.Count];
        vy = new int[startPipesH.Count];
        vx = new int[startPipesH.Count];
        startPipesType = new int[startPipesH.Count];
        closedSystem = new bool[startPipesH.Count];
        systems = new int[startCount][][][];
        smallSystems = new int[startCount][][][];

        int ii = 0;
        foreach (Vector3 v in startPipesH)
        {
            // Start pipes are stored as (column, row, layer), and the layer is 0 for every pipe
            // found by the scan above.
            startPipes[ii] = new Vector3((int)v.x, (int)v.y, (int)v.z);
            vz[ii] = (int)v.z;
            vy[ii] = (int)v.y;
            vx[ii] = (int)v.x;


            // Each system gets its own two-layer fine grids. systems records everything the
            // system's walk reaches. smallSystems records only the part reached before the walk
            // crosses into another fluid type (see the small flag in RunFrom).
            systems[ii] = new int[2][][];
            systems[ii][0] = new int[3 * Game2Script.world_height][];
            systems[ii][1] = new int[3 * Game2Script.world_height][];
            for (int i = 0; i < 3 * Game2Script.world_height; i++)
            {
                systems[ii][0][i] = new int[3 * Game2Script.world_width];
                systems[ii][1][i] = new int[3 * Game2Script.world_width];
            }


            smallSystems[ii] = new int[2][][];
            smallSystems[ii][0] = new int[3 * Game2Script.world_height][];
            smallSystems[ii][1] = new int[3 * Game2Script.world_height][];
            for (int i = 0; i < 3 * Game2Script.world_height; i++)
            {
                smallSystems[ii][0][i] = new int[3 * Game2Script.world_width];
                smallSystems[ii][1][i] = new int[3 * Game2Script.world_width];
            }
            closedSystem[ii] = false;
            ii++;
        }
        ii = 0;
        foreach (int v in startTypes)
        {
            startPipesType[ii] = v;
            Debug.Log("start: " + startPipesType[ii]);
            ii++;
        }

        // Fills fluidMatrix and every system's grids with the starting fluid codes, which
        // RunGameEngine then reads.
        MaskAll(true);
        Debug.Log("MASKALL FIRST");
    }
    /// <summary>
    /// First writes every pipe listed in posZ/posY/posX through MaskOne. Then it writes each start
    /// pipe's fluid into its centre sub-cell and into the edge facing its source. Because the start
    /// pipes are written second, their values replace whatever MaskOne left in those two sub-cells.
    /// The code is 50 plus the source's hundreds digit, so a source level of 300 gives (300 - 0) /
    /// 100 + 50 = 53.
    /// </summary>
    public void MaskAll(bool go)
    {
        for (int i = 0; i < posCount; i++)
        {
            MaskOne(posZ[i], posY[i], posX[i]);
        }
        for (int s = 0; s < startCount; s++)
        {
            Vector3 v = new Vector3((int)startPipes[s].x, (int)startPipes[s].y, (int)startPipes[s].z);
            // The rotation picks which edge faces the source. 0 is the bottom edge, with the
            // source below. 1 is the left edge, with the source to the left. 2 is the top edge,
            // with the source above. 3 is the right edge, with the source to the right.
            int rot = getRotation((int)v.z, (int)v.y, (int)v.x);
            switch (rot)
            {
                case 0:
                    fluidMatrix[(int)v.z][3 * (int)v.y + 2][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y + 1][(int)v.x] - levelMatrix[(int)v.z][(int)v.y + 1][(int)v.x] % 100) / 100;
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y + 1][(int)v.x] - levelMatrix[(int)v.z][(int)v.y + 1][(int)v.x] % 100) / 100;
                    break;
                case 1:
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x] = 50 + (levelMatrix[(int)v.z][(int)v.y][(int)v.x - 1] - levelMatrix[(int)v.z][(int)v.y][(int)v.x - 1] % 100) / 100;
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y][(int)v.x - 1] - levelMatrix[(int)v.z][(int)v.y][(int)v.x - 1] % 100) / 100;
                    break;
                case 2:
                    fluidMatrix[(int)v.z][3 * (int)v.y][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y - 1][(int)v.x] - levelMatrix[(int)v.z][(int)v.y - 1][(int)v.x] % 100) / 100;
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y - 1][(int)v.x] - levelMatrix[(int)v.z][(int)v.y - 1][(int)v.x] % 100) / 100;
                    break;
                case 3:
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = 50 + (levelMatrix[(int)v.z][(int)v.y][(int)v.x + 1] - levelMatrix[(int)v.z][(int)v.y][(int)v.x + 1] % 100) / 100;
                    fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 2] = 50 + (levelMatrix[(int)v.z][(int)v.y][(int)v.x + 1] - levelMatrix[(int)v.z][(int)v.y][(int)v.x + 1] % 100) / 100;
                    break;
            }
            // Each system's grids, not only those of system s, get this start pipe's two
            // sub-cells, so every system starts out seeing all start pipes as wet.
            for (int i = 0; i < startCount; i++)
                switch (rotationMatrix[(int)v.z][(int)v.y][(int)v.x])
                {
                    case 0:
                        systems[i][(int)v.z][3 * (int)v.y + 2][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 2][3 * (int)v.x + 1];
                        systems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        smallSystems[i][(int)v.z][3 * (int)v.y + 2][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 2][3 * (int)v.x + 1];
                        smallSystems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
       
                        break;
                    case 1:
                        systems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x];
                        systems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        smallSystems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x];
                        smallSystems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        break;
                    case 2:
                        systems[i][(int)v.z][3 * (int)v.y][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y][3 * (int)v.x + 1];
                        systems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        smallSystems[i][(int)v.z][3 * (int)v.y][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y][3 * (int)v.x + 1];
                        smallSystems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        break;
                    case 3:
                        systems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        systems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 2] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 2];
                        smallSystems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 1];
                        smallSystems[i][(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 2] = fluidMatrix[(int)v.z][3 * (int)v.y + 1][3 * (int)v.x + 2];
                        break;
                }
        }
    }
    /// <summary>
    /// Sets the whole 3x3 block of the cell at layer a1, row a2, column a3 to 0 in fluidMatrix and
    /// in both grids of every system. This erases that cell's fluid, edges and visit marks. Markers
    /// from -1 to -4 that this cell's open edges left in neighbouring blocks are not touched. With
    /// no start pipes the loop body never runs, so fluidMatrix is left unchanged as well.
    /// </summary>
    public void nullmask(int a1, int a2, int a3)
    {
        for (int ii = 0; ii < startCount; ii++)
        {
            systems[ii][a1][3 * a2 + 1][3 * a3 + 1] = 0;
            smallSystems[ii][a1][3 * a2 + 1][3 * a3 + 1] = 0;
            fluidMatrix[a1][3 * a2 + 1][3 * a3 + 1] = 0;

            systems[ii][a1][3 * a2][3 * a3 + 1] = 0;
            smallSystems[ii][a1][3 * a2][3 * a3 + 1] = 0;
            fluidMatrix[a1][3 * a2][3 * a3 + 1] = 0;

            systems[ii][a1][3 * a2 + 1][3 * a3] = 0;
            smallSystems[ii][a1][3 * a2 + 1][3 * a3] = 0;
            fluidMatrix[a1][3 * a2 + 1][3 * a3] = 0;

            systems[ii][a1][3 * a2 + 2][3 * a3 + 1] = 0;
            smallSystems[ii][a1][3 * a2 + 2][3 * a3 + 1] = 0;
            fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] = 0;

            systems[ii][a1][3 * a2 + 1][3 * a3 + 2] = 0;
            smallSystems[ii][a1][3 * a2 + 1][3 * a3 + 2] = 0;
            fluidMatrix[a1][3 * a2 + 1][3 * a3 + 2] = 0;


            systems[ii][a1][3 * a2][3 * a3] = 0;
            smallSystems[ii][a1][3 * a2][3 * a3] = 0;
            fluidMatrix[a1][3 * a2][3 * a3] = 0;

            systems[ii][a1][3 * a2 + 2][3 * a3] = 0;
            smallSystems[ii][a1][3 * a2 + 2][3 * a3] = 0;
            fluidMatrix[a1][3 * a2 + 2][3 * a3] = 0;

            systems[ii][a1][3 * a2][3 * a3 + 2] = 0;
            smallSystems[ii][a1][3 * a2][3 * a3 + 2] = 0;
            fluidMatrix[a1][3 * a2][3 * a3 + 2] = 0;

            systems[ii][a1][3 * a2 + 2][3 * a3 + 2] = 0;
            smallSystems[ii][a1][3 * a2 + 2][3 * a3 + 2] = 0;
            fluidMatrix[a1][3 * a2 + 2][3 * a3 + 2] = 0;

        }
    }
    /// <summary>
    /// Rewrites one pipe's sub-cells in fluidMatrix and in every system's grids from its level,
    /// frame and rotation. The centre and each open edge get lvl: 1 for a dry pipe, or 50 plus the
    /// fluid type for a wet one. A closed edge gets 0. When edge top, left, bottom or right is
    /// open, MaskOne writes -1, -2, -3 or -4 into the neighbouring block's facing sub-cell,
    /// provided that sub-cell holds nothing positive. RunFrom reads those negative values as an
    /// open edge with no partner on this layer.
    /// </summary>
    public void MaskOne(int a1, int a2, int a3)
    {
        int lvl;
        // Frames from 1 to 110 count as holding fluid. That range includes 101, the value RunFrom
        // gives a pipe it has just started filling. Example: frame 101 with level 312 gives (312 -
        // 12) / 100 + 50 = 53.
        if (frameMatrix[a1][a2][a3] <= 0 || frameMatrix[a1][a2][a3] > 110)
        {
            lvl = 1;
        }
        else
        {
            lvl = ((levelMatrix[a1][a2][a3] - levelMatrix[a1][a2][a3] % 100) / 100) + 50;
        }
        // A dry pipe loses its recorded entry direction. RunFrom's checks for filling neighbours
        // then no longer match it.
        if (lvl == 1) flowInMatrix[a1][a2][a3] = -1;
        fluidMatrix[a1][3 * a2 + 1][3 * a3 + 1] = lvl;
        int s1 = 0;
        int s2 = 0;
        int s3 = 0;
        int s4 = 0;
        // The lower two digits of the level are the pipe kind. The three pipeFluidOut entries for
        // this kind and rotation name open edges by number, and s1 to s4 record whether 0, 1, 2 or
        // 3 appears among them. The rotation's own edge is opened by the tests below whether or
        // not it is listed.
        if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 0 ||
            pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 0 ||
            (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 0)) s1 = 1;

        if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 1 ||
            pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 1 ||
            (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 1)) s2 = 1;

        if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 2 ||
            pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 2 ||
            (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 2)) s3 = 1;

        if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 3 ||
            pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 3 ||
            (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 3)) s4 = 1;
        for (int i = 0; i < startCount; i++)
        {
            systems[i][a1][3 * a2 + 1][3 * a3 + 1] = lvl;
            smallSystems[i][a1][3 * a2 + 1][3 * a3 + 1] = lvl;
        }
        // Edge numbers used below: 0 top, 1 left, 2 bottom, 3 right.
        if (rotationMatrix[a1][a2][a3] == 0 || s1 == 1)
        {
            fluidMatrix[a1][3 * a2][3 * a3 + 1] = lvl;
            for (int i = 0; i < startCount; i++)
            {
                systems[i][a1][3 * a2][3 * a3 + 1] = lvl;
                smallSystems[i][a1][3 * a2][3 * a3 + 1] = lvl;
            }
           // The marker goes into the last sub-row of the cell above, so the cell must not be on
           // row 0. No marker is placed when this pipe is an EndPipe, or when the cell above has a
           // level of 1000 or more.
           if (3 * a2 > 0) {

                if (fluidMatrix[a1][3 * a2 - 1][3 * a3 + 1] <= 0 && levelMatrix[a1][a2 - 1][a3] < 1000 && levelMatrix[a1][a2][a3] % 100 != (int)PipeType.EndPipe)
                {
                    fluidMatrix[a1][3 * a2 - 1][3 * a3 + 1] = -1;
                    for (int i = 0; i < startCount; i++)
                    {
                        systems[i][a1][3 * a2 - 1][3 * a3 + 1] = -1;
                        smallSystems[i][a1][3 * a2 - 1][3 * a3 + 1] = -1;
                    }
                }
            }
        }
        else
        {
            // A closed edge is cleared only when its value is not negative. Negative visit marks
            // from RunFrom and markers from a neighbour's open edge stay in place.
            if (fluidMatrix[a1][3 * a2 ][3 * a3 + 1] >= 0)
            {
                fluidMatrix[a1][3 * a2][3 * a3 + 1] = 0;
                for (int i = 0; i < startCount; i++)
                {
                    systems[i][a1][3 * a2][3 * a3 + 1] = 0;
                    smallSystems[i][a1][3 * a2][3 * a3 + 1] = 0;
                }
            }
        }
        if (rotationMatrix[a1][a2][a3] == 1 || s2 == 1)
        {
            fluidMatrix[a1][3 * a2 + 1][3 * a3] = lvl;
            for (int i = 0; i < startCount; i++)
            {
                systems[i][a1][3 * a2 + 1][3 * a3] = lvl;
                smallSystems[i][a1][3 * a2 + 1][3 * a3] = lvl;
            }
            
            // 3*a3-1 > 0 holds for every column from 1 upward, so column 0 never writes outside
            // the grid.
            if (3 * a3 - 1 > 0)
            {
                if (fluidMatrix[a1][3 * a2 + 1][3 * a3 - 1] <= 0 && levelMatrix[a1][a2][a3 - 1] < 1000)
                {
                    fluidMatrix[a1][3 * a2 + 1][3 * a3 - 1] = -2;
                    for (int i = 0; i < startCount; i++)
                    {
                        systems[i][a1][3 * a2 + 1][3 * a3 - 1] = -2;
                        smallSystems[i][a1][3 * a2 + 1][3 * a3 - 1] = -2;
                    }
                }
            }
        }
        else
        {
            if (fluidMatrix[a1][3 * a2+1][3 * a3] >= 0)
            {
                fluidMatrix[a1][3 * a2+1][3 * a3] = 0;
                for (int i = 0; i < startCount; i++)
                {
                    systems[i][a1][3 * a2+1][3 * a3 ] = 0;
                    smallSystems[i][a1][3 * a2+1][3 * a3 ] = 0;
                }
            }
        }
        if (rotationMatrix[a1][a2][a3] == 2 || s3 == 1)
        {
            fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] = lvl;
            for (int i = 0; i < startCount; i++)
            {
                systems[i][a1][3 * a2 + 2][3 * a3 + 1] = lvl;
                smallSystems[i][a1][3 * a2 + 2][3 * a3 + 1] = lvl;
            }


            // The column test holds for any valid column. The row test keeps row a2+1 inside the
            // grid: with 10 rows, row 9 gives 30 < 30, which is false, so no marker is written.
            if (3 * a2 + 3 < 3 * Game2Script.world_height && 3 * a3 + 1 < 3 * Game2Script.world_width)
            {
                if (fluidMatrix[a1][3 * a2 + 3][3 * a3 + 1] <= 0 && levelMatrix[a1][a2 + 1][a3] < 1000)
                {
                    fluidMatrix[a1][3 * a2 + 3][3 * a3 + 1] = -3;
                    for (int i = 0; i < startCount; i++)
                    {
                        systems[i][a1][3 * a2 + 3][3 * a3 + 1] = -3;
                        smallSystems[i][a1][3 * a2 + 3][3 * a3 + 1] = -3;
                    }
                }
            }
        }
        else
        {
            if (fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] >= 0)
            {
                fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] = 0;
                for (int i = 0; i < startCount; i++)
                {
                    systems[i][a1][3 * a2 + 2][3 * a3 + 1] = 0;
                    smallSystems[i][a1][3 * a2 + 2][3 * a3 + 1] = 0;
                }
            }
        }
        if (rotationMatrix[a1][a2][a3] == 3 || s4 == 1)
        {
            fluidMatrix[a1][3 * a2 + 1][3 * a3 + 2] = lvl;
            for (int i = 0; i < startCount; i++)
            {
                systems[i][a1][3 * a2 + 1][3 * a3 + 2] = lvl;
                smallSystems[i][a1][3 * a2 + 1][3 * a3 + 2] = lvl;
            }

            // Holds only when a cell exists to the right, that is, when a3+1 < world_width.
            if (3 * a3 + 3 < 3 * Game2Script.world_width)
            {
                if (fluidMatrix[a1][3 * a2 + 1][3 * a3 + 3] <= 0 && levelMatrix[a1][a2][a3 + 1] < 1000)
                {
                    fluidMatrix[a1][3 * a2 + 1][3 * a3 + 3] = -4;
                    for (int i = 0; i < startCount; i++)
                    {
                        systems[i][a1][3 * a2 + 1][3 * a3 + 3] = -4;
                        smallSystems[i][a1][3 * a2 + 1][3 * a3 + 3] = -4;
                    }
                }
            }
        }
        else
        {
            if (fluidMatrix[a1][3 * a2 + 1][3 * a3 + 2] >= 0)
            {
                fluidMatrix[a1][3 * a2 + 1][3 * a3 + 2] = 0;
                for (int i = 0; i < startCount; i++)
                {
                    systems[i][a1][3 * a2 + 1][3 * a3 + 2] = 0;
                    smallSystems[i][a1][3 * a2 + 1][3 * a3 + 2] = 0;
                }
            }
        }

    }
    /// <summary>
    /// Walks each system once and returns true if any walk spilled. The spill cell goes to
    /// outflowAt as (layer, row, column), and when several systems spill, the last one processed
    /// wins. Visit marks stay in systems and smallSystems, so a later pass sees the same fluid as
    /// unvisited only after MaskAll or MaskOne has rewritten those sub-cells.
    /// </summary>
    public bool RunGameEngine(ref Vector3 outflowAt)
    {
        bool anyOutflow = false;
        if (skipSyss.Count != 0) skipSyss.Clear();

        bool skip = false;
        for (int sys = 0; sys < startCount; sys++)
        {
            skip = false;
            // skipSyss is cleared at the start of every pass, so a match means an earlier system
            // in this pass walked over this start pipe. s.z holds that system's index, and this
            // system copies its closed result. Only column and row are compared, because every
            // start pipe is on layer 0.
            foreach (Vector3 s in skipSyss)
            {
                if ((int)s.x == (int)startPipes[sys].x && (int)s.y == (int)startPipes[sys].y)
                {
                    skip = true;
                    closedSystem[sys] = closedSystem[(int)s.z];
                }
                    
            }
            // The flags are reset for each system, so after RunFrom they describe only that
            // system's walk. Skipped systems reset them too but never read them.
            closed = true;
            outflowed = false;
            reachEnd = false;
            if (!skip)
            {
                // The walk starts at the start pipe's centre sub-cell, moving as if upward (from
                // 2) with small set. A start pipe at column 4, row 2 gives sub-row 2*3+1 = 7 and
                // sub-column 4*3+1 = 13.
                RunFrom((int)startPipes[sys].z, (int)startPipes[sys].y * 3 + 1, (int)startPipes[sys].x * 3 + 1, sys, smallSystems[sys], systems[sys], 2, true);

                // closed alone is not enough: the walk must also have reached an end pipe of its
                // type.
                if (closed && reachEnd) closedSystem[sys] = true;
                else closedSystem[sys] = false;
                if (outflowed)
                {
                    outflowAt = outflowPos;
                    anyOutflow = true;
                }
            }
        }

       
        return anyOutflow;
    }

    /// <summary>
    /// Recursive depth-first walk over the fine grid of layer a1 for system sys. a2 and a3 are the
    /// sub-row and sub-column, tombFluid is systems[sys] and tombFluidSmall is smallSystems[sys].
    /// from gives the last step's direction: 1 right, 3 left, 0 down, 2 up. Entering a sub-cell
    /// adds 100 to its value (53 becomes 153), and a differing type is also negated (52 becomes
    /// -152). Neighbours are followed only while their value is between 51 and 99, so a sub-cell is
    /// entered at most once per pass. Recursion depth grows with the length of the connected path.
    /// </summary>
    public void RunFrom(int a1, int a2, int a3, int sys, int[][][] tombFluidSmall, int[][][] tombFluid, int from, bool small)
    {
        int other,lvl;
        // other is the opposite layer. It is used when an edge has no partner on this layer, and
        // when matching a filling cell's entry direction.
        if(a1!=0) other=0;
        else other=1;

        // Values between 1 and 99 have not been visited yet in the full grid.
        if (tombFluid[a1][a2][a3] < 100 && tombFluid[a1][a2][a3] > 0)
        {
            // Same type as the system, for example 53 for type 3.
            if (tombFluid[a1][a2][a3] - 50 == startPipesType[sys])
            {
                if (levelMatrix[a1][a2 / 3][a3 / 3] % 100 == (int)PipeType.EndPipe)
                {
                    reachEnd = true;
                    // By now the start centre has been marked, so it holds 150 plus the type, and
                    // this compares the end pipe's expected value with the type: type 3 gives 153
                    // - 150 = 3. A different expected value, or an end pipe whose own hundreds
                    // digit differs from the fluid, leaves the system open.
                    if (endPipes[a1][a2 / 3][a3 / 3] != tombFluid[(int)startPipes[sys].z][(int)startPipes[sys].y * 3 + 1][(int)startPipes[sys].x * 3 + 1] - 150)
                    {
                        closed = false;
                    }
                    if ((levelMatrix[a1][a2 / 3][a3 / 3] - levelMatrix[a1][a2 / 3][a3 / 3] % 100) / 100 != tombFluid[a1][a2][a3] - 50) closed = false;
                }
                // Kind 0 means the level is an exact hundred, as in source cells and the start
                // pipes copied from them. If this is not the system's own start pipe, its position
                // is recorded so that the system starting here is skipped later in the pass.
                if (levelMatrix[a1][a2 / 3][a3 / 3] % 100 == 0 && ((int)startPipes[sys].y != a2 / 3 || (int)startPipes[sys].x != a3 / 3))
                {
                    skipSyss.Add(new Vector3(a3 / 3, a2 / 3, sys));

                }
                tombFluid[a1][a2][a3] += 100;
            }
            else if (tombFluid[a1][a2][a3] > 0)
            {
                // Any other positive value is a different type: it is marked and negated, for
                // example 52 becomes 152 and then -152. The negative value is never followed
                // again.
                tombFluid[a1][a2][a3] += 100;
                tombFluid[a1][a2][a3] *= -1;
                closed = false;
            }
            else closed = false;
        }
        // The small grid gets the same marking, but only until the walk crosses into another type.
        // An end pipe reached here also sets reachEnd.
        if (small && tombFluidSmall[a1][a2][a3] < 100 && tombFluidSmall[a1][a2][a3] > 0)
        {
            if (tombFluidSmall[a1][a2][a3] - 50 == startPipesType[sys])
            {
                tombFluidSmall[a1][a2][a3] += 100;
                if (levelMatrix[a1][a2 / 3][a3 / 3] % 100 == (int)PipeType.EndPipe) reachEnd = true;
            }

            else if (tombFluidSmall[a1][a2][a3] > 0)
            {
                tombFluidSmall[a1][a2][a3] += 100;
                tombFluidSmall[a1][a2][a3] *= -1;
                closed = false;
            }
            else closed = false;
        }
        // A neighbouring cell on this layer is filling (frame 100 or more) and its entry direction
        // shows it was filled from this side. Below filled downward is 0, above filled upward is
        // 2, right filled rightward is 1, left filled leftward is 3. The system is then still
        // changing and cannot be closed. Because of how && and || group, the Up-pipe condition on
        // the layer-1 cell here applies to the below and above checks but not to the left and
        // right ones.
        if ((a2 / 3 < Game2Script.world_height - 1 &&
             frameMatrix[a1][a2 / 3 + 1][a3 / 3] >= 100 &&
             flowInMatrix[a1][a2 / 3 + 1][a3/3]==0 && 
             (levelMatrix[1][a2 / 3][a3 / 3] % 100 != (int)PipeType.Up || (levelMatrix[1][a2 / 3][a3 / 3] % 100 == (int)PipeType.Up && a1 == 1))) ||
           (a2 / 3 > 0 && 
            frameMatrix[a1][a2 / 3 - 1][a3 / 3] >= 100 && 
            flowInMatrix[a1][a2 / 3 - 1][a3/3]==2) &&
            (levelMatrix[1][a2 / 3][a3/3]%100!=(int)PipeType.Up || (levelMatrix[1][a2/3][a3/3]%100==(int)PipeType.Up && a1 == 1))||
            (a3 / 3 < Game2Script.world_width - 1 && frameMatrix[a1][a2 / 3][a3 / 3 + 1] >= 100 && flowInMatrix[a1][a2 / 3][a3 / 3 + 1]==1 ||
            (a3 / 3 > 0 && frameMatrix[a1][a2 / 3][a3 / 3 - 1] >= 100 &&flowInMatrix[a1][a2/3][a3/3-1]==3))
            )
        {
            closed = false;
        }
        // This cell is still filling, so the walk stops: the neighbour search is in the else
        // branch. The five cross sub-cells are marked only if the walk arrived in the direction
        // fluid is entering this cell on either layer.
        if (frameMatrix[a1][a2 / 3][a3 / 3] >= 100)
        {
            closed = false;
            if (from == flowInMatrix[a1][a2 / 3][a3 / 3] || from == flowInMatrix[other][a2/3][a3/3])
            {
                int top = a2 / 3 * 3;
                int left = a3 / 3 * 3;
                // For each cross sub-cell, an unvisited value gets +100, then any positive value
                // whose remainder mod 50 differs from the type is negated. For type 3: 53 becomes
                // 153 and stays, 52 becomes 152 and then -152, and an already marked 153 is left
                // unchanged.
                if (tombFluid[a1][top][left+ 1] > 0 && tombFluid[a1][top][left + 1] < 100) tombFluid[a1][top][left+ 1] += 100;
                if (tombFluid[a1][top][left + 1] > 0 && tombFluid[a1][top][left + 1] % 50 != startPipesType[sys]) tombFluid[a1][top][left+ 1] *= -1;

                if (tombFluid[a1][top + 1][left+ 1] > 0 && tombFluid[a1][top + 1][left + 1] < 100) tombFluid[a1][top + 1][left+ 1] += 100;
                if (tombFluid[a1][top + 1][left + 1] > 0 && tombFluid[a1][top + 1][left + 1] % 50 != startPipesType[sys]) tombFluid[a1][top + 1][left + 1] *= -1;

                if (tombFluid[a1][top + 2][left + 1] > 0 && tombFluid[a1][top + 2][left + 1] < 100) tombFluid[a1][top + 2][left + 1] += 100;
                if (tombFluid[a1][top + 2][left + 1] > 0 && tombFluid[a1][top + 2][left + 1] % 50 != startPipesType[sys]) tombFluid[a1][top + 2][left + 1] *= -1;


                if (tombFluid[a1][top + 1][left] > 0 && tombFluid[a1][top + 1][left] < 100) tombFluid[a1][top + 1][left] += 100;
                if (tombFluid[a1][top + 1][left] > 0 && tombFluid[a1][top + 1][left] % 50 != startPipesType[sys]) tombFluid[a1][top + 1][left] *= -1;

                if (tombFluid[a1][top + 1][left + 2] > 0 && tombFluid[a1][top + 1][left + 2] < 100) tombFluid[a1][top + 1][left + 2] += 100;
                if (tombFluid[a1][top + 1][left + 2] > 0 && tombFluid[a1][top + 1][left + 2] % 50 != startPipesType[sys]) tombFluid[a1][top + 1][left + 2] *= -1;

            }
            // The small grid gets the same marking, but only while small is set.
            if (small)
            {
                if (from == flowInMatrix[a1][a2 / 3][a3 / 3] || from == flowInMatrix[other][a2 / 3][a3 / 3])
                {
                    int top = a2 / 3 * 3;
                    int left = a3 / 3 * 3;
                    if (tombFluidSmall[a1][top][left + 1] > 0 && tombFluidSmall[a1][top][left + 1] < 100) tombFluidSmall[a1][top][left + 1] += 100;
                    if (tombFluidSmall[a1][top][left + 1] > 0 && tombFluidSmall[a1][top][left + 1] % 50 != startPipesType[sys]) tombFluidSmall[a1][top][left + 1] *= -1;

                    if (tombFluidSmall[a1][top + 1][left + 1] > 0 && tombFluidSmall[a1][top + 1][left + 1] < 100) tombFluidSmall[a1][top + 1][left + 1] += 100;
                    if (tombFluidSmall[a1][top + 1][left + 1] > 0 && tombFluidSmall[a1][top + 1][left + 1] % 50 != startPipesType[sys]) tombFluidSmall[a1][top + 1][left + 1] *= -1;

                    if (tombFluidSmall[a1][top + 2][left + 1] > 0 && tombFluidSmall[a1][top + 2][left + 1] < 100) tombFluidSmall[a1][top + 2][left + 1] += 100;
                    if (tombFluidSmall[a1][top + 2][left + 1] > 0 && tombFluidSmall[a1][top + 2][left + 1] % 50 != startPipesType[sys]) tombFluidSmall[a1][top + 2][left + 1] *= -1;


                    if (tombFluidSmall[a1][top + 1][left] > 0 && tombFluidSmall[a1][top + 1][left] < 100) tombFluidSmall[a1][top + 1][left] += 100;
                    if (tombFluidSmall[a1][top + 1][left] > 0 && tombFluidSmall[a1][top + 1][left] % 50 != startPipesType[sys]) tombFluidSmall[a1][top + 1][left] *= -1;

                    if (tombFluidSmall[a1][top + 1][left + 2] > 0 && tombFluidSmall[a1][top + 1][left + 2] < 100) tombFluidSmall[a1][top + 1][left + 2] += 100;
                    if (tombFluidSmall[a1][top + 1][left + 2] > 0 && tombFluidSmall[a1][top + 1][left + 2] % 50 != startPipesType[sys]) tombFluidSmall[a1][top + 1][left + 2] *= -1;
                }

            }
        }
        else if(MyAbs(tombFluid[a1][a2][a3])>100)
        {
            // Reached for sub-cells whose value lies beyond ±100, which includes every sub-cell
            // this walk entered. Right comes first: a3+1 is either the next sub-column of this
            // cell or the left edge of the cell to its right.
            if (a3 + 1 < Game2Script.world_width * 3)
            {
                // An unvisited fluid sub-cell holds a value from 51 to 99.
                if (tombFluid[a1][a2][a3 + 1] < 100 && tombFluid[a1][a2][a3 + 1] > 50)
                {
                    // While small, the same type continues with both grids being marked. value %
                    // 50 gives the type, so 53 % 50 = 3.
                    if (small && tombFluid[a1][a2][a3 + 1] % 50 == startPipesType[sys])
                        RunFrom(a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
                    else if (small && tombFluid[a1][a2][a3 + 1] % 50 != startPipesType[sys])
                    {
                        // A different type while small is a collision. It is reported only if this
                        // cell's coll1 flag or the neighbour's coll2 flag is still clear, and only
                        // when the neighbour cell holds settled fluid (frame 1 to 99). Both flags
                        // are then set on both cells, so this pair is not reported again.
                        if (coll1Matrix[a1][a2 / 3][a3 / 3] == 0 || coll2Matrix[a1][a2 / 3][(a3 + 1) / 3] == 0)
                        {
                           if(frameMatrix[a1][a2/3][(a3+1)/3]<100 && frameMatrix[a1][a2/3][(a3+1)/3]>0)
                            {
                                coll1Matrix[a1][a2 / 3][a3 / 3] = 1;
                                coll2Matrix[a1][a2 / 3][a3 / 3] = 1;
                                coll2Matrix[a1][a2 / 3][(a3 + 1) / 3] = 1;
                                coll1Matrix[a1][a2 / 3][(a3 + 1) / 3] = 1;

                                Debug.Log("COLLISION DETETCTED R" + a1 + "," + a2 + "," + a3);
                                // Spawns colPrefab at a world position derived from the cell's row
                                // and column. It hands CollisionScript2 the frame and collision
                                // grids and both cells. Left and right contacts pass 1 as the
                                // first argument; up and down contacts pass 0.
                                GameObject gg = (GameObject)Instantiate(colPrefab, new Vector3(-7 + ((a3 / 3) + 1.5f), -(a2 / 3) + 7.3f, -2f), Quaternion.Euler(90, 270, 90));
                                gg.GetComponent<CollisionScript2>().Start_Init(1, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1, a2 / 3, (a3 + 1) / 3);
                            }
                        }
                        // Past a type boundary the walk goes on with small cleared. From there
                        // only the full grid is marked, and the system is open.
                        closed = false;
                        RunFrom(a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, false);
                        
                    }
                    else if (!small) RunFrom(a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
                }
                else if (tombFluid[a1][a2][a3 + 1] == 1 && frameMatrix[a1][a2 / 3][a3 / 3 + 1] == -1)
                {
                    // A dry sub-cell (value 1) next to a cell that was never filled (frame -1)
                    // starts filling that cell. It gets frame 101, entry direction 1, and this
                    // cell's hundreds digit with its own kind kept: level 305 here and 12 there
                    // gives 3*100 + 12 = 312. A level of 1000 or more here gives digit 1. The walk
                    // does not continue into the new pipe.
                    closed = false;
                    frameMatrix[a1][a2 / 3][a3 / 3 + 1] = 101;
                    lvl = (levelMatrix[a1][a2 / 3][a3 / 3] < 1000)? (levelMatrix[a1][a2/3][a3/3]-levelMatrix[a1][a2/3][a3/3]%100)/100 : 1;
                    levelMatrix[a1][a2 / 3][a3 / 3 + 1] = lvl * 100 + levelMatrix[a1][a2 / 3][a3 / 3 + 1] % 100;
                    flowInMatrix[a1][a2 / 3][a3 / 3 + 1] = 1;

                }
                else if (tombFluid[a1][a2][a3 + 1] == -4 && tombFluid[other][a2][a3 + 1] < 100 &&
                        tombFluid[other][a2][a3 + 1] > 50)
                {
                    // -4 is the marker MaskOne puts here when the cell to the left opens rightward
                    // with no matching edge on this layer. The walk then tries the same sub-cell
                    // on the other layer. This crossing keeps small and makes no type or collision
                    // check.
                    RunFrom(other, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
                }
                else if (tombFluid[a1][a2][a3 + 1] == -4 && tombFluid[other][a2][a3 + 1] == 1 &&
                         frameMatrix[other][a2 / 3][a3 / 3 + 1] == -1)
                {
                    // A fresh dry pipe on the other layer starts filling there, with the level
                    // digit taken from this cell on layer a1.
                    closed = false;
                    frameMatrix[other][a2 / 3][a3 / 3 + 1] = 101;
                    lvl = (levelMatrix[a1][a2 / 3][a3 / 3] < 1000)? (levelMatrix[a1][a2/3][a3/3]-levelMatrix[a1][a2/3][a3/3]%100)/100 : 1;
                    levelMatrix[other][a2 / 3][a3 / 3 + 1] = lvl * 100 + levelMatrix[other][a2 / 3][a3 / 3 + 1] % 100;
                    flowInMatrix[other][a2 / 3][a3 / 3 + 1] = 1;

                }
                else if (tombFluid[a1][a2][a3 + 1] == -4 && tombFluid[other][a2][a3 + 1] < 100)
                {
                    // Any other value under 100 on the other layer counts as a spill: empty,
                    // negative, exactly 50, or a dry pipe whose frame is no longer -1. The spill
                    // position is this cell, not the receiving one.
                    outflowed = true;
                    outflowPos = new Vector3(a1, a2 / 3, a3 / 3);
                    closed = false;
                }
            }

            // Left mirrors the right-hand case, with marker -2 and direction 3.
            if (a3 - 1 >= 0)
            {
                if (tombFluid[a1][a2][a3 - 1] < 100 && tombFluid[a1][a2][a3 - 1] > 50)
                {
                    if (small && tombFluid[a1][a2][a3 - 1] % 50 == startPipesType[sys])
                        RunFrom(a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
                    else if (small && tombFluid[a1][a2][a3 - 1] % 50 != startPipesType[sys])
                    {
                        if (coll1Matrix[a1][a2 / 3][a3 / 3] == 0 || coll2Matrix[a1][a2 / 3][(a3 - 1) / 3] == 0)
                        {
                            if (frameMatrix[a1][a2 / 3][(a3 - 1) / 3] < 100 && frameMatrix[a1][a2 / 3][(a3 - 1) / 3] > 0)
                            {
                                coll1Matrix[a1][a2 / 3][a3 / 3] = 1;
                                coll2Matrix[a1][a2 / 3][a3 / 3] = 1;
                                coll2Matrix[a1][a2 / 3][(a3 - 1) / 3] = 1;
                                coll1Matrix[a1][a2 / 3][(a3 - 1) / 3] = 1;
                                Debug.Log("COLLISION DETETCTED L" + a1 + "," + a2 + "," + a3);
                                GameObject gg = (GameObject)Instantiate(colPrefab, new Vector3(-7 + ((a3 / 3) + 0.5f), -(a2 / 3) + 7.3f, -2f), Quaternion.Euler(90, 270, 90));
                                gg.GetComponent<CollisionScript2>().Start_Init(1, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1, a2 / 3, (a3 - 1) / 3);
                            }
                        }
                        closed = false;
                        // Same type boundary as on the right: the walk continues with small
                        // cleared.
                        RunFrom(a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, false);
                    }
                    else if (!small) RunFrom(a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
                }
                else if (tombFluid[a1][a2][a3 - 1] == 1 && frameMatrix[a1][a2 / 3][a3 / 3 - 1] == -1)
                {

                    closed = false;
                    frameMatrix[a1][a2 / 3][a3 / 3 - 1] = 101;
                    lvl = (levelMatrix[a1][a2 / 3][a3 / 3] < 1000)? (levelMatrix[a1][a2/3][a3/3]-levelMatrix[a1][a2/3][a3/3]%100)/100 : 1;
                    levelMatrix[a1][a2 / 3][a3 / 3 - 1] = lvl * 100 + levelMatrix[a1][a2 / 3][a3 / 3 - 1] % 100;
                    flowInMatrix[a1][a2 / 3][a3 / 3 - 1] = 3;
                }
                else if (tombFluid[a1][a2][a3 - 1] == -2 && tombFluid[other][a2][a3 - 1] < 100 &&
                        tombFluid[other][a2][a3 - 1] > 50)
                {
                    RunFrom(other, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
                }
                else if (tombFluid[a1][a2][a3 - 1] == -2 && tombFluid[other][a2][a3 - 1] == 1 &&
                         frameMatrix[other][a2 / 3][a3 / 3 - 1] == -1)
                {

                    closed = false;
                    frameMatrix[other][a2 / 3][a3 / 3 - 1] = 101;
                    lvl = (levelMatrix[a1][a2 / 3][a3 / 3] < 1000)? (levelMatrix[a1][a2/3][a3/3]-levelMatrix[a1][a2/3][a3/3]%100)/100 : 1;
                    levelMatrix[other][a2 / 3][a3 / 3 - 1] = lvl * 100 + levelMatrix[other][a2 / 3][a3 / 3 - 1] % 100;
                    flowInMatrix[other][a2 / 3][a3 / 3 - 1] = 3;
                }
                else if (tombFluid[a1][a2][a3 - 1] == -2 && tombFluid[other][a2][a3 - 1] < 100)
                {
                    closed = false;
                    outflowed = true;
                    outflowPos = new Vector3(a1, a2 / 3, a3 / 3);
                }

            }
            // On layer 0, vertical moves are allowed only where the layer-1 cell at this position
            // has level 0. On layer 1 they are always allowed.
            if ((levelMatrix[1][a2 / 3][a3 / 3] == 0 || a1 != 0) && a2 + 1 < Game2Script.world_height * 3)
            {
                // Unlike left and right, a different type below is followed only while small,
                // after the collision check. With small cleared, only the same type is followed
                // downward.
                if (tombFluid[a1][a2 + 1][a3] < 100 && tombFluid[a1][a2 + 1][a3] > 50)
                {
                    if (small && tombFluid[a1][a2 + 1][a3] % 50 == startPipesType[sys])
                        RunFrom(a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
                    else if (!small && tombFluid[a1][a2 + 1][a3] % 50 == startPipesType[sys])
                        RunFrom(a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
                    else if (small && tombFluid[a1][a2 + 1][a3] % 50 != startPipesType[sys])
                    { 
                        // Collision objects for vertical contacts on this layer are created only
                        // on layer 0.
                        if (a1 == 0)
                        {
                            if (coll1Matrix[a1][a2 / 3][a3 / 3] == 0 || coll2Matrix[a1][(a2 + 1) / 3][a3 / 3] == 0)
                            {
                                if (frameMatrix[a1][(a2 + 1) / 3][a3 / 3] < 100 && frameMatrix[a1][(a2 + 1) / 3][a3 / 3] > 0)
                                {
                                    coll1Matrix[a1][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[a1][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[a1][(a2 + 1) / 3][a3 / 3] = 1;
                                    coll1Matrix[a1][(a2 + 1) / 3][a3 / 3] = 1;
                                    GameObject gg = (GameObject)Instantiate(colPrefab, new Vector3(-7 + ((a3 / 3) + 1.0f), -(a2 / 3) + 6.8f, -2f), Quaternion.Euler(90, 270, 90));
                                    gg.GetComponent<CollisionScript2>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1,  (a2 + 1) / 3, a3 / 3);
                                }

                            }
                        }
                        closed = false;
                        RunFrom(a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, false);

                    }
                }
                else if (tombFluid[a1][a2 + 1][a3] == 1 && frameMatrix[a1][a2 / 3 + 1][a3 / 3] == -1)
                {

                    // Starts filling the cell below with entry direction 0, computing the level as
                    // in the horizontal cases.
                    closed = false;
                    frameMatrix[a1][a2 / 3 + 1][a3 / 3] = 101;
                    lvl = (levelMatrix[a1][a2 / 3][a3 / 3] < 1000)? (levelMatrix[a1][a2/3][a3/3]-levelMatrix[a1][a2/3][a3/3]%100)/100 : 1;
                    levelMatrix[a1][a2 / 3 + 1][a3 / 3] = lvl * 100 + levelMatrix[a1][a2 / 3 + 1][a3 / 3] % 100;
                    flowInMatrix[a1][a2 / 3 + 1][a3 / 3] = 0;
                }
                else if (tombFluid[a1][a2 + 1][a3] == -3 && tombFluid[other][a2 + 1][a3] < 100 &&
                        tombFluid[other][a2 + 1][a3] > 50)
                {
                    // The cell above opens downward with no partner on this layer (marker -3), so
                    // fluid on the other layer at the same sub-cell is followed. A different type
                    // there is handled as a collision with flags set on the other layer.
                    if (small && tombFluid[other][a2 + 1][a3] % 50 == startPipesType[sys])
                        RunFrom(other, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
                    else if (small && tombFluid[other][a2 + 1][a3] % 50 != startPipesType[sys])
                    {

                        if (coll1Matrix[other][a2 / 3][a3 / 3] == 0 || coll2Matrix[other][(a2 + 1) / 3][a3 / 3] == 0)
                        {
                            if (frameMatrix[other][(a2 + 1) / 3][a3 / 3] < 100 && frameMatrix[other][(a2 + 1) / 3][a3 / 3] > 0)
                            {
                                coll1Matrix[other][a2 / 3][a3 / 3] = 1;
                                coll2Matrix[other][a2 / 3][a3 / 3] = 1;
                                coll2Matrix[other][(a2 + 1) / 3][a3 / 3] = 1;
                                coll1Matrix[other][(a2 + 1) / 3][a3 / 3] = 1;
                                GameObject gg = (GameObject)Instantiate(colPrefab, new Vector3(-7 + ((a3 / 3) + 1.0f), -(a2 / 3) + 6.8f, -2f), Quaternion.Euler(90, 270, 90));
                                // The first cell passed is on the other layer, the second on layer
                                // a1.
                                gg.GetComponent<CollisionScript2>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, other, a2 / 3, a3 / 3, a1, (a2 + 1) / 3, a3 / 3);
                            }
                        }
                        closed = false;
                        RunFrom(other, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, false);
                    }
                }
                else if (tombFluid[a1][a2 + 1][a3] == -3 && tombFluid[other][a2 + 1][a3] == 1 &&
                         frameMatrix[other][a2 / 3 + 1][a3 / 3] == -1)
                {

                    // A fresh dry pipe below on the other layer starts filling, with entry
                    // direction 0.
                    closed = false;
                    frameMatrix[other][a2 / 3 + 1][a3 / 3] = 101;
                    lvl = (levelMatrix[a1][a2 / 3][a3 / 3] < 1000)? (levelMatrix[a1][a2/3][a3/3]-levelMatrix[a1][a2/3][a3/3]%100)/100 : 1;
                    levelMatrix[other][a2 / 3 + 1][a3 / 3] = lvl * 100 + levelMatrix[other][a2 / 3 + 1][a3 / 3] % 100;
                    flowInMatrix[other][a2 / 3 + 1][a3 / 3] = 0;
                    
                }
                else if (tombFluid[a1][a2 + 1][a3] == -3 && tombFluid[other][a2 + 1][a3] < 100)
                {
                    // Nothing below takes the fluid on either layer, so this cell is recorded as
                    // the spill point.
                    outflowed = true;
                    outflowPos = new Vector3(a1, a2 / 3, a3 / 3);

                    closed = false;
                }
            }
            // Up uses the same layer-1 condition as down.
            if ((levelMatrix[1][a2 / 3][a3 / 3] == 0 || a1 != 0) && a2 - 1 >= 0)
            {
                // Same rules as downward: a different type is followed only while small, with the
                // collision check on layer 0.
                if (tombFluid[a1][a2 - 1][a3] < 100 && tombFluid[a1][a2 - 1][a3] > 50)
                {
                    if (small && tombFluid[a1][a2 - 1][a3] % 50 == startPipesType[sys])
                        RunFrom(a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
                    else if (!small && tombFluid[a1][a2 - 1][a3] % 50 == startPipesType[sys])
                        RunFrom(a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
                    else if (small && tombFluid[a1][a2 - 1][a3] % 50 != startPipesType[sys])
                    {
                        if (a1 == 0)
                        {
                            if (coll1Matrix[a1][a2 / 3][a3 / 3] == 0 || coll2Matrix[a1][(a2 - 1) / 3][a3 / 3] == 0)
                            {
                                if (frameMatrix[a1][(a2 - 1) / 3][a3 / 3] < 100 && frameMatrix[a1][(a2 - 1) / 3][a3 / 3] > 0)
                                {
                                    coll1Matrix[a1][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[a1][a2 / 3][a3 / 3] = 1;
                                    coll2Matrix[a1][(a2 - 1) / 3][a3 / 3] = 1;
                                    coll1Matrix[a1][(a2 - 1) / 3][a3 / 3] = 1;
                                    GameObject gg = (GameObject)Instantiate(colPrefab, new Vector3(-7 + ((a3 / 3) + 1.0f), -(a2 / 3) + 7.8f, -2f), Quaternion.Euler(90, 270, 90));
                                    gg.GetComponent<CollisionScript2>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1, (a2 - 1) / 3, a3 / 3);
                                }
                            }
                        }
                        closed = false;
                        RunFrom(a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, false);
                    }
                }
                else if (tombFluid[a1][a2 - 1][a3] == 1 && frameMatrix[a1][a2 / 3 - 1][a3 / 3] == -1)
                {

                    // Starts filling the cell above with entry direction 2.
                    closed = false;
                    frameMatrix[a1][a2 / 3 - 1][a3 / 3] = 101;
                    // Here lvl is the level's leading decimal digit, found by dividing by 10 until
                    // it drops below 10: 305 gives 3 and 1205 gives 1. For levels from 100 to 999
                    // this equals the hundreds digit used in the other branches.
                    lvl = levelMatrix[a1][a2 / 3][a3 / 3];
                    while (lvl >= 10)
                        lvl /= 10;
                    levelMatrix[a1][a2 / 3 - 1][a3 / 3] = lvl * 100 + levelMatrix[a1][a2 / 3 - 1][a3 / 3] % 100;
                    flowInMatrix[a1][a2 / 3 - 1][a3 / 3] = 2;


                }
                else if (tombFluid[other][a2 - 1][a3] == 1 && frameMatrix[other][a2 / 3 - 1][a3 / 3] == -1 &&
                         tombFluid[a1][a2 - 1][a3] == -1)
                {

                    // This is tested before the case of fluid on the other layer. It needs the -1
                    // marker on this layer and a fresh dry pipe on the other layer at the same
                    // sub-cell.
                    closed = false;
                    frameMatrix[other][a2 / 3 - 1][a3 / 3] = 101;
                    lvl = (levelMatrix[a1][a2 / 3][a3 / 3] < 1000)? (levelMatrix[a1][a2/3][a3/3]-levelMatrix[a1][a2/3][a3/3]%100)/100 : 1;
                    levelMatrix[other][a2 / 3 - 1][a3 / 3] = lvl * 100 + levelMatrix[other][a2 / 3 - 1][a3 / 3] % 100;
                    flowInMatrix[other][a2 / 3 - 1][a3 / 3] = 2;
                     
                    
                }
                else if (tombFluid[a1][a2 - 1][a3] == -1 && tombFluid[other][a2 - 1][a3] < 100 &&
                         tombFluid[other][a2 - 1][a3] > 50)
                {
                    // Marker -1 with fluid on the other layer: the walk follows it there, and a
                    // different type is handled as a collision on that layer, as in the downward
                    // case.
                    if (small && tombFluid[other][a2 - 1][a3] % 50 == startPipesType[sys])
                        RunFrom(other, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
                    else if (small && tombFluid[other][a2 - 1][a3] % 50 != startPipesType[sys])
                    {
                         
                        if (coll1Matrix[other][a2 / 3][a3 / 3] == 0 || coll2Matrix[other][(a2 - 1) / 3][a3 / 3] == 0)
                        {
                            if (frameMatrix[other][(a2 - 1) / 3][a3 / 3] < 100 && frameMatrix[other][(a2 - 1) / 3][a3 / 3] > 0)
                            {
                                coll1Matrix[other][a2 / 3][a3 / 3] = 1;
                                coll2Matrix[other][a2 / 3][a3 / 3] = 1;
                                coll2Matrix[other][(a2 - 1) / 3][a3 / 3] = 1;
                                coll1Matrix[other][(a2 - 1) / 3][a3 / 3] = 1;
                                GameObject gg = (GameObject)Instantiate(colPrefab, new Vector3(-7 + ((a3 / 3) + 1.0f), -(a2 / 3) + 7.8f, -2f), Quaternion.Euler(90, 270, 90));
                                gg.GetComponent<CollisionScript2>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, other, a2 / 3, a3 / 3, a1, (a2 - 1) / 3, a3 / 3);
                            }
                        }

                        closed = false;
                        RunFrom(other, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, false);
                    }
                }
                else if (tombFluid[a1][a2 - 1][a3] == -1 && tombFluid[other][a2 - 1][a3] == 1 &&
                         frameMatrix[other][a2 / 3 - 1][a3 / 3] == -1)
                {

                    // Reached only when the earlier branch with the same test did not match.
                    closed = false;
                    frameMatrix[other][a2 / 3 - 1][a3 / 3] = 101;
                    lvl = (levelMatrix[a1][a2 / 3][a3 / 3] < 1000)? (levelMatrix[a1][a2/3][a3/3]-levelMatrix[a1][a2/3][a3/3]%100)/100 : 1;
                    levelMatrix[other][a2 / 3 - 1][a3 / 3] = lvl * 100 + levelMatrix[other][a2 / 3 - 1][a3 / 3] % 100;
                    flowInMatrix[other][a2 / 3 - 1][a3 / 3] = 2;
                    
                }
                else if (tombFluid[a1][a2 - 1][a3] == -1 && tombFluid[other][a2 - 1][a3] < 100)
                {
                    // Nothing above takes the fluid on either layer, so the walk records a spill
                    // at this cell.
                    outflowed = true;
                    outflowPos = new Vector3(a1, a2 / 3, a3 / 3);

                    closed = false;
                }
            }
        }
    }
}
