/*
 * Models one board square, which owns the plate layers under a piece, up to two lockers, the piece
 * itself and a time lock. Init builds this content from LevelCellData. UpdateCell is the per-frame
 * driver: it counts the time lock down and updates the lockers and the piece. When the cell is
 * empty, it spawns a piece, draws one through a portal or pulls one from above through
 * GetTopCellToFallFrom. CheckChangingCell keeps cells that are part of a swap out of the fall
 * logic. OnMatch, OnHit and OnNearMatch send damage to the lockers first, then to the piece or
 * plate.
 */
using UnityEngine;
using System;

namespace Match3
{
    public class LevelCell : MonoBehaviour2D
    {
        public enum ActionProperty
        {
            None,
            CanBeMoved,
            CanBeClicked,
            CanBeMovedOrClicked
        }
        public LevelCellData data;
        public int countPlates;
        internal LevelPlate plate;
        internal LevelObject levelObject;
        internal CellLocker firstLocker;
        internal CellLocker secondLocker;
        Level _level;
        public int x;
        public int y;
        internal bool nearMatch;
        internal float appearEffectTimer;
        internal LevelCell portalFrom;
        internal LevelCell portalTo;
        float _lockTimer;
        int currentY;
        int currentYMax;
        /// <summary>
        /// Column offsets for the left and right diagonal neighbours, indexed by a random side so
        /// that neither direction is favoured.
        /// </summary>
        int[] dx = new int[] { -1, 1 };
        /// <summary>
        /// Defaults to CanBeMovedOrClicked; the value None is reported as ManuallyLocked.
        /// </summary>
        ActionProperty cellActionProperty = ActionProperty.CanBeMovedOrClicked;

        /// <summary>
        /// The setter reports changes only: going from zero or less to above zero calls
        /// OnCellLocked, and going from above zero to zero or less calls OnCellUnlocked. UpdateCell
        /// subtracts deltaTime every frame, so the timer keeps falling below zero; 0.1 minus 0.16
        /// gives -0.06 and fires the unlock once, and later subtractions fire nothing.
        /// </summary>
        internal float lockTimer
        {
            get
            {
                return _lockTimer;
            }
            set
            {
                float oldValue = _lockTimer;
                _lockTimer = value;
                if (oldValue > 0)
                {
                    if (_lockTimer <= 0 && _level)
                    {
                        _level.OnCellUnlocked(this);
                    }
                }
                else if (_lockTimer > 0 && _level)
                {
                    _level.OnCellLocked(this);
                }
            }
        }

        public bool isSpawner
        {
            get
            {
                return data != null && data.isSpawner;
            }
        }

        /// <summary>
        /// A cell covered by a locker or locked by time never counts as empty, so pieces do not
        /// fall into it.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return levelObject == null && !hasLockerOrLockedByTime;
            }
        }

        public bool hasLockerOrLockedByTime
        {
            get
            {
                return firstLocker != null || secondLocker != null || isLockedByTime;
            }
        }

        public bool hasLocker
        {
            get
            {
                return firstLocker != null || secondLocker != null;
            }
        }

        public bool isLockedByTime
        {
            get
            {
                return _lockTimer > 0;
            }
        }

        public ActionProperty CellActionProperty
        {
            get
            {
                return cellActionProperty;
            }
            set
            {
                cellActionProperty = value;
            }
        }

        public bool Movable
        {
            get
            {
                return cellActionProperty == ActionProperty.CanBeMoved || cellActionProperty == ActionProperty.CanBeMovedOrClicked;
            }
        }

        public bool Clickable
        {
            get
            {
                return cellActionProperty == ActionProperty.CanBeClicked || cellActionProperty == ActionProperty.CanBeMovedOrClicked;
            }
        }

        public bool ManuallyLocked
        {
            get
            {
                return cellActionProperty == ActionProperty.None;
            }
        }

        public override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// With null data the cell stays bare. Outside editor mode, levelObjectId 0 picks a random
        /// gem, a positive id places that gem and a negative id leaves the cell empty. Lockers are
        /// built last, from the same data.
        /// </summary>
        public void Init(Level level, LevelCellData data)
        {
            this.data = data;
            _level = level;
            if (data != null)
            {
                CreatePlate(data.countPlates);
                if (level.isEditorMode)
                {
                    CreateLevelObjectEditor();
                }
                else
                {
                    if (data.levelObjectId == 0)
                    {
                        CreateRandomGem();
                    }
                    else if (data.levelObjectId > 0)
                    {
                        CreateGem(data.levelObjectId);
                    }
                }
                CreateFirstLocker();
                CreateSecondLocker();
            }
        }

        /// <summary>
        /// Pieces come from the level's cache. On any exception the id is logged and null is
        /// returned, and the cell is left empty because its old piece was already removed.
        /// </summary>
        public LevelObject CreateGem(int id)
        {
            try
            {
                DestroyLevelObject();
                GameObject go = _level.GetFromCache(_level.levelObjects[id].gameObject, transform.position, Quaternion.identity);
                levelObject = go.GetComponent<LevelObject>();
                levelObject.Init(_level, this, true);
                levelObject.SetState(LevelObject.LevelObjectState.Idle);
                return levelObject;
            }
            catch
            {
                Debug.Log("id: " + id);
                return null;
            }
        }

        public LevelObject CreateRandomGem()
        {
            DestroyLevelObject();
            return CreateGem(_level.GetNextRandomGemId());
        }

        public LevelObject CreateLevelObject(GameObject prefab, bool createFromCellData = true)
        {
            DestroyLevelObject();
            GameObject go = _level.GetFromCache(prefab, transform.position, Quaternion.identity);
            levelObject = go.GetComponent<LevelObject>();
            levelObject.Init(_level, this, createFromCellData);
            return levelObject;
        }

        public void DestroyContent()
        {
            DestroyLevelObject();
            DestroyFirstLocker();
            DestroySecondLocker();
            DestroyPlate();
        }

        /// <summary>
        /// The plate is hit when the destroyed piece belongs to a match (matchId 0 or more) or is a
        /// Bonus.
        /// </summary>
        public void OnLevelObjectDestroying()
        {
            if (levelObject && levelObject.matchId >= 0 || levelObject is Bonus)
            {
                HitPlate();
            }
        }

        /// <summary>
        /// Removes one plate layer and rebuilds the plate with the break effect, so two plates drop
        /// to one. OnHitPlate is reported only when a layer existed; a count of zero stays zero.
        /// </summary>
        private void HitPlate(float delay = 0)
        {
            bool hadPlate = countPlates > 0;
            if (countPlates > 0)
            {
                countPlates--;
            }
            CreatePlate(countPlates, true);
            if (hadPlate)
            {
                _level.OnHitPlate(this);
            }
        }

        /// <summary>
        /// The plate count selects its prefab counting from one, so 1 uses cellPlatesPrefabs[0]. A
        /// count of zero or less leaves no plate.
        /// </summary>
        public void CreatePlate(int countPlates, bool effect = false)
        {
            DestroyPlate(effect);
            this.countPlates = countPlates;
            if (countPlates > 0)
            {
                plate = Instantiate(_level.cellPlatesPrefabs[countPlates - 1], transform.position, transform.rotation).GetComponentInChildren<LevelPlate>();
            }
        }

        public void DestroyPlate(bool effect = false)
        {
            if (plate)
            {
                if (effect && plate.onBreak)
                {
                    Instantiate(plate.onBreak, transform.position, Quaternion.identity);
                }
                Destroy(plate.gameObject);
            }
        }

        /// <summary>
        /// The piece clears its own content and is then returned to the level's cache instead of
        /// being destroyed.
        /// </summary>
        public void DestroyLevelObject()
        {
            if (levelObject)
            {
                levelObject.DestroyContent();
                _level.PutToCache(levelObject);
                levelObject = null;
            }
        }

        /// <summary>
        /// Editor placement instantiates the piece directly instead of using the cache. It names
        /// the object by id and coordinates, turns the animator off and sets full alpha and scale.
        /// Here id 0 places levelObjects[0] itself, where play mode would pick a random gem.
        /// </summary>
        public void CreateLevelObjectEditor()
        {
            DestroyLevelObject();
            if (data.levelObjectId >= 0)
            {
                LevelObject prefab = _level.levelObjects[data.levelObjectId];
                GameObject go = Instantiate(prefab.gameObject, transform.position, Quaternion.identity);
                go.name = "LO " + data.levelObjectId + " [" + x + ", " + y + "]";
                levelObject = go.GetComponent<LevelObject>();
                levelObject.prefabSource = prefab.gameObject;
                levelObject.Init(_level, this, true);
                if (levelObject._animator)
                {
                    levelObject._animator.enabled = false;
                }
                levelObject.SetAlpha(1);
                levelObject.SetScale(1);
                levelObject.SetOrder(0);
            }
        }

        public void DestroyFirstLocker()
        {
            if (firstLocker)
            {
                Destroy(firstLocker.gameObject);
            }
        }

        public void CreateFirstLocker()
        {
            if (data.firstLockerId >= 0)
            {
                GameObject locker = Instantiate(_level.cellLockers[data.firstLockerId], transform.position, Quaternion.identity);
                firstLocker = locker.GetComponent<CellLocker>();
                firstLocker.Init(this);
            }
        }

        /// <summary>
        /// Prefers the cell straight below, then the two diagonals in random order. A cell
        /// qualifies only if it exists, is empty and is not part of a swap. A diagonal also needs
        /// nothing above it that can fall straight in, so pieces slide sideways only into cells
        /// their own column cannot fill. Row 0 returns null.
        /// </summary>
        internal LevelCell GetBottomCellToFallDown()
        {
            if (y > 0)
            {
                LevelCell cell = _level.cells[x, y - 1];
                cell = CheckChangingCell((cell != null && cell.IsEmpty) ? cell : null);
                if (cell != null)
                {
                    return cell;
                }
                int side = UnityEngine.Random.Range(0, 2);
                int cx = x + dx[side];
                if (cx >= 0 && cx < Level.width)
                {
                    cell = _level.cells[cx, y - 1];
                    cell = CheckChangingCell((cell != null && cell.IsEmpty) ? cell : null);
                    if (cell != null && !cell.AnyCanFallFromTop())
                    {
                        return cell;
                    }
                }
                cx = x + dx[1 - side];
                if (cx >= 0 && cx < Level.width)
                {
                    cell = _level.cells[cx, y - 1];
                    cell = CheckChangingCell((cell != null && cell.IsEmpty) ? cell : null);
                    if (cell != null && !cell.AnyCanFallFromTop())
                    {
                        return cell;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the cell whose piece should drop toward this one. It first walks up through empty
        /// cells to the first occupied cell or hole. An idle, fallable piece there is returned. A
        /// falling, destroying or spawning piece, a spawner or a time lock returns null instead.
        /// Otherwise the neighbouring columns are searched from that height down to one row above
        /// this cell, with the side chosen at random for each row.
        /// </summary>
        internal LevelCell GetTopCellToFallFrom()
        {
            if (isLockedByTime)
            {
                return null;
            }
            LevelCell above = null;
            currentY = y + 1;
            while (currentY < Level.height)
            {
                above = _level.cells[x, currentY];
                if ((above == null || !above.IsEmpty))
                {
                    break;
                }
                if (above.isLockedByTime)
                {
                    return null;
                }
                currentY++;
            }
            currentYMax = currentY;
            if (above)
            {
                if (above.isLockedByTime)
                {
                    return null;
                }
                if (!above.hasLocker)
                {
                    if (above.levelObject && above.levelObject.fallable)
                    {
                        switch (above.levelObject.State)
                        {
                            case LevelObject.LevelObjectState.Idle:
                                return above;
                            case LevelObject.LevelObjectState.Falling:
                            case LevelObject.LevelObjectState.Destroying:
                            case LevelObject.LevelObjectState.Spawning:
                                return null;
                        }
                    }
                    else if (above.isSpawner)
                    {
                        return null;
                    }
                }
            }
            // Clamp is needed because the scan can end one past the top row.
            currentY = Mathf.Clamp(currentY, 0, Level.height - 1);
            // With y at 2 and every cell above empty on a 9-row board, the scan ends at 9 and is
            // clamped to 8, so rows 8 down to 3 are searched.
            while (currentY > y)
            {
                int side = UnityEngine.Random.Range(0, 2);
                for (int i = 0; i < 2; i++)
                {
                    int cxx = x + dx[side];
                    side = 1 - side;
                    if (Level.IsValidCoords(cxx, currentY))
                    {
                        LevelCell neighbour = _level.cells[cxx, currentY];
                        if (neighbour && neighbour.levelObject && neighbour.levelObject.fallable && !neighbour.hasLockerOrLockedByTime && neighbour.levelObject.State == LevelObject.LevelObjectState.Idle)
                        {
                            LevelCell below = neighbour.GetBottomCell();
                            // A neighbour whose own lower cell is locked by time is skipped, and
                            // the other side is tried.
                            if (below && below.isLockedByTime)
                            {
                                continue;
                            }
                            return neighbour;
                        }
                    }
                }
                currentY--;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the cell is either end of any running ChangeItemLevelAction, so cells
        /// in a swap are not picked as fall targets. Otherwise it returns the cell unchanged.
        /// </summary>
        LevelCell CheckChangingCell(LevelCell levelCell)
        {
            for (int i = 0; i < _level.currentLevelActions.Count; i++)
            {
                ChangeItemLevelAction change = _level.currentLevelActions[i] as ChangeItemLevelAction;
                if (change != null)
                {
                    if (change.fromCell == levelCell)
                    {
                        return null;
                    }
                    if (change.toCell == levelCell)
                    {
                        return null;
                    }
                }
            }
            return levelCell;
        }

        /// <summary>
        /// Walks up this column from this cell's row. A hole or locked cell gives false, and a
        /// spawner or portal gives true. Empty cells are passed over, and the first piece found
        /// decides by its fallable flag.
        /// </summary>
        bool AnyCanFallFromTop()
        {
            for (int i = y; i < Level.height; i++)
            {
                if (Level.IsValidCoords(x, i))
                {
                    LevelCell cell = _level.cells[x, i];
                    if (cell == null || cell.hasLockerOrLockedByTime)
                    {
                        return false;
                    }
                    // portalFrom here refers to the cell where the search started, not to the cell being scanned.
                    if (cell.data.isSpawner || portalFrom)
                    {
                        return true;
                    }
                    if (cell.levelObject == null)
                    {
                        continue;
                    }
                    return cell.levelObject.fallable;
                }
            }
            return false;
        }

        public void DestroySecondLocker()
        {
            if (secondLocker)
            {
                Destroy(secondLocker.gameObject);
            }
        }

        public void CreateSecondLocker()
        {
            if (data.secondLockerId >= 0)
            {
                GameObject locker = Instantiate(_level.secondCellLockers[data.secondLockerId], transform.position, Quaternion.identity);
                secondLocker = locker.GetComponent<CellLocker>();
                secondLocker.Init(this);
            }
        }

        /// <summary>
        /// A first locker takes the match entirely. Otherwise a second locker is broken instead of
        /// the piece, and a busy piece is left alone.
        /// </summary>
        public void OnMatch(float delay)
        {
            if (firstLocker)
            {
                return;
            }
            if (secondLocker != null)
            {
                secondLocker.OnDestroyLocker(delay);
            }
            else if (levelObject != null && !levelObject.IsBusy)
            {
                levelObject.OnMatch(delay);
            }
        }

        /// <summary>
        /// Unlike OnMatch, a hit also reaches the first locker, with the second locker taken before
        /// the first. An empty cell passes the hit to its plate.
        /// </summary>
        public void OnHit(float delay)
        {
            if (secondLocker != null)
            {
                secondLocker.OnDestroyLocker(delay);
            }
            else if (firstLocker != null)
            {
                firstLocker.OnDestroyLocker(delay);
            }
            else if (levelObject == null)
            {
                HitPlate(delay);
            }
            else if (!levelObject.IsBusy)
            {
                levelObject.OnHit(delay);
            }
        }

        public void UpdateCell()
        {
            // Assigning through the property lets the unlock event fire on the frame the timer
            // crosses zero.
            lockTimer -= _level.deltaTime;
            if (firstLocker)
            {
                firstLocker.UpdateLocker();
            }
            if (secondLocker)
            {
                secondLocker.UpdateLocker();
            }
            if (levelObject)
            {
                levelObject.UpdateObject();
            }
            else
            {
                // Only empty cells act here. A portal exit pulls the idle piece from its
                // portalFrom cell, and a spawner creates a piece in Spawning state one cellSize
                // above itself.
                if (isSpawner || portalFrom)
                {
                    if (levelObject == null && !hasLockerOrLockedByTime)
                    {
                        if (portalFrom)
                        {
                            if (CheckChangingCell(portalFrom) && !portalFrom.hasLockerOrLockedByTime && portalFrom.levelObject && portalFrom.levelObject.State == LevelObject.LevelObjectState.Idle)
                            {
                                _level.OnLevelObjectGoToPortal(portalFrom.levelObject);
                            }
                        }
                        else
                        {
                            GameObject go = _level.GetFromCache(_level.GetNextRandomObject(this), transform.position + Vector3.up * _level.cellSize, Quaternion.identity);
                            levelObject = go.GetComponent<LevelObject>();
                            levelObject.Init(_level, this, false);
                            levelObject.SetState(LevelObject.LevelObjectState.Spawning);
                            // The new piece is sped up to keep pace with a falling piece below. It
                            // tries below, then below-left, then below-right, and stops at the
                            // first one that applies.
                            if (!SetSpawnedLevelObjectSpeed(GetBottomCell()))
                            {
                                if (!SetSpawnedLevelObjectSpeed(GetBottomLeftCell()))
                                {
                                    SetSpawnedLevelObjectSpeed(GetBottomRightCell());
                                }
                            }
                        }
                    }
                }
                else if (!hasLockerOrLockedByTime && CheckChangingCell(this))
                {
                    LevelCell source = GetTopCellToFallFrom();
                    if (source != null && source.levelObject && source.levelObject.State == LevelObject.LevelObjectState.Idle)
                    {
                        LevelObject piece = source.levelObject;
                        // The piece moves one row below its source, in this cell's column:
                        // straight down for a piece above, or sideways into this column for a
                        // diagonal neighbour.
                        piece.SetCell(_level.cells[x, source.y - 1]);
                        piece.SetState(LevelObject.LevelObjectState.Falling);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the spawned piece to half the falling neighbour's speed only if that is faster. A
        /// neighbour at 8 sets it to 4; if the spawned piece already moves at 4 or more, the method
        /// returns false and the next neighbour is tried.
        /// </summary>
        bool SetSpawnedLevelObjectSpeed(LevelCell cell)
        {
            if (cell && cell.levelObject && cell.levelObject.State == LevelObject.LevelObjectState.Falling && levelObject._speed < cell.levelObject._speed * 0.5f)
            {
                levelObject._speed = cell.levelObject._speed * 0.5f;
                return true;
            }
            return false;
        }

        private void MarkNearHitCell(int cx, int cy)
        {
            if (Level.IsValidCoords(cx, cy))
            {
                LevelCell cell = _level.cells[cx, cy];
                if (cell != null)
                {
                    cell.nearMatch = true;
                }
            }
        }

        /// <summary>
        /// A cell with only a first locker takes a zero-delay hit on it. A cell with no locker or
        /// time lock passes the near match to its piece. A second locker blocks it.
        /// </summary>
        public void OnNearMatch()
        {
            if (firstLocker && !secondLocker)
            {
                OnHit(0);
            }
            else if (!hasLockerOrLockedByTime && levelObject != null)
            {
                levelObject.OnNearMatch();
            }
        }

        /// <summary>
        /// Returns the piece's own result, or false when the cell is empty or the piece is busy.
        /// </summary>
        internal bool OnClick()
        {
            if (levelObject && !levelObject.IsBusy)
            {
                return levelObject.OnClick();
            }
            return false;
        }

        public void SetPlateAlpha(float alpha)
        {
            if (plate)
            {
                plate.SetAlpha(alpha);
            }
        }

        public void SetPlateScale(float scale)
        {
            if (plate)
            {
                plate.SetScale(scale);
            }
        }

        public void SetLevelObjectAlpha(float alpha)
        {
            if (levelObject)
            {
                levelObject.SetAlpha(alpha);
            }
        }

        public void SetLevelObjectScale(float scale)
        {
            if (levelObject)
            {
                levelObject.SetScale(scale);
            }
        }

        public void SetLockersAlpha(float alpha)
        {
            if (firstLocker)
            {
                firstLocker.SetAlpha(alpha);
            }
            if (secondLocker)
            {
                secondLocker.SetAlpha(alpha);
            }
        }

        public void SetLockersScale(float scale)
        {
            if (firstLocker)
            {
                firstLocker.SetScale(scale);
            }
            if (secondLocker)
            {
                secondLocker.SetScale(scale);
            }
        }

        /// <summary>
        /// Cells on the board edge return null, and cells inside can still return null where the
        /// board has holes.
        /// </summary>
        public LevelCell GetBottomCell()
        {
            if (y > 0)
            {
                return _level.cells[x, y - 1];
            }
            return null;
        }

        public LevelCell GetBottomLeftCell()
        {
            if (y > 0 && x > 0)
            {
                return _level.cells[x - 1, y - 1];
            }
            return null;
        }

        public LevelCell GetBottomRightCell()
        {
            if (y > 0 && x < Level.width - 1)
            {
                return _level.cells[x + 1, y - 1];
            }
            return null;
        }

        /// <summary>
        /// Euclidean distance in grid units: (0,0) to (3,4) gives 5.
        /// </summary>
        public float DistanceTo(LevelCell levelCell)
        {
            return new Vector3(levelCell.x - x, levelCell.y - y).magnitude;
        }
    }
}
