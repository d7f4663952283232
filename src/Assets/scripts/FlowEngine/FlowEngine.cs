/*
 * Simulates fluid spreading through a two-layer grid of rotatable pipe pieces, with one "system"
 * for each start pipe. Start allocates the shared grids, and level and rotation values must be in
 * place before Start_Init runs. Start_Init finds the start pipes, gives each one its own copies of
 * a sub-cell grid three times finer, and paints them through MaskAll and MaskOne. init2 then
 * creates the per-system lists. Each call to RunGameEngine2 advances every system's front by one
 * cell, writing frameMatrix, levelMatrix, flowInMatrix and systemMatrix, and records matches,
 * collisions and dead ends. RunGameEngine walks each system's sub-cell grid recursively from its
 * start to decide whether it reaches an end piece without leaking, and SystemIsClosed combines
 * those flags across matched systems.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;

/// <summary>
/// Most grids are static, so every instance of this component reads and writes the same arrays, and
/// each instance's Start reallocates them. levelMatrix, the start data and the per-system lists
/// belong to the instance.
/// </summary>
public class FlowEngine : MonoBehaviour {
	
	/// <summary>
	/// Indexed [layer][row][column]. The value modulo 100 is the piece type that indexes
	/// pipeFluidOut, and the value divided by 100 is the fluid type, so 305 is type 5 carrying
	/// fluid 3. A type-0 value from 100 to 900 on layer 0 is a start pipe and type 6 is an end
	/// piece. Values of 1000 or more block the side markers MaskOne writes.
	/// </summary>
	public int[][][] levelMatrix;
	/// <summary>
	/// Start fills this with -1 for an empty cell. Values 0 to 3 name the side the piece points to:
	/// 0 up, 1 left, 2 down, 3 right, which matches the sub-cells MaskOne fills for each side.
	/// </summary>
	public static int[][][] rotationMatrix;
	public static int[][][] rotationHintMatrix;
	/// <summary>
	/// A rectangular copy that setRotation writes only when its def flag is true, so it keeps the
	/// last rotation stored as the default.
	/// </summary>
	public static int[,,] rotationDefMatrix;
	public static GameObject[][][] pipeMatrix;
	/// <summary>
	/// Starts at -1. Start_Init and init2 set start cells to 1, and RunGameEngine2 sets claimed
	/// cells to 101. RunFrom treats 1 to 10 as a settled cell the walk came from and 100 or more as
	/// a cell still flowing. MaskOne counts 1 to 110 as filled.
	/// </summary>
	public static int[][][] frameMatrix;
	/// <summary>
	/// Sub-cell grid with three rows and three columns for each cell: cell (y, x) owns rows 3y to
	/// 3y+2 and columns 3x to 3x+2. The centre is (3y+1, 3x+1) and the edge sub-cells face up,
	/// left, down and right. Values: 0 closed, 1 open but unfilled, 50 plus the fluid type when
	/// filled, and -1 to -4 for markers left by a neighbour that opens toward the cell.
	/// </summary>
	public static int[][][] fluidMatrix;
	/// <summary>
	/// Side through which flow entered the cell (0 up, 1 left, 2 down, 3 right), or -1 for none.
	/// </summary>
	public static int[][][] flowInMatrix;
	/// <summary>
	/// Written only by RunFrom. It tags the entry side of each cell the walk reaches from a settled
	/// neighbour.
	/// </summary>
	public static int[][][] tempflowInMatrix;
	/// <summary>
	/// Index of the start pipe, and so of the system, that owns the cell. -1 means no owner.
	/// </summary>
	public static int[][][] systemMatrix;
	/// <summary>
	/// RunFrom's per-cell owner tag. It pairs with tempflowInMatrix.
	/// </summary>
	public static int[][][] tempSystemMatrix;
	public static int[][][] outlineMatrix;
	/// <summary>
	/// Sub-cell sized, but RunGameEngine2 indexes it with cell coordinates. It is set to 1 together
	/// with coll2Matrix on both cells when a collision object is spawned.
	/// </summary>
	public static int[][][] coll1Matrix;
	public static int[][][] coll2Matrix;
	/// <summary>
	/// Number of entries in posX, posY and posZ that MaskAll repaints. The arrays hold at most 1000
	/// entries.
	/// </summary>
	public static int posCount;
	public static int[] posX = new int[1000];
	public static int[] posY = new int[1000];
	public static int[] posZ = new int[1000];
	
	public Vector3[] startPipes;
	/// <summary>
	/// Per-cell value that RunFrom compares, at end pieces, with the fluid type of the start being
	/// walked.
	/// </summary>
	public static int[][][] endPipes;
	/// <summary>
	/// vz, vy and vx mirror the layer, row and column of each start. vz is always 0 because
	/// Start_Init scans layer 0 only.
	/// </summary>
	public int[] vz;
	public int[] vy;
	public int[] vx;
	public GameObject colPrefab;
	/// <summary>
	/// True for a start whose RunFrom walk reached an end piece with closed still set.
	/// </summary>
	public bool[] closedSystem;
	public int startCount;
	/// <summary>
	/// Per start: [layer][sub-row][sub-column] copies laid out like fluidMatrix. RunFrom consumes
	/// them by raising each visited sub-cell above 100, so they must be repainted before another
	/// walk.
	/// </summary>
	public static int[][][][] systems;
	/// <summary>
	/// Second per-start copy. RunFrom stops updating it once its walk crosses into a foreign fluid,
	/// so it keeps only the part reachable through the start's own fluid.
	/// </summary>
	public static int[][][][] smallSystems;
	/// <summary>
	/// Exit table indexed [piece type][first][second][k], where piece type is levelMatrix % 100 (0
	/// to 6) and k picks up to three exit sides (0 up, 1 left, 2 down, 3 right), with -1 meaning
	/// none. MaskOne and getFluidOut pass the cell's rotation as both middle indices. getInOut
	/// passes the incoming side and the stored flow-in side instead. The type-5 block holds 4 in
	/// place of a side, and getInOut turns that back into the incoming side.
	/// </summary>
	public int[][][][] pipeFluidOut = new int[][][][] {
		 new int[][][] {                                                                // A
                                                // x  0  1  2  3
			            new int[][]{new int[]{ 2, -1, -1},new int[]{-1, -1, -1},new int[]{0, -1, -1 },new int[]{-1, -1, -1}}    // y 0
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{ 3, -1, -1},new int[]{-1, -1, -1 },new int[]{ 1, -1, -1}}     // y 1
                      ,new int[][]{new int[]{ 2, -1, -1},new int[]{-1, -1, -1},new int[]{0, -1, -1 },new int[]{-1, -1, -1}}     // y 2
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{ 3, -1, -1},new int[]{-1, -1, -1 },new int[]{ 1, -1, -1}}     // y 3
	    },
		new int[][][] {                                                                // A
                                                // x  0  1  2  3
			            new int[][]{new int[]{ 2, -1, -1},new int[]{-1, -1, -1},new int[]{0, -1, -1 },new int[]{-1, -1, -1}}    // y 0
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{ 3, -1, -1},new int[]{-1, -1, -1 },new int[]{ 1, -1, -1}}     // y 1
                      ,new int[][]{new int[]{ 2, -1, -1},new int[]{-1, -1, -1},new int[]{0, -1, -1 },new int[]{-1, -1, -1}}     // y 2
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{ 3, -1, -1},new int[]{-1, -1, -1 },new int[]{ 1, -1, -1}}     // y 3
	    },
		new int[][][] {                                                                // E
                                                // x  0  1  2  3
			            new int[][]{new int[]{ 3, -1, -1},new int[]{-1, -1, -1},new int[]{0, -1, -1 },new int[]{-1, -1, -1}}    // y 0
                      ,new int[][]{new int[]{ 1, -1, -1},new int[]{ 0, -1, -1},new int[]{-1, -1, -1 },new int[]{-1, -1, -1}}     // y 1
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{ 2, -1, -1},new int[]{ 1, -1, -1 },new int[]{-1, -1, -1}}     // y 2
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{-1, -1, -1},new int[]{ 3, -1, -1 },new int[]{ 2, -1, -1}}     // y 3
	    },
		new int[][][] {                                                                // C
                                                // x  0  1  2  3
			            new int[][]{new int[]{ 1,  3, -1},new int[]{ 3, 0, -1},new int[]{-1, -1, -1 },new int[]{ 1, 0, -1}}    // y 0
                      ,new int[][]{new int[]{ 1,  2, -1},new int[]{ 2, 0, -1},new int[]{ 1,  0, -1 },new int[]{-1, -1, -1}}     // y 1
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{ 2, 3, -1},new int[]{ 1,  3, -1 },new int[]{ 1, 2, -1}}     // y 2
                      ,new int[][]{new int[]{ 2, 3, -1},new int[]{-1, -1, -1},new int[]{ 3,  0, -1 },new int[]{ 2, 0, -1}}     // y 3
	    },
		new int[][][] {                                                                // T
			            new int[][]{new int[]{ 1,  2,  3},new int[]{ 2, 3, 0},new int[]{ 1,  3,  0},new int[]{ 1, 2, 0}}    // y 0
                      ,new int[][]{new int[]{1,  2,  3},new int[]{ 2,  3,  0},new int[]{1,  3,  0 },new int[]{1,  2,  0}}     // y 1
                      ,new int[][]{new int[]{1,  2,  3},new int[]{ 2,  3,  0},new int[]{1,  3,  0 },new int[]{1,  2,  0}}     // y 2
                      ,new int[][]{new int[]{1,  2,  3},new int[]{ 2,  3,  0},new int[]{1,  3,  0 },new int[]{1,  2,  0}}     // y 3
	    },
		new int[][][] {                                                                // -
                                                // x  0  1  2  3
			            new int[][]{new int[]{ 4, -1, -1},new int[]{-1, -1, -1},new int[]{-1, -1, -1 },new int[]{-1, -1, -1}}    // y 0
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{ 4, -1, -1},new int[]{-1, -1, -1 },new int[]{-1, -1, -1}}     // y 1
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{-1, -1, -1},new int[]{ 4, -1, -1 },new int[]{-1, -1, -1}}     // y 2
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{-1, -1, -1},new int[]{-1, -1, -1 },new int[]{ 4, -1, -1}}     // y 3
	    },
		new int[][][] {                                                                // L
                                                // x  0  1  2  3
			            new int[][]{new int[]{ 2, -1, -1},new int[]{-1, -1, -1},new int[]{0, -1, -1 },new int[]{-1, -1, -1}}    // y 0
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{ 3, -1, -1},new int[]{-1, -1, -1 },new int[]{ 1, -1, -1}}     // y 1
                      ,new int[][]{new int[]{ 2, -1, -1},new int[]{-1, -1, -1},new int[]{0, -1, -1 },new int[]{-1, -1, -1}}     // y 2
                      ,new int[][]{new int[]{-1, -1, -1},new int[]{ 3, -1, -1},new int[]{-1, -1, -1 },new int[]{ 1, -1, -1}}     // y 3
	    }
	};
	/// <summary>
	/// Fluid type of each start, taken as level / 100, in the same order as startPipes.
	/// </summary>
	public int[] startPipesType;
	/// <summary>
	/// Start cells collected by Start_Init as (column, row, layer).
	/// </summary>
	public ArrayList startPipesH;
	/// <summary>
	/// Shared between RunGameEngine and the recursive RunFrom. closed is set before each start's
	/// walk and cleared by any leak, foreign fluid or still-flowing cell. reachEnd is set when the
	/// walk visits an end piece of its own fluid.
	/// </summary>
	private static bool closed = false;
	private static bool reachEnd = false;
	
	public static int[][][] dirAr1;
	public static int[][][] dirAr2;
	
	/// <summary>
	/// Per system, the frontier cells (column, row, layer) that the next RunGameEngine2 call
	/// advances. RunFrom also appends cells where it meets a foreign fluid.
	/// </summary>
	private ArrayList[] flowers;
	/// <summary>
	/// Per system, the cells where flow found no partner or where RunFrom found an opening.
	/// RunGameEngine2 moves them into flowers when a system's frontier runs empty.
	/// </summary>
	private ArrayList[] leak;
	private ArrayList[] last;
	/// <summary>
	/// Cells claimed during the current RunGameEngine2 call. They are held here so that they
	/// advance only on the next call.
	/// </summary>
	private ArrayList tmpflo = new ArrayList();
	/// <summary>
	/// Per system, the other systems of the same fluid it connected to. Entries are added in pairs,
	/// and RunFrom adds them without a duplicate check.
	/// </summary>
	public ArrayList[] matches;
	/// <summary>
	/// 1 when the system met a different fluid. RunGameEngine resets it to 0.
	/// </summary>
	public int[]collDet;
	/// <summary>
	/// 1 when the system ran off the grid, into an empty cell or into a wrong end piece.
	/// RunGameEngine resets it to 0.
	/// </summary>
	public int[]wrongIn;
	/// <summary>
	/// Result buffer returned by SystemIsClosed. Its 32 slots are the most systems that method can
	/// handle.
	/// </summary>
	private int[] tmps = new int[32];


	/// <summary>
	/// Absolute value for RunFrom's visited test: a sub-cell counts as visited once its magnitude
	/// exceeds 100, whatever its sign.
	/// </summary>
	private float MyAbs(float f) {
		if (f < 0f) {
			return -f;
		}
		return f;
	}

	/// <summary>
	/// Unity calls Start before the component's first frame update. It sizes every grid from
	/// Game2Script.world_height and world_width and must run before Start_Init. levelMatrix,
	/// endPipes, rotationHintMatrix and coll2Matrix keep their default 0.
	/// </summary>
	void Start () {
		startPipesH = new ArrayList ();
		systemMatrix = new int[2][][];
		tempSystemMatrix = new int[2][][];
		levelMatrix = new int[2][][];
		frameMatrix = new int[2][][];
		rotationMatrix = new int[2][][];
		rotationHintMatrix = new int[2][][];
		pipeMatrix = new GameObject[2][][];
		flowInMatrix = new int[2][][];
		tempflowInMatrix = new int[2][][];
		endPipes = new int[2][][];
		coll2Matrix = new int[2][][];



		systemMatrix [0] = new int[Game2Script.world_height][];
		systemMatrix [1] = new int[Game2Script.world_height][];

		tempSystemMatrix [0] = new int[Game2Script.world_height][];
		tempSystemMatrix [1] = new int[Game2Script.world_height][];

		levelMatrix [0] = new int[Game2Script.world_height][];
		levelMatrix [1] = new int[Game2Script.world_height][];

		frameMatrix [0] = new int[Game2Script.world_height][];
		frameMatrix [1] = new int[Game2Script.world_height][];

		rotationMatrix [0] = new int[Game2Script.world_height][];
		rotationMatrix [1] = new int[Game2Script.world_height][];

		rotationHintMatrix [0] = new int[Game2Script.world_height][];
		rotationHintMatrix [1] = new int[Game2Script.world_height][];

		flowInMatrix [0] = new int[Game2Script.world_height][];
		flowInMatrix [1] = new int[Game2Script.world_height][];

		tempflowInMatrix [0] = new int[Game2Script.world_height][];
		tempflowInMatrix [1] = new int[Game2Script.world_height][];
		endPipes [0] = new int[Game2Script.world_height][];
		endPipes [1] = new int[Game2Script.world_height][];
		pipeMatrix [0] = new GameObject[Game2Script.world_height][];
		pipeMatrix [1] = new GameObject[Game2Script.world_height][];
		coll2Matrix [0] = new int[Game2Script.world_height][];
		coll2Matrix [1] = new int[Game2Script.world_height][];


		for (int i = 0; i < Game2Script.world_height; i++) {
			levelMatrix[0][i] = new int[Game2Script.world_width];
			levelMatrix[1][i] = new int[Game2Script.world_width];

			systemMatrix[0][i] = new int[Game2Script.world_width];
			systemMatrix[1][i] = new int[Game2Script.world_width];

			tempSystemMatrix[0][i] = new int[Game2Script.world_width];
			tempSystemMatrix[1][i] = new int[Game2Script.world_width];

			frameMatrix[0][i] = new int[Game2Script.world_width];
			frameMatrix[1][i] = new int[Game2Script.world_width];

			rotationMatrix[0][i] = new int[Game2Script.world_width];
			rotationMatrix[1][i] = new int[Game2Script.world_width];

			rotationHintMatrix[0][i] = new int[Game2Script.world_width];
			rotationHintMatrix[1][i] = new int[Game2Script.world_width];

			flowInMatrix[0][i] = new int[Game2Script.world_width];
			flowInMatrix[1][i] = new int[Game2Script.world_width];

			tempflowInMatrix[0][i] = new int[Game2Script.world_width];
			tempflowInMatrix[1][i] = new int[Game2Script.world_width];
			endPipes [0] [i] = new int[Game2Script.world_width];
			endPipes [1] [i] = new int[Game2Script.world_width];
			coll2Matrix[0][i] = new int[Game2Script.world_width];
			coll2Matrix[1][i] = new int[Game2Script.world_width];

			pipeMatrix[0][i] = new GameObject[Game2Script.world_width];
			pipeMatrix[1][i] = new GameObject[Game2Script.world_width];
		}
		// A rectangular array, unlike the jagged grids, so it is read with [layer, row, column].
		rotationDefMatrix = new int[2,Game2Script.world_height,Game2Script.world_width];
		fluidMatrix = new int[2][][];
		outlineMatrix = new int[2][][];
		coll1Matrix = new int[2][][];
		// The sub-cell grids are three times the cell grid in both directions and keep their
		// default 0 values.
		fluidMatrix[0] = new int[3*Game2Script.world_height][];
		fluidMatrix[1] = new int[3*Game2Script.world_height][];
		outlineMatrix[0] = new int[3*Game2Script.world_height][];
		outlineMatrix[1] = new int[3*Game2Script.world_height][];
		coll1Matrix[0] = new int[3*Game2Script.world_height][];
		coll1Matrix[1] = new int[3*Game2Script.world_height][];

		for (int i = 0; i < 3*Game2Script.world_height; i++) {
			fluidMatrix[0][i] = new int[3*Game2Script.world_width];
			fluidMatrix[1][i] = new int[3*Game2Script.world_width];
			outlineMatrix[0][i] = new int[3*Game2Script.world_width];
			outlineMatrix[1][i] = new int[3*Game2Script.world_width];
			coll1Matrix[0][i] = new int[3*Game2Script.world_width];
			coll1Matrix[1][i] = new int[3*Game2Script.world_width];
		}
		// Seed the sentinel values the engine tests for: null pipe objects and -1 for frames,
		// entry sides, rotations and owners.
		for (int a2 = 0; a2 < Game2Script.world_height; a2++) {
			for (int a3 = 0; a3 < Game2Script.world_width; a3++) {
				pipeMatrix[0][a2][a3] = null;
				pipeMatrix[1][a2][a3] = null;
				frameMatrix[0][a2][a3] = -1;
				frameMatrix[1][a2][a3] = -1;
				flowInMatrix[0][a2][a3] = -1;
				flowInMatrix[1][a2][a3] = -1;
				tempflowInMatrix[0][a2][a3] = -1;
				tempflowInMatrix[1][a2][a3] = -1;
				rotationMatrix[0][a2][a3] = -1;
				rotationMatrix[1][a2][a3] = -1;
				outlineMatrix[0][a2][a3] = 0;
				outlineMatrix[1][a2][a3] = 0;
				systemMatrix[0][a2][a3] = -1;
				systemMatrix[1][a2][a3] = -1;
				tempSystemMatrix[0][a2][a3] = -1;
				tempSystemMatrix[1][a2][a3] = -1;
			}
		}
	}
	/// <summary>
	/// Turns the start cells of layer 0 into recorded starts, sizes every per-start structure from
	/// their count, and paints all fluid grids. Levels and rotations must already be stored.
	/// </summary>
	public void Start_Init(){
		ArrayList startTypes = new ArrayList ();
		int i;
		for (i = 0; i < Game2Script.world_height; i++) {
			for(int i2=0; i2 < Game2Script.world_width; i2++) {
				// A start is a layer-0 value that is a positive multiple of 100 below 1000: piece
				// type 0 with fluid 1 to 9, such as 300. The neighbour its rotation selects, which
				// must lie inside the grid, receives the same level and a frame of 1. That
				// neighbour, not the start cell, is recorded as the start.
				if(levelMatrix[0][i][i2]%100==0 && levelMatrix[0][i][i2]>0 && levelMatrix[0][i][i2]<1000){
					// Rotation 0 records the cell above. For level 300 the stored type is 300 /
					// 100 = 3.
					if(rotationMatrix[0][i][i2]==0){
						frameMatrix[0][i-1][i2]=1;
						levelMatrix[0][i-1][i2] = levelMatrix[0][i][i2];
						startPipesH.Add(new Vector3(i2,i-1,0));
						startTypes.Add(levelMatrix[0][i-1][i2]/100);
					}else if(rotationMatrix[0][i][i2]==3){
						// Rotation 3 records the cell to the left.
						frameMatrix[0][i][i2-1]=1;
						levelMatrix[0][i][i2-1] = levelMatrix[0][i][i2];
						startPipesH.Add(new Vector3(i2-1,i,0));
						startTypes.Add(levelMatrix[0][i][i2-1]/100);
					}else if(rotationMatrix[0][i][i2]==2){
						// Rotation 2 records the cell below.
						frameMatrix[0][i+1][i2]=1;
						levelMatrix[0][i+1][i2] = levelMatrix[0][i][i2];
						startPipesH.Add(new Vector3(i2,i+1,0));
						startTypes.Add(levelMatrix[0][i+1][i2]/100);
					}else if(rotationMatrix[0][i][i2]==1 && (i2==0 || levelMatrix[0][i][i2]!=levelMatrix[0][i][i2-1])){
						// Rotation 1 records the cell to the right. The left-neighbour test on
						// this branch keeps the copy written here from being taken as another
						// start when the scan reaches column i2+1, because that copy then equals
						// its left neighbour.
						frameMatrix[0][i][i2+1]=1;
						levelMatrix[0][i][i2+1] = levelMatrix[0][i][i2];
						startPipesH.Add(new Vector3(i2+1,i,0));
						startTypes.Add(levelMatrix[0][i][i2+1]/100);
					}
					
				}
			}
		}
		// startCount fixes how many systems exist. Every per-system array and list is sized from
		// it.
		startCount = startPipesH.Count;
		startPipes = new Vector3[startPipesH.Count];
		vz = new int[startPipesH.Count];
		vy = new int[startPipesH.Count];
		vx = new int[startPipesH.Count];
		startPipesType = new int[startPipesH.Count];
		closedSystem = new bool[startPipesH.Count];
		systems = new int[startCount][][][];
		smallSystems = new int[startCount][][][];

		i=0;
		foreach(Vector3 pos in startPipesH){
			startPipes[i] = new Vector3((int)pos.x,(int)pos.y,(int)pos.z);
			vz[i] = (int)pos.z;
			vy[i] = (int)pos.y;
			vx[i] = (int)pos.x;
			// Each start gets two full two-layer sub-cell grids, systems and smallSystems, filled
			// by MaskAll below.
			systems[i] = new int[2][][];
			systems[i][0] = new int[3*Game2Script.world_height][];
			systems[i][1] = new int[3*Game2Script.world_height][];
			for (int j = 0; j < 3*Game2Script.world_height; j++) {
				systems[i][0][j] = new int[3*Game2Script.world_width];
				systems[i][1][j] = new int[3*Game2Script.world_width];
			}
			smallSystems[i] = new int[2][][];
			smallSystems[i][0] = new int[3*Game2Script.world_height][];
			smallSystems[i][1] = new int[3*Game2Script.world_height][];
			for (int j = 0; j < 3*Game2Script.world_height; j++) {
				smallSystems[i][0][j] = new int[3*Game2Script.world_width];
				smallSystems[i][1][j] = new int[3*Game2Script.world_width];
			}
			closedSystem[i] = false;
			i++;
		}

		i = 0;
		// startTypes was filled in the same order as startPipesH, so index i matches start i.
		foreach (int type in startTypes) {
			startPipesType[i] = type;
			i++;
		}

		// Paint the fluid grids now that the starts and their types are known.
		MaskAll (true);

	}
	/// <summary>
	/// Rebuilds the sub-cell grids: it repaints every listed cell through MaskOne, then writes each
	/// start's fluid into the two sub-cells facing its source.
	/// </summary>
	public void MaskAll(bool go)
	{
		Vector3 vec;
		// The listed cells are painted first so the start sub-cells written after them win where
		// they overlap.
		for (int r = 0; r < posCount; r++) {
			MaskOne(posZ[r],posY[r],posX[r]);
		}
		for (int i = 0; i < startCount; i++) {
			vec = new Vector3 ((int)startPipes[i].x,(int)startPipes[i].y,(int)startPipes[i].z);
			// The recorded cell's own rotation picks the neighbour whose level supplies the fluid:
			// 0 reads the row below, 1 the column left, 2 the row above, 3 the column right. The
			// edge sub-cell facing that neighbour and the centre are painted.
			int a4 = getRotation((int)vec.z, (int)vec.y, (int)vec.x);
			
			// For a source level of 300: (300 - 300 % 100) / 100 = 3, painted as 53.
			if (a4 == 0) {
				fluidMatrix [(int)vec.z][(3 * (int)vec.y + 2)] [(3 * (int)vec.x + 1)] = 50 + (levelMatrix [(int)vec.z][((int)vec.y + 1)][(int)vec.x] - levelMatrix [(int)vec.z][((int)vec.y + 1)][(int)vec.x] % 100) / 100;
				fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = 50 + (levelMatrix [(int)vec.z][((int)vec.y + 1)][(int)vec.x] - levelMatrix [(int)vec.z][((int)vec.y + 1)][(int)vec.x] % 100) / 100;
			} else if (a4 == 1) {
				fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x)] = 50 + (levelMatrix [(int)vec.z][(int)vec.y][((int)vec.x - 1)] - levelMatrix [(int)vec.z][(int)vec.y][((int)vec.x - 1)] % 100) / 100;
				fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = 50 + (levelMatrix [(int)vec.z][(int)vec.y][((int)vec.x - 1)] - levelMatrix [(int)vec.z][(int)vec.y][((int)vec.x - 1)] % 100) / 100;
			} else if (a4 == 2) {
				fluidMatrix [(int)vec.z][(3 * (int)vec.y)] [(3 * (int)vec.x + 1)] = 50 + (levelMatrix [(int)vec.z][((int)vec.y - 1)][(int)vec.x] - levelMatrix [(int)vec.z][((int)vec.y - 1)][(int)vec.x] % 100) / 100;
				fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = 50 + (levelMatrix [(int)vec.z][((int)vec.y - 1)][(int)vec.x] - levelMatrix [(int)vec.z][((int)vec.y - 1)][(int)vec.x] % 100) / 100;
			} else if (a4 == 3) {
				fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = 50 + (levelMatrix [(int)vec.z][(int)vec.y][((int)vec.x + 1)] - levelMatrix [(int)vec.z][(int)vec.y][((int)vec.x + 1)] % 100) / 100;
				fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 2)] = 50 + (levelMatrix [(int)vec.z][(int)vec.y][((int)vec.x + 1)] - levelMatrix [(int)vec.z][(int)vec.y][((int)vec.x + 1)] % 100) / 100;
			}
			// Copy the two painted sub-cells into every system's grids, so each system sees every
			// start's fluid.
			for (int w = 0; w < startCount; w++)
			{
				if (rotationMatrix [(int)vec.z][(int)vec.y][(int)vec.x] == 0) {
					systems [w][(int)vec.z][(3 * (int)vec.y + 2)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 2)] [(3 * (int)vec.x + 1)];
					systems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)];
					smallSystems [w][(int)vec.z][(3 * (int)vec.y + 2)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 2)] [(3 * (int)vec.x + 1)];
					smallSystems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)];
				} else if (rotationMatrix [(int)vec.z][(int)vec.y][(int)vec.x] == 1) {
					systems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x)];
					systems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)];
					smallSystems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x)];
					smallSystems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)];
				} else if (rotationMatrix [(int)vec.z][(int)vec.y][(int)vec.x] == 2) {
					systems [w][(int)vec.z][(3 * (int)vec.y)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y)] [(3 * (int)vec.x + 1)];
					systems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)];
					smallSystems [w][(int)vec.z][(3 * (int)vec.y)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y)] [(3 * (int)vec.x + 1)];
					smallSystems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)];
				} else if (rotationMatrix [(int)vec.z][(int)vec.y][(int)vec.x] == 3) {
					systems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)];
					systems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 2)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 2)];
					smallSystems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 1)];
					smallSystems [w][(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 2)] = fluidMatrix [(int)vec.z][(3 * (int)vec.y + 1)] [(3 * (int)vec.x + 2)];
				}
			}

		}
	}
	
	/// <summary>
	/// Zeroes all nine sub-cells of one cell in fluidMatrix and in every system copy, including any
	/// markers neighbours wrote into that block. The fluidMatrix writes sit inside the per-system
	/// loop, so with startCount 0 fluidMatrix is left unchanged.
	/// </summary>
	public void nullmask(int a1,int a2, int a3){
		for (int w = 0; w < startCount; w++) {
			systems [w][a1][(3 * a2 + 1)] [(3 * a3 + 1)] = 0;
			smallSystems [w][a1][(3 * a2 + 1)] [(3 * a3 + 1)] = 0;
			fluidMatrix [a1][(3 * a2 + 1)] [(3 * a3 + 1)] = 0;
			systems [w][a1][(3 * a2)] [(3 * a3 + 1)] = 0;
			smallSystems [w][a1][(3 * a2)] [(3 * a3 + 1)] = 0;
			fluidMatrix [a1][(3 * a2)] [(3 * a3 + 1)] = 0;
			systems [w][a1][(3 * a2 + 1)] [(3 * a3)] = 0;
			smallSystems [w][a1][(3 * a2 + 1)] [(3 * a3)] = 0;
			fluidMatrix [a1][(3 * a2 + 1)] [(3 * a3)] = 0;
			systems [w][a1][(3 * a2 + 2)] [(3 * a3 + 1)] = 0;
			smallSystems [w][a1][(3 * a2 + 2)] [(3 * a3 + 1)] = 0;
			fluidMatrix [a1][(3 * a2 + 2)] [(3 * a3 + 1)] = 0;
			systems [w][a1][(3 * a2 + 1)] [(3 * a3 + 2)] = 0;
			smallSystems [w][a1][(3 * a2 + 1)] [(3 * a3 + 2)] = 0;
			fluidMatrix [a1][(3 * a2 + 1)] [(3 * a3 + 2)] = 0;
			systems [w][a1][(3 * a2)] [(3 * a3)] = 0;
			smallSystems [w][a1][(3 * a2)] [(3 * a3)] = 0;
			fluidMatrix [a1][(3 * a2)] [(3 * a3)] = 0;
			systems [w][a1][(3 * a2 + 2)] [(3 * a3)] = 0;
			smallSystems [w][a1][(3 * a2 + 2)] [(3 * a3)] = 0;
			fluidMatrix [a1][(3 * a2 + 2)] [(3 * a3)] = 0;
			systems [w][a1][(3 * a2)] [(3 * a3 + 2)] = 0;
			smallSystems [w][a1][(3 * a2)] [(3 * a3 + 2)] = 0;
			fluidMatrix [a1][(3 * a2)] [(3 * a3 + 2)] = 0;
			systems [w][a1][(3 * a2 + 2)] [(3 * a3 + 2)] = 0;
			smallSystems [w][a1][(3 * a2 + 2)] [(3 * a3 + 2)] = 0;
			fluidMatrix [a1][(3 * a2 + 2)] [(3 * a3 + 2)] = 0;
		}
	}
	
	/// <summary>
	/// Paints one cell's 3x3 block in fluidMatrix and in every system copy. The centre and each
	/// open side get the cell's fill value, closed sides return to 0, and each open side leaves a
	/// negative marker in the facing sub-cell of its neighbour for RunFrom to follow.
	/// </summary>
	public void MaskOne(int a1, int a2, int a3){
		// Fill value: 1 (open but unfilled) when the frame is 0 or below, or above 110. Otherwise
		// it is 50 plus the fluid type. Level 305 with frame 1 or 101 gives (305 - 5) / 100 + 50 =
		// 53, and frame -1 gives 1.
		int c9 = (frameMatrix [a1][a2][a3] <= 0 || frameMatrix [a1][a2][a3] > 110) ? 1 : (levelMatrix [a1][a2][a3] - levelMatrix [a1][a2][a3] % 100) / 100 + 50;
		// An unfilled cell loses its recorded entry side.
		if(c9 == 1){
			flowInMatrix[a1][a2][a3]=-1;
		}
		fluidMatrix [a1][(3 * a2 + 1)] [(3 * a3 + 1)] = c9;
		int c3 = 0;
		int c4 = 0;
		int c5 = 0;
		int c6 = 0;
		// c3, c4, c5 and c6 are 1 when the piece, looked up at
		// pipeFluidOut[type][rotation][rotation], exits up, left, down or right.
		if ((pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [0] == 0) || (pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [1] == 0) || (pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [2] == 0)) {
			c3 = 1;
		}
		if ((pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [0] == 1) || (pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [1] == 1) || (pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [2] == 1)) {
			c4 = 1;
		}
		if ((pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [0] == 2) || (pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [1] == 2) || (pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [2] == 2)) {
			c5 = 1;
		}
		if ((pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [0] == 3) || (pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [1] == 3) || (pipeFluidOut [levelMatrix [a1][a2][a3] % 100] [rotationMatrix [a1][a2][a3]] [rotationMatrix [a1][a2][a3]] [2] == 3)) {
			c6 = 1;
		}
		
		// The centre is copied into every system's grids. Repainting discards whatever an earlier
		// RunFrom walk wrote on these sub-cells.
		for (int w = 0; w < startCount; w++) {
			systems [w][a1][(3 * a2 + 1)] [(3 * a3 + 1)] = c9;
			smallSystems [w][a1][(3 * a2 + 1)] [(3 * a3 + 1)] = c9;
		}
		
		// A side is open when the rotation points at it or the table lists it.
		if ((rotationMatrix [a1][a2][a3] == 0) || (c3 == 1)){
			fluidMatrix [a1][(3 * a2)] [(3 * a3 + 1)] = c9;
			for (int w = 0; w < startCount; w++) {
				systems [w][a1][(3 * a2)] [(3 * a3 + 1)] = c9;
				smallSystems [w][a1][(3 * a2)] [(3 * a3 + 1)] = c9;
			}
			// Marker -1 goes into the bottom sub-cell of the cell above. It is written only there
			// if that sub-cell holds 0 or less, the cell above has a level below 1000, and this
			// cell is not an end piece (type 6). RunFrom reads it when stepping up.
			if(3*a2>0 && fluidMatrix[a1][3*a2-1][3*a3+1]<=0 && levelMatrix[a1][a2-1][a3]<1000 && levelMatrix[a1][a2][a3]%100!=6){
				fluidMatrix[a1][3*a2-1][3*a3+1] = -1;
				for (int w = 0; w < startCount; w++) {
					systems[w][a1][3*a2-1][3*a3+1] = -1;
					smallSystems[w][a1][3*a2-1][3*a3+1] = -1;
				}
			}
		} else if (fluidMatrix [a1][(3 * a2)] [(3 * a3 + 1)] >= 0) {
			// A closed side is reset to 0 only when it is not negative, so a marker written here
			// by a neighbour that opens toward this cell is kept.
			fluidMatrix [a1][(3 * a2)] [(3 * a3 + 1)] = 0;
			for (int w = 0; w < startCount; w++) {
				systems [w][a1][(3 * a2)] [(3 * a3 + 1)] = 0;
				smallSystems [w][a1][(3 * a2)] [(3 * a3 + 1)] = 0;
			}
		}
		if ((rotationMatrix [a1][a2][a3] == 1) || (c4 == 1)){
			fluidMatrix [a1][(3 * a2 + 1)] [(3 * a3)] = c9;
			for (int w = 0; w < startCount; w++) {
				systems [w][a1][(3 * a2 + 1)] [(3 * a3)] = c9;
				smallSystems [w][a1][(3 * a2 + 1)] [(3 * a3)] = c9;
			}
			// 3*a3-1 > 0 holds for every column from 1 up. Marker -2 goes into the right sub-cell
			// of the left neighbour.
			if(3*a3-1>0 && fluidMatrix[a1][3*a2+1][3*a3-1]<=0 && levelMatrix[a1][a2][a3-1]<1000 ){
				fluidMatrix[a1][3*a2+1][3*a3-1] = -2;
				for (int w = 0; w < startCount; w++) {
					systems[w][a1][3*a2+1][3*a3-1] = -2;
					smallSystems[w][a1][3*a2+1][3*a3-1] = -2;
				}
			}
		} else if (fluidMatrix [a1][(3 * a2 + 1)] [(3 * a3)] >= 0) {
			// Same rule for the left side: a negative marker from the left neighbour is kept.
			fluidMatrix [a1][(3 * a2 + 1)] [(3 * a3)] = 0;
			for (int w = 0; w < startCount; w++) {
				systems [w][a1][(3 * a2 + 1)] [(3 * a3)] = 0;
				smallSystems [w][a1][(3 * a2 + 1)] [(3 * a3)] = 0;
			}
		}
		// Marker -3 goes into the top sub-cell of the cell below. The bound check ensures row a2+1
		// exists.
		if ((rotationMatrix [a1][a2][a3] == 2) || (c5 == 1)){
			fluidMatrix [a1][(3 * a2 + 2)] [(3 * a3 + 1)] = c9;
			for (int w = 0; w < startCount; w++) {
				systems [w][a1][(3 * a2 + 2)] [(3 * a3 + 1)] = c9;
				smallSystems [w][a1][(3 * a2 + 2)] [(3 * a3 + 1)] = c9;
			}
			if(3*a2+3< 3*Game2Script.world_height && 3*a3+1< 3*Game2Script.world_width && fluidMatrix[a1][3*a2+3][3*a3+1]<=0 && levelMatrix[a1][a2+1][a3]<1000){
				fluidMatrix[a1][3*a2+3][3*a3+1] = -3;
				for (int w = 0; w < startCount; w++) {
					systems[w][a1][3*a2+3][3*a3+1] = -3;
					smallSystems[w][a1][3*a2+3][3*a3+1] = -3;
				}
			}
		} else if (fluidMatrix [a1][(3 * a2 + 2)] [(3 * a3 + 1)] >= 0) {
			// Same rule for the bottom side.
			fluidMatrix [a1][(3 * a2 + 2)] [(3 * a3 + 1)] = 0;
			for (int w = 0; w < startCount; w++) {
				systems [w][a1][(3 * a2 + 2)] [(3 * a3 + 1)] = 0;
				smallSystems [w][a1][(3 * a2 + 2)] [(3 * a3 + 1)] = 0;
			}
		}
		// Marker -4 goes into the left sub-cell of the right neighbour, provided column a3+1
		// exists.
		if ((rotationMatrix [a1][a2][a3] == 3) || (c6 == 1)){
			fluidMatrix [a1][(3 * a2 + 1)] [(3 * a3 + 2)] = c9;
			for (int w = 0; w < startCount; w++) {
				systems [w][a1][(3 * a2 + 1)] [(3 * a3 + 2)] = c9;
				smallSystems [w][a1][(3 * a2 + 1)] [(3 * a3 + 2)] = c9;
			}
			if(3*a3+3 < 3*Game2Script.world_width && fluidMatrix[a1][3*a2+1][3*a3+3]<=0 && levelMatrix[a1][a2][a3+1]<1000){
				fluidMatrix[a1][3*a2+1][3*a3+3] = -4;
				for (int w = 0; w < startCount; w++) {
					systems[w][a1][3*a2+1][3*a3+3] = -4;
					smallSystems[w][a1][3*a2+1][3*a3+3] = -4;
				}
			}
		} else if (fluidMatrix [a1][(3 * a2 + 1)] [(3 * a3 + 2)] >= 0) {
			// Same rule for the right side.
			fluidMatrix [a1][(3 * a2 + 1)] [(3 * a3 + 2)] = 0;
			for (int w = 0; w < startCount; w++) {
				systems [w][a1][(3 * a2 + 1)] [(3 * a3 + 2)] = 0;
				smallSystems [w][a1][(3 * a2 + 1)] [(3 * a3 + 2)] = 0;
			}
		}
	}
	
	public int getCollDet(int sys){
		return collDet[sys];
	}
	public void AddFlowers(int sys, Vector3 values){
		flowers[sys].Add (values);
	}
	public int getFlowersCount(int k){
		return flowers[k].Count;
	}
	public int getLeakCount(int k){
		return leak[k].Count;
	}
	/// <summary>
	/// The temp matrices hold RunFrom's per-cell owner and entry-side tags.
	/// </summary>
	public int getTempSystemMatrix(int a1, int a2, int a3){
		return tempSystemMatrix [a1][a2][a3];
	}
	public void setTempSystemMatrix(int a1, int a2, int a3,int value){
		tempSystemMatrix [a1][a2][a3] = value;
	}
	public int getSystemMatrix(int a1, int a2, int a3){
		return systemMatrix [a1][a2][a3];
	}
	public void setSystemMatrix(int a1, int a2, int a3,int value){
		systemMatrix [a1][a2][a3] = value;
	}
	public int getFrameMatrix(int a1, int a2, int a3){
		return frameMatrix [a1] [a2] [a3];
	}
	public void setFrameMatrix(int a1, int a2, int a3,int values){
		frameMatrix [a1] [a2] [a3] = values;
	}
	public void setEndPipes(int a1, int a2, int a3,int values){
		endPipes [a1] [a2] [a3] = values;
	}
	public int getEndPipes(int a1, int a2, int a3){
		return endPipes [a1] [a2] [a3];
	}
	public int getFlowInMatrix(int a1, int a2, int a3){
		return flowInMatrix [a1] [a2] [a3];
	}
	public int getTempFlowInMatrix(int a1, int a2, int a3){
		return tempflowInMatrix [a1] [a2] [a3];
	}
	public int getFluidMatrix(int a1, int a2, int a3){
		return fluidMatrix [a1] [a2] [a3];
	}
	/// <summary>
	/// Reads one sub-cell of a system's copy. w picks the start, a1 the layer, and a2 and a3 the
	/// sub-row and sub-column (three per cell).
	/// </summary>
	public int getFluidsMatrix(int w, int a1, int a2, int a3){
		return systems [w] [a1] [a2] [a3];
	}
	public void setFluidsMatrix(int w, int a1, int a2, int a3, int values){
		systems [w] [a1] [a2] [a3] = values;
	}
	/// <summary>
	/// Same layout as getFluidsMatrix, on the copy whose walk stops at a foreign fluid.
	/// </summary>
	public int getSmallFluidsMatrix(int w, int a1, int a2, int a3){
		return smallSystems [w] [a1] [a2] [a3];
	}
	public void setSmallFluidsMatrix(int w, int a1, int a2, int a3, int values){
		smallSystems [w] [a1] [a2] [a3] = values;
	}
	public void setTempFlowInMatrix(int a1, int a2, int a3,int values){
		tempflowInMatrix [a1] [a2] [a3] = values;
	}
	public void setFlowInMatrix(int a1, int a2, int a3,int values){
		flowInMatrix [a1] [a2] [a3] = values;
	}
	public GameObject getPipeMatrix(int a1, int a2, int a3){
		return pipeMatrix [a1] [a2] [a3];
	}
	public void setPipeMatrix(int a1, int a2, int a3, GameObject values){
		pipeMatrix [a1] [a2] [a3] = values;
	}
	public void setHintRotation(int a1, int a2, int a3, int values){
		rotationHintMatrix [a1] [a2] [a3] = values;
	}
	public int getHintRotation(int a1, int a2, int a3){
		return rotationHintMatrix [a1] [a2] [a3];
	}
	/// <summary>
	/// With def true the value also becomes the stored default that getDefRotation returns.
	/// </summary>
	public void setRotation(int a1, int a2, int a3, int values, bool def){
		rotationMatrix [a1] [a2] [a3] = values;
		if (def) {
			rotationDefMatrix [a1, a2, a3] = values;
		}
	}
	public int getRotation(int a1, int a2, int a3){
		return rotationMatrix [a1] [a2] [a3];
	}
	public int getDefRotation(int a1, int a2, int a3){
		return rotationDefMatrix [a1, a2, a3];
	}
	public void setOutline(int a1, int a2, int a3,int values){
		outlineMatrix [a1] [a2] [a3] = values;
	}
	public int getOutline(int a1, int a2, int a3){
		return outlineMatrix [a1] [a2] [a3];
	}
	/// <summary>
	/// Returns the same value as getRotation.
	/// </summary>
	public int getSpecRotation(int a1, int a2, int a3){
		return rotationMatrix [a1] [a2] [a3];
	}
	/// <summary>
	/// Position entries fill the fixed 1000-slot arrays that MaskAll walks. Indices must stay below
	/// 1000.
	/// </summary>
	public void setPosX(int a1, int values){
		posX[a1]=values;
	}
	public void setPosY(int a1, int values){
		posY[a1]=values;
	}
	public void setPosZ(int a1, int values){
		posZ[a1]=values;
	}
	/// <summary>
	/// MaskAll repaints entries 0 to posCount - 1.
	/// </summary>
	public void setPosCount(int values){
		posCount=values;
	}
	public int getPosX(int a1){
		return posX[a1];
	}
	public int getPosY(int a1){
		return posY[a1];
	}
	public int getPosZ(int a1){
		return posZ[a1];
	}
	public int getPosCount(){
		return posCount;
	}


	/// <summary>
	/// Lists the exit sides of the piece at a cell as a number. pipeFluidOut is indexed by the
	/// incoming side fluidin and either fluidin again (cso true) or the stored entry side, with -1
	/// read as 0.
	/// </summary>
	public int getInOut(int a1, int a2, int a3, int fluidin, bool cso){
		int status =-1;
		string string2 = string.Empty;

		// The non-negative entries are joined as decimal digits in table order.
		if (pipeFluidOut [levelMatrix [a1] [a2] [a3] % 100] [fluidin] [cso?fluidin:flowInMatrix [a1] [a2] [a3]<0?0:flowInMatrix [a1] [a2] [a3]] [0] >= 0) {
			string2 = string2 + Convert.ToString (pipeFluidOut [levelMatrix [a1] [a2] [a3] % 100] [fluidin] [cso?fluidin:flowInMatrix [a1] [a2] [a3]<0?0:flowInMatrix [a1] [a2] [a3]] [0]);
		}
		if (pipeFluidOut [levelMatrix [a1] [a2] [a3] % 100] [fluidin] [cso?fluidin:flowInMatrix [a1] [a2] [a3]<0?0:flowInMatrix [a1] [a2] [a3]] [1] >= 0) {
			string2 = string2 + Convert.ToString (pipeFluidOut [levelMatrix [a1] [a2] [a3] % 100] [fluidin] [cso?fluidin:flowInMatrix [a1] [a2] [a3]<0?0:flowInMatrix [a1] [a2] [a3]] [1]);
		}
		if (pipeFluidOut [levelMatrix [a1] [a2] [a3] % 100] [fluidin] [cso?fluidin:flowInMatrix [a1] [a2] [a3]<0?0:flowInMatrix [a1] [a2] [a3]] [2] >= 0) {
			string2 = string2 + Convert.ToString (pipeFluidOut [levelMatrix [a1] [a2] [a3] % 100] [fluidin] [cso?fluidin:flowInMatrix [a1] [a2] [a3]<0?0:flowInMatrix [a1] [a2] [a3]] [2]);
		}

		// With no exit the string stays empty and status keeps -1, which returns 0.
		if (string2 != string.Empty) {	
			status = int.Parse(string2);
		}
		// A lone 4 means the piece passes flow straight on, so the incoming side is returned.
		if (status == 4) {
			return fluidin;
		} else if (status != -1) {
			// A trailing 0 digit is dropped. {1,3,-1} gives "13", so 13 is returned. {3,0,-1}
			// gives "30", so 3 is returned. {0,-1,-1} gives "0", so 0 is returned, the same as no
			// exit.
			return (status % 10 != 0) ? status : status / 10;
		} else {
			return 0;
		}
	}
	public void FluidAround(int a1, int a2, int a3, int values){
		
	}
	
	/// <summary>
	/// Creates the per-system lists and flags. It must follow Start_Init, which sets startCount and
	/// startPipes.
	/// </summary>
	public void init2(){
		flowers = new ArrayList[startCount];
		leak = new ArrayList[startCount];
		last = new ArrayList[startCount];
		collDet  = new int[startCount];
		wrongIn = new int[startCount];
		matches = new ArrayList[startCount];
		for(int i=0; i< startCount; i++){
			flowers[i] = new ArrayList();
			leak[i] = new ArrayList();
			last[i] = new ArrayList();
			collDet[i] = 0;
			wrongIn[i] = 0;
			matches[i] = new ArrayList();
			
			
			int z = (int)startPipes[i].z;
			int x = (int)startPipes[i].x;
			int y = (int)startPipes[i].y;
			
			// The start cell counts as filled and belongs to system i.
			frameMatrix[z][y][x] = 1;
			// The start is listed as a leak, so the first RunGameEngine2 call, finding flowers
			// empty, moves it into the frontier.
			leak[i].Add(startPipes[i]);
			systemMatrix[z][y][x] = i;
			
		}
	}
	/// <summary>
	/// Logs one cell's owner, entry side, level and, when the cell has an owner, that system's
	/// lists and flags.
	/// </summary>
	public void printInfo(int az, int ay, int ax){
		int wh = systemMatrix[az][ay][ax];
		Debug.Log ("-----------------------");
		Debug.Log ("INOUTARRAYLIST: "+wh);
		Debug.Log ("GETFLOWIN: "+flowInMatrix [az] [ay] [ax]);
		Debug.Log ("GATLEVEL: "+levelMatrix [az] [ay] [ax]);
		if(wh>=0)Debug.Log ("FLOWERS: " + flowers[wh].Count);
		if(wh>=0)Debug.Log ("MATCHES: " + matches[wh].Count);
		if(wh>=0)Debug.Log ("WROMGIN: " + wrongIn[wh]);
		if(wh>=0){
			Debug.Log ("LEAK: "+leak[wh].Count);
			foreach(Vector3 leaker in leak[wh]){
				Debug.Log ("LEAKER: "+leaker);
			}
			foreach(Vector3 flower in flowers[wh]){
				Debug.Log ("FLOWER: "+flower);
			}
		}
	}
	
	/// <summary>
	/// Advances every system's front by one cell per call. For each frontier cell and each side it
	/// opens but did not enter through, it looks for a neighbour on the same layer, then on the
	/// other layer, whose piece opens back and whose level is at least 100. An empty neighbour is
	/// claimed. A filled neighbour of another system gives a match (same fluid) or a collision
	/// (different fluid). A side with no partner makes the cell a dead end.
	/// </summary>
	public void RunGameEngine2() {
		tmpflo.Clear ();
		
		Vector3 a;
		// Removal queue. Each entry holds (system, index + 1) of a flower to drop, with 0 meaning
		// unused, so one call can retire at most 1000 flowers.
		Vector2[] b = new Vector2[1000];
		int va = 0;
		int c2;
		int c3;
		int c4;
		int c6;
		int c5;
		int cs;
		int cs2;
		int cs3;
		bool ss = false;
		bool ss2 = false;
		bool hit;
		int az;
		int downZ;
		int i;
		int d8;

		for (int a5 = 0; a5 < startCount; a5++) {
				// When a system's frontier is empty, its leak cells become the new frontier.
				c2 = flowers [a5].Count;
				if (c2 == 0) {
					flowers [a5].AddRange (leak [a5]);
					leak [a5].Clear ();
					c2 = flowers [a5].Count;
				}
				// c2 is fixed before the loop and claimed cells go to tmpflo, so nothing reached
				// in this call advances in the same call.
				for (i = 0; i < c2; i++) {
					ss = false;
					ss2 = false;
					a = (Vector3)flowers [a5] [i];
					// az is the other layer.
					az = ((int)a.z == 0) ? 1 : 0;

					// Cells whose frame went negative, and end pieces (type 6), are only queued
					// for removal.
					if (frameMatrix [(int)a.z] [(int)a.y] [(int)a.x] < 0 || levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] % 100 == 6) {
						b [va] = new Vector2 (a5, i + 1);
						va++;
						continue;
					}
					// Cells with a frame of 100 or more are skipped without being queued, so they
					// stay in flowers unchanged by this call.
					if (frameMatrix [(int)a.z] [(int)a.y] [(int)a.x] >= 100 || frameMatrix [(int)a.z] [(int)a.y] [(int)a.x] < 0) {
						continue;
					}
				
					// c5, c3, c4 and c6 flag exits up, left, down and right. A side is open when
					// its flag is 1 or the rotation points at it.
					c5 = getFluidOut ((int)a.z, (int)a.y, (int)a.x, 0);
					c3 = getFluidOut ((int)a.z, (int)a.y, (int)a.x, 1);
					c4 = getFluidOut ((int)a.z, (int)a.y, (int)a.x, 2);
					c6 = getFluidOut ((int)a.z, (int)a.y, (int)a.x, 3); 
					ss2 = false;
					// Down side, skipped when the cell was entered through its bottom (entry side
					// 2).
					if(getFlowInMatrix((int)a.z, (int)a.y, (int)a.x)!=2){
						if ((rotationMatrix [(int)a.z] [(int)a.y] [(int)a.x] == 2) || (c4 == 1)) {
							cs = -1;
							downZ = 0;
							hit = false;
							// The same-layer neighbour below must open up (rotation 0 or an up
							// exit) and have a level of at least 100.
							if ((a.y + 1f) < Game2Script.world_height) {
								cs = getFluidOut ((int)a.z, (int)a.y  + 1, (int)a.x, 0);
							}

							if ((a.y + 1f) < Game2Script.world_height) {
								if (
								   (rotationMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x] == 0) || (cs == 1)) {
									if (
									    (levelMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x] >= 100)) {
										if (
										    (frameMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x] <= 0)) {
											// An empty neighbour (frame 0 or less) is claimed on
											// this layer.
											downZ = (int)a.z;
											
										} else {
											// A filled neighbour sets cs to -2, so nothing is
											// claimed. If it has the same fluid (level / 100) and
											// belongs to another system not yet matched, a two-way
											// match is recorded. A different fluid sets collDet on
											// both systems.
											cs = -2;
											if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x] 
											    && !matches [a5].Contains (systemMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x]) && levelMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x] / 100 == levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
												matches [a5].Add (systemMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x]);
												matches [systemMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x]].Add (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]);
												Debug.Log ("MATCHESLE");
											} else if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x]
													   && levelMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x] / 100 != levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
												collDet [systemMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x]] = 1;
												collDet [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]] = 1;
	
												// A collision object is spawned only while this cell
												// does not have both coll flags set and the
												// neighbour's frame is 1 to 99. Spawning sets both
												// flags on both cells, so neither cell spawns again
												// here. CollisionScript.Start_Init receives the
												// neighbour's flowers, 0 for vertical pairs (1 for
												// horizontal), the grids and both cells'
												// coordinates. The script is then added to
												// Game2Script.css.
												if(coll1Matrix[(int)a.z][(int)a.y][(int)a.x]==0 || coll2Matrix[(int)a.z][(int)a.y][(int)a.x]==0){
													if(frameMatrix [(int)a.z] [(int)a.y+1] [(int)a.x] < 100 && frameMatrix [(int)a.z] [(int)a.y+1] [(int)a.x] > 0){
														coll1Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
														coll2Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
														coll2Matrix[(int)a.z][(int)a.y+1][(int)a.x] = 1;
														coll1Matrix[(int)a.z][(int)a.y+1][(int)a.x] = 1;
														GameObject created = (GameObject)Instantiate(colPrefab,new Vector3(-7+a.x+1,-a.y+6.8f,-2),Quaternion.Euler(90,270,90));
														created.GetComponent<CollisionScript>().Start_Init(flowers [systemMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x]],0 
														                                                   , frameMatrix ,coll1Matrix ,coll2Matrix , (int)a.z , (int)a.y , (int)a.x
														                                                   , (int)a.z , (int)a.y+1, (int)a.x );
														Game2Script.css.Add(created.GetComponent<CollisionScript>());
													}
												}
											}
										}
										hit = true;
									}
								}
							}
							// With no partner on this layer, the same test runs against the other
							// layer (az). A claim there moves the flow onto that layer.
							if (!hit) {
								if ((a.y + 1f) < Game2Script.world_height) {
									cs = getFluidOut (az, (int)a.y  + 1, (int)a.x, 0);
								}
								if ((a.y + 1f) < Game2Script.world_height) {
									if (
									   (rotationMatrix [az] [(int)a.y + 1] [(int)a.x] == 0) || (cs == 1)) {
										if (
											(levelMatrix [az] [(int)a.y + 1] [(int)a.x] >= 100)) {
											if (
											    (frameMatrix [az] [(int)a.y + 1] [(int)a.x] <= 0)) {
											 	downZ = az;
											} else {
												cs = -2;
												 if (
												    (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [az] [(int)a.y + 1] [(int)a.x])
												    && !matches [a5].Contains (systemMatrix [az] [(int)a.y + 1] [(int)a.x]) && levelMatrix [az] [(int)a.y + 1] [(int)a.x] / 100 == levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
													matches [a5].Add (systemMatrix [az] [(int)a.y + 1] [(int)a.x]);
													matches [systemMatrix [az] [(int)a.y + 1] [(int)a.x]].Add (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]);
													Debug.Log ("MATCHESLE");
												} else if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [az] [(int)a.y + 1] [(int)a.x]
														   && levelMatrix [az] [(int)a.y + 1] [(int)a.x] / 100 != levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
													// This other-layer collision also lists the
													// neighbour cell as a leak of the neighbour's
													// system.
													leak [systemMatrix [az] [(int)a.y + 1] [(int)a.x]].Add (new Vector3(a.x,a.y+1f,az));
													collDet [systemMatrix [az] [(int)a.y + 1] [(int)a.x]] = 1;
													collDet [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]] = 1;
													if(coll1Matrix[(int)a.z][(int)a.y][(int)a.x]==0 || coll2Matrix[(int)a.z][(int)a.y][(int)a.x]==0){
														if(frameMatrix [az] [(int)a.y+1] [(int)a.x] < 100 && frameMatrix [az] [(int)a.y+1] [(int)a.x] > 0){
															coll1Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
															coll2Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
															coll2Matrix[az][(int)a.y+1][(int)a.x] = 1;
															coll1Matrix[az][(int)a.y+1][(int)a.x] = 1;
															GameObject created = (GameObject)Instantiate(colPrefab,new Vector3(-7+a.x+1,-a.y+6.8f,-2),Quaternion.Euler(90,270,90));
															created.GetComponent<CollisionScript>().Start_Init(flowers [systemMatrix [az] [(int)a.y + 1] [(int)a.x]],0 
															                                                   , frameMatrix ,coll1Matrix ,coll2Matrix , (int)a.z , (int)a.y , (int)a.x
															                                                   , az , (int)a.y+1, (int)a.x );
															Game2Script.css.Add(created.GetComponent<CollisionScript>());
														}
													}
												}
											}
											hit = true;
										}
									}
								}
							}
							
							if (!hit) {
								cs = -1;
								// With no partner, wrongIn is set when the row below is off the
								// grid or empty (level 0) on both layers. && binds tighter than
								// ||.
								if (wrongIn [a5] == 0 && ((a.y + 1f) >= Game2Script.world_height || levelMatrix [(int)a.z] [(int)a.y + 1] [(int)a.x] == 0 && levelMatrix [az] [(int)a.y + 1] [(int)a.x] == 0)) {
											wrongIn [a5] = 1;
										}
							}
						
							// Frame 101 marks cells already claimed by this method, so a cell is
							// never claimed twice.
							if ((cs >= 0) && frameMatrix [downZ] [(int)a.y + 1] [(int)a.x] != 101) {
								frameMatrix [downZ] [(int)a.y + 1] [(int)a.x] = 101;
								// The claimed cell takes this cell's fluid and keeps its own piece
								// type. With this cell at 305 and the target at 104: 305 - 5 + 4 =
								// 304.
								levelMatrix [downZ] [(int)a.y + 1] [(int)a.x] = levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] - (levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] % 100) + ((levelMatrix [downZ] [(int)a.y + 1] [(int)a.x]) % 100);
								// Entry side 0: the claimed cell was entered through its top.
								setFlowInMatrix (downZ, (int)a.y + 1, (int)a.x, 0);
								tmpflo.Add(new Vector3((int)a.x, (int)a.y+1,downZ));
								// The new owner is what the tmpflo loop uses to pick the flowers
								// list.
								systemMatrix [downZ] [(int)a.y + 1] [(int)a.x] = a5;
							} else if (cs == -1) {
								// A side with no partner makes this cell a candidate for the leak
								// check below.
								ss = true;
							}
							downZ = 0;
						}
					}
					// Left side, skipped when the cell was entered through its left (entry side
					// 1).
					if(getFlowInMatrix((int)a.z, (int)a.y, (int)a.x)!=1){
						if ((rotationMatrix [(int)a.z] [(int)a.y] [(int)a.x] == 1) || (c3 == 1)) {
							cs = -1;
							cs3 = 0;
							hit = false;
							// In the leftmost column an open left side sets wrongIn at once.
							if ((a.x - 1f) >= 0f) {
								cs = getFluidOut ((int)a.z, (int)a.y, (int)a.x - 1, 3);
							} else {
								wrongIn [a5] = 1;
							}
							if ((a.x - 1f) >= 0f) {	
								if (
								   (rotationMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1] == 3) || (cs == 1)) {
									if ((((int)a.x - 1) >= 0) && (
										levelMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1] >= 100)) {
										if (
										    (frameMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1] <= 0)) {
											cs3 = (int)a.z;
											
										} else {
											cs = -2;
											// Unlike the down side, a same-fluid match here also
											// requires the current cell not to be a start piece
											// (type 0).
											if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1] 
											    && !matches [a5].Contains (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1]) && levelMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1] / 100 == levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100 &&
											    levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] % 100 != 0) {
												matches [a5].Add (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1]);
												matches [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1]].Add (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]);
											} else if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1] 
													   && levelMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1] / 100 != levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
												collDet [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1]] = 1;
												collDet [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]] = 1;
	
												if(coll1Matrix[(int)a.z][(int)a.y][(int)a.x]==0 || coll2Matrix[(int)a.z][(int)a.y][(int)a.x]==0){
													if(frameMatrix [(int)a.z] [(int)a.y] [(int)a.x-1] < 100 && frameMatrix [(int)a.z] [(int)a.y] [(int)a.x-1] > 0){
														coll1Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
														coll2Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
														coll2Matrix[(int)a.z][(int)a.y][(int)a.x-1] = 1;
														coll1Matrix[(int)a.z][(int)a.y][(int)a.x-1] = 1;
														GameObject created = (GameObject)Instantiate(colPrefab,new Vector3(-7+a.x+0.5f,-a.y+7.3f,-2),Quaternion.Euler(90,270,90));
														created.GetComponent<CollisionScript>().Start_Init(flowers [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1]],1 
														                                                   , frameMatrix ,coll1Matrix ,coll2Matrix ,(int)a.z , (int)a.y , (int)a.x
														                                                   , (int)a.z , (int)a.y, (int)a.x - 1 );
														Game2Script.css.Add(created.GetComponent<CollisionScript>());
													}
												}
															
											}
										}
										hit = true;
									}
								}
							}
							// Other-layer test for the left neighbour, mirroring the same-layer
							// one.
							if (!hit) {
								if ((a.x - 1f) >= 0f) {	
									cs = getFluidOut (az, (int)a.y, (int)a.x - 1, 3);
								}
								if ((a.x - 1f) >= 0f) {	
									if (
										(rotationMatrix [az] [(int)a.y] [(int)a.x - 1] == 3) || (cs == 1)) {
										if (
											(levelMatrix [az] [(int)a.y] [(int)a.x - 1] >= 100)) {
											if (
											    (frameMatrix [az] [(int)a.y] [(int)a.x - 1] <= 0)) {
												cs3 = az;
												
											} else {
												cs = -2;
												if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [az] [(int)a.y] [(int)a.x - 1] 
												    && !matches [a5].Contains (systemMatrix [az] [(int)a.y] [(int)a.x - 1]) && levelMatrix [az] [(int)a.y] [(int)a.x - 1] / 100 == levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
													matches [a5].Add (systemMatrix [az] [(int)a.y] [(int)a.x - 1]);
													matches [systemMatrix [az] [(int)a.y] [(int)a.x - 1]].Add (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]);
												} else if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [az] [(int)a.y] [(int)a.x - 1] 
														   && levelMatrix [az] [(int)a.y] [(int)a.x - 1] / 100 != levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
													collDet [systemMatrix [az] [(int)a.y] [(int)a.x - 1]] = 1;
													collDet [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]] = 1;
													if(coll1Matrix[(int)a.z][(int)a.y][(int)a.x]==0 || coll2Matrix[(int)a.z][(int)a.y][(int)a.x]==0){
														if(frameMatrix [az] [(int)a.y] [(int)a.x-1] < 100 && frameMatrix [az] [(int)a.y] [(int)a.x-1] > 0){
															coll1Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
															coll2Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
															coll2Matrix[az][(int)a.y][(int)a.x-1] = 1;
															coll1Matrix[az][(int)a.y][(int)a.x-1] = 1;
															GameObject created = (GameObject)Instantiate(colPrefab,new Vector3(-7+a.x+0.5f,-a.y+7.3f,-2),Quaternion.Euler(90,270,90));
															created.GetComponent<CollisionScript>().Start_Init(flowers [systemMatrix [az] [(int)a.y] [(int)a.x - 1]],1 
															                                                   , frameMatrix ,coll1Matrix ,coll2Matrix ,(int)a.z , (int)a.y , (int)a.x
															                                                   , az , (int)a.y, (int)a.x - 1 );
															Game2Script.css.Add(created.GetComponent<CollisionScript>());
														}
													}
												}
											}
											hit = true;
										}
									}
								}
							}
							
							// Without a partner, wrongIn is set only when the left neighbour on
							// this layer is empty.
							if (!hit) {
								cs = -1;
								if ((a.x - 1f) >= 0f) {
									if (wrongIn [a5] == 0 && levelMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1] == 0) {
											wrongIn [a5] = 1;
										}
									
								}
							}
						
							if ((cs >= 0) && (a.x - 1f) >= 0f && frameMatrix [cs3] [(int)a.y] [(int)a.x - 1] != 101) {
								frameMatrix [cs3] [(int)a.y] [(int)a.x - 1] = 101;
								levelMatrix [cs3] [(int)a.y] [(int)a.x - 1] = levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] - (levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] % 100) + ((levelMatrix [cs3] [(int)a.y] [(int)a.x - 1]) % 100);
								// Entry side 3: the claimed cell was entered through its right.
								setFlowInMatrix (cs3, (int)a.y, (int)a.x - 1, 3);
								tmpflo.Add(new Vector3((int)a.x-1, (int)a.y,cs3));
								systemMatrix [cs3] [(int)a.y] [(int)a.x - 1] = a5;
							} else if (cs == -1) {
								ss = true;
							}
							cs3 = 0;
						}
					}
					// Up side, never taken by start pieces (type 0) and skipped when the cell was
					// entered through its top (entry side 0).
					if (
					    (levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] % 100 != 0) && getFlowInMatrix ((int)a.z, (int)a.y, (int)a.x) != 0) {
						if ((rotationMatrix [(int)a.z] [(int)a.y] [(int)a.x] == 0) || (c5 == 1)) {
							cs2 = -1;
							cs3 = 0;
							hit = false;
							if ((a.y - 1f) >= 0f) {
							cs2 = getFluidOut ((int)a.z, (int)a.y - 1, (int)a.x, 2);
							
							if (
							    (rotationMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x] == 2) || (cs2 == 1)) {
								if (
									(levelMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x] >= 100)) {
									if (
									    (frameMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x] <= 0)) {
										cs3 = (int)a.z;
										// An empty end piece (type 6) above holding a different
										// fluid marks this cell's system wrongIn. It is still
										// claimed but, being type 6, never joins flowers.
										if(levelMatrix [(int)a.z] [(int)a.y-1] [(int)a.x] %
										   100 == 6 &&
										   levelMatrix [(int)a.z] [(int)a.y-1] [(int)a.x] /100 != levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100){
											wrongIn [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]] = 1;
										}
									} else {
										cs2 = -2;
										if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x] 
										    && !matches [a5].Contains (systemMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x]) && levelMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x] / 100 == levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
											matches [a5].Add (systemMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x]);
											matches [systemMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x]].Add (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]);
										} else if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x] 
												   && levelMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x] / 100 != levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
											// A collision on this layer also lists the neighbour
											// as a leak of its own system.
											leak [systemMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x]].Add (new Vector3(a.x,a.y-1f,a.z));
											collDet [systemMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x]] = 1;
											collDet [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]] = 1;
												if(coll1Matrix[(int)a.z][(int)a.y][(int)a.x]==0 || coll2Matrix[(int)a.z][(int)a.y][(int)a.x]==0){
													if(frameMatrix [(int)a.z] [(int)a.y-1] [(int)a.x] < 100 && frameMatrix [(int)a.z] [(int)a.y-1] [(int)a.x] > 0){
														coll1Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
														coll2Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
														coll2Matrix[(int)a.z][(int)a.y-1][(int)a.x] = 1;
														coll1Matrix[(int)a.z][(int)a.y-1][(int)a.x] = 1;
														GameObject created = (GameObject)Instantiate(colPrefab,new Vector3(-7+a.x+1,-a.y+7.8f,-2),Quaternion.Euler(90,270,90));
														created.GetComponent<CollisionScript>().Start_Init(flowers [systemMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x]],0 
														                                                   , frameMatrix ,coll1Matrix ,coll2Matrix , (int)a.z , (int)a.y , (int)a.x
														                                                   , (int)a.z , (int)a.y-1, (int)a.x );
														Game2Script.css.Add(created.GetComponent<CollisionScript>());
													}
												}
										}
										
									}
									hit = true;
								}
							}

							// The other-layer test runs only inside the row-range check, so row
							// a.y - 1 exists.
							if (!hit) {
								cs2 = getFluidOut (az, (int)a.y - 1, (int)a.x, 2);
								if (
									(rotationMatrix [az] [(int)a.y - 1] [(int)a.x] == 2) || (cs2 == 1)) {
									if (
										(levelMatrix [az] [(int)a.y - 1] [(int)a.x] >= 100)) {
										if (
										    (frameMatrix [az] [(int)a.y - 1] [(int)a.x] <= 0)) {
											cs3 = az;
										} else {
											cs2 = -2;
											if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [az] [(int)a.y - 1] [(int)a.x] 
											    && !matches [a5].Contains (systemMatrix [az] [(int)a.y - 1] [(int)a.x]) && levelMatrix [az] [(int)a.y - 1] [(int)a.x] / 100 == levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
												matches [a5].Add (systemMatrix [az] [(int)a.y - 1] [(int)a.x]);
												matches [systemMatrix [az] [(int)a.y - 1] [(int)a.x]].Add (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]);
											} else if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [az] [(int)a.y - 1] [(int)a.x] 
													   && levelMatrix [az] [(int)a.y - 1] [(int)a.x] / 100 != levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
												collDet [systemMatrix [az] [(int)a.y - 1] [(int)a.x]] = 1;
												collDet [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]] = 1;
															
															if(coll1Matrix[(int)a.z][(int)a.y][(int)a.x]==0 || coll2Matrix[(int)a.z][(int)a.y][(int)a.x]==0){
																if(frameMatrix [az] [(int)a.y-1] [(int)a.x] < 100 && frameMatrix [az] [(int)a.y-1] [(int)a.x] > 0){
																	coll1Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
																	coll2Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
																	coll2Matrix[az][(int)a.y-1][(int)a.x] = 1;
																	coll1Matrix[az][(int)a.y-1][(int)a.x] = 1;
																	GameObject created = (GameObject)Instantiate(colPrefab,new Vector3(-7+a.x+1,-a.y+7.8f,-2),Quaternion.Euler(90,270,90));
																	created.GetComponent<CollisionScript>().Start_Init(flowers [systemMatrix [az] [(int)a.y - 1] [(int)a.x]],0 
															                                                   , frameMatrix ,coll1Matrix ,coll2Matrix , (int)a.z , (int)a.y , (int)a.x
															                                                   , az , (int)a.y-1, (int)a.x );
																	Game2Script.css.Add(created.GetComponent<CollisionScript>());
																}
															}
											}
											
										}
										hit = true;
									}
								}	
							}
							}
							
							// Without a partner, wrongIn is set when the row above is off the grid
							// or empty on both layers.
							if (!hit) {
								cs2 = -1;
								if (wrongIn [a5] == 0 && ((a.y - 1f) < 0f || levelMatrix [(int)a.z] [(int)a.y - 1] [(int)a.x] == 0 && levelMatrix [az] [(int)a.y - 1] [(int)a.x] == 0)) {
											wrongIn [a5] = 1;
										}
							}
						
							if ((cs2 >= 0) && frameMatrix [cs3] [(int)a.y - 1] [(int)a.x] != 101) {
								frameMatrix [cs3] [(int)a.y - 1] [(int)a.x] = 101;
								levelMatrix [cs3] [(int)a.y - 1] [(int)a.x] = levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] - (levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] % 100) + ((levelMatrix [cs3] [(int)a.y - 1] [(int)a.x]) % 100);
								// Entry side 2: the claimed cell was entered through its bottom.
								setFlowInMatrix (cs3, (int)a.y - 1, (int)a.x, 2);
								tmpflo.Add(new Vector3((int)a.x, (int)a.y-1,cs3));
								systemMatrix [cs3] [(int)a.y - 1] [(int)a.x] = a5;
							} else if (cs2 == -1) {
								ss = true;
							}
							cs3 = 0;
						}
					}
					// Right side, skipped when the cell was entered through its right (entry side
					// 3).
					if ((getFlowInMatrix ((int)a.z, (int)a.y, (int)a.x) != 3)) {
						if ((rotationMatrix [(int)a.z] [(int)a.y] [(int)a.x] == 3) || (c6 == 1)) {
							cs = -1;
							cs3 = 0;
							// getFluidOut is called before the bounds test. Its fx < world_width
							// guard returns 0 past the right edge.
							cs = getFluidOut ((int)a.z, (int)a.y, (int)a.x + 1, 1);
							
							// In the rightmost column an open right side sets wrongIn.
							if (
							    ((int)a.x + 1) >= Game2Script.world_width) {
								wrongIn [a5] = 1;
							} else {
								hit = false;
								if (
								    (rotationMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1] == 1) || (cs == 1)) {
									if ((((int)a.x + 1) >= 0) && (
										levelMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1] >= 100)) {
										if (
										    (frameMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1] <= 0)) {
											cs3 = (int)a.z;
											
										} else {
											cs = -2;
											if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1] 
											    && !matches [a5].Contains (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1]) && levelMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1] / 100 == levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100 &&
											    levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] % 100 != 0) {
												matches [a5].Add (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1]);
												matches [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1]].Add (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]);
											} else if (a5 != systemMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1] 
													   && levelMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1] / 100 != levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
												collDet [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1]] = 1;
												collDet [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]] = 1;
	
												if(coll1Matrix[(int)a.z][(int)a.y][(int)a.x]==0 || coll2Matrix[(int)a.z][(int)a.y][(int)a.x]==0){
													if(frameMatrix [(int)a.z] [(int)a.y] [(int)a.x+1] < 100 && frameMatrix [(int)a.z] [(int)a.y] [(int)a.x+1] > 0){
														coll1Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
														coll2Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
														coll2Matrix[(int)a.z][(int)a.y][(int)a.x+1] = 1;
														coll1Matrix[(int)a.z][(int)a.y][(int)a.x+1] = 1;
														GameObject created = (GameObject)Instantiate(colPrefab,new Vector3(-7+a.x+1.5f,-a.y+7.3f,-2),Quaternion.Euler(90,270,90));
														created.GetComponent<CollisionScript>().Start_Init(flowers [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1]],1 
														                                                   , frameMatrix ,coll1Matrix ,coll2Matrix , (int)a.z , (int)a.y , (int)a.x
														                                                   , (int)a.z , (int)a.y, (int)a.x + 1 );
														Game2Script.css.Add(created.GetComponent<CollisionScript>());
													}
												}
															
											}
										}
										hit = true;
									}
								}
								
								// Other-layer test for the right neighbour, mirroring the
								// same-layer one.
								if (!hit) {
									cs = getFluidOut (az, (int)a.y, (int)a.x + 1, 1);
									if (
									    (rotationMatrix [az] [(int)a.y] [(int)a.x + 1] == 1) || (cs == 1)) {
										if ((
											levelMatrix [az] [(int)a.y] [(int)a.x + 1] >= 100)) {
											if (
											    (frameMatrix [az] [(int)a.y] [(int)a.x + 1] <= 0)) {
												cs3 = az;
											} else {
												cs = -2;
												if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [az] [(int)a.y] [(int)a.x + 1] 
												    && !matches [a5].Contains (systemMatrix [az] [(int)a.y] [(int)a.x + 1]) && levelMatrix [az] [(int)a.y] [(int)a.x + 1] / 100 == levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
													matches [a5].Add (systemMatrix [az] [(int)a.y] [(int)a.x + 1]);
													matches [systemMatrix [az] [(int)a.y] [(int)a.x + 1]].Add (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]);
												} else if (systemMatrix [(int)a.z] [(int)a.y] [(int)a.x] != systemMatrix [az] [(int)a.y] [(int)a.x + 1] 
														   && levelMatrix [az] [(int)a.y] [(int)a.x + 1] / 100 != levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] / 100) {
													collDet [systemMatrix [az] [(int)a.y] [(int)a.x + 1]] = 1;
													collDet [systemMatrix [(int)a.z] [(int)a.y] [(int)a.x]] = 1;
															
															if(coll1Matrix[(int)a.z][(int)a.y][(int)a.x]==0 || coll2Matrix[(int)a.z][(int)a.y][(int)a.x]==0){
																if(frameMatrix [az] [(int)a.y] [(int)a.x+1] < 100 && frameMatrix [az] [(int)a.y] [(int)a.x+1] > 0){
																	coll1Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
																	coll2Matrix[(int)a.z][(int)a.y][(int)a.x] = 1;
																	coll2Matrix[az][(int)a.y][(int)a.x+1] = 1;
																	coll1Matrix[az][(int)a.y][(int)a.x+1] = 1;
																	GameObject created = (GameObject)Instantiate(colPrefab,new Vector3(-7+a.x+1.5f,-a.y+7.3f,-2),Quaternion.Euler(90,270,90));
																	created.GetComponent<CollisionScript>().Start_Init(flowers [systemMatrix [az] [(int)a.y] [(int)a.x + 1]],1 
															                                                   , frameMatrix ,coll1Matrix ,coll2Matrix , (int)a.z , (int)a.y , (int)a.x
															                                                   , az , (int)a.y, (int)a.x + 1 );
																	Game2Script.css.Add(created.GetComponent<CollisionScript>());
																}
															}
												}
												
											}
											hit = true;
										}
									}
								}
								// Without a partner, wrongIn is set only when the right neighbour
								// on this layer is empty.
								if (!hit) {
									cs = -1;
									if (((int)a.x + 1) < Game2Script.world_width) {
										if (wrongIn [a5] == 0 && levelMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1] == 0) {
											wrongIn [a5] = 1;
										}
									}
								}
									
							}
							if ((cs >= 0) && ((int)a.x + 1) < Game2Script.world_width && frameMatrix [cs3] [(int)a.y] [(int)a.x + 1] != 101) {
								frameMatrix [cs3] [(int)a.y] [(int)a.x + 1] = 101;
								levelMatrix [cs3] [(int)a.y] [(int)a.x + 1] = levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] - (levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] % 100) + ((levelMatrix [cs3] [(int)a.y] [(int)a.x + 1]) % 100);
								// Entry side 1: the claimed cell was entered through its left.
								setFlowInMatrix (cs3, (int)a.y, (int)a.x + 1, 1);
								tmpflo.Add(new Vector3((int)a.x+1, (int)a.y,cs3));
								systemMatrix [cs3] [(int)a.y] [(int)a.x + 1] = a5;
							} else if (cs == -1) {
								ss = true;
							}
							cs3 = 0;
						}
					}
					// ss2 stays false, so every flower that gets past the skips above is queued
					// for removal. The cells it claimed continue the flow through tmpflo.
					if (ss2 == false) {
						b[va].x = a5;
						b[va].y = i + 1;
						va++;
					}
					
					
					
					// A dead-end cell becomes a leak unless it is an end piece, or it points right
					// (rotation 3) at a type-0 neighbour, or left (rotation 1) at one.
					if (ss && (levelMatrix [(int)a.z] [(int)a.y] [(int)a.x] % 100 != 6)) {
						if (
						    
							((int)(a.x+1f) >= Game2Script.world_width || (levelMatrix [(int)a.z] [(int)a.y] [(int)a.x + 1] % 100 != 0) || (rotationMatrix [(int)a.z] [(int)a.y] [(int)a.x] != 3))
						    &&	((int)(a.x-1f) < 0 || (levelMatrix [(int)a.z] [(int)a.y] [(int)a.x - 1] % 100 != 0) || (rotationMatrix [(int)a.z] [(int)a.y] [(int)a.x] != 1))
							) {

							leak [a5].Add (a);
						}
					}
				}

			}
			// Entries were queued in rising index order for each system. Removing from the back of
			// the queue keeps the earlier indices valid, and each used slot is cleared for the
			// next call.
			for(d8 = b.Length-1; d8>=0; d8--){
				if(b[d8].y>0){
					flowers [(int)b[d8].x].RemoveAt((int)b[d8].y-1);
					b[d8].y=0;
				}
			}
		// Claimed cells join their owner's frontier for the next call, except end pieces (type 6),
		// which stop the flow.
		foreach (Vector3 tmpfloo in tmpflo) {
			if(levelMatrix [(int)tmpfloo.z] [(int)tmpfloo.y] [(int)tmpfloo.x] %
						   100 != 6){
			flowers [systemMatrix [(int)tmpfloo.z] [(int)tmpfloo.y] [(int)tmpfloo.x]].Add(tmpfloo);
			}
		}
		
	}
	
	/// <summary>
	/// Returns 1 when the piece at (fz, fy, fx), looked up as
	/// pipeFluidOut[type][rotation][rotation], lists side h among its exits, and 0 otherwise. Empty
	/// cells (rotation below 0) and columns at or past the right edge give 0. A negative fx and any
	/// fy must already be in range.
	/// </summary>
	public int getFluidOut(int fz, int fy, int fx, int h){
		if ((fx < Game2Script.world_width) && rotationMatrix [fz] [fy] [fx] >= 0) {
			if (
			    (
					(pipeFluidOut [levelMatrix [fz] [fy] [fx] % 100] [rotationMatrix [fz] [fy] [fx]] [rotationMatrix [fz] [fy] [fx]] [0] == h) ||
							(pipeFluidOut [levelMatrix [fz] [fy] [fx] % 100] [rotationMatrix [fz] [fy] [fx]] [rotationMatrix [fz] [fy] [fx]] [1] == h) ||
							(pipeFluidOut [levelMatrix [fz] [fy] [fx] % 100] [rotationMatrix [fz] [fy] [fx]] [rotationMatrix [fz] [fy] [fx]] [2] == h)
										)
								) {
				return 1;
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Restarts flow toward one cell. Each neighbour that holds fluid, has a frame of 0 or more,
	/// and faces this cell while this cell faces it, is pushed onto its own system's flowers, so
	/// the next RunGameEngine2 call advances from it into this cell.
	/// </summary>
	public void setToFlower(int az, int ay, int ax){
		// ay must be at least 1, because the upward tests index ay - 1 directly. Each neighbour
		// that passes must have a systemMatrix entry of 0 or more, since that entry picks the
		// flowers list.
		if ((levelMatrix [az] [ay - 1] [ax] >= 100) && frameMatrix [az] [ay - 1] [ax] >= 0) {
			if (
			    (rotationMatrix [az] [ay] [ax] == 0) || (getFluidOut(az, ay, ax, 0) == 1)) {
				if (
				    (rotationMatrix [az] [ay - 1] [ax] == 2) || (getFluidOut(az, ay-1, ax, 2) == 1)) {
					flowers [systemMatrix [az] [ay - 1] [ax]].Add (new Vector3(ax, ay-1,az));
				}
			}
		}
		if ((ay+1<Game2Script.world_height) && levelMatrix [az] [ay + 1] [ax] >= 100 && frameMatrix [az] [ay + 1] [ax] >= 0) {
			if (
			    (rotationMatrix [az] [ay] [ax] == 2) || (getFluidOut(az, ay, ax, 2) == 1)) {
				if (
				    (rotationMatrix [az] [ay + 1] [ax] == 0) || (getFluidOut(az, ay+1, ax, 0) == 1)) {
					flowers [systemMatrix [az] [ay + 1] [ax]].Add (new Vector3(ax,ay+1,az));
				}
			}
		}
		if ((ax - 1) >= 0 && levelMatrix [az] [ay] [ax - 1] >= 100 && frameMatrix [az] [ay] [ax - 1] >= 0) {
			if (
			    (rotationMatrix [az] [ay] [ax] == 1) || (getFluidOut(az, ay, ax, 1) == 1)) {
				if (
				    (rotationMatrix [az] [ay] [ax - 1] == 3) || (getFluidOut(az, ay, ax-1, 3) == 1)) {
					flowers [systemMatrix [az] [ay] [ax - 1]].Add (new Vector3(ax - 1, ay,az));
				}
			}
		}
		if ((ax + 1 < Game2Script.world_width) && levelMatrix [az] [ay] [ax + 1] >= 100 &&  frameMatrix [az] [ay] [ax + 1] >= 0) {
			if (
			    (rotationMatrix [az] [ay] [ax] == 3) || (getFluidOut(az, ay, ax, 3) == 1)) {
				if (
				    (rotationMatrix [az] [ay] [ax + 1] == 1) || (getFluidOut(az, ay, ax+1, 1) == 1)) {
					flowers [systemMatrix [az] [ay] [ax + 1]].Add (new Vector3(ax + 1, ay,az));
				}
			}
		}
		// The same four tests against the other layer. Only the neighbour is read from az1, while
		// this cell's sides still come from layer az. The upward and downward tests require a
		// level above 100 rather than at least 100.
		int az1 = (az == 0) ? 1 : 0;

		if (
		    (levelMatrix [az1] [ay - 1] [ax] > 100) && frameMatrix [az1] [ay - 1] [ax] >= 0) {
			if (
			    (rotationMatrix [az] [ay] [ax] == 0) || (getFluidOut(az, ay, ax, 0) == 1)) {
				if (
				    (rotationMatrix [az1] [ay - 1] [ax] == 2) || (getFluidOut(az1, ay-1, ax, 2) == 1)) {
					flowers [systemMatrix [az1] [ay - 1] [ax]].Add (new Vector3(ax, ay-1,az1));
				}
			}
		}
		if ((ay+1<Game2Script.world_height) && levelMatrix [az1] [ay + 1] [ax] > 100 && frameMatrix [az1] [ay + 1] [ax] >= 0) {
			if (
			    (rotationMatrix [az] [ay] [ax] == 2) || (getFluidOut(az, ay, ax, 2) == 1)) {
				if (
				    (rotationMatrix [az1] [ay + 1] [ax] == 0) || (getFluidOut(az1, ay+1, ax, 0) == 1)) {
					flowers [systemMatrix [az1] [ay + 1] [ax]].Add (new Vector3(ax,ay+1,az1));
				}
			}
		}
		if ((ax - 1) >= 0 && levelMatrix [az1] [ay] [ax - 1] >= 100 && frameMatrix [az1] [ay] [ax - 1] >= 0) {
			if (
			    (rotationMatrix [az] [ay] [ax] == 1) || (getFluidOut(az, ay, ax, 1) == 1)) {
				if (
				    (rotationMatrix [az1] [ay] [ax - 1] == 3) || (getFluidOut(az1, ay, ax-1, 3) == 1)) {
					flowers [systemMatrix [az1] [ay] [ax - 1]].Add (new Vector3(ax - 1, ay,az1));
				}
			}
		}
		if ((ax + 1 < Game2Script.world_width) && levelMatrix [az1] [ay] [ax + 1] >= 100 && frameMatrix [az1] [ay] [ax + 1] >= 0) {
			if (
			    (rotationMatrix [az] [ay] [ax] == 3) || (getFluidOut(az, ay, ax, 3) == 1)) {
				if (
				    (rotationMatrix [az1] [ay] [ax + 1] == 1)|| (getFluidOut(az1, ay, ax+1, 1) == 1)) {
					flowers [systemMatrix [az1] [ay] [ax + 1]].Add (new Vector3(ax + 1, ay,az1));
				}
			}
		}
	}
	
	/// <summary>
	/// Writes 0 into sic for each system with no frontier, no leaks, no collision and no wrongIn,
	/// and 1 otherwise. It then returns the shared tmps buffer, where a system reads 0 only if it
	/// and every system it matched are closed.
	/// </summary>
	public int[] SystemIsClosed(ref int[] sic) {

		for (int i = 0; i < startCount; i++) {
			if (getFlowersCount(i) == 0 && getLeakCount(i) == 0 && collDet [i] == 0 && wrongIn [i] == 0) {
				sic [i] = 0;
			} else {
				sic [i] = 1;
			}
		}
		// Example with two systems, sic {0, 1}, and matches[0] = {1}, matches[1] = {0}. At k = 0,
		// tmps[0] = 0 + 1 = 1. At k = 1, tmps[1] is reset to 1 and adds sic[0] = 0, then tmps[0]
		// += 1 gives 2. The result is {2, 1}. Reassigning tmps[k] at each k discards what earlier
		// iterations added to it.
		for (int k = 0; k < startCount; k++) {
			tmps [k] = sic [k];
			foreach (int element in matches[k]) {
				tmps [k] += sic [element];
				tmps [element] += sic [k];
			}
		}
	
		// The same tmps array is returned on every call, so its contents change on the next call.
		return tmps;
	}
		
	/// <summary>
	/// Resets each system's flags, leaks and matches, then walks every start's grids with RunFrom.
	/// flowers is not cleared, so RunFrom appends to the frontier RunGameEngine2 left. init2 must
	/// have run first.
	/// </summary>
	public void RunGameEngine(int first) {
		
		for (int i = 0; i < startCount; i++) {
			collDet[i]=0;
			wrongIn[i]=0;
			leak[i].Clear ();
			matches [i].Clear ();
		}
		
		for (int i = 0; i < startCount; i++) {
			// closed and reachEnd are static so the recursive walk can update them. They are reset
			// for each start.
			closed = true;
			reachEnd = false;
			// The walk starts at the start cell's centre sub-cell, (3y+1, 3x+1), with entry side
			// 2. Because it raises visited sub-cells above 100, the grids need repainting (MaskAll
			// or MaskOne) before a later run can walk them again.
			RunFrom ((int)startPipes [i].z, (int)startPipes [i].y * 3 + 1, (int)startPipes [i].x * 3 + 1, i, smallSystems [i], systems [i], 2, true);
			
			
			// A system counts as closed only if its walk reached an end piece and nothing cleared
			// closed.
			if (closed && reachEnd == true) {
				closedSystem [i] = true;

			} else {
				closedSystem [i] = false;
			}
		}
	}


	/// <summary>
	/// Writes layer 0 of the given array to a text file, one row per line with commas between
	/// values. Values 0 to 9 get one leading space.
	/// </summary>
	public void SaveToFile(string fn, int[,,] tomb){
		string line = string.Empty;
		
		StreamWriter theWriter = File.CreateText (fn);
		theWriter.WriteLine ("Debug - " + fn);
		for (int i = 0; i < tomb.GetLength(1); i ++) {
			for (int j = 0; j < tomb.GetLength(2); j++) {
				if (j != tomb.GetLength(2) - 1) {					
					line = line + ((tomb [0,i,j] < 10 && tomb [0,i,j] >= 0) ? (" " + Convert.ToString (tomb [0,i,j])) : Convert.ToString (tomb [0,i,j])) + ",";
				} else {
					line = line + ((tomb [0,i,j] < 10 && tomb [0,i,j] >= 0) ? (" " + Convert.ToString (tomb [0,i,j])) : Convert.ToString (tomb [0,i,j]));
				}
			}
			theWriter.WriteLine (line);
			line = string.Empty;
		}
		theWriter.Close ();
	}
	/// <summary>
	/// Writes a newly allocated 102 by 102 grid of zeros, each written as two spaces and 0, to the
	/// named file.
	/// </summary>
	public void SaveToFile(string fn, string mit) {
		string line = string.Empty;
		int[,,] tomb = new int[2,102,102];
		StreamWriter theWriter = File.CreateText (fn);
		theWriter.WriteLine ("Debug - " + fn);
		for (int i = 0; i < tomb.GetLength(1); i ++) {
			for (int j = 0; j < tomb.GetLength(2); j++) {
				if (j != tomb.GetLength(2) - 1) {					
					line = line + ((tomb [0,i,j] < 10 && tomb [0,i,j] >= 0) ? ("  " + Convert.ToString (tomb [0,i,j])) : Convert.ToString (tomb [0,i,j])) + ",";
				} else {
					line = line + ((tomb [0,i,j] < 10 && tomb [0,i,j] >= 0) ? ("  " + Convert.ToString (tomb [0,i,j])) : Convert.ToString (tomb [0,i,j]));
				}
			}
			theWriter.WriteLine (line);
			line = string.Empty;
		}
		theWriter.Close ();
	}
	/// <summary>
	/// Same output as the two-string overload.
	/// </summary>
	public void SaveToFile(string fn, string mit, int h) {
		string line = string.Empty;
		int[,,] tomb = new int[2,102,102];
		StreamWriter theWriter = File.CreateText (fn);
		theWriter.WriteLine ("Debug - " + fn);
		for (int i = 0; i < tomb.GetLength(1); i ++) {
			for (int j = 0; j < tomb.GetLength(2); j++) {
				if (j != tomb.GetLength(2) - 1) {					
					line = line + ((tomb [0,i,j] < 10 && tomb [0,i,j] >= 0) ? ("  " + Convert.ToString (tomb [0,i,j])) : Convert.ToString (tomb [0,i,j])) + ",";
				} else {
					line = line + ((tomb [0,i,j] < 10 && tomb [0,i,j] >= 0) ? ("  " + Convert.ToString (tomb [0,i,j])) : Convert.ToString (tomb [0,i,j]));
				}
			}
			theWriter.WriteLine (line);
			line = string.Empty;
		}
		theWriter.Close ();
	}
	

	/// <summary>
	/// Recursive walk over one system's sub-cell grids, one sub-cell per call. a1 is the layer, a2
	/// and a3 the sub-row and sub-column, and from the side of the new sub-cell the walk entered
	/// through (0 top, 1 left, 2 bottom, 3 right). Each tombFluid sub-cell is entered at most once
	/// per run, so the recursion depth is bounded by the number of sub-cells reachable in one
	/// chain.
	/// </summary>
	private void RunFrom(int a1, int a2, int a3, int sys, int[][][] tombFluidSmall, int[][][] tombFluid, int from, bool small){

		// The test asks whether the cell the walk came from, on either layer, has a frame of 1 to
		// 10. Entry side 2 means that cell is below, 0 above, 1 to the left and 3 to the right.
		if (from == 2 && frameMatrix[a1][a2/3+1][a3/3]>0 && frameMatrix[a1][a2/3+1][a3/3]<11 ||
		    from == 2 && frameMatrix [(a1 == 0 ? 1 : 0)][a2 / 3 + 1][a3 / 3] > 0 && frameMatrix [(a1 == 0 ? 1 : 0)][a2 / 3 + 1][a3 / 3] < 11 ||

		    from == 0 && frameMatrix[a1][a2/3-1][a3/3]>0 && frameMatrix[a1][a2/3-1][a3/3]<11 ||
		    from == 0 && frameMatrix [(a1 == 0 ? 1 : 0)][a2 / 3 - 1][a3 / 3] > 0 && frameMatrix [(a1 == 0 ? 1 : 0)][a2 / 3 - 1][a3 / 3] < 11 ||
		    

			a3 / 3 - 1 >= 0 && from == 1 && frameMatrix[(a1 == 0 ? 1 : 0)][a2 / 3][a3 / 3 - 1] > 0 && frameMatrix[(a1 == 0 ? 1 : 0)][a2 / 3][a3 / 3 - 1] < 11 ||
			a3 / 3 - 1 >= 0 && from == 1 && frameMatrix[a1][a2 / 3][a3 / 3 - 1] > 0 && frameMatrix[a1][a2 / 3][a3 / 3 - 1] < 11 ||

			a3 / 3 + 1 < Game2Script.world_width && from == 3 && frameMatrix[a1][a2 / 3][a3 / 3 + 1] > 0 && frameMatrix[a1][a2 / 3][a3 / 3 + 1] < 11 ||
			a3/3+1 < Game2Script.world_width && from == 3 && frameMatrix[(a1==0?1:0)][a2/3][a3/3+1]>0 && frameMatrix[(a1==0?1:0)][a2/3][a3/3+1]<11
		    ) {
			// The current cell is tagged with this system and entry side when this system owns it,
			// or when its temporary owner differs from its recorded owner.
			if (systemMatrix [a1] [a2 / 3] [a3 / 3] == sys) {
				tempSystemMatrix [a1] [a2 / 3] [a3 / 3] = sys;
				tempflowInMatrix [a1] [a2 / 3] [a3 / 3] = from;
			}else if(tempSystemMatrix [a1] [a2 / 3] [a3 / 3] != systemMatrix [a1] [a2 / 3] [a3 / 3]){
				tempSystemMatrix [a1] [a2 / 3] [a3 / 3] = sys;
				tempflowInMatrix [a1] [a2 / 3] [a3 / 3] = from;
			}
		}

		
		// Values 1 to 99 are unvisited. This start's fluid (50 plus its type) gets 100 added, so
		// 53 becomes 153. Any other value in that range is raised and negated, so 52 becomes -152
		// and 1 becomes -101, and closed is cleared.
		if (tombFluid [a1] [a2] [a3] < 100 && tombFluid [a1] [a2] [a3] > 0) {
			if (tombFluid [a1] [a2] [a3] - 50 == startPipesType [sys]) {
				if(levelMatrix [a1] [a2 / 3] [a3 / 3] % 100 == 6){
					reachEnd = true;
					// At an end piece, endPipes must equal the start's fluid type. That type is
					// read from the start's centre sub-cell, already raised to 150 plus the type
					// on the first step (153 - 150 = 3). A mismatch clears closed and sets
					// wrongIn.
					if(endPipes [a1] [a2 / 3] [a3 / 3] != (tombFluid[(int)startPipes [sys].z] [(int)startPipes [sys].y * 3 + 1] [(int)startPipes [sys].x * 3 + 1])-150){
						closed = false;
						wrongIn[sys] = 1;
					}
					// The end piece's own fluid (level / 100) must also equal the fluid arriving.
					if((levelMatrix [a1] [a2 / 3] [a3 / 3]-levelMatrix [a1] [a2 / 3] [a3 / 3]%100)/100 != tombFluid [a1] [a2] [a3]-50){
						closed = false;
						wrongIn[sys] = 1;
					}
				}
				tombFluid [a1] [a2] [a3] += 100;
			} else if(tombFluid [a1] [a2] [a3] > 0){
				tombFluid [a1] [a2] [a3] += 100;
				tombFluid [a1] [a2] [a3] *= -1;
				closed = false; 

			}else{
				closed = false;
			}
			
		}
		// The same marking on the small copy while small is still true. It sets reachEnd but makes
		// no end-piece checks.
		if (small) {
			if (tombFluidSmall [a1] [a2] [a3] < 100 && tombFluidSmall [a1] [a2] [a3] > 0) {
				if (tombFluidSmall [a1] [a2] [a3] - 50 == startPipesType [sys]) {
					tombFluidSmall [a1] [a2] [a3] += 100;
					if(levelMatrix [a1] [a2 / 3] [a3 / 3] % 100 == 6){
						reachEnd = true;
					}
				} else if(tombFluidSmall [a1] [a2] [a3] > 0){
					tombFluidSmall [a1] [a2] [a3] += 100;
					tombFluidSmall [a1] [a2] [a3] *= -1;
					closed = false;
				}else{
					closed = false;
				}
			}
		}
		// closed is cleared while a neighbouring cell on this layer is still flowing (frame 100 or
		// more) and was entered from this cell. That is: the cell below entered through its top
		// (0), the cell above through its bottom (2), the cell right through its left (1), or the
		// cell left through its right (3). On layer 0 the vertical tests are skipped when layer 1
		// holds a type-1 piece at this cell.
		if ((a2 / 3 < Game2Script.world_height - 1 && frameMatrix [a1] [a2 / 3 + 1] [a3 / 3] >= 100 && flowInMatrix[a1][a2 / 3 + 1][a3 / 3] == 0 && (levelMatrix [1] [a2 / 3] [a3 / 3] % 100 != 1 || (levelMatrix [1] [a2 / 3] [a3 / 3] % 100 == 1 && a1==1))) || 
		    (a2 / 3 > 0		   && frameMatrix [a1] [a2 / 3 - 1] [a3 / 3] >= 100 && flowInMatrix[a1][a2 / 3 - 1][a3 / 3] == 2 && (levelMatrix [1] [a2 / 3] [a3 / 3] % 100 != 1 || (levelMatrix [1] [a2 / 3] [a3 / 3] % 100 == 1 && a1==1))) || 
		    (a3 / 3 < Game2Script.world_width-1   && frameMatrix [a1] [a2 / 3] [a3 / 3 + 1] >= 100 && flowInMatrix[a1][a2 / 3][a3 / 3 + 1] == 1 || 
		     a3 / 3 > 0 		  && frameMatrix [a1] [a2 / 3] [a3 / 3 - 1] >= 100 && flowInMatrix[a1][a2 / 3][a3 / 3 - 1] == 3)
		   ) {
			closed = false;

		}
		// A cell still flowing ends the walk here and clears closed. When the walk entered through
		// the side recorded in flowInMatrix on either layer, the cell's five cross sub-cells are
		// marked visited, and those whose fluid differs from the start's are negated. With a
		// type-3 start, 153 % 50 is 3 and stays positive, while 152 % 50 is 2, so it becomes -152.
		if (frameMatrix [a1] [a2 / 3] [a3 / 3] >= 100) {
				closed = false;
			if (from == flowInMatrix [a1] [a2 / 3] [a3 / 3] || from == flowInMatrix [a1 == 0 ? 1 : 0] [a2 / 3] [a3 / 3]) {
				int ii = a2 / 3 * 3;
				int jj = a3 / 3 * 3;
			
				if (tombFluid [a1] [ii] [jj + 1] > 0 && tombFluid [a1] [ii] [jj + 1] < 100) {
					tombFluid [a1] [ii] [jj + 1] += 100;
				}
				if (tombFluid [a1] [ii] [jj + 1] > 0 && tombFluid [a1] [ii] [jj + 1] % 50 != startPipesType [sys]) {
					tombFluid [a1] [ii] [jj + 1] *= -1;
				}
				if (tombFluid [a1] [ii + 1] [jj + 1] > 0 && tombFluid [a1] [ii + 1] [jj + 1] < 100) {
					tombFluid [a1] [ii + 1] [jj + 1] += 100;
				}
				if (tombFluid [a1] [ii + 1] [jj + 1] > 0 && tombFluid [a1] [ii + 1] [jj + 1] % 50 != startPipesType [sys]) {
					tombFluid [a1] [ii + 1] [jj + 1] *= -1;
				}
				if (tombFluid [a1] [ii + 2] [jj + 1] > 0 && tombFluid [a1] [ii + 2] [jj + 1] < 100) {
					tombFluid [a1] [ii + 2] [jj + 1] += 100;
				}
				if (tombFluid [a1] [ii + 2] [jj + 1] > 0 && tombFluid [a1] [ii + 2] [jj + 1] % 50 != startPipesType [sys]) {
					tombFluid [a1] [ii + 2] [jj + 1] *= -1;
				}

				if (tombFluid [a1] [ii + 1] [jj] > 0 && tombFluid [a1] [ii + 1] [jj] < 100) {
					tombFluid [a1] [ii + 1] [jj] += 100;
				}
				if (tombFluid [a1] [ii + 1] [jj] > 0 && tombFluid [a1] [ii + 1] [jj] % 50 != startPipesType [sys]) {
					tombFluid [a1] [ii + 1] [jj] *= -1;
				}
				if (tombFluid [a1] [ii + 1] [jj + 2] > 0 && tombFluid [a1] [ii + 1] [jj + 2] < 100) {
					tombFluid [a1] [ii + 1] [jj + 2] += 100;
				}
				if (tombFluid [a1] [ii + 1] [jj + 2] > 0 && tombFluid [a1] [ii + 1] [jj + 2] % 50 != startPipesType [sys]) {
					tombFluid [a1] [ii + 1] [jj + 2] *= -1;
				}
			}
				// The same cross marking on the small copy while small is true.
				if (small) {
					
					if (from == flowInMatrix [a1] [a2 / 3] [a3 / 3] || from == flowInMatrix [a1 == 0 ? 1 : 0] [a2 / 3] [a3 / 3]) {
							int ii = a2 / 3 * 3;
							int jj = a3 / 3 * 3;
							
							if (tombFluidSmall [a1] [ii] [jj + 1] > 0 && tombFluidSmall [a1] [ii] [jj + 1] < 100) {
								tombFluidSmall [a1] [ii] [jj + 1] += 100;
							}
							if (tombFluidSmall [a1] [ii] [jj + 1] > 0 && tombFluidSmall [a1] [ii] [jj + 1] % 50 != startPipesType [sys]) {
								tombFluidSmall [a1] [ii] [jj + 1] *= -1;
							}
							if (tombFluidSmall [a1] [ii + 1] [jj + 1] > 0 && tombFluidSmall [a1] [ii + 1] [jj + 1] < 100) {
								tombFluidSmall [a1] [ii + 1] [jj + 1] += 100;
							}
							if (tombFluidSmall [a1] [ii + 1] [jj + 1] > 0 && tombFluidSmall [a1] [ii + 1] [jj + 1] % 50 != startPipesType [sys]) {
								tombFluidSmall [a1] [ii + 1] [jj + 1] *= -1;
							}
							if (tombFluidSmall [a1] [ii + 2] [jj + 1] > 0 && tombFluidSmall [a1] [ii + 2] [jj + 1] < 100) {
								tombFluidSmall [a1] [ii + 2] [jj + 1] += 100;
							}
							if (tombFluidSmall [a1] [ii + 2] [jj + 1] > 0 && tombFluidSmall [a1] [ii + 2] [jj + 1] % 50 != startPipesType [sys]) {
								tombFluidSmall [a1] [ii + 2] [jj + 1] *= -1;
							}
							
							if (tombFluidSmall [a1] [ii + 1] [jj] > 0 && tombFluidSmall [a1] [ii + 1] [jj] < 100) {
								tombFluidSmall [a1] [ii + 1] [jj] += 100;
							}
							if (tombFluidSmall [a1] [ii + 1] [jj] > 0 && tombFluidSmall [a1] [ii + 1] [jj] % 50 != startPipesType [sys]) {
								tombFluidSmall [a1] [ii + 1] [jj] *= -1;
							}
							if (tombFluidSmall [a1] [ii + 1] [jj + 2] > 0 && tombFluidSmall [a1] [ii + 1] [jj + 2] < 100) {
								tombFluidSmall [a1] [ii + 1] [jj + 2] += 100;
							}
							if (tombFluidSmall [a1] [ii + 1] [jj + 2] > 0 && tombFluidSmall [a1] [ii + 1] [jj + 2] % 50 != startPipesType [sys]) {
								tombFluidSmall [a1] [ii + 1] [jj + 2] *= -1;
							}
				}
			}
		} else if (MyAbs (tombFluid [a1] [a2] [a3]) > 100f) {
			//right
			if (a3 + 1 < Game2Script.world_width*3) {
				// Only a visited sub-cell (magnitude over 100) spreads, one sub-cell per step. A
				// neighbour from 51 to 99 is unvisited fluid. Rightward, fluid of the start's type
				// is followed with small kept, recording a match when the neighbour's cell has
				// another owner. Foreign fluid sets collDet, clears closed, adds this cell to
				// flowers and continues with small false. Once small is false, any fluid is
				// followed.
				if (tombFluid [a1] [a2] [a3 + 1] < 100 && tombFluid [a1] [a2] [a3 + 1] > 50) {
					if (small && tombFluid [a1] [a2] [a3 + 1] % 50 == startPipesType [sys]) {
						if(systemMatrix [a1] [a2 / 3] [(a3 + 1) / 3] >= 0 && systemMatrix [a1] [a2 / 3] [a3 / 3] != systemMatrix [a1] [a2 / 3] [(a3 + 1) / 3]){
							matches [sys].Add (systemMatrix [a1] [a2 / 3] [(a3 + 1) / 3]);
							matches [systemMatrix [a1] [a2 / 3] [(a3 + 1) / 3]].Add (sys);
						}
						RunFrom (a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
					} else if (small && tombFluid [a1] [a2] [a3 + 1] % 50 != startPipesType [sys]) {
						collDet[sys] = 1;
						closed  = false;
						flowers[sys].Add(new Vector3(a3/3,a2/3,a1));
						RunFrom (a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, false);
					} else if(!small) {
						RunFrom (a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
					}
				} else if (tombFluid [a1] [a2] [a3 + 1] == 1 && frameMatrix [a1] [a2 / 3] [a3 / 3 + 1] == -1) {
					// A 1 next door is an open but unfilled sub-cell. With the neighbour's frame
					// at -1, this cell is listed as a leak.
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
				} else if (tombFluid [a1] [a2] [a3 + 1] == -4 && tombFluid [(a1 == 0 ? 1 : 0)] [a2] [a3 + 1] < 100 && tombFluid [(a1 == 0 ? 1 : 0)] [a2] [a3 + 1] > 50) {
					// -4 is the marker MaskOne leaves when this cell opens right and the neighbour
					// on this layer wrote nothing there. If the other layer's sub-cell holds
					// fluid, the walk crosses layers, and this cell is still listed as a leak.
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
					RunFrom ((a1 == 0 ? 1 : 0), a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
				} else if (tombFluid [a1] [a2] [a3 + 1] == -4 && tombFluid [(a1 == 0 ? 1 : 0)] [a2] [a3 + 1] == 1 && frameMatrix [(a1 == 0 ? 1 : 0)] [a2 / 3] [a3 / 3 + 1] == -1) {
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
				} else if (tombFluid [a1] [a2] [a3 + 1] == -4 && tombFluid [(a1 == 0 ? 1 : 0)] [a2] [a3 + 1] < 100) {
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
				} else if (levelMatrix [a1] [a2 / 3] [(a3 + 1) / 3] == 0 && tombFluid [a1] [a2] [a3 + 1] == -4) {
					// Reached only when the other layer's sub-cell is 100 or more. An empty
					// neighbour cell behind the marker sets wrongIn.
					wrongIn [sys] = 1;
				}
			}
			//left
			if (a3 - 1 >= 0) {
				// Leftward steps mirror the rightward ones with marker -2 and entry side 3. Here
				// foreign fluid does not set collDet, and a step off the left edge sets wrongIn.
				if (tombFluid [a1] [a2] [a3 - 1] < 100 && tombFluid [a1] [a2] [a3 - 1] > 50) {
					if (small && tombFluid [a1] [a2] [a3 - 1] % 50 == startPipesType [sys]) {
						if(systemMatrix [a1] [a2 / 3] [(a3 - 1) / 3] >= 0 && systemMatrix [a1] [a2 / 3] [a3 / 3] != systemMatrix [a1] [a2 / 3] [(a3 - 1) / 3]){
							matches [sys].Add (systemMatrix [a1] [a2 / 3] [(a3 - 1) / 3]);
							matches [systemMatrix [a1] [a2 / 3] [(a3 - 1) / 3]].Add (sys);
						}
						RunFrom (a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
					} else if (small && tombFluid [a1] [a2] [a3 - 1] % 50 != startPipesType [sys]) {
						closed  = false;
						flowers[sys].Add(new Vector3(a3/3,a2/3,a1));
						RunFrom (a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, false);
					} else if(!small) {
						RunFrom (a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
					}
				} else if (tombFluid [a1] [a2] [a3 - 1] == 1 && frameMatrix [a1] [a2 / 3] [a3 / 3 - 1] == -1) {
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
				} else if (tombFluid [a1] [a2] [a3 - 1] == -2 && tombFluid [(a1 == 0 ? 1 : 0)] [a2] [a3 - 1] < 100 && tombFluid [(a1 == 0 ? 1 : 0)] [a2] [a3 - 1] > 50) {
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
					RunFrom ((a1 == 0 ? 1 : 0), a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
				} else if (tombFluid [a1] [a2] [a3 - 1] == -2 && tombFluid [(a1 == 0 ? 1 : 0)] [a2] [a3 - 1] == 1 && frameMatrix [(a1 == 0 ? 1 : 0)] [a2 / 3] [a3 / 3 - 1] == -1) {
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
				} else if (tombFluid [a1] [a2] [a3 - 1] == -2 && tombFluid [(a1 == 0 ? 1 : 0)] [a2] [a3 - 1] < 100) {
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
					
					
					
				} else if (levelMatrix [a1] [a2 / 3] [(a3 - 1) / 3] == 0 && tombFluid [a1] [a2] [a3 - 1] == -2) {
					wrongIn [sys] = 1;
			}
			
			} else {
				wrongIn[sys] = 1;

			}
			//down
			if ((levelMatrix [1] [a2 / 3] [a3 / 3] == 0 || a1 != 0) && a2 + 1 < Game2Script.world_height * 3) {
				// Vertical steps run only on layer 1 or where layer 1 is empty at this cell.
				// Downward, fluid of the start's type is followed whether or not small is set, but
				// foreign fluid is entered only while small is true, and entering it clears small.
				// A step off the bottom edge sets wrongIn.
				if (tombFluid [a1] [a2 + 1] [a3] < 100 && tombFluid [a1] [a2 + 1] [a3] > 50) {
					if (small && tombFluid [a1] [a2 + 1] [a3] % 50 == startPipesType [sys]) {
						if(systemMatrix [a1] [(a2 + 1) / 3] [a3 / 3] >= 0 && systemMatrix [a1] [(a2 + 1) / 3] [a3 / 3] >= 0 && systemMatrix [a1] [a2 / 3] [a3 / 3] != systemMatrix [a1] [(a2 + 1) / 3] [a3 / 3]){
							matches [sys].Add (systemMatrix [a1] [(a2 + 1) / 3] [a3 / 3]);
							matches [systemMatrix [a1] [(a2 + 1) / 3] [a3 / 3]].Add (sys);
						}
						// Entry side 0: the sub-cell below is entered through its top.
						RunFrom (a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
					} else if (!small && tombFluid [a1] [a2 + 1] [a3] % 50 == startPipesType [sys]) {
						RunFrom (a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
					} else if (small && tombFluid [a1] [a2 + 1] [a3] % 50 != startPipesType [sys]) {
						closed  = false;
						flowers[sys].Add(new Vector3(a3/3,a2/3,a1));
						RunFrom (a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, false);
					}
				} else if (tombFluid [a1] [a2 + 1] [a3] == 1 && frameMatrix [a1] [a2 / 3 + 1] [a3 / 3] == -1) {
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
				} else if (tombFluid [a1] [a2 + 1] [a3] == -3 && tombFluid [(a1 == 0 ? 1 : 0)] [a2 + 1] [a3] < 100 && tombFluid [(a1 == 0 ? 1 : 0)] [a2 + 1] [a3] > 50) {
					// Marker -3 lets the walk drop onto the other layer's sub-cell under the same
					// fluid rules.
					if (small && tombFluid [(a1 == 0 ? 1 : 0)] [a2 + 1] [a3] % 50 == startPipesType [sys]) {
						if(systemMatrix [(a1 == 0 ? 1 : 0)] [(a2 + 1) / 3] [a3 / 3] >= 0 && systemMatrix [a1] [a2 / 3] [a3 / 3] != systemMatrix [(a1 == 0 ? 1 : 0)] [(a2 + 1) / 3] [a3 / 3]){
							matches [sys].Add (systemMatrix [(a1 == 0 ? 1 : 0)] [(a2 + 1) / 3] [a3 / 3]);
							matches [systemMatrix [(a1 == 0 ? 1 : 0)] [(a2 + 1) / 3] [a3 / 3]].Add (sys);
						}
						RunFrom ((a1 == 0 ? 1 : 0), a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
					} else if (small && tombFluid [(a1 == 0 ? 1 : 0)] [a2 + 1] [a3] % 50 != startPipesType [sys]) {
						collDet[sys] = 1;
						closed  = false;
						flowers[sys].Add(new Vector3(a3/3,a2/3,a1));
						RunFrom ((a1 == 0 ? 1 : 0), a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, false);
					}
				} else if (tombFluid [a1] [a2 + 1] [a3] == -3 && tombFluid [(a1 == 0 ? 1 : 0)] [a2 + 1] [a3] == 1 && frameMatrix [(a1 == 0 ? 1 : 0)] [a2 / 3 + 1] [a3 / 3] == -1) {
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
				} else if (tombFluid [a1] [a2 + 1] [a3] == -3 && tombFluid [(a1 == 0 ? 1 : 0)] [a2 + 1] [a3] < 100) {
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
				} else if (levelMatrix [a1] [(a2 + 1) / 3] [a3 / 3] == 0 && tombFluid [a1] [a2 + 1] [a3] == -3 && levelMatrix [(a1 == 0 ? 1 : 0)] [(a2 + 1) / 3] [a3 / 3] == 0 && tombFluid [a1] [a2 + 1] [a3] == -3) {
					// Reached only when no earlier branch applied. A -3 marker pointing into a
					// cell empty on both layers sets wrongIn.
					wrongIn [sys] = 1;
				}
			} else if (a2 + 1 >= Game2Script.world_height * 3) {
				wrongIn [sys] = 1;
			}
			//up
			if ((levelMatrix [1] [a2 / 3] [a3 / 3] == 0 || a1 != 0) && a2 - 1 >= 0) {
				// Upward steps mirror the downward ones with marker -1 and entry side 2. A step
				// off the top edge sets wrongIn.
				if (tombFluid [a1] [a2 - 1] [a3] < 100 && tombFluid [a1] [a2 - 1] [a3] > 50) {
					if (small && tombFluid [a1] [a2 - 1] [a3] % 50 == startPipesType [sys]) {
						if(systemMatrix [a1] [(a2 - 1) / 3] [a3 / 3] >= 0 && systemMatrix [a1] [a2 / 3] [a3 / 3] != systemMatrix [a1] [(a2 - 1) / 3] [a3 / 3]){
							matches [sys].Add (systemMatrix [a1] [(a2 - 1) / 3] [a3 / 3]);
							matches [systemMatrix [a1] [(a2 - 1) / 3] [a3 / 3]].Add (sys);
						}
						RunFrom (a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
					} else if (!small && tombFluid [a1] [a2 - 1] [a3] % 50 == startPipesType [sys]) {
						RunFrom (a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
					} else if (small && tombFluid [a1] [a2 - 1] [a3] % 50 != startPipesType [sys]) {
						flowers[sys].Add(new Vector3(a3/3,a2/3,a1));
						closed  = false;
						RunFrom (a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, false);
					}
				} else if (tombFluid [a1] [a2 - 1] [a3] == 1 && frameMatrix [a1] [a2 / 3 - 1] [a3 / 3] == -1) {
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
				} else if (tombFluid [(a1 == 0 ? 1 : 0)] [a2 - 1] [a3] == 1 && frameMatrix [(a1 == 0 ? 1 : 0)] [a2 / 3 - 1] [a3 / 3] == -1 && tombFluid [a1] [a2 - 1] [a3] == -1) {
					// Behind a -1 marker, an open but unfilled sub-cell on the other layer whose
					// cell was never filled makes this cell a leak.
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
				} else if (tombFluid [a1] [a2 - 1] [a3] == -1 && tombFluid [(a1 == 0 ? 1 : 0)] [a2 - 1] [a3] < 100 && tombFluid [(a1 == 0 ? 1 : 0)] [a2 - 1] [a3] > 50) {
					// Behind a -1 marker the walk climbs onto the other layer's fluid, recording a
					// match for same-type fluid of another owner.
					if (small && tombFluid [(a1 == 0 ? 1 : 0)] [a2 - 1] [a3] % 50 == startPipesType [sys]) {
						if(systemMatrix [(a1 == 0 ? 1 : 0)] [(a2 - 1) / 3] [a3 / 3] >= 0 && systemMatrix [(a1 == 0 ? 1 : 0)] [(a2 - 1) / 3] [a3 / 3] >= 0 && systemMatrix [a1] [a2 / 3] [a3 / 3] != systemMatrix [(a1 == 0 ? 1 : 0)] [(a2 - 1) / 3] [a3 / 3]){
							matches [sys].Add (systemMatrix [(a1 == 0 ? 1 : 0)] [(a2 - 1) / 3] [a3 / 3]);
							matches [systemMatrix [(a1 == 0 ? 1 : 0)] [(a2 - 1) / 3] [a3 / 3]].Add (sys);
						}
						RunFrom ((a1 == 0 ? 1 : 0), a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
					} else if (small && tombFluid [(a1 == 0 ? 1 : 0)] [a2 - 1] [a3] % 50 != startPipesType [sys]) {
						flowers[sys].Add(new Vector3(a3/3,a2/3,a1));
						closed  = false;
						RunFrom ((a1 == 0 ? 1 : 0), a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, false);
					}
				} else if (tombFluid [a1] [a2 - 1] [a3] == -1 && tombFluid [(a1 == 0 ? 1 : 0)] [a2 - 1] [a3] == 1 && frameMatrix [(a1 == 0 ? 1 : 0)] [a2 / 3 - 1] [a3 / 3] == -1) {
					closed = false;
					leak [sys].Add (new Vector3(a3 / 3,a2 / 3,a1));
				} else if (tombFluid [a1] [a2 - 1] [a3] == -1 && tombFluid [(a1 == 0 ? 1 : 0)] [a2 - 1] [a3] < 100) {
					closed = false; 
					leak [sys].Add (new Vector3 (a3 / 3, a2 / 3, a1));
				} else if (levelMatrix [a1] [(a2 - 1) / 3] [a3 / 3] == 0 && tombFluid [a1] [a2 - 1] [a3] == -1 && levelMatrix [(a1 == 0 ? 1 : 0)] [(a2 - 1) / 3] [a3 / 3] == 0 && tombFluid [(a1 == 0 ? 1 : 0)] [a2 - 1] [a3] == -1) {
					// A -1 marker on both layers pointing into a cell empty on both layers sets
					// wrongIn.
					wrongIn [sys] = 1;
				}
			} else if (a2 - 1 < 0) {
				wrongIn [sys] = 1;
			}
		}
	}
}
