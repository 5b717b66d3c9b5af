/*
 * Keeps a square grid of cells over the room floor and gives pets A* paths across it. Start runs
 * as a coroutine and waits a frame before it reads the room corners and depth range, so nothing
 * here is ready until isInit is set. After that, Update rebuilds the grid every frame: room item
 * and NavigationBlock bounds mark cells blocked in navigator.map, and pet bounds fill
 * occupiedMapByPet with the pets standing in each cell. GetNextPath, GetCellByPosition and
 * GetPathPosition convert between world X/Z and cell indices with the same from/step values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PetsM3;

public class PetNavigator : MonoBehaviour
{
	private struct CellInfo
	{
		public int occupied;
		public List<PetAI> petsInCell;

		/// <summary>
		/// Returns true as soon as any listed pet is not the given one, so a cell holding only the
		/// given pet gives false. An empty list also gives false.
		/// </summary>
		public bool IsAnotherPetInCell(PetAI pet)
		{
			bool ret = false;
			foreach (PetAI p in petsInCell) {
				ret = !p.Equals(pet);
				if (ret) {
					break;
				}
			}

			return ret;
		}

		public bool IsPetInCell(PetAI pet)
		{
			bool ret = false;
			foreach (PetAI p in petsInCell) {
				ret = p.Equals(pet);
				if (ret) {
					break;
				}
			}

			return ret;
		}
	}

    private AStarCells navigator;
    private int densityX;
    private int densityY;
	private Vector3 from, to;
    private Vector2 step;
    private Bounds[] blocks;
	/// <summary>
	/// Holds the same (density+1) by (density+1) cells as navigator.map. The per-cell lists are
	/// created once and reused every frame.
	/// </summary>
	private CellInfo[,] occupiedMapByPet;
	private bool isInit;

    /// <summary>
    /// Set in Awake, so other scripts can read it before Start has built the grid.
    /// </summary>
    public static PetNavigator instance;

    public int density = 5;
    public float petRadius = 3f;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Both axes use the same density, and each axis has density+1 cells because the grid counts
    /// corner points. For example, density 5 with corners at x = -10 and x = 10 gives step.x = 4,
    /// so the cells sit at -10, -6, and so on up to 10.
    /// </summary>
    IEnumerator Start()
    {
        densityY = density;
        densityX = densityY;

        navigator = new AStarCells();
        navigator.map = new byte[densityX + 1, densityY + 1];
		occupiedMapByPet = new CellInfo[densityX + 1, densityY + 1];

        // Waits one frame before calling FindObjectOfType so that RoomSettings and RoomItemManager
        // have been set up by then.
        yield return null;

        RoomSettings settings = FindObjectOfType<RoomSettings>();

        from = settings.leftCorner.position;
        to = settings.rightCorner.position;
        from.z = RoomItemManager.instance.minDistance;
        to.z = RoomItemManager.instance.maxDistance;
        step = new Vector2((to.x - from.x) / densityX, (to.z - from.z) / densityY);

        yield return null;

        InitNavigationBlocks();

        RefreshNavigationMap();

		isInit = true;
    }

    void InitNavigationBlocks()
    {
        GameObject[] objects = GameObject.FindGameObjectsWithTag("NavigationBlock");
        blocks = new Bounds[objects.Length];
        for (int i = 0; i < objects.Length; i++)
        {
            blocks[i] = objects[i].GetComponentInChildren<Renderer>(true).bounds;
        }
    }

    public void RefreshNavigationMap()
    {
        // Only the occupied flag is reset here, not the pet lists. MarkMap clears a list the first
        // time a pet marks that cell in the current refresh.
        for (int i = 0; i <= densityX; i++)
            for (int j = 0; j <= densityY; j++)
            {
                navigator.map[i, j] = 0;
				occupiedMapByPet[i, j].occupied = 0;
				if (occupiedMapByPet[i, j].petsInCell == null) {
					occupiedMapByPet[i, j].petsInCell = new List<PetAI>();
				}
            }

        RoomItem[] items = RoomItemManager.instance.gameObject.GetComponentsInChildren<RoomItem>();
        for (int i = 0; i < items.Length; i++)
        {
            PetAnimator pet = items[i].GetCom<PetAnimator>();
            if (!pet)
            {
                Bounds b = items[i].GetComponent<Renderer>().bounds;
                // Subtracting a negative z offset from min and adding it to max raises min.z and
                // lowers max.z by petRadius, since densityX equals densityY. If the item is
                // thinner than that in z, min ends up above max, and GetLocalBounds swaps them
                // back.
                b.min -= new Vector3(0, 0, - petRadius * densityX / densityY);
                b.max += new Vector3(0, 0, - petRadius * densityX / densityY);
                MarkMap(b);
            }
            else
            {
				if (!pet.colliderController) {
					Debug.LogWarning("Pet Collider Controller is null!");
					continue;
				}
				if (!pet.colliderController.rend) {
					Debug.LogWarning("Pet Renderer is null!");
					continue;
				}
                Bounds b = pet.colliderController.rend.bounds;
                // Shrinks a pet's footprint by half of petRadius on each X and Z side, so a pet
                // covers fewer cells than its renderer.
                b.min += new Vector3(petRadius * 0.5f, 0, petRadius * 0.5f);
                b.max -= new Vector3(petRadius * 0.5f, 0, petRadius * 0.5f);
                MarkMap(b, pet.GetComponent<PetAI>());
            }
        }

        // Static blockers are marked last and only ever set cells to 1, so running them after the
        // pets does not change the result.
        for (int i = 0; i < blocks.Length; i++)
            MarkMap(blocks[i]);
    }

    void MarkMap(Bounds b, PetAI petAI = null)
    {
        Vector4 localBounds = GetLocalBounds(b);

        int minX = (int)localBounds.x;
        int maxX = (int)localBounds.y;
        int minY = (int)localBounds.z;
        int maxY = (int)localBounds.w;

        for (int i = minX; i <= maxX; i++)
        {
            for (int j = minY; j <= maxY; j++)
            {
				// Items with no PetAI mark cells blocked for A*. Pets only record that they occupy
				// a cell, so several pets can share one cell.
				if (!petAI) {
					navigator.map[i, j] = 1;
				} else {
					if (occupiedMapByPet[i, j].occupied == 0) {
						occupiedMapByPet[i, j].petsInCell.Clear();
					}
					occupiedMapByPet[i, j].occupied = 1;
					occupiedMapByPet[i, j].petsInCell.Add(petAI);
				}
            }
        }
    }

    /// <summary>
    /// Rounds each bound to the nearest cell index and clamps it into the grid. The result packs
    /// the indices as (minX, maxX, minY, maxY). For example, with from.x = 0 and step.x = 2, x
    /// values from 3.1 to 8.8 map to 1.55 → 2 and 4.4 → 4, so cells 2 through 4 are covered.
    /// </summary>
    Vector4 GetLocalBounds(Bounds b)
    {
        int minX = Mathf.RoundToInt((b.min.x - from.x) / step.x);
        int maxX = Mathf.RoundToInt((b.max.x - from.x) / step.x);
        int minY = Mathf.RoundToInt((b.min.z - from.z) / step.y);
        int maxY = Mathf.RoundToInt((b.max.z - from.z) / step.y);
        minX = Mathf.Clamp(minX, 0, densityX);
        maxX = Mathf.Clamp(maxX, 0, densityX);
        minY = Mathf.Clamp(minY, 0, densityY);
        maxY = Mathf.Clamp(maxY, 0, densityY);

        if (minX > maxX)
            Swap(ref minX, ref maxX);
        if (minY > maxY)
            Swap(ref minY, ref maxY);

        return new Vector4(minX, maxX, minY, maxY);
    }

    void Swap(ref int x, ref int y)
    {
        int temp = x;
        x = y;
        y = temp;
    }

    /// <summary>
    /// In the editor, draws every grid edge in translucent red, then draws white over each edge
    /// between two free cells. Each point gets a short vertical tick showing whether that cell is
    /// free.
    /// </summary>
    void Update()
    {
		if (!isInit) {
			return;
		}
        RefreshNavigationMap();

        if (Application.isEditor)
        {
            // Slopes the depth axis from maxHeight at j = 0 down to minHeight at j = densityY,
            // matching the height that the lerp below gives each row.
            Vector3 stepDir = (Vector3.forward * (RoomItemManager.instance.minDistance - RoomItemManager.instance.maxDistance) / densityY +
                               Vector3.up * (RoomItemManager.instance.maxHeight - RoomItemManager.instance.minHeight) / densityY).normalized;
            Vector3 point = Vector3.zero;
            Color valid = Color.white;
            Color invalid = new Color(1, 0, 0, 0.25f);
            for (int i = 0; i <= densityX; i++)
                for (int j = 0; j <= densityY; j++)
                {
                    point.x = from.x + i * step.x;
                    point.y = Mathf.Lerp(RoomItemManager.instance.maxHeight, RoomItemManager.instance.minHeight, (float)j / densityY);
                    point.z = from.z + j * step.y;

                    if (i > 0)
                        Debug.DrawRay(point, Vector3.left * step.x, invalid);
                    if (j > 0)
                        Debug.DrawRay(point, -stepDir * step.y, invalid);

                    if (i < densityX)
                        Debug.DrawRay(point, Vector3.right * step.x, invalid);
                    if (j < densityY)
                        Debug.DrawRay(point, stepDir * step.y, invalid);

					if (navigator.map[i, j] == 0 && occupiedMapByPet[i, j].occupied == 0) {
                        if (i > 0 && navigator.map[i - 1, j] == 0 && occupiedMapByPet[i - 1, j].occupied == 0)
                            Debug.DrawRay(point, Vector3.left * step.x, valid);
                        if (j > 0 && navigator.map[i, j - 1] == 0 && occupiedMapByPet[i, j - 1].occupied == 0)
                            Debug.DrawRay(point, -stepDir * step.y, valid);

                        if (i < densityX && navigator.map[i + 1, j] == 0 && occupiedMapByPet[i + 1, j].occupied == 0)
                            Debug.DrawRay(point, Vector3.right * step.x, valid);
                        if (j < densityY && navigator.map[i, j + 1] == 0 && occupiedMapByPet[i, j + 1].occupied == 0)
                            Debug.DrawRay(point, stepDir * step.y, valid);
                    }

					Debug.DrawRay(point, Vector3.up * 0.1f, navigator.map[i, j] == 0 && occupiedMapByPet[i, j].occupied == 0 ? valid : invalid);
                }
        }
    }

    public void DebugDrawCell(Vector2i cell, Color color)
    {

    }

    /// <summary>
    /// Rounds the pet's X/Z position to a cell. If no target is given, it picks a random cell:
    /// Random.Range with an int upper bound excludes that bound, so densityX + 1 makes the last
    /// column possible. Pathing starts from the nearest free cell rather than the raw cell. The
    /// found path is copied into nav after it is cleared.
    /// </summary>
    public bool GetNextPath(Vector3 petPos, Vector2i? targetPos, ref List<Vector2i> nav)
    {
        int minX = Mathf.RoundToInt((petPos.x - from.x) / step.x);
        int minY = Mathf.RoundToInt((petPos.z - from.z) / step.y);
        minX = Mathf.Clamp(minX, 0, densityX);
        minY = Mathf.Clamp(minY, 0, densityY);
        int maxX = targetPos.HasValue ? targetPos.Value.x : Random.Range(0, densityX + 1);
        int maxY = targetPos.HasValue ? targetPos.Value.y : Random.Range(0, densityY + 1);

		bool ret = navigator.FindPath(
			navigator.FindClosestFreeCell(minX, minY),
            new Vector2i(maxX, maxY));

        nav.Clear();
        nav.AddRange(navigator.path);
		return ret;
    }

	public Vector2i GetClosestFreeCellByPosition(Vector3 position) {
		return navigator.FindClosestFreeCell(GetCellByPosition(position));
	}

	public Vector2i GetCellByPosition(Vector3 position) {
		int minX = Mathf.RoundToInt((position.x - from.x) / step.x);
		int minY = Mathf.RoundToInt((position.z - from.z) / step.y);
		minX = Mathf.Clamp(minX, 0, densityX);
		minY = Mathf.Clamp(minY, 0, densityY);
		return new Vector2i(minX, minY);
	}

	/// <summary>
	/// Inverse of GetCellByPosition without the rounding: cell (2, 1) maps to from.x + 2·step.x and
	/// from.z + step.y. The caller supplies the height.
	/// </summary>
	public Vector3 GetPathPosition(Vector2i pos, float y) {
		return new Vector3(
            from.x + pos.x * step.x,
			y,
            from.z + pos.y * step.y);
	}

	/// <summary>
	/// Reports a conflict if the next cell holds some other pet. It also reports one if the pet is
	/// moving, its current cell is occupied, and this pet is not among that cell's occupants.
	/// </summary>
	public bool IsCellOccupiedByAnotherPet(Vector2i cellIndex, Vector2i nextCellIndex, PetAI petAI) {
		bool ret = false;

		if (occupiedMapByPet[nextCellIndex.x, nextCellIndex.y].occupied != 0 &&
			occupiedMapByPet[nextCellIndex.x, nextCellIndex.y].IsAnotherPetInCell(petAI)) {
			ret = true;
		}

		if (!ret && nextCellIndex != cellIndex &&
			occupiedMapByPet[cellIndex.x, cellIndex.y].occupied != 0 && !occupiedMapByPet[cellIndex.x, cellIndex.y].IsPetInCell(petAI)) {
			ret = true;
		}

		return ret;
	}

	/// <summary>
	/// Bounds use the (minX, maxX, minY, maxY) layout returned by GetLocalBounds.
	/// </summary>
	bool IsValueInBounds(Vector2i value, Vector4 bounds) {
		return value.x >= bounds.x &&
			value.x <= bounds.y &&
			value.y >= bounds.z &&
			value.y <= bounds.w;
	}
}
