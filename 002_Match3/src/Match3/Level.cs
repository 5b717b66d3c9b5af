using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Match3
{
    /// <summary>
    /// Owns the 12 x 9 board: builds the cells from level data, runs cells, pieces and actions
    /// each frame, finds matches, takes the player's drags and taps, and ends the level when the
    /// goals are met or the moves or seconds run out. Row 0 is the bottom row.
    /// </summary>
    public class Level : MonoBehaviour
    {
        public enum LevelState
        {
            None,
            GamePlay,
            WaitingTutorial,
            CellTutorial,
            UITutorial
        }

        [System.Serializable]
        public class LevelAudios
        {
            public AudioClip change;
            public AudioClip bounce;
            public AudioClip enableFans;
        }

        public const int width = 12;
        public const int height = 9;
        internal const int superBonusId = 14;

        public static Level instance;

        // Handed over by the scene that opens the level, and back to the scene it returns to.
        public static LevelData levelDataToLoad;
        public static ServerLevelInfo levelInfo;
        public static string levelName;
        public static string sceneNameToReturn = "main_menu";
        public static LevelStatistic stats;
        public static List<LevelStatistic> attempts = new List<LevelStatistic>();

        public bool isEditorMode;
        public Camera levelCamera;
        public float cellSize = 1;
        public GameObject cellPrefab;
        public GameObject cell2Prefab;
        public GameObject borderPrefab;
        public GameObject spawnerMarker;
        public GameObject portalMarker;
        public LevelObject[] levelObjects;
        public GameObject[] levelObjectsLockers;
        public GameObject[] cellLockers;
        public GameObject[] secondCellLockers;
        public GameObject[] cellPlatesPrefabs;
        public int bombId = 7;
        public int dynamiteId = 8;
        public float gemFallingAcceleration = 30;
        public float maxFallSpeed = 15;
        public float gemBouceSpeedReduction = 0.3f;
        public float superBonusMax = 1;
        public GameObject superBonusProgress;
        public LevelAudios levelAudios = new LevelAudios();
        public AudioSource audioSource;
        public LevelTarget[] levelTargets;
        public Text levelNameText;
        public Text stepsOrSecondsText;
        public GameObject startWindow;
        public Button startButton;
        public GameObject resultWindow;
        public GameObject winTitle;
        public GameObject loseTitle;
        public Transform resultTargetsParent;
        public Button resultButton;
        public TutorialID bombTutorial = TutorialID.None;

        public LevelData levelData;
        public LevelCell[,] cells = new LevelCell[width, height];
        internal LevelCellActionInfo[,] cellsActions = new LevelCellActionInfo[width, height];
        public LevelState _state;
        public bool _updateMatches;
        public bool processCellActions;
        public bool levelCompleted;
        public float deltaTime;
        public float time;
        public float idleTime;
        public float superBonusValue;
        public List<ILevelAction> currentLevelActions = new List<ILevelAction>();
        public List<ILevelAction> inputLockers = new List<ILevelAction>();
        public List<LevelObject> freeLevelObjects = new List<LevelObject>();
        public List<LevelObject> _gemsInAction = new List<LevelObject>();
        public List<LevelCell> _lockedCells = new List<LevelCell>();
        public List<LevelTarget> _currentLevelTargets = new List<LevelTarget>();
        public LevelObject _lowestFood;

        // The cell under the mouse, refreshed every frame.
        public int x;
        public int y;
        public bool isValidCoords;
        public LevelCell cellOnMouse;

        readonly Dictionary<GameObject, Stack<GameObject>> _cache = new Dictionary<GameObject, Stack<GameObject>>();
        readonly List<GameObject> _borders = new List<GameObject>();
        readonly List<GameObject> _markers = new List<GameObject>();
        float _mouseX;
        float _mouseY;
        LevelCell _dragCell;
        int _steps;
        float _playTime;
        int _fansLeft;
        Slider _superBonusSlider;

        public bool IsAnyAction
        {
            get
            {
                return _gemsInAction.Count > 0 || _lockedCells.Count > 0 || currentLevelActions.Count > 0 || processCellActions || _updateMatches;
            }
        }

        public bool TutorialEnabled
        {
            get
            {
                return !levelCompleted;
            }
        }

        int StepsOrSecondsLeft
        {
            get
            {
                return levelData.stepsOrSeconds - (levelData.isByTime ? (int)_playTime : _steps);
            }
        }

        public static bool IsValidCoords(int x, int y)
        {
            return x >= 0 && x < width && y >= 0 && y < height;
        }

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// In play the board is built here, after every Awake, and the current goals are turned on
        /// (the scene keeps the goal objects inactive). The editor loads its levels itself.
        /// </summary>
        void Start()
        {
            if (isEditorMode)
            {
                return;
            }
            if (levelDataToLoad != null)
            {
                LoadLevel(levelDataToLoad);
            }
            else
            {
                LoadLevel(0);
            }
            stats = new LevelStatistic();
            stats.levelData = levelData;
            stats.levelInfo = levelInfo;
            stats.is_by_time = levelData.isByTime;
            stats.seconds_or_steps_total = levelData.stepsOrSeconds;
            levelNameText.text = levelName;
            _superBonusSlider = superBonusProgress.GetComponentInChildren<Slider>();
            InitTargets();
            _fansLeft = levelData.fansStartSteps;
            SetFanSteps();
            resultButton.onClick.AddListener(() => SceneManager.LoadScene(sceneNameToReturn));
            startWindow.SetActive(true);
            startButton.onClick.AddListener(StartPlay);
        }

        /// <summary>
        /// One goal object per goal: the scene's gems counter takes the first gems goal and copies
        /// of it take the others.
        /// </summary>
        void InitTargets()
        {
            foreach (LevelTarget t in levelTargets)
            {
                if (!t.IsCurrentLevelTarget(this))
                {
                    continue;
                }
                if (t is LevelTargetGems)
                {
                    foreach (LevelTargetData d in levelData.levelTargets.Where(a => a.type == LevelTargetType.Gems))
                    {
                        LevelTargetGems g = _currentLevelTargets.Contains(t) ? Instantiate(t.gameObject, t.transform.parent).GetComponent<LevelTargetGems>() : (LevelTargetGems)t;
                        g.data = d;
                        _currentLevelTargets.Add(g);
                    }
                    continue;
                }
                if (t is LevelTargetFood)
                {
                    ((LevelTargetFood)t).data = levelData.levelTargets.FirstOrDefault(a => a.type == LevelTargetType.Food);
                }
                _currentLevelTargets.Add(t);
            }
            foreach (LevelTarget t in _currentLevelTargets)
            {
                t.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Starts play: the bonuses chosen on the bonus buttons are used up and placed on the
        /// board (the hammer is kept for a tap), then the tutorials hear "OnLevelStatePlay".
        /// </summary>
        void StartPlay()
        {
            // Read before the start window, which may hold the buttons, is hidden.
            foreach (LevelBonusButton b in FindObjectsOfType<LevelBonusButton>())
            {
                if (!b._used || b.bonusID == LevelBonusType.Hammer)
                {
                    continue;
                }
                GameData.instance.DecrementBonus(b.bonusID);
                GameData.instance.Save();
                stats.start_with_bonuses++;
                if (b.bonusID == LevelBonusType.Bombs)
                {
                    PlaceBonus(bombId, 2);
                }
                else
                {
                    PlaceBonus(superBonusId, 1);
                }
                if (b.bonusID == LevelBonusType.SuperBonusAndDynamytes)
                {
                    PlaceBonus(dynamiteId, 2);
                }
            }
            startWindow.SetActive(false);
            SetState(LevelState.GamePlay);
            SimpleEvents.Raise("OnLevelStatePlay");
        }

        void PlaceBonus(int id, int count)
        {
            for (int i = 0; i < count; i++)
            {
                LevelCell c = RandomGemCell();
                if (c)
                {
                    c.CreateLevelObject(levelObjects[id].gameObject, false).PlayAnimation("appear_instantiate");
                }
            }
        }

        void Update()
        {
            UpdateLevelCellCast(Input.mousePosition);
            if (isEditorMode)
            {
                return;
            }
            deltaTime = Time.deltaTime;
            time = Time.time;
            if (_state == LevelState.GamePlay && !levelCompleted)
            {
                _playTime += deltaTime;
            }
            // Bottom row first, so an emptied cell pulls the piece above it in the same frame.
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    if (cells[i, j])
                    {
                        cells[i, j].UpdateCell();
                    }
                }
            }
            for (int i = 0; i < currentLevelActions.Count; i++)
            {
                if (currentLevelActions[i].Process())
                {
                    currentLevelActions.RemoveAt(i--);
                }
            }
            if (!levelCompleted && superBonusValue >= superBonusMax)
            {
                superBonusValue -= superBonusMax;
                currentLevelActions.Add(new CreateSuperBonusLevelAction(this));
            }
            if (_updateMatches)
            {
                _updateMatches = false;
                FindMatches();
            }
            if (processCellActions)
            {
                ApplyCellActions();
            }
            UpdateInput();
            UpdateLowestFood();
            Reshuffle();
            CheckEnd();
            _superBonusSlider.value = superBonusValue / superBonusMax;
            stepsOrSecondsText.text = Mathf.Max(0, StepsOrSecondsLeft).ToString();
        }

        public void SetState(LevelState state)
        {
            _state = state;
        }

        public void LoadLevel(int levelIndex)
        {
            LevelData data = new LevelData();
            TextAsset asset = Resources.Load<TextAsset>("Levels/" + levelIndex.ToString("0000"));
            if (asset)
            {
                JSONExtender.LoadInto((Hashtable)JSON.JsonDecode(asset.text), data);
            }
            LoadLevel(data);
        }

        /// <summary>
        /// Builds a cell for each stored cell at (x, y) * cellSize, alternating the two cell
        /// prefabs, wires the portals and, in play, re-rolls random gems that would start in a
        /// line.
        /// </summary>
        public void LoadLevel(LevelData data)
        {
            ClearField();
            data.Init();
            levelData = data;
            List<LevelCell> random = new List<LevelCell>();
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    int index = LevelData.CoordsToIndex(i, j);
                    LevelCellData d = index < data.cells.Count ? data.cells[index] : null;
                    cellsActions[i, j] = new LevelCellActionInfo(this, i, j, d != null);
                    if (d == null)
                    {
                        continue;
                    }
                    LevelCell c = Instantiate((i + j) % 2 == 0 ? cellPrefab : cell2Prefab, new Vector3(i * cellSize, j * cellSize), Quaternion.identity).GetComponent<LevelCell>();
                    c.x = i;
                    c.y = j;
                    c.name = "Cell_" + i + "_" + j;
                    cells[i, j] = c;
                    c.Init(this, d);
                    if (!isEditorMode && d.levelObjectId == 0)
                    {
                        random.Add(c);
                    }
                }
            }
            foreach (LevelPortalData p in data.portals)
            {
                if (IsValidCoords(p.fromX, p.fromY) && IsValidCoords(p.toX, p.toY) && cells[p.fromX, p.fromY] && cells[p.toX, p.toY])
                {
                    cells[p.fromX, p.fromY].portalTo = cells[p.toX, p.toY];
                    cells[p.toX, p.toY].portalFrom = cells[p.fromX, p.fromY];
                }
            }
            RerollLines(random, true);
            ClearBorders();
            CreateBorders();
        }

        public void ClearField()
        {
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    if (cells[i, j])
                    {
                        cells[i, j].DestroyContent();
                        Destroy(cells[i, j].gameObject);
                    }
                    cells[i, j] = null;
                }
            }
            ToggleSpawnersVisibility(false);
            currentLevelActions.Clear();
            _gemsInAction.Clear();
            _lockedCells.Clear();
        }

        /// <summary>
        /// Puts a border piece on each side of a cell that faces a hole or the edge of the board.
        /// </summary>
        public void CreateBorders()
        {
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int k = 0; cells[i, j] && k < 4; k++)
                    {
                        int dx = k == 0 ? 1 : k == 2 ? -1 : 0;
                        int dy = k == 1 ? 1 : k == 3 ? -1 : 0;
                        if (!IsValidCoords(i + dx, j + dy) || !cells[i + dx, j + dy])
                        {
                            _borders.Add(Instantiate(borderPrefab, cells[i, j].transform.position + new Vector3(dx, dy) * (cellSize * 0.5f), Quaternion.Euler(0, 0, k * 90)));
                        }
                    }
                }
            }
        }

        public void ClearBorders()
        {
            foreach (GameObject b in _borders)
            {
                Destroy(b);
            }
            _borders.Clear();
        }

        /// <summary>
        /// Shows a marker on each spawner and at both ends of each portal, or removes them.
        /// </summary>
        public void ToggleSpawnersVisibility(bool visible)
        {
            foreach (GameObject m in _markers)
            {
                Destroy(m);
            }
            _markers.Clear();
            if (!visible || levelData == null)
            {
                return;
            }
            foreach (LevelCell c in cells)
            {
                if (c && c.isSpawner)
                {
                    _markers.Add(Instantiate(spawnerMarker, c.transform.position, Quaternion.identity));
                }
            }
            foreach (LevelPortalData p in levelData.portals)
            {
                _markers.Add(Instantiate(portalMarker, new Vector3(p.fromX, p.fromY) * cellSize, Quaternion.identity));
                _markers.Add(Instantiate(portalMarker, new Vector3(p.toX, p.toY) * cellSize, Quaternion.identity));
            }
        }

        /// <summary>
        /// The board camera is orthographic and not rotated, so the screen position is linear in
        /// cell coordinates: two reference points give the mapping.
        /// </summary>
        public void UpdateLevelCellCast(Vector3 mousePosition)
        {
            Vector3 zero = levelCamera.WorldToScreenPoint(Vector3.zero);
            Vector3 one = levelCamera.WorldToScreenPoint(new Vector3(cellSize, cellSize));
            _mouseX = (mousePosition.x - zero.x) / (one.x - zero.x);
            _mouseY = (mousePosition.y - zero.y) / (one.y - zero.y);
            x = Mathf.RoundToInt(_mouseX);
            y = Mathf.RoundToInt(_mouseY);
            isValidCoords = IsValidCoords(x, y);
            cellOnMouse = isValidCoords ? cells[x, y] : null;
        }

        /// <summary>
        /// A drag of more than half a cell from a movable piece swaps it with the neighbour in
        /// that direction; a release without one is a tap.
        /// </summary>
        void UpdateInput()
        {
            if (levelCompleted || inputLockers.Count > 0 || (_state != LevelState.GamePlay && _state != LevelState.CellTutorial))
            {
                _dragCell = null;
                return;
            }
            if (Input.GetMouseButtonDown(0))
            {
                _dragCell = cellOnMouse;
            }
            if (!_dragCell)
            {
                return;
            }
            float dx = _mouseX - _dragCell.x;
            float dy = _mouseY - _dragCell.y;
            if (dx * dx + dy * dy > 0.25f)
            {
                bool alongX = Mathf.Abs(dx) > Mathf.Abs(dy);
                TrySwap(_dragCell, _dragCell.x + (alongX ? (dx > 0 ? 1 : -1) : 0), _dragCell.y + (alongX ? 0 : (dy > 0 ? 1 : -1)));
                _dragCell = null;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                OnTap(_dragCell);
                _dragCell = null;
            }
        }

        bool CanSwap(LevelCell c)
        {
            return c && c.Movable && c.levelObject && c.levelObject.draggable && c.levelObject.CanMove;
        }

        void TrySwap(LevelCell from, int toX, int toY)
        {
            LevelCell to = IsValidCoords(toX, toY) ? cells[toX, toY] : null;
            if (!CanSwap(from) || !to || !to.Movable || to.hasLockerOrLockedByTime || (to.levelObject && !CanSwap(to)))
            {
                return;
            }
            currentLevelActions.Add(ChangeItemLevelAction.CreateChangeWithAction(from, to));
            SimpleEvents.Raise("OnChangeAction", null);
        }

        /// <summary>
        /// An armed hammer hits the tapped cell, unless a tutorial locked it, and uses up one
        /// hammer; otherwise a handled click on the piece (a bonus going off) costs a move.
        /// </summary>
        void OnTap(LevelCell c)
        {
            LevelBonusButton hammer = FindObjectsOfType<LevelBonusButton>().FirstOrDefault(b => b._used && b.bonusID == LevelBonusType.Hammer);
            if (hammer && !c.ManuallyLocked && (c.levelObject || c.hasLocker || c.countPlates > 0))
            {
                cellsActions[c.x, c.y].MarkHited();
                GameData.instance.DecrementBonus(LevelBonusType.Hammer);
                GameData.instance.Save();
                stats.count_hammer_usages++;
                hammer._used = false;
                hammer.UpdateView();
            }
            else if (c.Clickable && c.OnClick())
            {
                AddStep();
            }
        }

        /// <summary>
        /// A move is spent; every fansPeriod moves (the first after fansStartSteps) the fans turn.
        /// </summary>
        public void AddStep()
        {
            _steps++;
            if (FansController.instance && FansController.instance.fans.Count > 0 && --_fansLeft <= 0)
            {
                currentLevelActions.Add(EnableFansLevelAction.CreateEnableFansAction());
                _fansLeft = levelData.fansPeriod;
            }
            SetFanSteps();
        }

        void SetFanSteps()
        {
            if (FansController.instance)
            {
                foreach (FanLevelObject f in FansController.instance.fans)
                {
                    f.SetSteps(_fansLeft);
                }
            }
        }

        /// <summary>
        /// Match id of a piece that can take part in a line: at rest, not under a first locker.
        /// -1 otherwise.
        /// </summary>
        int MatchIdAt(int i, int j)
        {
            LevelCell c = IsValidCoords(i, j) ? cells[i, j] : null;
            return c && !c.firstLocker && c.levelObject && c.levelObject.IsStayAndWaiting ? c.levelObject.matchId : -1;
        }

        /// <summary>
        /// Length of the line of one match id through (i, j) along (dx, dy).
        /// </summary>
        int Run(int i, int j, int dx, int dy)
        {
            int id = MatchIdAt(i, j);
            if (id < 0)
            {
                return 0;
            }
            int n = 1;
            for (int k = 1; MatchIdAt(i + dx * k, j + dy * k) == id; k++)
            {
                n++;
            }
            for (int k = 1; MatchIdAt(i - dx * k, j - dy * k) == id; k++)
            {
                n++;
            }
            return n;
        }

        bool HasLine(LevelCell c)
        {
            return Run(c.x, c.y, 1, 0) >= 3 || Run(c.x, c.y, 0, 1) >= 3;
        }

        /// <summary>
        /// Marks every line of three or more in a row or column. A line of four gives a bomb and
        /// of five or more a dynamite, on the piece just swapped in or else the middle one.
        /// </summary>
        void FindMatches()
        {
            for (int d = 0; d < 2; d++)
            {
                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        int dx = 1 - d, dy = d, id = MatchIdAt(i, j);
                        // Each line is taken once, from its first cell.
                        if (id < 0 || MatchIdAt(i - dx, j - dy) == id)
                        {
                            continue;
                        }
                        int n = 1;
                        while (MatchIdAt(i + dx * n, j + dy * n) == id)
                        {
                            n++;
                        }
                        if (n < 3)
                        {
                            continue;
                        }
                        LevelCell bonusCell = cells[i + dx * (n / 2), j + dy * (n / 2)];
                        for (int k = 0; k < n; k++)
                        {
                            LevelCell c = cells[i + dx * k, j + dy * k];
                            cellsActions[c.x, c.y].MarkMatched();
                            if (c.levelObject.State == LevelObject.LevelObjectState.ChangingStay)
                            {
                                bonusCell = c;
                            }
                        }
                        if (n >= 4)
                        {
                            cellsActions[bonusCell.x, bonusCell.y].CreateBonus(n >= 5 ? dynamiteId : bombId);
                        }
                        if (!levelCompleted)
                        {
                            stats.count_matches++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies what was marked: matches, else hits, else near matches; delays grow with the
        /// distance from where the match or blast began. Bonuses then appear in emptied cells.
        /// </summary>
        void ApplyCellActions()
        {
            processCellActions = false;
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    LevelCellActionInfo action = cellsActions[i, j];
                    LevelCell c = cells[i, j];
                    if (c)
                    {
                        if (action.match)
                        {
                            c.OnMatch(action.distanceToMatchOrigin * 0.1f);
                        }
                        else if (action.hit)
                        {
                            c.OnHit(action.distanceToHitOrigin * 0.1f);
                        }
                        else if (action.nearMatch)
                        {
                            c.OnNearMatch();
                        }
                        if (action.createBonus && !c.levelObject && !c.hasLocker)
                        {
                            CreateBonus(c, action.bonusId);
                        }
                        if (action.lockTime > 0)
                        {
                            c.lockTimer = Mathf.Max(c.lockTimer, action.lockTime);
                            action.lockTime = 0;
                        }
                    }
                    action.Clear();
                }
            }
        }

        void CreateBonus(LevelCell c, int id)
        {
            LevelObject bonus = c.CreateLevelObject(levelObjects[id].gameObject, false);
            bonus.PlayAnimation("appear_instantiate");
            if (!levelCompleted)
            {
                stats.bonuses_created++;
            }
            // The bomb tutorial points at the first bomb made; clearing the id sends it only once.
            if (bombTutorial != TutorialID.None && bonus is Bomb)
            {
                SimpleEvents.Raise("TutorialEvent", new TutorialEventCellInfo { id = bombTutorial, targetObject = bonus });
                bombTutorial = TutorialID.None;
            }
        }

        /// <summary>
        /// Gives each listed cell new random gems until none of them starts a line.
        /// </summary>
        void RerollLines(List<LevelCell> list, bool fromCellData)
        {
            foreach (LevelCell c in list)
            {
                for (int i = 0; i < 20 && HasLine(c); i++)
                {
                    if (fromCellData)
                    {
                        c.CreateRandomGem();
                    }
                    else
                    {
                        c.CreateLevelObject(levelObjects[GetNextRandomGemId()].gameObject, false);
                    }
                }
            }
        }

        /// <summary>
        /// Looks for a swap that makes a line, or a bonus to use. The pieces are swapped in place
        /// for the test and put back.
        /// </summary>
        bool HasMove()
        {
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    LevelCell a = cells[i, j];
                    if (!CanSwap(a))
                    {
                        continue;
                    }
                    if (a.levelObject is Bonus)
                    {
                        return true;
                    }
                    for (int k = 0; k < 2; k++)
                    {
                        LevelCell b = IsValidCoords(i + 1 - k, j + k) ? cells[i + 1 - k, j + k] : null;
                        if (!CanSwap(b))
                        {
                            continue;
                        }
                        LevelObject t = a.levelObject;
                        a.levelObject = b.levelObject;
                        b.levelObject = t;
                        bool line = HasLine(a) || HasLine(b);
                        b.levelObject = a.levelObject;
                        a.levelObject = t;
                        if (line)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// On a still board with no move left the free gems are dealt again.
        /// </summary>
        void Reshuffle()
        {
            if (levelCompleted || IsAnyAction || _state != LevelState.GamePlay || HasMove())
            {
                return;
            }
            List<LevelCell> gems = new List<LevelCell>();
            foreach (LevelCell c in cells)
            {
                if (CanSwap(c) && c.levelObject is Gem)
                {
                    gems.Add(c);
                    c.CreateLevelObject(levelObjects[GetNextRandomGemId()].gameObject, false);
                }
            }
            RerollLines(gems, false);
            foreach (LevelCell c in gems)
            {
                c.levelObject.SetState(LevelObject.LevelObjectState.SpawningResorting);
            }
        }

        void UpdateLowestFood()
        {
            _lowestFood = null;
            foreach (LevelCell c in cells)
            {
                if (c && c.levelObject is FoodLevelObject && (!_lowestFood || c.y < _lowestFood.cell.y))
                {
                    _lowestFood = c.levelObject;
                }
            }
        }

        /// <summary>
        /// Once the board is still and no goal counter is in flight: a win when every goal is
        /// met, a loss when the moves or seconds are used up. Nothing ends before the first move.
        /// </summary>
        void CheckEnd()
        {
            if (_state == LevelState.None || levelCompleted || IsAnyAction || inputLockers.Count > 0 || (_steps == 0 && StepsOrSecondsLeft > 0) || _currentLevelTargets.Any(t => t.HasActions))
            {
                return;
            }
            if (_currentLevelTargets.All(t => t.IsCompleted))
            {
                Finish(true);
            }
            else if (StepsOrSecondsLeft <= 0)
            {
                Finish(false);
            }
        }

        /// <summary>
        /// Fills the attempt's stats (on a win the level's bonus, 10 per star and 5 per move or 1
        /// per second left), records and sends them, takes a life on a lost game level, and shows
        /// the result window with the goals.
        /// </summary>
        void Finish(bool win)
        {
            levelCompleted = true;
            int left = Mathf.Max(0, StepsOrSecondsLeft);
            stats.is_win = win;
            stats.seconds_or_steps = left;
            stats.game_time = _playTime;
            if (win)
            {
                int stars = 1 + (left * 4 >= levelData.stepsOrSeconds ? 1 : 0) + (left * 2 >= levelData.stepsOrSeconds ? 1 : 0);
                stats.money = GameData.instance.GetBonusForCurrentLevel();
                stats.money_by_stars = stars * 10;
                stats.money_by_left_time_or_steps = left * (levelData.isByTime ? 1 : 5);
            }
            else if (sceneNameToReturn == "main_menu")
            {
                GameData.instance.DecrementLife();
                GameData.instance.Save();
            }
            attempts.Add(stats);
            if (levelInfo != null)
            {
                ServerDataAPI.SaveLevelStats(levelInfo.level_id, stats);
            }
            resultWindow.SetActive(true);
            winTitle.SetActive(win);
            loseTitle.SetActive(!win);
            foreach (LevelTarget t in _currentLevelTargets)
            {
                LevelTargetItem item = Instantiate(t.targetScreenItemPrefab, resultTargetsParent).GetComponent<LevelTargetItem>();
                item.levelTarget = t;
                item.Init(!win);
            }
        }

        public void PlaySound(AudioClip clip, float volume = 1)
        {
            if (clip)
            {
                audioSource.PlayOneShot(clip, volume);
            }
        }

        /// <summary>
        /// Each piece sent up to the meter flies there first; the meter grows when it lands.
        /// </summary>
        public void AddSuperBonusValue(float value, LevelCell cell)
        {
            if (!levelCompleted)
            {
                stats.total_super_bonus_value += value;
            }
            currentLevelActions.Add(new AddSuperBonusLevelAction(this, cell, value));
        }

        LevelCell RandomGemCell()
        {
            List<LevelCell> gemCells = new List<LevelCell>();
            foreach (LevelCell c in cells)
            {
                if (c && c.levelObject is Gem && !c.levelObject.IsBusy && !c.levelObject.locker && !c.hasLockerOrLockedByTime)
                {
                    gemCells.Add(c);
                }
            }
            return gemCells.Count > 0 ? gemCells[Random.Range(0, gemCells.Count)] : null;
        }

        public LevelCell GetCellForBonus()
        {
            LevelCell c = RandomGemCell();
            return c ? c : cells.Cast<LevelCell>().First(t => t);
        }

        public Dictionary<int, int> GetCountByMatchId()
        {
            Dictionary<int, int> counts = new Dictionary<int, int>();
            foreach (LevelCell c in cells)
            {
                if (c && c.levelObject && c.levelObject.matchId > 0)
                {
                    int n;
                    counts.TryGetValue(c.levelObject.matchId, out n);
                    counts[c.levelObject.matchId] = n + 1;
                }
            }
            return counts;
        }

        /// <summary>
        /// An id weighted by the level's spawn odds, of gems only if asked. With no odds for that
        /// kind, any spawnable gem.
        /// </summary>
        int RandomId(bool gemsOnly)
        {
            List<LevelData.SpawnInfo> spawns = levelData.spawningInfo.Where(s => !gemsOnly || levelObjects[s.levelObjectId] is Gem).ToList();
            int r = Random.Range(0, spawns.Sum(s => s.probability));
            foreach (LevelData.SpawnInfo s in spawns)
            {
                r -= s.probability;
                if (r < 0)
                {
                    return s.levelObjectId;
                }
            }
            List<int> gems = Enumerable.Range(0, levelObjects.Length).Where(i => levelObjects[i] is Gem && levelObjects[i].isSpawnable).ToList();
            return gems[Random.Range(0, gems.Count)];
        }

        public int GetNextRandomGemId()
        {
            return RandomId(true);
        }

        public GameObject GetNextRandomObject(LevelCell cell)
        {
            return levelObjects[RandomId(false)].gameObject;
        }

        public GameObject GetFromCache(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            Stack<GameObject> pool;
            if (_cache.TryGetValue(prefab, out pool) && pool.Count > 0)
            {
                GameObject pooled = pool.Pop();
                pooled.transform.position = position;
                pooled.transform.rotation = rotation;
                pooled.SetActive(true);
                return pooled;
            }
            GameObject created = Instantiate(prefab, position, rotation);
            created.GetComponent<ICacheable>().prefabSource = prefab;
            return created;
        }

        /// <summary>
        /// Resets and hides the object under its prefab for reuse; one without a prefab is
        /// destroyed. A pooled fan leaves the fans list.
        /// </summary>
        public void PutToCache(ICacheable obj)
        {
            FanLevelObject fan = obj as FanLevelObject;
            if (fan && FansController.instance)
            {
                FansController.instance.fans.Remove(fan);
            }
            obj.Reset();
            GameObject go = ((Component)obj).gameObject;
            if (!obj.prefabSource)
            {
                Destroy(go);
                return;
            }
            go.SetActive(false);
            if (!_cache.ContainsKey(obj.prefabSource))
            {
                _cache[obj.prefabSource] = new Stack<GameObject>();
            }
            _cache[obj.prefabSource].Push(go);
        }

        public void OnCellLocked(LevelCell cell)
        {
            _lockedCells.Add(cell);
        }

        public void OnCellUnlocked(LevelCell cell)
        {
            _lockedCells.Remove(cell);
        }

        public void OnGemBeginAction(LevelObject levelObject)
        {
            if (!_gemsInAction.Contains(levelObject))
            {
                _gemsInAction.Add(levelObject);
            }
        }

        /// <summary>
        /// A piece that comes to rest may complete a line.
        /// </summary>
        public void OnGemStopAction(LevelObject levelObject)
        {
            _gemsInAction.Remove(levelObject);
            _updateMatches = true;
        }

        /// <summary>
        /// Counts a destroyed piece for the goals it serves: its gem id, a gift box or food.
        /// </summary>
        public void OnGemDestroyed(LevelObject levelObject)
        {
            foreach (LevelTarget t in _currentLevelTargets)
            {
                LevelTargetGems g = t as LevelTargetGems;
                if (g ? levelObject.id == g.data.levelObjectId : (t is LevelTargetGifts && levelObject is GiftBoxLevelObject) || (t is LevelTargetFood && levelObject is FoodLevelObject))
                {
                    t.AddOne(levelObject);
                }
            }
        }

        public void OnHitPlate(LevelCell cell)
        {
            foreach (LevelTarget t in _currentLevelTargets)
            {
                if (t is LevelTargetPlates)
                {
                    t.AddOne(cell);
                }
            }
        }

        /// <summary>
        /// The piece moves to the portal's exit cell at once, plays its way in, and a moment later
        /// drops in from above the exit.
        /// </summary>
        public void OnLevelObjectGoToPortal(LevelObject levelObject)
        {
            LevelCell to = levelObject.cell.portalTo;
            levelObject.SetCell(to);
            levelObject.SetState(LevelObject.LevelObjectState.GoIntoPortal);
            StartCoroutine(GoFromPortal(levelObject, to));
        }

        IEnumerator GoFromPortal(LevelObject levelObject, LevelCell to)
        {
            yield return new WaitForSeconds(0.25f);
            if (levelObject.cell == to && levelObject.State == LevelObject.LevelObjectState.GoIntoPortal)
            {
                levelObject.SetState(LevelObject.LevelObjectState.GoFromPortal);
            }
        }
    }
}
