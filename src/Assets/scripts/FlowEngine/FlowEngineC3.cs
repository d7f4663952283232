/*
 * Simulates fluid flowing through a two-layer pipe grid in which each cell is expanded into a 3x3
 * sub-grid; a cell's centre and the midpoints of its four edges hold fluid codes, and directions
 * are coded 0 up, 1 left, 2 down, 3 right. Start_Init0 allocates the arrays, and Start_Init, which
 * reads levelMatrix and rotationMatrix, finds source cells on layer 0, registers the start cell
 * next to each one and builds a pair of sub-grid copies per start. MaskAll and MaskOne paint each
 * pipe's openings into fluidMatrix and into every copy. RunGameEngine then runs RunFrom once per
 * start; RunFrom recursively walks matching fluid codes, spills into empty neighbouring pipes,
 * spawns collision objects where two fluid types meet and clears a shared flag on any leak or
 * mismatch. A system is marked closed only when its walk reached an end pipe and nothing cleared
 * that flag.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Works on matrices inherited from FlowEngine. Index [0]/[1] is the layer, the next two indices
/// are row and column, and sub-grid arrays use 3*row+k and 3*col+k.
/// </summary>
public class FlowEngineC3 : FlowEngine
{
	/// <summary>
	/// Static, so it is shared by every instance. RunGameEngine sets it to true before each walk
	/// and RunFrom sets it to false on any leak, spill or type mismatch.
	/// </summary>
	private static bool closed = false;

	/// <summary>
	/// Static like closed. RunGameEngine resets it to false and RunFrom sets it once the walk
	/// visits a cell of pipe type 6.
	/// </summary>
	private static bool reachEnd = false;

	/// <summary>
	/// Holds Vector3(column, row, system index) for start cells that another system's walk passed
	/// through during the current RunGameEngine call. A later start at that cell then reuses that
	/// system's result instead of walking again.
	/// </summary>
	private ArrayList skipSyss = new ArrayList();

	/// <summary>
	/// Returns the magnitude of f. RunFrom uses it to treat visited sub-cells (above +100) and
	/// visited mismatched ones (below -100) alike.
	/// </summary>
	private float MyAbs(float f)
	{
		if (f < 0f)
		{
			return -f;
		}
		return f;
	}

	/// <summary>
	/// Allocates every per-cell matrix at world_height x world_width and every sub-grid matrix at
	/// three times that size for both layers, then sets the "nothing here" value -1 in the frame,
	/// flowIn and rotation matrices. It has to run before Start_Init and before anything writes
	/// into the matrices, because it replaces them all.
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
		pipeMatrix[0] = new GameObject[Game2Script.world_height][];
		pipeMatrix[1] = new GameObject[Game2Script.world_height][];
		coll2Matrix[0] = new int[Game2Script.world_height][];
		coll2Matrix[1] = new int[Game2Script.world_height][];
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
		// A rectangular [layer, row, column] array, unlike the jagged ones. setRotation writes it
		// when def is true.
		rotationDefMatrix = new int[2, Game2Script.world_height, Game2Script.world_width];
		fluidMatrix = new int[2][][];
		outlineMatrix = new int[2][][];
		coll1Matrix = new int[2][][];
		// Sub-grid arrays are three times larger in each dimension. For example, a 10x14 board
		// gives 30x42 sub-cells per layer.
		fluidMatrix[0] = new int[3 * Game2Script.world_height][];
		fluidMatrix[1] = new int[3 * Game2Script.world_height][];
		outlineMatrix[0] = new int[3 * Game2Script.world_height][];
		outlineMatrix[1] = new int[3 * Game2Script.world_height][];
		coll1Matrix[0] = new int[3 * Game2Script.world_height][];
		coll1Matrix[1] = new int[3 * Game2Script.world_height][];
		for (int j = 0; j < 3 * Game2Script.world_height; j++)
		{
			fluidMatrix[0][j] = new int[3 * Game2Script.world_width];
			fluidMatrix[1][j] = new int[3 * Game2Script.world_width];
			outlineMatrix[0][j] = new int[3 * Game2Script.world_width];
			outlineMatrix[1][j] = new int[3 * Game2Script.world_width];
			coll1Matrix[0][j] = new int[3 * Game2Script.world_width];
			coll1Matrix[1][j] = new int[3 * Game2Script.world_width];
		}
		// Only the per-cell matrices need -1 here. outlineMatrix is written over its first
		// world_height x world_width entries with 0, which new int arrays already hold.
		for (int k = 0; k < Game2Script.world_height; k++)
		{
			for (int l = 0; l < Game2Script.world_width; l++)
			{
				pipeMatrix[0][k][l] = null;
				pipeMatrix[1][k][l] = null;
				frameMatrix[0][k][l] = -1;
				frameMatrix[1][k][l] = -1;
				flowInMatrix[0][k][l] = -1;
				flowInMatrix[1][k][l] = -1;
				rotationMatrix[0][k][l] = -1;
				rotationMatrix[1][k][l] = -1;
				outlineMatrix[0][k][l] = 0;
				outlineMatrix[1][k][l] = 0;
			}
		}
	}

	/// <summary>
	/// Scans layer 0 for source cells and places one start cell next to each, on the side its
	/// rotation selects. It then sizes the per-start arrays from the count found, gives each start
	/// its own systems and smallSystems sub-grids, and finally paints all masks.
	/// </summary>
	public void Start_Init()
	{
		ArrayList startTypes = new ArrayList();
		for (int i = 0; i < Game2Script.world_height; i++)
		{
			for (int j = 0; j < Game2Script.world_width; j++)
			{
				// A source is a level value that is a whole multiple of 100 between 100 and 900,
				// so its low two digits (the pipe type) are 0 and its hundreds digit is the fluid
				// type. For example, 300 gives type 3.
				if (levelMatrix[0][i][j] % 100 == 0 && levelMatrix[0][i][j] > 0 && levelMatrix[0][i][j] < 1000)
				{
					// The neighbour is read and written with no bounds check, so the level layout
					// has to keep a source away from the board edge its rotation points at.
					if (rotationMatrix[0][i][j] == 0)
					{
						// frame 1 marks the start cell as filled, and copying the source's level
						// value gives it the same fluid type.
						frameMatrix[0][i - 1][j] = 1;
						levelMatrix[0][i - 1][j] = levelMatrix[0][i][j];
						startPipesH.Add(new Vector3(j, i - 1, 0f));
						startTypes.Add(levelMatrix[0][i - 1][j] / 100);
					}
					else if (rotationMatrix[0][i][j] == 3)
					{
						frameMatrix[0][i][j - 1] = 1;
						levelMatrix[0][i][j - 1] = levelMatrix[0][i][j];
						startPipesH.Add(new Vector3(j - 1, i, 0f));
						startTypes.Add(levelMatrix[0][i][j - 1] / 100);
					}
					else if (rotationMatrix[0][i][j] == 2)
					{
						frameMatrix[0][i + 1][j] = 1;
						levelMatrix[0][i + 1][j] = levelMatrix[0][i][j];
						startPipesH.Add(new Vector3(j, i + 1, 0f));
						startTypes.Add(levelMatrix[0][i + 1][j] / 100);
					}
					else if (rotationMatrix[0][i][j] == 1 && (j == 0 || levelMatrix[0][i][j] != levelMatrix[0][i][j - 1]))
					{
						// The rotation-1 case is taken only when j is 0 or the left neighbour
						// holds a different value. The copy below writes the source value into j+1
						// before the scan reaches that cell, and this test keeps such a copy from
						// being taken as a second source.
						frameMatrix[0][i][j + 1] = 1;
						levelMatrix[0][i][j + 1] = levelMatrix[0][i][j];
						startPipesH.Add(new Vector3(j + 1, i, 0f));
						startTypes.Add(levelMatrix[0][i][j + 1] / 100);
					}
				}
			}
		}
		// Every per-start array is sized to the number of starts found. With no sources the count
		// is 0, and all later per-system loops do nothing.
		startCount = startPipesH.Count;
		startPipes = new Vector3[startPipesH.Count];
		vz = new int[startPipesH.Count];
		vy = new int[startPipesH.Count];
		vx = new int[startPipesH.Count];
		startPipesType = new int[startPipesH.Count];
		closedSystem = new bool[startPipesH.Count];
		// systems[s] and smallSystems[s] are two-layer sub-grids for start s. MaskAll and MaskOne
		// keep them equal to fluidMatrix, and RunFrom marks visits in them.
		systems = new int[startCount][][][];
		smallSystems = new int[startCount][][][];
		int index = 0;
		foreach (Vector3 startPipe in startPipesH)
		{
			// startPipesH holds Vector3 values, so the components are truncated back to integers.
			// z is always 0 here because Start_Init only adds positions on layer 0.
			startPipes[index] = new Vector3((int)startPipe.x, (int)startPipe.y, (int)startPipe.z);
			vz[index] = (int)startPipe.z;
			vy[index] = (int)startPipe.y;
			vx[index] = (int)startPipe.x;
			systems[index] = new int[2][][];
			systems[index][0] = new int[3 * Game2Script.world_height][];
			systems[index][1] = new int[3 * Game2Script.world_height][];
			for (int i = 0; i < 3 * Game2Script.world_height; i++)
			{
				systems[index][0][i] = new int[3 * Game2Script.world_width];
				systems[index][1][i] = new int[3 * Game2Script.world_width];
			}
			smallSystems[index] = new int[2][][];
			smallSystems[index][0] = new int[3 * Game2Script.world_height][];
			smallSystems[index][1] = new int[3 * Game2Script.world_height][];
			for (int j = 0; j < 3 * Game2Script.world_height; j++)
			{
				smallSystems[index][0][j] = new int[3 * Game2Script.world_width];
				smallSystems[index][1][j] = new int[3 * Game2Script.world_width];
			}
			closedSystem[index] = false;
			index++;
		}
		// startTypes was filled in the same order as startPipesH, so index s lines up with
		// startPipes[s].
		index = 0;
		foreach (int startType in startTypes)
		{
			startPipesType[index] = startType;
			Debug.Log("start: " + startPipesType[index]);
			index++;
		}
		// Masks are painted only after the start arrays exist, because MaskAll and MaskOne write
		// into systems and smallSystems for every start.
		MaskAll(go: true);
		Debug.Log("MASKALL FIRST");
	}

	/// <summary>
	/// First repaints every placed piece listed in posZ/posY/posX through MaskOne. It then paints
	/// each start cell's centre and the edge facing its source with that source's fluid code, and
	/// copies those two sub-cells into every system's grids.
	/// </summary>
	public void MaskAll(bool go)
	{
		// Placed pieces are painted first, so the start-cell writes below cannot be overwritten by
		// MaskOne within this call.
		for (int i = 0; i < posCount; i++)
		{
			MaskOne(posZ[i], posY[i], posX[i]);
		}
		for (int i = 0; i < startCount; i++)
		{
			Vector3 start = new Vector3((int)startPipes[i].x, (int)startPipes[i].y, (int)startPipes[i].z);
			// The start cell's rotation selects the neighbour the fluid is read from: 0 the cell
			// below, 1 the cell to the left, 2 the cell above, 3 the cell to the right. This
			// mirrors how Start_Init placed the start relative to its source.
			switch (getRotation((int)start.z, (int)start.y, (int)start.x))
			{
			case 0:
				// Fluid code is 50 plus the neighbour's hundreds digit. For example, a source
				// level of 300 gives (300 - 0) / 100 = 3, so 53 goes into the centre and the
				// bottom edge.
				fluidMatrix[(int)start.z][3 * (int)start.y + 2][3 * (int)start.x + 1] = 50 + (levelMatrix[(int)start.z][(int)start.y + 1][(int)start.x] - levelMatrix[(int)start.z][(int)start.y + 1][(int)start.x] % 100) / 100;
				fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = 50 + (levelMatrix[(int)start.z][(int)start.y + 1][(int)start.x] - levelMatrix[(int)start.z][(int)start.y + 1][(int)start.x] % 100) / 100;
				break;
			case 1:
				fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x] = 50 + (levelMatrix[(int)start.z][(int)start.y][(int)start.x - 1] - levelMatrix[(int)start.z][(int)start.y][(int)start.x - 1] % 100) / 100;
				fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = 50 + (levelMatrix[(int)start.z][(int)start.y][(int)start.x - 1] - levelMatrix[(int)start.z][(int)start.y][(int)start.x - 1] % 100) / 100;
				break;
			case 2:
				fluidMatrix[(int)start.z][3 * (int)start.y][3 * (int)start.x + 1] = 50 + (levelMatrix[(int)start.z][(int)start.y - 1][(int)start.x] - levelMatrix[(int)start.z][(int)start.y - 1][(int)start.x] % 100) / 100;
				fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = 50 + (levelMatrix[(int)start.z][(int)start.y - 1][(int)start.x] - levelMatrix[(int)start.z][(int)start.y - 1][(int)start.x] % 100) / 100;
				break;
			case 3:
				fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = 50 + (levelMatrix[(int)start.z][(int)start.y][(int)start.x + 1] - levelMatrix[(int)start.z][(int)start.y][(int)start.x + 1] % 100) / 100;
				fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 2] = 50 + (levelMatrix[(int)start.z][(int)start.y][(int)start.x + 1] - levelMatrix[(int)start.z][(int)start.y][(int)start.x + 1] % 100) / 100;
				break;
			}
			// The loop reads rotationMatrix directly rather than calling getRotation. Every
			// system, including other starts' systems, receives this start's painted sub-cells, so
			// all copies agree before RunFrom marks them.
			for (int j = 0; j < startCount; j++)
			{
				switch (rotationMatrix[(int)start.z][(int)start.y][(int)start.x])
				{
				case 0:
					systems[j][(int)start.z][3 * (int)start.y + 2][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y + 2][3 * (int)start.x + 1];
					systems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1];
					smallSystems[j][(int)start.z][3 * (int)start.y + 2][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y + 2][3 * (int)start.x + 1];
					smallSystems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1];
					break;
				case 1:
					systems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x];
					systems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1];
					smallSystems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x];
					smallSystems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1];
					break;
				case 2:
					systems[j][(int)start.z][3 * (int)start.y][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y][3 * (int)start.x + 1];
					systems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1];
					smallSystems[j][(int)start.z][3 * (int)start.y][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y][3 * (int)start.x + 1];
					smallSystems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1];
					break;
				case 3:
					systems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1];
					systems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 2] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 2];
					smallSystems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 1];
					smallSystems[j][(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 2] = fluidMatrix[(int)start.z][3 * (int)start.y + 1][3 * (int)start.x + 2];
					break;
				}
			}
		}
	}

	/// <summary>
	/// Clears all nine sub-cells of cell (a2, a3) on layer a1 in fluidMatrix and in every system's
	/// grids.
	/// </summary>
	public void nullmask(int a1, int a2, int a3)
	{
		// The fluidMatrix writes sit inside the per-system loop. With startCount 0 the body never
		// runs, so fluidMatrix is left as it is.
		for (int i = 0; i < startCount; i++)
		{
			systems[i][a1][3 * a2 + 1][3 * a3 + 1] = 0;
			smallSystems[i][a1][3 * a2 + 1][3 * a3 + 1] = 0;
			fluidMatrix[a1][3 * a2 + 1][3 * a3 + 1] = 0;
			systems[i][a1][3 * a2][3 * a3 + 1] = 0;
			smallSystems[i][a1][3 * a2][3 * a3 + 1] = 0;
			fluidMatrix[a1][3 * a2][3 * a3 + 1] = 0;
			systems[i][a1][3 * a2 + 1][3 * a3] = 0;
			smallSystems[i][a1][3 * a2 + 1][3 * a3] = 0;
			fluidMatrix[a1][3 * a2 + 1][3 * a3] = 0;
			systems[i][a1][3 * a2 + 2][3 * a3 + 1] = 0;
			smallSystems[i][a1][3 * a2 + 2][3 * a3 + 1] = 0;
			fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] = 0;
			systems[i][a1][3 * a2 + 1][3 * a3 + 2] = 0;
			smallSystems[i][a1][3 * a2 + 1][3 * a3 + 2] = 0;
			fluidMatrix[a1][3 * a2 + 1][3 * a3 + 2] = 0;
			systems[i][a1][3 * a2][3 * a3] = 0;
			smallSystems[i][a1][3 * a2][3 * a3] = 0;
			fluidMatrix[a1][3 * a2][3 * a3] = 0;
			systems[i][a1][3 * a2 + 2][3 * a3] = 0;
			smallSystems[i][a1][3 * a2 + 2][3 * a3] = 0;
			fluidMatrix[a1][3 * a2 + 2][3 * a3] = 0;
			systems[i][a1][3 * a2][3 * a3 + 2] = 0;
			smallSystems[i][a1][3 * a2][3 * a3 + 2] = 0;
			fluidMatrix[a1][3 * a2][3 * a3 + 2] = 0;
			systems[i][a1][3 * a2 + 2][3 * a3 + 2] = 0;
			smallSystems[i][a1][3 * a2 + 2][3 * a3 + 2] = 0;
			fluidMatrix[a1][3 * a2 + 2][3 * a3 + 2] = 0;
		}
	}

	/// <summary>
	/// Repaints one cell (layer a1, row a2, column a3) from its level, frame and rotation. It
	/// writes the centre, opens or closes each edge, and puts a negative direction marker just
	/// across each open edge into the neighbouring cell. The same values go into fluidMatrix and
	/// every system's grids.
	/// </summary>
	public void MaskOne(int a1, int a2, int a3)
	{
		// A filled cell (frame 1 to 110) gets 50 plus its fluid type. For example, level 207 with
		// frame 1 gives 52. Any other cell gets 1, the code RunFrom treats as an empty pipe it can
		// spill into.
		int fluid = ((frameMatrix[a1][a2][a3] > 0 && frameMatrix[a1][a2][a3] <= 110) ? ((levelMatrix[a1][a2][a3] - levelMatrix[a1][a2][a3] % 100) / 100 + 50) : 1);
		// An empty cell has no inflow side, so its flowIn is reset to -1.
		if (fluid == 1)
		{
			flowInMatrix[a1][a2][a3] = -1;
		}
		fluidMatrix[a1][3 * a2 + 1][3 * a3 + 1] = fluid;
		int outUp = 0;
		int outLeft = 0;
		int outDown = 0;
		int outRight = 0;
		// pipeFluidOut, indexed by pipe type (level % 100) and by rotation twice, lists up to
		// three outlet directions. A side is open if any of the three entries names it, or, in the
		// tests below, if the rotation itself equals that direction.
		if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 0 || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 0 || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 0)
		{
			outUp = 1;
		}
		if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 1 || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 1 || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 1)
		{
			outLeft = 1;
		}
		if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 2 || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 2 || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 2)
		{
			outDown = 1;
		}
		if (pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][0] == 3 || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][1] == 3 || pipeFluidOut[levelMatrix[a1][a2][a3] % 100][rotationMatrix[a1][a2][a3]][rotationMatrix[a1][a2][a3]][2] == 3)
		{
			outRight = 1;
		}
		// The centre is written into every system before the edges.
		for (int i = 0; i < startCount; i++)
		{
			systems[i][a1][3 * a2 + 1][3 * a3 + 1] = fluid;
			smallSystems[i][a1][3 * a2 + 1][3 * a3 + 1] = fluid;
		}
		// The up edge is open, so it carries the fluid code. The sub-cell just above it, which is
		// the bottom edge of the cell above, gets -1 unless that sub-cell already holds a positive
		// fluid code.
		if (rotationMatrix[a1][a2][a3] == 0 || outUp == 1)
		{
			fluidMatrix[a1][3 * a2][3 * a3 + 1] = fluid;
			for (int j = 0; j < startCount; j++)
			{
				systems[j][a1][3 * a2][3 * a3 + 1] = fluid;
				smallSystems[j][a1][3 * a2][3 * a3 + 1] = fluid;
			}
			// The marker is skipped on the top row, when the cell above has a level of 1000 or
			// more, and when this cell is pipe type 6, the type RunFrom treats as an end.
			if (3 * a2 > 0 && fluidMatrix[a1][3 * a2 - 1][3 * a3 + 1] <= 0 && levelMatrix[a1][a2 - 1][a3] < 1000 && levelMatrix[a1][a2][a3] % 100 != 6)
			{
				fluidMatrix[a1][3 * a2 - 1][3 * a3 + 1] = -1;
				for (int k = 0; k < startCount; k++)
				{
					systems[k][a1][3 * a2 - 1][3 * a3 + 1] = -1;
					smallSystems[k][a1][3 * a2 - 1][3 * a3 + 1] = -1;
				}
			}
		}
		else if (fluidMatrix[a1][3 * a2][3 * a3 + 1] >= 0)
		{
			// A closed edge is reset to 0 only when it is not negative, so a marker the
			// neighbouring cell painted into this edge survives the repaint.
			fluidMatrix[a1][3 * a2][3 * a3 + 1] = 0;
			for (int l = 0; l < startCount; l++)
			{
				systems[l][a1][3 * a2][3 * a3 + 1] = 0;
				smallSystems[l][a1][3 * a2][3 * a3 + 1] = 0;
			}
		}
		// Left opening: same rule as up. The marker -2 goes into the right edge of the cell to the
		// left.
		if (rotationMatrix[a1][a2][a3] == 1 || outLeft == 1)
		{
			fluidMatrix[a1][3 * a2 + 1][3 * a3] = fluid;
			for (int m = 0; m < startCount; m++)
			{
				systems[m][a1][3 * a2 + 1][3 * a3] = fluid;
				smallSystems[m][a1][3 * a2 + 1][3 * a3] = fluid;
			}
			// 3*a3-1 > 0 holds for every column from 1 on, so only column 0 skips the marker.
			if (3 * a3 - 1 > 0 && fluidMatrix[a1][3 * a2 + 1][3 * a3 - 1] <= 0 && levelMatrix[a1][a2][a3 - 1] < 1000)
			{
				fluidMatrix[a1][3 * a2 + 1][3 * a3 - 1] = -2;
				for (int n = 0; n < startCount; n++)
				{
					systems[n][a1][3 * a2 + 1][3 * a3 - 1] = -2;
					smallSystems[n][a1][3 * a2 + 1][3 * a3 - 1] = -2;
				}
			}
		}
		else if (fluidMatrix[a1][3 * a2 + 1][3 * a3] >= 0)
		{
			fluidMatrix[a1][3 * a2 + 1][3 * a3] = 0;
			for (int o = 0; o < startCount; o++)
			{
				systems[o][a1][3 * a2 + 1][3 * a3] = 0;
				smallSystems[o][a1][3 * a2 + 1][3 * a3] = 0;
			}
		}
		// Down opening: the marker -3 goes into the top edge of the cell below. The bounds test
		// keeps row a2+1 inside the board.
		if (rotationMatrix[a1][a2][a3] == 2 || outDown == 1)
		{
			fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] = fluid;
			for (int p = 0; p < startCount; p++)
			{
				systems[p][a1][3 * a2 + 2][3 * a3 + 1] = fluid;
				smallSystems[p][a1][3 * a2 + 2][3 * a3 + 1] = fluid;
			}
			if (3 * a2 + 3 < 3 * Game2Script.world_height && 3 * a3 + 1 < 3 * Game2Script.world_width && fluidMatrix[a1][3 * a2 + 3][3 * a3 + 1] <= 0 && levelMatrix[a1][a2 + 1][a3] < 1000)
			{
				fluidMatrix[a1][3 * a2 + 3][3 * a3 + 1] = -3;
				for (int q = 0; q < startCount; q++)
				{
					systems[q][a1][3 * a2 + 3][3 * a3 + 1] = -3;
					smallSystems[q][a1][3 * a2 + 3][3 * a3 + 1] = -3;
				}
			}
		}
		else if (fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] >= 0)
		{
			fluidMatrix[a1][3 * a2 + 2][3 * a3 + 1] = 0;
			for (int r = 0; r < startCount; r++)
			{
				systems[r][a1][3 * a2 + 2][3 * a3 + 1] = 0;
				smallSystems[r][a1][3 * a2 + 2][3 * a3 + 1] = 0;
			}
		}
		// Right opening: the marker -4 goes into the left edge of the cell to the right, except in
		// the last column.
		if (rotationMatrix[a1][a2][a3] == 3 || outRight == 1)
		{
			fluidMatrix[a1][3 * a2 + 1][3 * a3 + 2] = fluid;
			for (int s = 0; s < startCount; s++)
			{
				systems[s][a1][3 * a2 + 1][3 * a3 + 2] = fluid;
				smallSystems[s][a1][3 * a2 + 1][3 * a3 + 2] = fluid;
			}
			if (3 * a3 + 3 < 3 * Game2Script.world_width && fluidMatrix[a1][3 * a2 + 1][3 * a3 + 3] <= 0 && levelMatrix[a1][a2][a3 + 1] < 1000)
			{
				fluidMatrix[a1][3 * a2 + 1][3 * a3 + 3] = -4;
				for (int t = 0; t < startCount; t++)
				{
					systems[t][a1][3 * a2 + 1][3 * a3 + 3] = -4;
					smallSystems[t][a1][3 * a2 + 1][3 * a3 + 3] = -4;
				}
			}
		}
		else if (fluidMatrix[a1][3 * a2 + 1][3 * a3 + 2] >= 0)
		{
			fluidMatrix[a1][3 * a2 + 1][3 * a3 + 2] = 0;
			for (int u = 0; u < startCount; u++)
			{
				systems[u][a1][3 * a2 + 1][3 * a3 + 2] = 0;
				smallSystems[u][a1][3 * a2 + 1][3 * a3 + 2] = 0;
			}
		}
	}

	/// <summary>
	/// Stores the rotation and, when def is set, the default rotation as well.
	/// </summary>
	public void setRotation(int a1, int a2, int a3, int values, bool def)
	{
		rotationMatrix[a1][a2][a3] = values;
		// Values above 3 become 0 rather than being reduced modulo 4. So 4 and 7 both give 0,
		// while negative values are stored unchanged.
		if (rotationMatrix[a1][a2][a3] > 3)
		{
			rotationMatrix[a1][a2][a3] = 0;
		}
		if (def)
		{
			rotationDefMatrix[a1, a2, a3] = values;
			if (rotationDefMatrix[a1, a2, a3] > 3)
			{
				rotationDefMatrix[a1, a2, a3] = 0;
			}
		}
	}

	/// <summary>
	/// Linear search over the placed-piece list. Returns the first index whose z, y and x equal a1,
	/// a2 and a3, or -1 when no piece is there.
	/// </summary>
	public int getPosAs(int a1, int a2, int a3)
	{
		for (int i = 0; i < getPosCount(); i++)
		{
			if (getPosX(i) == a3 && getPosY(i) == a2 && getPosZ(i) == a1)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Recomputes closedSystem for every start in index order. Each start either reuses the result
	/// of the system that already flowed through its cell or runs its own walk.
	/// </summary>
	public void RunGameEngine()
	{
		// Skip records are valid only within one pass, because they depend on this pass's walks.
		if (skipSyss.Count != 0)
		{
			skipSyss.Clear();
		}
		bool skip = false;
		for (int i = 0; i < startCount; i++)
		{
			skip = false;
			// Only records added by earlier starts in this same loop can match. The z component
			// carries the index of the system that recorded it, and that system's result is copied
			// over.
			foreach (Vector3 skipSys in skipSyss)
			{
				if ((int)skipSys.x == (int)startPipes[i].x && (int)skipSys.y == (int)startPipes[i].y)
				{
					skip = true;
					closedSystem[i] = closedSystem[(int)skipSys.z];
				}
			}
			// The static flags are reset for every start, including skipped ones. Skipped starts
			// do not read them.
			closed = true;
			reachEnd = false;
			if (!skip)
			{
				// The walk begins at the start cell's centre sub-cell with from 2 and small set.
				// The same index is used to pick the start's own grids and its fluid type.
				RunFrom((int)startPipes[i].z, (int)startPipes[i].y * 3 + 1, (int)startPipes[i].x * 3 + 1, i, smallSystems[i], systems[i], 2, small: true);
				if (closed && reachEnd)
				{
					closedSystem[i] = true;
				}
				else
				{
					closedSystem[i] = false;
				}
			}
		}
	}

	/// <summary>
	/// Recursive flood over one system's sub-grid copies. Sub-cell codes: 1 is an empty pipe, 51 to
	/// 99 is unvisited fluid (50 + type), adding 100 marks a visit, a negated value marks fluid of
	/// a different type, and -1 to -4 are MaskOne's edge markers. tombFluid drives the recursion;
	/// tombFluidSmall is marked alongside until a type mismatch switches small off for that branch.
	/// from is the direction of the move that led here.
	/// </summary>
	private void RunFrom(int a1, int a2, int a3, int sys, int[][][] tombFluidSmall, int[][][] tombFluid, int from, bool small)
	{
		int level;
		// Layer crossings and flowIn checks use the other layer at the same position.
		int otherLayer = ((a1 == 0) ? 1 : 0);
		// First visit to a sub-cell: fluid of the system's own type is marked by adding 100; a
		// different type is marked and negated and clears closed.
		if (tombFluid[a1][a2][a3] < 100 && tombFluid[a1][a2][a3] > 0)
		{
			if (tombFluid[a1][a2][a3] - 50 == startPipesType[sys])
			{
				if (levelMatrix[a1][a2 / 3][a3 / 3] % 100 == 6)
				{
					reachEnd = true;
					// On an end pipe the start's centre is read. It was marked on entry as 100 +
					// 50 + type, so subtracting 150 leaves the system's type; for a type 3 system
					// that is 153 - 150 = 3, and endPipes must equal it for the system to stay
					// closed.
					if (endPipes[a1][a2 / 3][a3 / 3] != tombFluid[(int)startPipes[sys].z][(int)startPipes[sys].y * 3 + 1][(int)startPipes[sys].x * 3 + 1] - 150)
					{
						closed = false;
					}
					// The end cell's hundreds digit must also equal the fluid type arriving there.
					if ((levelMatrix[a1][a2 / 3][a3 / 3] - levelMatrix[a1][a2 / 3][a3 / 3] % 100) / 100 != tombFluid[a1][a2][a3] - 50)
					{
						closed = false;
					}
				}
				// Reaching another source or start cell (pipe type 0) that is not this system's
				// own start records it, so RunGameEngine can reuse this result for a start located
				// there.
				if (levelMatrix[a1][a2 / 3][a3 / 3] % 100 == 0 && ((int)startPipes[sys].y != a2 / 3 || (int)startPipes[sys].x != a3 / 3))
				{
					skipSyss.Add(new Vector3(a3 / 3, a2 / 3, sys));
				}
				tombFluid[a1][a2][a3] += 100;
			}
			else if (tombFluid[a1][a2][a3] > 0)
			{
				// Mismatch example: code 52 in a type 3 system becomes 152 and then -152. Its
				// magnitude is still above 100, so the expansion branch below still explores from
				// it.
				tombFluid[a1][a2][a3] += 100;
				tombFluid[a1][a2][a3] *= -1;
				closed = false;
			}
			else
			{
				closed = false;
			}
		}
		// The small grid only tracks reachEnd. It gets no end-type or skip checks.
		if (small && tombFluidSmall[a1][a2][a3] < 100 && tombFluidSmall[a1][a2][a3] > 0)
		{
			if (tombFluidSmall[a1][a2][a3] - 50 == startPipesType[sys])
			{
				tombFluidSmall[a1][a2][a3] += 100;
				if (levelMatrix[a1][a2 / 3][a3 / 3] % 100 == 6)
				{
					reachEnd = true;
				}
			}
			else if (tombFluidSmall[a1][a2][a3] > 0)
			{
				tombFluidSmall[a1][a2][a3] += 100;
				tombFluidSmall[a1][a2][a3] *= -1;
				closed = false;
			}
			else
			{
				closed = false;
			}
		}
		// Leak test. A neighbouring cell that has been spilled into (frame 100 or more) and whose
		// flowIn says the fluid came from this cell's side means this system overflows, so closed
		// is cleared. The two vertical tests apply on layer 0 only when layer 1 here is not pipe
		// type 1.
		if ((a2 / 3 < Game2Script.world_height - 1 && frameMatrix[a1][a2 / 3 + 1][a3 / 3] >= 100 && flowInMatrix[a1][a2 / 3 + 1][a3 / 3] == 0 && (levelMatrix[1][a2 / 3][a3 / 3] % 100 != 1 || (levelMatrix[1][a2 / 3][a3 / 3] % 100 == 1 && a1 == 1))) || (a2 / 3 > 0 && frameMatrix[a1][a2 / 3 - 1][a3 / 3] >= 100 && flowInMatrix[a1][a2 / 3 - 1][a3 / 3] == 2 && (levelMatrix[1][a2 / 3][a3 / 3] % 100 != 1 || (levelMatrix[1][a2 / 3][a3 / 3] % 100 == 1 && a1 == 1))) || (a3 / 3 < Game2Script.world_width - 1 && frameMatrix[a1][a2 / 3][a3 / 3 + 1] >= 100 && flowInMatrix[a1][a2 / 3][a3 / 3 + 1] == 1) || (a3 / 3 > 0 && frameMatrix[a1][a2 / 3][a3 / 3 - 1] >= 100 && flowInMatrix[a1][a2 / 3][a3 / 3 - 1] == 3))
		{
			closed = false;
		}
		// A spilled cell (frame 101 set below) always leaves the system open and is never expanded
		// from. Only its cross of five sub-cells is settled.
		if (frameMatrix[a1][a2 / 3][a3 / 3] >= 100)
		{
			closed = false;
			// The sub-cells are settled only when this step entered from the side the spill came
			// from, on either layer.
			if (from == flowInMatrix[a1][a2 / 3][a3 / 3] || from == flowInMatrix[otherLayer][a2 / 3][a3 / 3])
			{
				int cellRow = a2 / 3 * 3;
				int cellCol = a3 / 3 * 3;
				if (tombFluid[a1][cellRow][cellCol + 1] > 0 && tombFluid[a1][cellRow][cellCol + 1] < 100)
				{
					tombFluid[a1][cellRow][cellCol + 1] += 100;
				}
				// x % 50 recovers the type from a marked code, because 150 % 50 is 0: for example
				// 153 % 50 = 3. Any other type is negated as a mismatch.
				if (tombFluid[a1][cellRow][cellCol + 1] > 0 && tombFluid[a1][cellRow][cellCol + 1] % 50 != startPipesType[sys])
				{
					tombFluid[a1][cellRow][cellCol + 1] *= -1;
				}
				if (tombFluid[a1][cellRow + 1][cellCol + 1] > 0 && tombFluid[a1][cellRow + 1][cellCol + 1] < 100)
				{
					tombFluid[a1][cellRow + 1][cellCol + 1] += 100;
				}
				if (tombFluid[a1][cellRow + 1][cellCol + 1] > 0 && tombFluid[a1][cellRow + 1][cellCol + 1] % 50 != startPipesType[sys])
				{
					tombFluid[a1][cellRow + 1][cellCol + 1] *= -1;
				}
				if (tombFluid[a1][cellRow + 2][cellCol + 1] > 0 && tombFluid[a1][cellRow + 2][cellCol + 1] < 100)
				{
					tombFluid[a1][cellRow + 2][cellCol + 1] += 100;
				}
				if (tombFluid[a1][cellRow + 2][cellCol + 1] > 0 && tombFluid[a1][cellRow + 2][cellCol + 1] % 50 != startPipesType[sys])
				{
					tombFluid[a1][cellRow + 2][cellCol + 1] *= -1;
				}
				if (tombFluid[a1][cellRow + 1][cellCol] > 0 && tombFluid[a1][cellRow + 1][cellCol] < 100)
				{
					tombFluid[a1][cellRow + 1][cellCol] += 100;
				}
				if (tombFluid[a1][cellRow + 1][cellCol] > 0 && tombFluid[a1][cellRow + 1][cellCol] % 50 != startPipesType[sys])
				{
					tombFluid[a1][cellRow + 1][cellCol] *= -1;
				}
				if (tombFluid[a1][cellRow + 1][cellCol + 2] > 0 && tombFluid[a1][cellRow + 1][cellCol + 2] < 100)
				{
					tombFluid[a1][cellRow + 1][cellCol + 2] += 100;
				}
				if (tombFluid[a1][cellRow + 1][cellCol + 2] > 0 && tombFluid[a1][cellRow + 1][cellCol + 2] % 50 != startPipesType[sys])
				{
					tombFluid[a1][cellRow + 1][cellCol + 2] *= -1;
				}
			}
			// Once a mismatch has switched small off, the small grid is left untouched.
			if (!small)
			{
				return;
			}
			if (from == flowInMatrix[a1][a2 / 3][a3 / 3] || from == flowInMatrix[otherLayer][a2 / 3][a3 / 3])
			{
				int smallRow = a2 / 3 * 3;
				int smallCol = a3 / 3 * 3;
				if (tombFluidSmall[a1][smallRow][smallCol + 1] > 0 && tombFluidSmall[a1][smallRow][smallCol + 1] < 100)
				{
					tombFluidSmall[a1][smallRow][smallCol + 1] += 100;
				}
				if (tombFluidSmall[a1][smallRow][smallCol + 1] > 0 && tombFluidSmall[a1][smallRow][smallCol + 1] % 50 != startPipesType[sys])
				{
					tombFluidSmall[a1][smallRow][smallCol + 1] *= -1;
				}
				if (tombFluidSmall[a1][smallRow + 1][smallCol + 1] > 0 && tombFluidSmall[a1][smallRow + 1][smallCol + 1] < 100)
				{
					tombFluidSmall[a1][smallRow + 1][smallCol + 1] += 100;
				}
				if (tombFluidSmall[a1][smallRow + 1][smallCol + 1] > 0 && tombFluidSmall[a1][smallRow + 1][smallCol + 1] % 50 != startPipesType[sys])
				{
					tombFluidSmall[a1][smallRow + 1][smallCol + 1] *= -1;
				}
				if (tombFluidSmall[a1][smallRow + 2][smallCol + 1] > 0 && tombFluidSmall[a1][smallRow + 2][smallCol + 1] < 100)
				{
					tombFluidSmall[a1][smallRow + 2][smallCol + 1] += 100;
				}
				if (tombFluidSmall[a1][smallRow + 2][smallCol + 1] > 0 && tombFluidSmall[a1][smallRow + 2][smallCol + 1] % 50 != startPipesType[sys])
				{
					tombFluidSmall[a1][smallRow + 2][smallCol + 1] *= -1;
				}
				if (tombFluidSmall[a1][smallRow + 1][smallCol] > 0 && tombFluidSmall[a1][smallRow + 1][smallCol] < 100)
				{
					tombFluidSmall[a1][smallRow + 1][smallCol] += 100;
				}
				if (tombFluidSmall[a1][smallRow + 1][smallCol] > 0 && tombFluidSmall[a1][smallRow + 1][smallCol] % 50 != startPipesType[sys])
				{
					tombFluidSmall[a1][smallRow + 1][smallCol] *= -1;
				}
				if (tombFluidSmall[a1][smallRow + 1][smallCol + 2] > 0 && tombFluidSmall[a1][smallRow + 1][smallCol + 2] < 100)
				{
					tombFluidSmall[a1][smallRow + 1][smallCol + 2] += 100;
				}
				if (tombFluidSmall[a1][smallRow + 1][smallCol + 2] > 0 && tombFluidSmall[a1][smallRow + 1][smallCol + 2] % 50 != startPipesType[sys])
				{
					tombFluidSmall[a1][smallRow + 1][smallCol + 2] *= -1;
				}
			}
		}
		else if (MyAbs(tombFluid[a1][a2][a3]) > 100f)
		{
			// Expands from any visited sub-cell in the order right, left, down, up. A neighbour is
			// followed only while it still holds an unvisited code between 51 and 99, and the +100
			// marking on entry is what ends the recursion.
			if (a3 + 1 < Game2Script.world_width * 3)
			{
				// Unvisited fluid to the right: follow it with from 1 when its type matches, or
				// handle a collision when it does not.
				if (tombFluid[a1][a2][a3 + 1] < 100 && tombFluid[a1][a2][a3 + 1] > 50)
				{
					if (small && tombFluid[a1][a2][a3 + 1] % 50 == startPipesType[sys])
					{
						RunFrom(a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
					}
					else if (small && tombFluid[a1][a2][a3 + 1] % 50 != startPipesType[sys])
					{
						// A collision is raised at most once per pair: it is skipped when both
						// flags are already set. It also needs the neighbouring cell to be filled
						// but not spilled (frame between 1 and 99). The flags are set on both
						// cells before the collision object is created.
						if (coll1Matrix[a1][a2 / 3][a3 / 3] == 0 || coll2Matrix[a1][a2 / 3][(a3 + 1) / 3] == 0)
						{
							if (frameMatrix[a1][a2 / 3][(a3 + 1) / 3] < 100 && frameMatrix[a1][a2 / 3][(a3 + 1) / 3] > 0)
							{
								coll1Matrix[a1][a2 / 3][a3 / 3] = 1;
								coll2Matrix[a1][a2 / 3][a3 / 3] = 1;
								coll2Matrix[a1][a2 / 3][(a3 + 1) / 3] = 1;
								coll1Matrix[a1][a2 / 3][(a3 + 1) / 3] = 1;
								Debug.Log("COLLISION DETETCTED R" + a1 + "," + a2 + "," + a3);
								// All four collision sites share a base of (column - 6, 7.3 - row)
								// and move half a unit toward the neighbour's side: +0.5 in x
								// here, -0.5 for left, -0.5 in y for down and +0.5 for up. The
								// first argument to Start_Init is 1 for side-by-side pairs and 0
								// for stacked pairs.
								GameObject collision = (GameObject)UnityEngine.Object.Instantiate(colPrefab, new Vector3(-7f + a3 / 3 + 1.5f, -(a2 / 3) + 7.3f, -2f), Quaternion.Euler(90f, 270f, 90f));
								collision.GetComponent<CollisionScript3>().Start_Init(1, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1, a2 / 3, (a3 + 1) / 3);
							}
						}
						// After a mismatch the walk keeps going with small false, so the full grid
						// records the mixed fluid while the small grid stops.
						closed = false;
						RunFrom(a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small: false);
					}
					else if (!small)
					{
						// With small already off, the walk follows unvisited fluid of any type to
						// the right.
						RunFrom(a1, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
					}
				}
				else if (tombFluid[a1][a2][a3 + 1] == 1 && frameMatrix[a1][a2 / 3][a3 / 3 + 1] == -1)
				{
					// An empty pipe opening whose cell has not been filled (frame -1) is spilled
					// into: frame 101, this cell's fluid type, and flowIn 1.
					closed = false;
					frameMatrix[a1][a2 / 3][a3 / 3 + 1] = 101;
					// A level of 1000 or more counts as type 1. For example, from level 312 the
					// type is (312 - 12) / 100 = 3, and a neighbour level of 7 becomes 307.
					level = ((levelMatrix[a1][a2 / 3][a3 / 3] < 1000) ? ((levelMatrix[a1][a2 / 3][a3 / 3] - levelMatrix[a1][a2 / 3][a3 / 3] % 100) / 100) : 1);
					levelMatrix[a1][a2 / 3][a3 / 3 + 1] = level * 100 + levelMatrix[a1][a2 / 3][a3 / 3 + 1] % 100;
					flowInMatrix[a1][a2 / 3][a3 / 3 + 1] = 1;
				}
				else if (tombFluid[a1][a2][a3 + 1] == -4 && tombFluid[otherLayer][a2][a3 + 1] < 100 && tombFluid[otherLayer][a2][a3 + 1] > 50)
				{
					// The -4 marker means this layer's cell to the right has no matching opening.
					// The same sub-cell on the other layer is then tried, first as fluid to
					// follow, then as an empty pipe to spill into.
					RunFrom(otherLayer, a2, a3 + 1, sys, tombFluidSmall, tombFluid, 1, small);
				}
				else if (tombFluid[a1][a2][a3 + 1] == -4 && tombFluid[otherLayer][a2][a3 + 1] == 1 && frameMatrix[otherLayer][a2 / 3][a3 / 3 + 1] == -1)
				{
					closed = false;
					frameMatrix[otherLayer][a2 / 3][a3 / 3 + 1] = 101;
					level = ((levelMatrix[a1][a2 / 3][a3 / 3] < 1000) ? ((levelMatrix[a1][a2 / 3][a3 / 3] - levelMatrix[a1][a2 / 3][a3 / 3] % 100) / 100) : 1);
					levelMatrix[otherLayer][a2 / 3][a3 / 3 + 1] = level * 100 + levelMatrix[otherLayer][a2 / 3][a3 / 3 + 1] % 100;
					flowInMatrix[otherLayer][a2 / 3][a3 / 3 + 1] = 1;
				}
				else if (tombFluid[a1][a2][a3 + 1] == -4 && tombFluid[otherLayer][a2][a3 + 1] < 100)
				{
					// The other layer has nothing to connect at this sub-cell either, so the fluid
					// escapes through the opening.
					closed = false;
				}
			}
			// Left mirrors right, with from 3 and the marker -2. The bound only needs a3 - 1 to
			// stay non-negative.
			if (a3 - 1 >= 0)
			{
				if (tombFluid[a1][a2][a3 - 1] < 100 && tombFluid[a1][a2][a3 - 1] > 50)
				{
					if (small && tombFluid[a1][a2][a3 - 1] % 50 == startPipesType[sys])
					{
						RunFrom(a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
					}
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
								GameObject collision = (GameObject)UnityEngine.Object.Instantiate(colPrefab, new Vector3(-7f + a3 / 3 + 0.5f, -(a2 / 3) + 7.3f, -2f), Quaternion.Euler(90f, 270f, 90f));
								collision.GetComponent<CollisionScript3>().Start_Init(1, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1, a2 / 3, (a3 - 1) / 3);
							}
						}
						closed = false;
						RunFrom(a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small: false);
					}
					else if (!small)
					{
						RunFrom(a1, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
					}
				}
				else if (tombFluid[a1][a2][a3 - 1] == 1 && frameMatrix[a1][a2 / 3][a3 / 3 - 1] == -1)
				{
					closed = false;
					frameMatrix[a1][a2 / 3][a3 / 3 - 1] = 101;
					level = ((levelMatrix[a1][a2 / 3][a3 / 3] < 1000) ? ((levelMatrix[a1][a2 / 3][a3 / 3] - levelMatrix[a1][a2 / 3][a3 / 3] % 100) / 100) : 1);
					levelMatrix[a1][a2 / 3][a3 / 3 - 1] = level * 100 + levelMatrix[a1][a2 / 3][a3 / 3 - 1] % 100;
					// flowIn 3 records that fluid entered from the right side. The leak test above
					// reads this value back.
					flowInMatrix[a1][a2 / 3][a3 / 3 - 1] = 3;
				}
				else if (tombFluid[a1][a2][a3 - 1] == -2 && tombFluid[otherLayer][a2][a3 - 1] < 100 && tombFluid[otherLayer][a2][a3 - 1] > 50)
				{
					RunFrom(otherLayer, a2, a3 - 1, sys, tombFluidSmall, tombFluid, 3, small);
				}
				else if (tombFluid[a1][a2][a3 - 1] == -2 && tombFluid[otherLayer][a2][a3 - 1] == 1 && frameMatrix[otherLayer][a2 / 3][a3 / 3 - 1] == -1)
				{
					closed = false;
					frameMatrix[otherLayer][a2 / 3][a3 / 3 - 1] = 101;
					level = ((levelMatrix[a1][a2 / 3][a3 / 3] < 1000) ? ((levelMatrix[a1][a2 / 3][a3 / 3] - levelMatrix[a1][a2 / 3][a3 / 3] % 100) / 100) : 1);
					levelMatrix[otherLayer][a2 / 3][a3 / 3 - 1] = level * 100 + levelMatrix[otherLayer][a2 / 3][a3 / 3 - 1] % 100;
					flowInMatrix[otherLayer][a2 / 3][a3 / 3 - 1] = 3;
				}
				else if (tombFluid[a1][a2][a3 - 1] == -2 && tombFluid[otherLayer][a2][a3 - 1] < 100)
				{
					closed = false;
				}
			}
			// On layer 0, vertical moves happen only where layer 1 is empty (level 0) at this
			// cell. Layer 1 always allows them.
			if ((levelMatrix[1][a2 / 3][a3 / 3] == 0 || a1 != 0) && a2 + 1 < Game2Script.world_height * 3)
			{
				if (tombFluid[a1][a2 + 1][a3] < 100 && tombFluid[a1][a2 + 1][a3] > 50)
				{
					// Downward moves follow fluid of the same type whether small is on or off. A
					// different type is followed only while small is on, and collision objects are
					// spawned only on layer 0.
					if (small && tombFluid[a1][a2 + 1][a3] % 50 == startPipesType[sys])
					{
						RunFrom(a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
					}
					else if (!small && tombFluid[a1][a2 + 1][a3] % 50 == startPipesType[sys])
					{
						// Unlike the horizontal branches, a walk with small off does not follow a
						// different type downward.
						RunFrom(a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
					}
					else if (small && tombFluid[a1][a2 + 1][a3] % 50 != startPipesType[sys])
					{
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
									GameObject collision = (GameObject)UnityEngine.Object.Instantiate(colPrefab, new Vector3(-7f + a3 / 3 + 1f, -(a2 / 3) + 6.8f, -2f), Quaternion.Euler(90f, 270f, 90f));
									collision.GetComponent<CollisionScript3>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1, (a2 + 1) / 3, a3 / 3);
								}
							}
						}
						closed = false;
						RunFrom(a1, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small: false);
					}
				}
				else if (tombFluid[a1][a2 + 1][a3] == 1 && frameMatrix[a1][a2 / 3 + 1][a3 / 3] == -1)
				{
					// Spilling downward gives the new cell flowIn 0.
					closed = false;
					frameMatrix[a1][a2 / 3 + 1][a3 / 3] = 101;
					level = ((levelMatrix[a1][a2 / 3][a3 / 3] < 1000) ? ((levelMatrix[a1][a2 / 3][a3 / 3] - levelMatrix[a1][a2 / 3][a3 / 3] % 100) / 100) : 1);
					levelMatrix[a1][a2 / 3 + 1][a3 / 3] = level * 100 + levelMatrix[a1][a2 / 3 + 1][a3 / 3] % 100;
					flowInMatrix[a1][a2 / 3 + 1][a3 / 3] = 0;
				}
				else if (tombFluid[a1][a2 + 1][a3] == -3 && tombFluid[otherLayer][a2 + 1][a3] < 100 && tombFluid[otherLayer][a2 + 1][a3] > 50)
				{
					// Crossing layers downward through the -3 marker is taken only while small is
					// on. A walk with small off stops here.
					if (small && tombFluid[otherLayer][a2 + 1][a3] % 50 == startPipesType[sys])
					{
						RunFrom(otherLayer, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small);
					}
					else if (small && tombFluid[otherLayer][a2 + 1][a3] % 50 != startPipesType[sys])
					{
						if (coll1Matrix[otherLayer][a2 / 3][a3 / 3] == 0 || coll2Matrix[otherLayer][(a2 + 1) / 3][a3 / 3] == 0)
						{
							if (frameMatrix[otherLayer][(a2 + 1) / 3][a3 / 3] < 100 && frameMatrix[otherLayer][(a2 + 1) / 3][a3 / 3] > 0)
							{
								coll1Matrix[otherLayer][a2 / 3][a3 / 3] = 1;
								coll2Matrix[otherLayer][a2 / 3][a3 / 3] = 1;
								coll2Matrix[otherLayer][(a2 + 1) / 3][a3 / 3] = 1;
								coll1Matrix[otherLayer][(a2 + 1) / 3][a3 / 3] = 1;
								GameObject collision = (GameObject)UnityEngine.Object.Instantiate(colPrefab, new Vector3(-7f + a3 / 3 + 1f, -(a2 / 3) + 6.8f, -2f), Quaternion.Euler(90f, 270f, 90f));
								collision.GetComponent<CollisionScript3>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, otherLayer, a2 / 3, a3 / 3, a1, (a2 + 1) / 3, a3 / 3);
							}
						}
						closed = false;
						RunFrom(otherLayer, a2 + 1, a3, sys, tombFluidSmall, tombFluid, 0, small: false);
					}
				}
				else if (tombFluid[a1][a2 + 1][a3] == -3 && tombFluid[otherLayer][a2 + 1][a3] == 1 && frameMatrix[otherLayer][a2 / 3 + 1][a3 / 3] == -1)
				{
					closed = false;
					frameMatrix[otherLayer][a2 / 3 + 1][a3 / 3] = 101;
					level = ((levelMatrix[a1][a2 / 3][a3 / 3] < 1000) ? ((levelMatrix[a1][a2 / 3][a3 / 3] - levelMatrix[a1][a2 / 3][a3 / 3] % 100) / 100) : 1);
					levelMatrix[otherLayer][a2 / 3 + 1][a3 / 3] = level * 100 + levelMatrix[otherLayer][a2 / 3 + 1][a3 / 3] % 100;
					flowInMatrix[otherLayer][a2 / 3 + 1][a3 / 3] = 0;
				}
				else if (tombFluid[a1][a2 + 1][a3] == -3 && tombFluid[otherLayer][a2 + 1][a3] < 100)
				{
					closed = false;
				}
			}
			// Up mirrors down, with from 2 and the marker -1, except that the same-layer spill
			// derives the type differently and the cross-layer spill is tested before cross-layer
			// fluid.
			if ((levelMatrix[1][a2 / 3][a3 / 3] == 0 || a1 != 0) && a2 - 1 >= 0)
			{
				if (tombFluid[a1][a2 - 1][a3] < 100 && tombFluid[a1][a2 - 1][a3] > 50)
				{
					if (small && tombFluid[a1][a2 - 1][a3] % 50 == startPipesType[sys])
					{
						RunFrom(a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
					}
					else if (!small && tombFluid[a1][a2 - 1][a3] % 50 == startPipesType[sys])
					{
						RunFrom(a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
					}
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
									GameObject collision = (GameObject)UnityEngine.Object.Instantiate(colPrefab, new Vector3(-7f + a3 / 3 + 1f, -(a2 / 3) + 7.8f, -2f), Quaternion.Euler(90f, 270f, 90f));
									collision.GetComponent<CollisionScript3>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, a1, a2 / 3, a3 / 3, a1, (a2 - 1) / 3, a3 / 3);
								}
							}
						}
						closed = false;
						RunFrom(a1, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small: false);
					}
				}
				else if (tombFluid[a1][a2 - 1][a3] == 1 && frameMatrix[a1][a2 / 3 - 1][a3 / 3] == -1)
				{
					closed = false;
					frameMatrix[a1][a2 / 3 - 1][a3 / 3] = 101;
					// Keeps dividing by 10 down to the leading digit. For example, 312 becomes 31
					// and then 3, which equals the hundreds digit for any level from 100 to 999.
					level = levelMatrix[a1][a2 / 3][a3 / 3];
					while (level >= 10)
					{
						level /= 10;
					}
					levelMatrix[a1][a2 / 3 - 1][a3 / 3] = level * 100 + levelMatrix[a1][a2 / 3 - 1][a3 / 3] % 100;
					flowInMatrix[a1][a2 / 3 - 1][a3 / 3] = 2;
				}
				else if (tombFluid[otherLayer][a2 - 1][a3] == 1 && frameMatrix[otherLayer][a2 / 3 - 1][a3 / 3] == -1 && tombFluid[a1][a2 - 1][a3] == -1)
				{
					// Tested before the cross-layer fluid case: an empty, unfilled pipe on the
					// other layer above is spilled into, with flowIn 2.
					closed = false;
					frameMatrix[otherLayer][a2 / 3 - 1][a3 / 3] = 101;
					level = ((levelMatrix[a1][a2 / 3][a3 / 3] < 1000) ? ((levelMatrix[a1][a2 / 3][a3 / 3] - levelMatrix[a1][a2 / 3][a3 / 3] % 100) / 100) : 1);
					levelMatrix[otherLayer][a2 / 3 - 1][a3 / 3] = level * 100 + levelMatrix[otherLayer][a2 / 3 - 1][a3 / 3] % 100;
					flowInMatrix[otherLayer][a2 / 3 - 1][a3 / 3] = 2;
				}
				else if (tombFluid[a1][a2 - 1][a3] == -1 && tombFluid[otherLayer][a2 - 1][a3] < 100 && tombFluid[otherLayer][a2 - 1][a3] > 50)
				{
					// Same handling as the cross-layer down case: follow a matching type, or raise
					// a collision and continue with small off.
					if (small && tombFluid[otherLayer][a2 - 1][a3] % 50 == startPipesType[sys])
					{
						RunFrom(otherLayer, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small);
					}
					else if (small && tombFluid[otherLayer][a2 - 1][a3] % 50 != startPipesType[sys])
					{
						if (coll1Matrix[otherLayer][a2 / 3][a3 / 3] == 0 || coll2Matrix[otherLayer][(a2 - 1) / 3][a3 / 3] == 0)
						{
							if (frameMatrix[otherLayer][(a2 - 1) / 3][a3 / 3] < 100 && frameMatrix[otherLayer][(a2 - 1) / 3][a3 / 3] > 0)
							{
								coll1Matrix[otherLayer][a2 / 3][a3 / 3] = 1;
								coll2Matrix[otherLayer][a2 / 3][a3 / 3] = 1;
								coll2Matrix[otherLayer][(a2 - 1) / 3][a3 / 3] = 1;
								coll1Matrix[otherLayer][(a2 - 1) / 3][a3 / 3] = 1;
								GameObject collision = (GameObject)UnityEngine.Object.Instantiate(colPrefab, new Vector3(-7f + a3 / 3 + 1f, -(a2 / 3) + 7.8f, -2f), Quaternion.Euler(90f, 270f, 90f));
								collision.GetComponent<CollisionScript3>().Start_Init(0, frameMatrix, coll1Matrix, coll2Matrix, otherLayer, a2 / 3, a3 / 3, a1, (a2 - 1) / 3, a3 / 3);
							}
						}
						closed = false;
						RunFrom(otherLayer, a2 - 1, a3, sys, tombFluidSmall, tombFluid, 2, small: false);
					}
				}
				else if (tombFluid[a1][a2 - 1][a3] == -1 && tombFluid[otherLayer][a2 - 1][a3] == 1 && frameMatrix[otherLayer][a2 / 3 - 1][a3 / 3] == -1)
				{
					closed = false;
					frameMatrix[otherLayer][a2 / 3 - 1][a3 / 3] = 101;
					level = ((levelMatrix[a1][a2 / 3][a3 / 3] < 1000) ? ((levelMatrix[a1][a2 / 3][a3 / 3] - levelMatrix[a1][a2 / 3][a3 / 3] % 100) / 100) : 1);
					levelMatrix[otherLayer][a2 / 3 - 1][a3 / 3] = level * 100 + levelMatrix[otherLayer][a2 / 3 - 1][a3 / 3] % 100;
					flowInMatrix[otherLayer][a2 / 3 - 1][a3 / 3] = 2;
				}
				else if (tombFluid[a1][a2 - 1][a3] == -1 && tombFluid[otherLayer][a2 - 1][a3] < 100)
				{
					// The other layer is neither matching fluid nor an empty pipe, so the opening
					// leaks and the system is left open.
					closed = false;
				}
			}
		}
	}
}
