/*
 * Finds a grid path with A* over map. A cell value of 0 is walkable and any other value blocks.
 * FindPathStart seeds the open list with the start cell and clears the visited grid. FindPathNext
 * moves the cheapest open entry to the closed list and scores its eight neighbours. FindPathFinish
 * follows parent links back from the finish to fill path. FindPath runs the three in order, but
 * callers can also step FindPathNext themselves until it returns true. white_list holds a binary
 * min-heap on cost, black_list is the append-only closed list, and wasThere marks closed cells.
 */
using UnityEngine;
using System.Collections.Generic;

public class AStarCells
{
	/// <summary>
	/// Entries 0 to 3 are orthogonal steps and 4 to 7 are diagonal; FindPathNext relies on this
	/// order to charge 10 or 14.
	/// </summary>
	static readonly sbyte[] neighbourOffsetX = { -1, 1, 0, 0, -1, -1, 1, 1 };
	static readonly sbyte[] neighbourOffsetY = { 0, 0, -1, 1, -1, 1, -1, 1 };

	/// <summary>
	/// Indexed [x, y]; 0 marks a free cell.
	/// </summary>
	public byte[,] map;
	public bool useManhattanDistance;
	public int white_list_count;
	public int black_list_count;
	public bool finish;
	public short startX;
	public short startY;
	public short finishX;
	public short finishY;
	private AStarList temp;
	public List<Vector2i> path = new List<Vector2i>();
	/// <summary>
	/// FindPathStart only grows these arrays, never shrinks them, and reuses them between searches.
	/// </summary>
	public bool[,] wasThere = new bool[1, 1];
	public AStarList[] white_list = new AStarList[1];
	public AStarList[] black_list = new AStarList[1];

	/// <summary>
	/// Returns point when it is free. Otherwise it scans every cell and returns the nearest free
	/// one by Manhattan distance, returning at once on distance 1. Ties keep the first cell in
	/// x-then-y scan order: for point (2,2) with (0,2) and (2,0) as the nearest free cells, (0,2)
	/// wins.
	/// </summary>
	public Vector2i FindClosestFreeCell(Vector2i point)
	{
		if (map[point.x, point.y] == 0) {
			return point;
		}
		Vector2i closest = new Vector2i();
		int bestDistance = int.MaxValue;
		for (int x = 0; x < map.GetLength(0); x++) {
			for (int y = 0; y < map.GetLength(1); y++) {
				if (map[x, y] != 0) {
					continue;
				}
				int distance = Mathf.Abs(x - point.x) + Mathf.Abs(y - point.y);
				if (distance == 1) {
					return new Vector2i(x, y);
				}
				if (distance < bestDistance) {
					bestDistance = distance;
					closest.Set(x, y);
				}
			}
		}
		return closest;
	}

	public Vector2i FindClosestFreeCell(int x, int y)
	{
		return FindClosestFreeCell(new Vector2i(x, y));
	}

	/// <summary>
	/// Returns true with a one-cell path when start equals finish. Otherwise it returns
	/// FindPathFinish's result: true with path filled, or false when the open list ran out.
	/// </summary>
	public bool FindPath(int StartX, int StartY, int FinishX, int FinishY)
	{
		if (!FindPathStart(StartX, StartY, FinishX, FinishY)) {
			return true;
		}
		while (!FindPathNext()) {
		}
		return FindPathFinish();
	}

	public bool FindPath(Vector2i start, Vector2i finish)
	{
		return FindPath(start.x, start.y, finish.x, finish.y);
	}

	public bool FindPathStart(int StartX, int StartY, int FinishX, int FinishY)
	{
		if (StartX == FinishX && StartY == FinishY) {
			path.Clear();
			Vector2i single;
			single.x = (short)StartX;
			single.y = (short)StartY;
			path.Add(single);
			return false;
		}
		startX = (short)StartX;
		finishX = (short)FinishX;
		startY = (short)StartY;
		finishY = (short)FinishY;

		Vector2i start;
		start.x = startX;
		start.y = startY;

		int width = map.GetLength(0);
		int height = map.GetLength(1);
		// Reallocates only when too small; otherwise it clears the whole existing array, including
		// any part beyond the current map.
		if (wasThere.GetLength(0) < width || wasThere.GetLength(1) < height) {
			wasThere = new bool[width, height];
		} else {
			for (int y = 0; y < wasThere.GetLength(1); y++) {
				for (int x = 0; x < wasThere.GetLength(0); x++) {
					wasThere[x, y] = false;
				}
			}
		}
		// A cell is never re-added once it is open or closed, so each list needs at most width *
		// height slots.
		if (white_list.Length < width * height) {
			white_list = new AStarList[width * height];
		}
		if (black_list.Length < width * height) {
			black_list = new AStarList[width * height];
		}

		white_list_count = 0;
		black_list_count = 0;
		// The start is its own parent; FindPathFinish stops walking back when it reaches the start
		// coordinates.
		white_list[white_list_count].index = start;
		white_list[white_list_count].parentIndex = start;
		white_list[white_list_count].cost = 0;
		white_list[white_list_count].costStart = 0;
		white_list[white_list_count].costEnd = 0;
		white_list_count++;
		finish = false;
		return true;
	}

	private bool CanWalk(ref Vector2i cell, sbyte offsetX, sbyte offsetY)
	{
		int x = cell.x + offsetX;
		int y = cell.y + offsetY;
		if (x < 0 || y < 0) {
			return false;
		}
		if (x >= map.GetLength(0) || y >= map.GetLength(1)) {
			return false;
		}
		if (map[x, y] != 0) {
			return false;
		}
		return !wasThere[x, y];
	}

	/// <summary>
	/// Needs a non-empty open list, which FindPathStart provides. Returns true once the finish cell
	/// has entered the open list or nothing is left to expand.
	/// </summary>
	public bool FindPathNext()
	{
		// move the cheapest open node to the closed list
		black_list[black_list_count] = white_list[0];
		black_list_count++;
		Vector2i current = white_list[0].index;
		wasThere[current.x, current.y] = true;

		temp = white_list[0];
		// Heap pop: move the last entry to the root, then sift it down below.
		white_list[0] = white_list[white_list_count - 1];
		white_list[white_list_count - 1] = temp;
		white_list_count--;

		// restore heap order downwards
		int node = 0;
		while (true) {
			int left = (node << 1) + 1;
			int right = (node << 1) + 2;
			int smallest = node;
			if (left < white_list_count && white_list[left].cost < white_list[smallest].cost) {
				smallest = left;
			}
			if (right < white_list_count && white_list[right].cost < white_list[smallest].cost) {
				smallest = right;
			}
			if (smallest == node) {
				break;
			}
			temp = white_list[node];
			white_list[node] = white_list[smallest];
			white_list[smallest] = temp;
			node = smallest;
		}

		for (int i = 0; i < 8; i++) {
			Vector2i next;
			next.x = current.x;
			next.y = current.y;
			sbyte dx = neighbourOffsetX[i];
			sbyte dy = neighbourOffsetY[i];
			if (!CanWalk(ref next, dx, dy)) {
				continue;
			}
			next.x += dx;
			next.y += dy;

			// The heuristic is scaled by 10 to match these step costs. For a diagonal neighbour of
			// the start that is 3 and 4 cells from the finish, costStart is 14 and costEnd is 50
			// (Euclidean 5), so cost is 64.
			ushort stepCost = 10;
			if (i >= 4) {
				stepCost = 14;
			}
			Vector2i parent = black_list[black_list_count - 1].index;
			ushort parentCostStart = black_list[black_list_count - 1].costStart;
			if (wasThere[next.x, next.y]) {
				continue;
			}

			bool inOpenList = false;
			int openIndex = 0;
			for (int v = 0; v < white_list_count; v++) {
				if (white_list[v].index == next) {
					inOpenList = true;
					openIndex = v;
				}
			}

			if (!inOpenList) {
				int added = white_list_count;
				white_list[added].index = next;
				white_list[added].parentIndex = parent;
				// Costs are stored as ushort, so sums above 65535 wrap.
				white_list[added].costStart = (ushort)(parentCostStart + stepCost);
				white_list[added].costEnd = (ushort)(GetDistance(next.x, next.y, finishX, finishY) * 10);
				white_list[added].cost = (ushort)(white_list[added].costStart + white_list[added].costEnd);
				if (white_list[added].index.x == finishX && white_list[added].index.y == finishY) {
					finish = true;
				}
				white_list_count++;
				SiftUp(white_list_count - 1);
			} else if (white_list[openIndex].costStart > parentCostStart + stepCost) {
				// A cheaper route re-parents the open cell; its cost only drops, so sifting up
				// restores heap order.
				white_list[openIndex].parentIndex = parent;
				white_list[openIndex].costStart = (ushort)(parentCostStart + stepCost);
				white_list[openIndex].cost = (ushort)(white_list[openIndex].costStart + white_list[openIndex].costEnd);
				SiftUp(openIndex);
			}
		}

		if (white_list_count <= 0) {
			finish = true;
		}
		return finish;
	}

	void SiftUp(int child)
	{
		while (child > 0) {
			int parent = (child - 1) >> 1;
			if (white_list[parent].cost <= white_list[child].cost) {
				break;
			}
			temp = white_list[child];
			white_list[child] = white_list[parent];
			white_list[parent] = temp;
			child = parent;
		}
	}

	/// <summary>
	/// An empty open list means no path was found. Otherwise the finish is in the open list, and
	/// the path is rebuilt from its parent through closed-list parents to the start, then reversed.
	/// For start (0,0) and finish (2,0) the path is (0,0), (1,0), (2,0).
	/// </summary>
	public bool FindPathFinish()
	{
		path.Clear();
		if (white_list_count <= 0) {
			return false;
		}

		Vector2i end;
		end.x = finishX;
		end.y = finishY;
		path.Add(end);
		// finish doubles as the loop flag below, so it is true again on return.
		finish = false;

		Vector2i step;
		step.x = 0;
		step.y = 0;
		for (int d = 0; d < white_list_count; d++) {
			if (white_list[d].index.x == finishX && white_list[d].index.y == finishY) {
				step = white_list[d].parentIndex;
			}
		}
		while (!finish) {
			path.Add(step);
			if (step.x == startX && step.y == startY) {
				finish = true;
			} else {
				for (int g = 0; g < black_list_count; g++) {
					if (black_list[g].index == step) {
						step = black_list[g].parentIndex;
					}
				}
			}
		}
		path.Reverse();
		return true;
	}

	/// <summary>
	/// For (0,0) and (3,4) this gives 7 with Manhattan distance, otherwise the rounded Euclidean 5.
	/// </summary>
	public ushort GetDistance(short x1, short y1, short x2, short y2)
	{
		if (useManhattanDistance) {
			return (ushort)(Mathf.Abs(x1 - x2) + Mathf.Abs(y1 - y2));
		}
		return (ushort)Mathf.RoundToInt(Mathf.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2)));
	}

	/// <summary>
	/// One search node: costStart is the accumulated step cost, costEnd the scaled estimate to the
	/// finish, and cost their sum, which orders the heap.
	/// </summary>
	public struct AStarList
	{
		public Vector2i index;
		public Vector2i parentIndex;
		public ushort cost;
		public ushort costStart;
		public ushort costEnd;
	}
}
