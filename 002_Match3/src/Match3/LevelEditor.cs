/*
 * Runs an in-scene level editor for a grid of cells: palette buttons pick what a left click
 * applies, and each frame Update reads the hovered cell that the Level component exposes and
 * passes it to the handler for the current Mode. Every edit first calls RegisterUndo, which stores
 * a JSON round-trip copy of the level data, and undo and redo rebuild the field from those copies.
 * Awake loads from a static LevelData if one is set, otherwise from a server record decoded from
 * JSON, otherwise by index. Save rebuilds the data's cell list and, for a server level, uploads
 * the JSON with a JPEG preview rendered by a second camera. Play saves, then hands the data to the
 * play scene through static fields of Level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Match3
{
    /// <summary>
    /// Lives in the editor scene and sets the static instance in Awake. Edit state lives in private
    /// fields: the current Mode, the palette choices (-1 or 0 meaning none) and the undo and redo
    /// lists. Unity drives it through Awake, Update, OnGUI and the listeners added to buttons in
    /// Awake.
    /// </summary>
    public class LevelEditor : MonoBehaviour
    {
        /// <summary>
        /// Links a Mode to its UI panel and the button that selects it. Awake wires each button to
        /// set mode, and OnModeChange shows only the panels whose mode matches. The Init*Panel
        /// methods look a panel up with FirstOrDefault, so only the first entry for a mode gets
        /// palette buttons.
        /// </summary>
        [Serializable]
        public class ModePanel
        {
            public Mode mode;
            public GameObject panel;
            public Button button;
        }

        /// <summary>
        /// Update switches on this value to pick an input handler; LevelProperties has no case
        /// there, so clicks on the field change nothing in that mode. OnModeToggleChanged casts an
        /// int to it, so 0 is PlaceCells and 7 is LevelProperties, and reordering members changes
        /// that mapping.
        /// </summary>
        public enum Mode
        {
            PlaceCells,
            SetSpawners,
            SetCellPlates,
            PlaceLevelobjects,
            PlaceLevelObjectLockers,
            PlaceCellLokers,
            PlaceSecondCellLockers,
            LevelProperties
        }

        /// <summary>
        /// Chooses which of the four sub-panels of the properties panel is visible;
        /// UpdateSetgingsPanelsAndButtons activates that one panel and paints its button yellow.
        /// </summary>
        public enum SettingsPanel
        {
            Spawning,
            GemsLevelTaget,
            FoodLevelTarget,
            FansSettings
        }

        /// <summary>
        /// Within SetSpawners mode, decides whether a click flips a cell's spawner flag or a
        /// press-and-release drag links two cells with a portal.
        /// </summary>
        public enum SpawnersMode
        {
            Spawners,
            Portals
        }

        /// <summary>
        /// Static, so it keeps its value across scene loads. It is the index used when Awake has no
        /// saved or server data, and the fallback when the open field is empty or not a number.
        /// </summary>
        public static int levelIndexToOpen = 6666;

        /// <summary>
        /// Set to the editor that ran Awake most recently.
        /// </summary>
        public static LevelEditor instance;

        /// <summary>
        /// Static, so it outlives a scene load; when Awake finds it set, that data is loaded ahead
        /// of the server and index paths. The save coroutine points it at the live level data, and
        /// OnPlayClickCo passes it to the play scene.
        /// </summary>
        public static LevelData savedlevelData;
        /// <summary>
        /// When set, the level name comes from its level_id, save uploads to the server, and the
        /// F10 preview upload has a target. OnOpenClick clears it to switch back to index-based
        /// levels.
        /// </summary>
        public static ServerLevelInfo serverLevel;

        /// <summary>
        /// The field component that owns the cell grid, the level data, the prefab arrays and the
        /// hovered-cell coordinates that this editor reads and changes.
        /// </summary>
        public Level level;
        /// <summary>
        /// Starts on LevelProperties, so the properties panel is the one shown after Awake.
        /// </summary>
        private Mode mode = Mode.LevelProperties;
        /// <summary>
        /// Placed over the hovered cell at half alpha each frame, and made fully transparent when
        /// the mouse is off the grid.
        /// </summary>
        public SpriteRenderer cursor;

        /// <summary>
        /// Awake points its target at the shared 256x192 render texture; CreatePreview renders it
        /// on demand and reads the pixels back.
        /// </summary>
        public Camera previewCamera;

        public InputField openLevelIndexField;
        public InputField saveLevelIndexField;
        public Button saveButton;
        public Button openButton;
        public Button playButton;
        public Button undoButton;
        public Button redoButton;

        /// <summary>
        /// The container that InitSettingsPanel empties and refills with one spawn item per
        /// spawnable object. The attribute keeps scene links saved under the older field name.
        /// </summary>
        [FormerlySerializedAs("spawnInfoPanel")] public GameObject spawnInfoContentPanel;

        /// <summary>
        /// The container that InitSettingsPanel refills with one target item per spawnable gem.
        /// </summary>
        public GameObject gemsLevelTargetContentPanel;

        public Button spawningButton;
        public Button gemsTargetgButton;
        public Button foodTargetgButton;
        public Button fansTargetgButton;

        /// <summary>
        /// Optional: Awake adds its listener only when it is assigned.
        /// </summary>
        public Button autoPlacePortalsButton;

        /// <summary>
        /// The four panels shown one at a time by UpdateSetgingsPanelsAndButtons, matching the
        /// SettingsPanel values.
        /// </summary>
        public GameObject spawnInfoPanel;
        public GameObject gemsLevelTargetPanel;
        public GameObject foodLevelTargetPanel;
        [FormerlySerializedAs("fansLevelTargetPanel")] public GameObject fansSettingsPanel;
        /// <summary>
        /// The three fields are read on end of edit: food count by OnCountFoodChanged, fan start
        /// steps and period by their own handlers.
        /// </summary>
        public InputField foodCountInput;
        public InputField fansStartInput;
        public InputField fansPeriodInput;

        public Button setSpawnersButton;
        public Button setPortalsButton;
        /// <summary>
        /// Read by ProcessSetSpawnersInput and painted onto the two buttons by SetSpawnersMode.
        /// </summary>
        private SpawnersMode _spawnersMode;
        /// <summary>
        /// The cell under the mouse when the left button went down in portal mode. It is null if
        /// the press was off the grid, and the release clears it. OnGUI draws the in-progress line
        /// from it.
        /// </summary>
        private LevelCell _portalStart;

        /// <summary>
        /// Plate count written to a clicked cell. It is -1 until InitSetPlatesPanel selects None,
        /// which sets 0; plate button i sets i + 1.
        /// </summary>
        private int _setCountPlates = -1;
        /// <summary>
        /// The LevelObject.id placed by a click, not the index in level.levelObjects; -1 is the
        /// None choice.
        /// </summary>
        private int _setLevelObjectId = -1;
        /// <summary>
        /// Index into level.levelObjectsLockers, or -1 for None.
        /// </summary>
        private int _setLevelObjectLockerId = -1;
        /// <summary>
        /// Index into level.cellLockers, or -1 for None.
        /// </summary>
        private int _setCellLockerId = -1;
        /// <summary>
        /// Index into level.secondCellLockers, or -1 for None.
        /// </summary>
        private int _setSecondCellLockerId = -1;

        /// <summary>
        /// Compared with mode every Update. Mode buttons only assign mode, so panel visibility
        /// catches up on the next frame.
        /// </summary>
        private Mode _lastMode;

        private SettingsPanel settingsPanel = SettingsPanel.Spawning;
        private SettingsPanel _lastSettingsPanel;

        /// <summary>
        /// Snapshots from oldest to newest; the last entry is the state before the most recent
        /// edit.
        /// </summary>
        private List<LevelData> _undo = new List<LevelData>();
        /// <summary>
        /// States that were undone, newest at index 0. RegisterUndo clears it, so any new edit
        /// drops the redo history.
        /// </summary>
        private List<LevelData> _redo = new List<LevelData>();

        public ModePanel[] modePanels;
        public Controls controls;

        /// <summary>
        /// Runs the setup in a fixed order: preview texture, editor flag, palettes, UI listeners,
        /// one of three load paths, then spawner mode and an empty history.
        /// </summary>
        void Awake()
        {
            instance = this;

            // _previewRT is static, so a later editor instance reuses the texture made by the
            // first one.
            if (_previewRT == null)
            {
                // 256x192 colour target with a 24-bit depth buffer; CreatePreview sizes its
                // readback texture from these dimensions.
                _previewRT = new RenderTexture(256, 192, 24);
                _previewRT.Create();
            }

            previewCamera.targetTexture = _previewRT;

            // Set before any LoadLevel call so the field builds in editor form. CreatePreview
            // clears the flag briefly to render the level as played.
            level.isEditorMode = true;

            // Applies the starting LevelProperties mode to the panels and buttons before anything
            // else runs.
            OnModeChange();
            controls.clearAllCells.onClick.AddListener(OnClearAllCellsClick);
            controls.fillAllCells.onClick.AddListener(OnFillAllCellsClick);

            foreach (var modePanel in modePanels)
            {
                // Each closure captures its own copy of the panel's mode. A click only assigns
                // mode, and Update then calls OnModeChange.
                Mode modePanelMode = modePanel.mode;
                modePanel.button.onClick.AddListener(() => { mode = modePanelMode; });
            }

            // These palettes read only the prefab arrays on level, not the level data, so they can
            // be built before a level is loaded.
            InitSetPlatesPanel();
            InitSetGemsPanel();
            InitSetGemsLockersPanel();
            InitSetCellLockersPanel();
            InitSetCellSecondLockersPanel();

            saveButton.onClick.AddListener(OnSaveButtonPressed);
            playButton.onClick.AddListener(OnPlayClick);
            openButton.onClick.AddListener(OnOpenClick);

            // Added before loading, so when AfterLoadLevel pushes the loaded values into these
            // controls, the listeners write the same values back into level data.
            controls.byTimeToggle.onValueChanged.AddListener(OnByTimeChanged);
            controls.stepsOrSeconds.onValueChanged.AddListener(OnStepsOrSecondsChanged);

            // Load priority: static saved data first, then the server record, then the index.
            if (savedlevelData != null)
            {
                LoadLevel(savedlevelData, levelIndexToOpen);
            }
            else if (serverLevel != null)
            {
                // A fresh LevelData filled from the server's JSON text and stored in the static
                // field, so a later Awake takes the first branch. Exceptions from decoding are
                // caught and ignored, and loading goes on with whatever the object holds.
                savedlevelData = new LevelData();
                try
                {
                    JSONExtender.LoadInto((Hashtable)JSON.JsonDecode(serverLevel.json_data), savedlevelData);
                }
                catch
                {
                }

                savedlevelData.Init();
                // levelIndex defaults to -1 here, but serverLevel is set, so the name comes from
                // level_id + 1.
                LoadLevel(savedlevelData);
            }
            else
            {
                LoadLevel(levelIndexToOpen);
            }

            InitSettingsPanel();

            if (undoButton)
            {
                undoButton.onClick.AddListener(OnUndo);
            }

            if (redoButton)
            {
                redoButton.onClick.AddListener(OnRedo);
            }

            if (autoPlacePortalsButton)
            {
                autoPlacePortalsButton.onClick.AddListener(AutoPlacePortalsClick);
            }

            if (setSpawnersButton)
            {
                setSpawnersButton.onClick.AddListener(OnSetSpawnersMode);
            }

            if (setPortalsButton)
            {
                setPortalsButton.onClick.AddListener(OnSetPortalsMode);
            }

            // Starts in spawner-toggle mode and paints the Spawners button red.
            SetSpawnersMode(SpawnersMode.Spawners);

            // Nothing in Awake registers undo, so the loaded level starts with no history and both
            // buttons disabled.
            _undo.Clear();
            _redo.Clear();
            UpdateUndoRedoButtons();
        }

        /// <summary>
        /// Stores the sub-mode and paints the active button red and the other white.
        /// </summary>
        private void SetSpawnersMode(SpawnersMode mode)
        {
            _spawnersMode = mode;
            setSpawnersButton.GetComponent<Image>().color = _spawnersMode == SpawnersMode.Spawners ? Color.red : Color.white;
            setPortalsButton.GetComponent<Image>().color = _spawnersMode == SpawnersMode.Portals ? Color.red : Color.white;
        }

        void OnSetPortalsMode()
        {
            SetSpawnersMode(SpawnersMode.Portals);
        }

        void OnSetSpawnersMode()
        {
            SetSpawnersMode(SpawnersMode.Spawners);
        }

        /// <summary>
        /// Links vertical gaps in each column with portals, as one undo step. Each column is
        /// scanned from the top row down, and a portal is made between two consecutive existing
        /// cells when at least one row between them is empty. Example: a column with cells at y =
        /// 8, 7 and 4 gets one portal from (x,7) to (x,4); 8 and 7 touch, so they get none.
        /// Afterwards RefreshPortalsList drops duplicates and portals touching empty cells.
        /// </summary>
        void AutoPlacePortalsClick()
        {
            RegisterUndo();
            for (int x = 0; x < Level.width; x++)
            {
                LevelCell last = null;
                // Rows run from the top down, so last is always the nearer cell above the current
                // one.
                for (int y = Level.height - 1; y > -1; y--)
                {
                    var cell = level.cells[x, y];
                    if (cell != null)
                    {
                        if (last != null)
                        {
                            // The y difference is above 1 only when one or more rows between the
                            // two cells hold no cell.
                            if (last.y - cell.y > 1)
                            {
                                CreatePortal(last, cell);
                            }

                            last = cell;
                        }
                        else
                        {
                            last = cell;
                        }
                    }
                }
            }

            RefreshPortalsList();
            level.ToggleSpawnersVisibility(true);
        }

        /// <summary>
        /// Keeps at most one portal leaving startCell and one entering endCell. Every portal that
        /// starts at startCell or ends at endCell is removed before the new one is added. Example:
        /// with A→B stored, CreatePortal(A, C) removes A→B and adds A→C. If both cells are the
        /// same, only the removals happen.
        /// </summary>
        void CreatePortal(LevelCell startCell, LevelCell endCell)
        {
            var samePortalsStart = level.levelData.portals.Where(t => t.fromX == startCell.x && t.fromY == startCell.y).ToList();
            var samePortalsEnd = level.levelData.portals.Where(t => t.toX == endCell.x && t.toY == endCell.y).ToList();

            foreach (var samePortal in samePortalsStart)
            {
                level.levelData.portals.Remove(samePortal);
            }

            foreach (var samePortal in samePortalsEnd)
            {
                level.levelData.portals.Remove(samePortal);
            }

            if (startCell != endCell)
            {
                level.levelData.portals.Add(new LevelPortalData
                {
                    fromX = startCell.x,
                    fromY = startCell.y,
                    toX = endCell.x,
                    toY = endCell.y
                });
            }
        }

        /// <summary>
        /// Does nothing but refresh the buttons when the redo list is empty. Otherwise the current
        /// levelData object itself is pushed onto undo, and the front of redo (the most recently
        /// undone state) is loaded into a cleared field.
        /// </summary>
        void OnRedo()
        {
            if (_redo.Count > 0)
            {
                _undo.Add(level.levelData);
                var lastRedo = _redo[0];
                _redo.RemoveAt(0);
                level.ClearBorders();
                level.ClearField();
                level.LoadLevel(lastRedo);
                level.ToggleSpawnersVisibility(true);
            }

            UpdateUndoRedoButtons();
        }

        /// <summary>
        /// Example: undo holds [A, B] and the field shows C. The handler serializes C to the front
        /// of redo, removes B from the end of undo and loads it, leaving undo [A] and redo [C].
        /// With an empty undo list it only refreshes the buttons.
        /// </summary>
        void OnUndo()
        {
            if (_undo.Count > 0)
            {
                var redoData = SerializeLevel();
                _redo.Insert(0, redoData);
                var lastUndo = _undo[_undo.Count - 1];
                _undo.RemoveAt(_undo.Count - 1);
                level.ClearBorders();
                level.ClearField();
                level.LoadLevel(lastUndo);
                level.ToggleSpawnersVisibility(true);
            }

            UpdateUndoRedoButtons();
        }

        /// <summary>
        /// Called just before an edit, so the snapshot holds the state before that change. While
        /// dragging, each newly entered cell calls this again, so each cell in a stroke is a
        /// separate undo step.
        /// </summary>
        void RegisterUndo()
        {
            _redo.Clear();
            var data = SerializeLevel();
            _undo.Add(data);
            UpdateUndoRedoButtons();
        }

        /// <summary>
        /// Rebuilds the live data's cell list from the grid, then turns it into JSON and decodes
        /// that into a new LevelData. The snapshot is built from the text rather than being the
        /// live object that later edits change.
        /// </summary>
        private LevelData SerializeLevel()
        {
            var data = level.levelData;
            // Cells are rebuilt row by row (y outer, x inner), so the list index is x + y * width,
            // with null for holes. OnGUI shows this same index as a label.
            data.cells.Clear();
            for (int y = 0; y < Level.height; y++)
            {
                for (int x = 0; x < Level.width; x++)
                {
                    var cell = level.cells[x, y];
                    LevelCellData cellData = null;
                    if (cell != null)
                    {
                        cellData = cell.data;
                    }

                    data.cells.Add(cellData);
                }
            }

            var json = data.Serialize();
            var deserializedData = new LevelData();
            JSONExtender.LoadInto(JSON.JsonDecode(json) as Hashtable, deserializedData);
            return deserializedData;
        }

        /// <summary>
        /// Buttons are enabled only while their list has entries.
        /// </summary>
        private void UpdateUndoRedoButtons()
        {
            undoButton.interactable = _undo.Count > 0;
            redoButton.interactable = _redo.Count > 0;
        }

        /// <summary>
        /// Empty or non-numeric text falls back to the current levelIndexToOpen, so "abc" reopens
        /// the same level. Both static sources are cleared so the name and any later Awake use the
        /// index. The field is cleared through the undo-registering handler before the load.
        /// </summary>
        void OnOpenClick()
        {
            int index = levelIndexToOpen;
            if (!string.IsNullOrEmpty(openLevelIndexField.text))
            {
                if (!Int32.TryParse(openLevelIndexField.text, out index))
                {
                    index = levelIndexToOpen;
                }
            }

            levelIndexToOpen = index;
            savedlevelData = null;
            serverLevel = null;
            OnClearAllCellsClick();
            LoadLevel(index);
        }

        /// <summary>
        /// The parameter hides the static field of the same name. The displayed name is one more
        /// than the index: index 0 becomes "1", and the default -1 gives "0" when there is no
        /// server level.
        /// </summary>
        private void LoadLevel(LevelData savedlevelData, int levelIndex = -1)
        {
            Level.levelName = ((serverLevel == null ? levelIndex : serverLevel.level_id) + 1).ToString();
            level.LoadLevel(savedlevelData);
            AfterLoadLevel();
        }

        /// <summary>
        /// Same naming rule as the data overload, but Level loads the level by its index.
        /// </summary>
        private void LoadLevel(int levelIndex)
        {
            Level.levelName = ((serverLevel == null ? levelIndex : serverLevel.level_id) + 1).ToString();
            level.LoadLevel(levelIndex);
            AfterLoadLevel();
        }

        /// <summary>
        /// Puts the loaded values into the toggle and the steps field, then rebuilds the spawn,
        /// target and fan panels and prunes the portal list for the new data.
        /// </summary>
        private void AfterLoadLevel()
        {
            controls.byTimeToggle.isOn = level.levelData.isByTime;
            controls.stepsOrSeconds.text = level.levelData.stepsOrSeconds.ToString().Trim();
            level.ToggleSpawnersVisibility(true);
            InitSettingsPanel();
            InitSpawnersPanel();
        }

        /// <summary>
        /// TryParse sets steps to 0 on failure, so empty or non-numeric text stores 0.
        /// </summary>
        void OnStepsOrSecondsChanged(string arg0)
        {
            int steps = 0;
            Int32.TryParse(arg0.Trim(), out steps);
            level.levelData.stepsOrSeconds = steps;
        }

        void OnByTimeChanged(bool isOn)
        {
            level.levelData.isByTime = isOn;
        }

        void OnSaveButtonPressed()
        {
            StartCoroutine(OnSaveButtonPressedCoroutine());
        }

        /// <summary>
        /// Waits for the end of the frame, then rebuilds the cell list the same way SerializeLevel
        /// does. The static field then holds the live data object itself, not a copy. For a level
        /// opened by index nothing else happens. A server level is uploaded only when its JSON
        /// differs from the last JSON known from the server.
        /// </summary>
        IEnumerator OnSaveButtonPressedCoroutine()
        {
            yield return new WaitForEndOfFrame();

            savedlevelData = level.levelData;
            savedlevelData.cells.Clear();

            for (int y = 0; y < Level.height; y++)
            {
                for (int x = 0; x < Level.width; x++)
                {
                    var cell = level.cells[x, y];
                    LevelCellData cellData = null;
                    if (cell != null)
                    {
                        cellData = cell.data;
                    }

                    savedlevelData.cells.Add(cellData);
                }
            }

            if (serverLevel != null)
            {
                string jsonData = savedlevelData.Serialize();
                // The preview is rendered before the comparison, so the field is rebuilt twice
                // even when nothing is uploaded.
                string preview = CreatePreview();
                if (jsonData != serverLevel.json_data)
                {
                    StartCoroutine(ServerDataAPI.SaveLevel(serverLevel.level_id, jsonData, preview,
                        (answer) =>
                        {
                            // A reply carrying "response" replaces serverLevel with the returned
                            // record, so later saves compare against that record's json_data.
                            if (answer != null && answer.ContainsKey("response"))
                            {
                                serverLevel = new ServerLevelInfo();
                                JSONExtender.LoadInto(JSONExtender.GetHashtable(answer, "response"), serverLevel);
                            }
                        }));
                }
            }
        }

        /// <summary>
        /// Started by F10 in Update. It uploads a fresh preview for serverLevel.id; level saves use
        /// level_id.
        /// </summary>
        public IEnumerator UpdatePreview()
        {
            // A level opened by index has no server level to take the preview.
            if (serverLevel == null)
                yield break;
            // Waits for the end of the frame, then renders and uploads the preview.
            yield return new WaitForEndOfFrame();
            string previewData = CreatePreview();
            StartCoroutine(ServerDataAPI.SavePreview(
                serverLevel.id, previewData,
                (answer) =>
                {
                    // Once the upload answers, the cached texture for this level id is destroyed
                    // and removed, so it is not shown in place of the new image.
                    if (LevelView.levelsPreviewData.ContainsKey(serverLevel.id))
                    {
                        Texture2D t = LevelView.levelsPreviewData[serverLevel.id];
                        Destroy(t);
                        LevelView.levelsPreviewData.Remove(serverLevel.id);
                    }
                }));
        }

        /// <summary>
        /// Rebuilds the field in play form with spawners hidden, renders the preview camera and
        /// reads the pixels back into an ARGB32 texture of the render texture's size. It encodes
        /// that as JPEG at quality 90 and returns it as Base64. It then rebuilds the field in
        /// editor form from the same data. Both reloads read level.levelData, so its cell list must
        /// match the grid first.
        /// </summary>
        private string CreatePreview()
        {
            level.ClearBorders();
            level.ClearField();
            level.isEditorMode = false;
            level.LoadLevel(level.levelData);
            level.ToggleSpawnersVisibility(false);

            previewCamera.Render();
            // ReadPixels copies from the active render texture, so the camera target has to be
            // made active before the read.
            RenderTexture.active = previewCamera.targetTexture;
            var screenShot = new Texture2D(previewCamera.targetTexture.width,
                previewCamera.targetTexture.height, TextureFormat.ARGB32, false);
            screenShot.ReadPixels(new Rect(0, 0, screenShot.width, screenShot.height), 0, 0);
            screenShot.Apply();
            byte[] bytes = screenShot.EncodeToJPG(90);
            string preview = Convert.ToBase64String(bytes);
            // The texture is only a buffer for encoding, so it is destroyed once the bytes exist.
            Destroy(screenShot);

            level.ClearBorders();
            level.ClearField();
            level.isEditorMode = true;
            level.LoadLevel(level.levelData);
            level.ToggleSpawnersVisibility(true);
            return preview;
        }

        /// <summary>
        /// Both coroutines start in the same frame. Saving waits one end of frame and the scene
        /// switch waits two, so savedlevelData is rebuilt before it is handed over.
        /// </summary>
        void OnPlayClick()
        {
            OnSaveButtonPressed();
            StartCoroutine(OnPlayClickCo());
        }

        IEnumerator OnPlayClickCo()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // Static fields carry the data, the server record and the name of the scene to return
            // to across the scene load.
            Level.levelDataToLoad = savedlevelData;
            Level.levelInfo = serverLevel;
            Level.sceneNameToReturn = "editor";
            UnityEngine.SceneManagement.SceneManager.LoadScene("play");
        }

        void InitSpawnersPanel()
        {
            RefreshPortalsList();
            level.ToggleSpawnersVisibility(true);
        }

        /// <summary>
        /// Runs three passes over the portals in order. It keeps only the first portal for each
        /// start cell, then only the first for each end cell, then removes portals with an empty
        /// cell at either end. Example: [P1 5→20, P2 5→30, P3 12→30] loses P2 in the first pass,
        /// and the second pass then sees 20 and 30 once each.
        /// </summary>
        private void RefreshPortalsList()
        {
            //Check double portals start position
            var samePortalsStart = level.levelData.portals.Select(t => LevelData.CoordsToIndex(t.fromX, t.fromY)).Distinct().ToList();
            // Start indices that occur on more than one portal.
            var badPortalsStart = samePortalsStart.Where(t => level.levelData.portals.Count(t1 => LevelData.CoordsToIndex(t1.fromX, t1.fromY) == t) > 1).ToList();
            foreach (var portalId in badPortalsStart)
            {
                // The matches are copied to a list before removal, so the portal list is not
                // changed while it is being enumerated.
                foreach (var portal in level.levelData.portals.Where(t1 => LevelData.CoordsToIndex(t1.fromX, t1.fromY) == portalId).Skip(1)
                    .ToList())
                {
                    level.levelData.portals.Remove(portal);
                }
            }

            //Check double portals end position
            var samePortalsEnd = level.levelData.portals.Select(t => LevelData.CoordsToIndex(t.toX, t.toY)).Distinct().ToList();
            var badPortalsEnd = samePortalsEnd.Where(t => level.levelData.portals.Count(t1 => LevelData.CoordsToIndex(t1.toX, t1.toY) == t) > 1).ToList();
            foreach (var portalId in badPortalsEnd)
            {
                foreach (var portal in level.levelData.portals.Where(t1 => LevelData.CoordsToIndex(t1.toX, t1.toY) == portalId).Skip(1)
                    .ToList())
                {
                    level.levelData.portals.Remove(portal);
                }
            }

            //Remove bad portals
            foreach (var portal in level.levelData.portals
                .Where(t => level.cells[t.toX, t.toY] == null || level.cells[t.fromX, t.fromY] == null).ToList())
            {
                level.levelData.portals.Remove(portal);
            }
        }

        /// <summary>
        /// Runs only when a LevelProperties entry exists in modePanels. It rebuilds the spawn list
        /// and the gem target list from scratch, wires the four tab buttons, and loads the food and
        /// fan fields from level data.
        /// </summary>
        void InitSettingsPanel()
        {
            ModePanel modePanel = modePanels.FirstOrDefault(t => t.mode == Mode.LevelProperties);
            if (modePanel != null)
            {
                while (spawnInfoContentPanel.transform.childCount > 0)
                {
                    Transform child = spawnInfoContentPanel.transform.GetChild(0);
                    // Destroy takes effect later in the frame, so the child is detached first;
                    // otherwise childCount would stay the same and the loop would never end.
                    child.SetParent(null);
                    Destroy(child.gameObject);
                }

                for (int i = 0; i < level.levelObjects.Length; i++)
                {
                    // spawningInfo is keyed by the index in level.levelObjects. The placement
                    // palette uses LevelObject.id instead.
                    int loId = i;
                    LevelObject levelObject = level.levelObjects[i].GetComponent<LevelObject>();
                    if (levelObject == null)
                    {
                        Debug.Log(" level.levelObjects[" + i + "] not have LevelObject component");
                        continue;
                    }

                    if (!levelObject.isSpawnable) continue;
                    GameObject percentItem =
                        Instantiate<GameObject>(Resources.Load<GameObject>("LevelEditor/SpawnItem"));
                    percentItem.transform.FindChild("Image").GetComponentInChildren<Image>().sprite =
                        levelObject.GetComponentInChildren<SpriteRenderer>().sprite;
                    percentItem.transform.SetParent(spawnInfoContentPanel.transform);
                    percentItem.transform.localScale = Vector3.one;
                    var toggle = percentItem.GetComponentInChildren<Toggle>(true);
                    // Set before the listener is added, so the initial state adds or removes
                    // nothing.
                    toggle.isOn = level.levelData.spawningInfo.Any(t => t.levelObjectId == loId);
                    toggle.onValueChanged.AddListener((isOn) =>
                    {
                        // Turning an item on adds a spawn entry with probability 100 if none
                        // exists and enables its field. Turning it off removes the entry and
                        // clears and disables the field.
                        if (isOn)
                        {
                            var spawnInfo = level.levelData.spawningInfo.FirstOrDefault(t => t.levelObjectId == loId);
                            if (spawnInfo == null)
                            {
                                spawnInfo = new LevelData.SpawnInfo
                                {
                                    levelObjectId = loId,
                                    probability = 100
                                };
                                level.levelData.spawningInfo.Add(spawnInfo);
                                var inputField = percentItem.GetComponentInChildren<InputField>();
                                inputField.text = spawnInfo.probability.ToString();
                                inputField.interactable = true;
                            }
                        }
                        else
                        {
                            var spawnInfo = level.levelData.spawningInfo.FirstOrDefault(t => t.levelObjectId == loId);
                            if (spawnInfo != null)
                            {
                                level.levelData.spawningInfo.Remove(spawnInfo);
                                var inputField = percentItem.GetComponentInChildren<InputField>();
                                inputField.text = string.Empty;
                                inputField.interactable = false;
                            }
                        }
                    });
                    var spawnInfoForId = level.levelData.spawningInfo.FirstOrDefault(t => t.levelObjectId == loId);
                    var inputField1 = percentItem.GetComponentInChildren<InputField>(true);
                    inputField1.text = spawnInfoForId == null ? string.Empty : spawnInfoForId.probability.ToString();
                    inputField1.interactable = spawnInfoForId != null;
                    // Int32.Parse throws on empty or non-numeric text, and the probability then
                    // stays as it was.
                    inputField1.onEndEdit.AddListener((text) =>
                    {
                        var spawnInfo = level.levelData.spawningInfo.FirstOrDefault(t => t.levelObjectId == loId);
                        if (spawnInfo != null)
                        {
                            spawnInfo.probability = Int32.Parse(text);
                        }
                    });
                }

                //----------------------------
                // Targets panel
                //----------------------------
                while (gemsLevelTargetContentPanel.transform.childCount > 0)
                {
                    Transform child = gemsLevelTargetContentPanel.transform.GetChild(0);
                    child.SetParent(null);
                    Destroy(child.gameObject);
                }

                for (int i = 0; i < level.levelObjects.Length; i++)
                {
                    int loId = i;
                    LevelObject levelObject = level.levelObjects[i].GetComponent<LevelObject>();
                    if (levelObject == null)
                    {
                        Debug.Log(" level.levelObjects[" + i + "] not have LevelObject component");
                        continue;
                    }

                    // Only objects that are both a Gem and spawnable can be gem targets.
                    if (!(levelObject is Gem) || !levelObject.isSpawnable) continue;
                    GameObject targetItem =
                        Instantiate<GameObject>(Resources.Load<GameObject>("LevelEditor/GemTargetItem"));
                    targetItem.transform.FindChild("Image").GetComponentInChildren<Image>().sprite =
                        levelObject.GetComponentInChildren<SpriteRenderer>().sprite;
                    targetItem.transform.SetParent(gemsLevelTargetContentPanel.transform);
                    targetItem.transform.localScale = Vector3.one;
                    var toggle = targetItem.GetComponentInChildren<Toggle>(true);
                    toggle.isOn = level.levelData.levelTargets.Any(t => t.type == LevelTargetType.Gems && t.levelObjectId == loId);
                    toggle.onValueChanged.AddListener((isOn) =>
                    {
                        if (isOn)
                        {
                            LevelTargetData gemTarget = level.levelData.levelTargets.FirstOrDefault(t => t.type == LevelTargetType.Gems && t.levelObjectId == loId);
                            if (gemTarget == null)
                            {
                                // A newly ticked gem target starts at a count of 20.
                                gemTarget = new LevelTargetData
                                {
                                    levelObjectId = loId,
                                    type = LevelTargetType.Gems,
                                    count = 20
                                };
                                level.levelData.levelTargets.Add(gemTarget);
                                var inputField = targetItem.GetComponentInChildren<InputField>();
                                inputField.text = gemTarget.count.ToString();
                                inputField.interactable = true;
                            }
                        }
                        else
                        {
                            var spawnInfo = level.levelData.levelTargets.FirstOrDefault(t => t.type == LevelTargetType.Gems && t.levelObjectId == loId);
                            if (spawnInfo != null)
                            {
                                level.levelData.levelTargets.Remove(spawnInfo);
                                var inputField = targetItem.GetComponentInChildren<InputField>();
                                inputField.text = string.Empty;
                                inputField.interactable = false;
                            }
                        }
                    });
                    var targetInfoForId = level.levelData.levelTargets.FirstOrDefault(t => t.type == LevelTargetType.Gems && t.levelObjectId == loId);
                    var inputField1 = targetItem.GetComponentInChildren<InputField>(true);
                    inputField1.text = targetInfoForId == null ? string.Empty : targetInfoForId.count.ToString();
                    inputField1.interactable = targetInfoForId != null;
                    // As with spawn probability, text that Int32.Parse rejects throws and leaves
                    // the count unchanged.
                    inputField1.onEndEdit.AddListener((text) =>
                    {
                        var spawnInfo = level.levelData.levelTargets.FirstOrDefault(t => t.type == LevelTargetType.Gems && t.levelObjectId == loId);
                        if (spawnInfo != null)
                        {
                            spawnInfo.count = Int32.Parse(text);
                        }
                    });
                }

                // Each tab button switches panels only when a different panel is chosen; a click
                // on the active tab does nothing.
                spawningButton.onClick.AddListener(() =>
                {
                    _lastSettingsPanel = settingsPanel;
                    if (_lastSettingsPanel != SettingsPanel.Spawning)
                    {
                        settingsPanel = SettingsPanel.Spawning;
                        UpdateSetgingsPanelsAndButtons();
                    }
                });

                gemsTargetgButton.onClick.AddListener(() =>
                {
                    _lastSettingsPanel = settingsPanel;
                    if (_lastSettingsPanel != SettingsPanel.GemsLevelTaget)
                    {
                        settingsPanel = SettingsPanel.GemsLevelTaget;
                        UpdateSetgingsPanelsAndButtons();
                    }
                });

                foodTargetgButton.onClick.AddListener(() =>
                {
                    _lastSettingsPanel = settingsPanel;
                    if (_lastSettingsPanel != SettingsPanel.FoodLevelTarget)
                    {
                        settingsPanel = SettingsPanel.FoodLevelTarget;
                        UpdateSetgingsPanelsAndButtons();
                    }
                });

                fansTargetgButton.onClick.AddListener(() =>
                {
                    _lastSettingsPanel = settingsPanel;
                    if (_lastSettingsPanel != SettingsPanel.FansSettings)
                    {
                        settingsPanel = SettingsPanel.FansSettings;
                        UpdateSetgingsPanelsAndButtons();
                    }
                });

                UpdateSetgingsPanelsAndButtons();

                var foodTarget = level.levelData.levelTargets.FirstOrDefault(t => t.type == LevelTargetType.Food);
                // With no food target the field shows 0, the same value OnCountFoodChanged treats
                // as removing the target.
                foodCountInput.text = (foodTarget == null ? 0 : foodTarget.count).ToString();

                fansStartInput.text = level.levelData.fansStartSteps.ToString();
                fansPeriodInput.text = level.levelData.fansPeriod.ToString();

                // Every fan object in the scene shows the start-steps value as its label.
                foreach (var fan in FindObjectsOfType<FanLevelObject>())
                {
                    fan.text.text = fansStartInput.text;
                }

                foodCountInput.onEndEdit.AddListener(OnCountFoodChanged);
                fansStartInput.onEndEdit.AddListener(OnFansStartChanged);
                fansPeriodInput.onEndEdit.AddListener(OnFansPeriodChanged);
            }
        }

        /// <summary>
        /// Int32.Parse throws on empty or non-numeric text, and fansPeriod then stays unchanged.
        /// </summary>
        void OnFansPeriodChanged(string newValue)
        {
            level.levelData.fansPeriod = Int32.Parse(newValue);
        }

        /// <summary>
        /// Stores the start steps and copies the raw text onto every fan's label. Text that
        /// Int32.Parse rejects throws before the labels change.
        /// </summary>
        void OnFansStartChanged(string newValue)
        {
            level.levelData.fansStartSteps = Int32.Parse(newValue);
            foreach (var fan in FindObjectsOfType<FanLevelObject>())
            {
                fan.text.text = newValue;
            }
        }

        /// <summary>
        /// Example: "15" sets the first food target's count to 15, adding the target if there is
        /// none. "0", "" or "abc" all give 0 and remove every food target by rebuilding the list
        /// without them.
        /// </summary>
        void OnCountFoodChanged(string newValue)
        {
            int intValue = 0;
            // Text that does not parse counts as 0.
            Int32.TryParse(newValue, out intValue);
            if (intValue == 0)
            {
                level.levelData.levelTargets = level.levelData.levelTargets.Where(t => t.type != LevelTargetType.Food).ToList();
            }
            else
            {
                var foodTarget = level.levelData.levelTargets.FirstOrDefault(t => t.type == LevelTargetType.Food);
                if (foodTarget == null)
                {
                    foodTarget = new LevelTargetData {type = LevelTargetType.Food};
                    level.levelData.levelTargets.Add(foodTarget);
                }

                foodTarget.count = intValue;
            }
        }

        /// <summary>
        /// Exactly one tab is yellow and one panel active, both matching settingsPanel.
        /// </summary>
        void UpdateSetgingsPanelsAndButtons()
        {
            spawningButton.GetComponent<Image>().color = settingsPanel == SettingsPanel.Spawning ? Color.yellow : Color.white;
            gemsTargetgButton.GetComponent<Image>().color = settingsPanel == SettingsPanel.GemsLevelTaget ? Color.yellow : Color.white;
            foodTargetgButton.GetComponent<Image>().color = settingsPanel == SettingsPanel.FoodLevelTarget ? Color.yellow : Color.white;
            fansTargetgButton.GetComponent<Image>().color = settingsPanel == SettingsPanel.FansSettings ? Color.yellow : Color.white;
            spawnInfoPanel.SetActive(settingsPanel == SettingsPanel.Spawning);
            gemsLevelTargetPanel.SetActive(settingsPanel == SettingsPanel.GemsLevelTaget);
            foodLevelTargetPanel.SetActive(settingsPanel == SettingsPanel.FoodLevelTarget);
            fansSettingsPanel.SetActive(settingsPanel == SettingsPanel.FansSettings);
        }

        /// <summary>
        /// Builds a None button, then one button per plate prefab showing its sprite. Prefab i
        /// means i + 1 plates, so the third button sets 3. The selected button turns red and the
        /// others white.
        /// </summary>
        void InitSetPlatesPanel()
        {
            ModePanel modePanel = modePanels.FirstOrDefault(t => t.mode == Mode.SetCellPlates);
            if (modePanel != null)
            {
                GameObject buttonNone = Instantiate<GameObject>(Resources.Load<GameObject>("UI/EditorItemButton"));
                buttonNone.transform.SetParent(modePanel.panel.transform);
                buttonNone.transform.localScale = Vector3.one;

                List<GameObject> buttons = new List<GameObject>();
                for (int i = 0; i < level.cellPlatesPrefabs.Length; i++)
                {
                    GameObject buttonPlate = Instantiate<GameObject>(Resources.Load<GameObject>("UI/EditorItemButton"));
                    buttonPlate.transform.GetChild(0).GetComponentInChildren<Image>().sprite =
                        level.cellPlatesPrefabs[i].GetComponentInChildren<SpriteRenderer>().sprite;
                    buttonPlate.transform.SetParent(modePanel.panel.transform);
                    buttonPlate.transform.localScale = Vector3.one;
                    buttons.Add(buttonPlate);
                    int countPlates = i + 1;
                    buttonPlate.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        _setCountPlates = countPlates;
                        buttonNone.GetComponent<Image>().color = Color.white;

                        foreach (var button in buttons)
                        {
                            if (buttonPlate == button)
                            {
                                button.GetComponent<Image>().color = Color.red;
                            }
                            else
                            {
                                button.GetComponent<Image>().color = Color.white;
                            }
                        }
                    });
                }

                buttonNone.GetComponent<Button>().onClick.AddListener(() =>
                {
                    _setCountPlates = 0;
                    buttonNone.GetComponent<Image>().color = Color.red;

                    foreach (var button in buttons)
                    {
                        button.GetComponent<Image>().color = Color.white;
                    }
                });

                // Invoking None selects 0 plates and paints the initial highlight.
                buttonNone.GetComponent<Button>().onClick.Invoke();
            }
        }

        /// <summary>
        /// Builds the placement palette under the first GridLayoutGroup in the panel (inactive ones
        /// included). It holds a None button and one button per level object, each showing that
        /// object's sprite.
        /// </summary>
        void InitSetGemsPanel()
        {
            ModePanel modePanel = modePanels.FirstOrDefault(t => t.mode == Mode.PlaceLevelobjects);
            if (modePanel != null)
            {
                GameObject buttonNone = Instantiate<GameObject>(Resources.Load<GameObject>("UI/EditorItemButton"));
                Transform palette = modePanel.panel.GetComponentInChildren<GridLayoutGroup>(true).transform;
                buttonNone.transform.SetParent(palette);
                buttonNone.transform.localScale = Vector3.one;

                List<LevelObjectButton> loButtons = new List<LevelObjectButton>();
                for (int i = 0; i < level.levelObjects.Length; i++)
                {
                    GameObject buttonLo = Instantiate<GameObject>(Resources.Load<GameObject>("UI/EditorItemButton"));
                    var spriteRenderer = level.levelObjects[i].GetComponentInChildren<SpriteRenderer>();
                    var image = buttonLo.transform.GetChild(0).GetComponentInChildren<Image>();
                    image.sprite = spriteRenderer.sprite;
                    // A sprite drawn flipped in the scene is mirrored on the button with a
                    // negative scale on that axis.
                    if (spriteRenderer.flipX)
                    {
                        var scale = image.transform.localScale;
                        scale.x = -scale.x;
                        image.transform.localScale = scale;
                    }

                    if (spriteRenderer.flipY)
                    {
                        var scale = image.transform.localScale;
                        scale.y = -scale.y;
                        image.transform.localScale = scale;
                    }

                    buttonLo.transform.SetParent(palette);
                    buttonLo.transform.localScale = Vector3.one;
                    loButtons.Add(new LevelObjectButton
                    {
                        button = buttonLo.GetComponent<Button>(),
                        levelObject = level.levelObjects[i]
                    });
                }

                // Buttons are ordered by editorSortId, then by id; the loop below applies this
                // order to the layout.
                loButtons = loButtons.OrderBy(t => t.levelObject.editorSortId).ThenBy(t => t.levelObject.id).ToList();

                buttonNone.GetComponent<Button>().onClick.AddListener(() =>
                {
                    _setLevelObjectId = -1;
                    buttonNone.GetComponent<Image>().color = Color.red;

                    foreach (var button in loButtons)
                    {
                        button.button.GetComponent<Image>().color = Color.white;
                    }
                });

                for (int i = 0; i < loButtons.Count; i++)
                {
                    LevelObjectButton buttonInfo = loButtons[i];
                    // Moving each button to the end in sorted order leaves the layout as None
                    // first, then the sorted objects.
                    buttonInfo.button.transform.SetAsLastSibling();
                    buttonInfo.button.onClick.AddListener(() =>
                    {
                        // Stores the object's id, not its array position, for
                        // ProcessPlaceLevelobjectsInput to write into the cell.
                        _setLevelObjectId = buttonInfo.levelObject.id;
                        buttonNone.GetComponent<Image>().color = Color.white;
                        buttonInfo.button.GetComponent<Image>().color = Color.red;

                        foreach (var button in loButtons)
                        {
                            if (button != buttonInfo)
                            {
                                button.button.GetComponent<Image>().color = Color.white;
                            }
                        }
                    });
                }

                buttonNone.GetComponent<Button>().onClick.Invoke();
            }
        }

        /// <summary>
        /// A None button plus one button per level-object locker prefab; a click stores the
        /// prefab's index, or -1 for None, and paints the choice red.
        /// </summary>
        void InitSetGemsLockersPanel()
        {
            ModePanel modePanel = modePanels.FirstOrDefault(t => t.mode == Mode.PlaceLevelObjectLockers);
            if (modePanel != null)
            {
                GameObject buttonNone = Instantiate<GameObject>(Resources.Load<GameObject>("UI/EditorItemButton"));
                buttonNone.transform.SetParent(modePanel.panel.transform);
                buttonNone.transform.localScale = Vector3.one;

                List<Button> loButtons = new List<Button>();
                for (int i = 0; i < level.levelObjectsLockers.Length; i++)
                {
                    GameObject buttonLo = Instantiate<GameObject>(Resources.Load<GameObject>("UI/EditorItemButton"));
                    buttonLo.transform.GetChild(0).GetComponentInChildren<Image>().sprite =
                        level.levelObjectsLockers[i].GetComponentInChildren<SpriteRenderer>().sprite;
                    buttonLo.transform.SetParent(modePanel.panel.transform);
                    buttonLo.transform.localScale = Vector3.one;
                    loButtons.Add(buttonLo.GetComponent<Button>());
                }


                buttonNone.GetComponent<Button>().onClick.AddListener(() =>
                {
                    _setLevelObjectLockerId = -1;
                    buttonNone.GetComponent<Image>().color = Color.red;

                    foreach (var button in loButtons)
                    {
                        button.GetComponent<Image>().color = Color.white;
                    }
                });

                for (int i = 0; i < loButtons.Count; i++)
                {
                    int buttonIndex = i;
                    loButtons[i].onClick.AddListener(() =>
                    {
                        _setLevelObjectLockerId = buttonIndex;
                        buttonNone.GetComponent<Image>().color = Color.white;
                        loButtons[buttonIndex].GetComponent<Image>().color = Color.red;

                        foreach (var button in loButtons)
                        {
                            if (button != loButtons[buttonIndex])
                            {
                                button.GetComponent<Image>().color = Color.white;
                            }
                        }
                    });
                }

                // Starts with None selected, so _setLevelObjectLockerId is -1.
                buttonNone.GetComponent<Button>().onClick.Invoke();
            }
        }

        /// <summary>
        /// Same pattern for cell lockers: the button index goes into _setCellLockerId, None gives
        /// -1.
        /// </summary>
        void InitSetCellLockersPanel()
        {
            ModePanel modePanel = modePanels.FirstOrDefault(t => t.mode == Mode.PlaceCellLokers);
            if (modePanel != null)
            {
                GameObject buttonNone = Instantiate<GameObject>(Resources.Load<GameObject>("UI/EditorItemButton"));
                buttonNone.transform.SetParent(modePanel.panel.transform);
                buttonNone.transform.localScale = Vector3.one;

                List<Button> loButtons = new List<Button>();
                for (int i = 0; i < level.cellLockers.Length; i++)
                {
                    GameObject buttonLo = Instantiate<GameObject>(Resources.Load<GameObject>("UI/EditorItemButton"));
                    buttonLo.transform.GetChild(0).GetComponentInChildren<Image>().sprite =
                        level.cellLockers[i].GetComponentInChildren<SpriteRenderer>().sprite;
                    buttonLo.transform.SetParent(modePanel.panel.transform);
                    buttonLo.transform.localScale = Vector3.one;
                    loButtons.Add(buttonLo.GetComponent<Button>());
                }

                buttonNone.GetComponent<Button>().onClick.AddListener(() =>
                {
                    _setCellLockerId = -1;
                    buttonNone.GetComponent<Image>().color = Color.red;

                    foreach (var button in loButtons)
                    {
                        button.GetComponent<Image>().color = Color.white;
                    }
                });

                for (int i = 0; i < loButtons.Count; i++)
                {
                    int buttonIndex = i;
                    loButtons[i].onClick.AddListener(() =>
                    {
                        _setCellLockerId = buttonIndex;
                        buttonNone.GetComponent<Image>().color = Color.white;
                        loButtons[buttonIndex].GetComponent<Image>().color = Color.red;

                        foreach (var button in loButtons)
                        {
                            if (button != loButtons[buttonIndex])
                            {
                                button.GetComponent<Image>().color = Color.white;
                            }
                        }
                    });
                }

                buttonNone.GetComponent<Button>().onClick.Invoke();
            }
        }

        /// <summary>
        /// Same pattern for second cell lockers, writing _setSecondCellLockerId.
        /// </summary>
        void InitSetCellSecondLockersPanel()
        {
            ModePanel modePanel = modePanels.FirstOrDefault(t => t.mode == Mode.PlaceSecondCellLockers);
            if (modePanel != null)
            {
                GameObject buttonNone = Instantiate<GameObject>(Resources.Load<GameObject>("UI/EditorItemButton"));
                buttonNone.transform.SetParent(modePanel.panel.transform);
                buttonNone.transform.localScale = Vector3.one;

                List<Button> loButtons = new List<Button>();
                for (int i = 0; i < level.secondCellLockers.Length; i++)
                {
                    GameObject buttonLo = Instantiate<GameObject>(Resources.Load<GameObject>("UI/EditorItemButton"));
                    buttonLo.transform.GetChild(0).GetComponentInChildren<Image>().sprite =
                        level.secondCellLockers[i].GetComponentInChildren<SpriteRenderer>().sprite;
                    buttonLo.transform.SetParent(modePanel.panel.transform);
                    buttonLo.transform.localScale = Vector3.one;
                    loButtons.Add(buttonLo.GetComponent<Button>());
                }

                buttonNone.GetComponent<Button>().onClick.AddListener(() =>
                {
                    _setSecondCellLockerId = -1;
                    buttonNone.GetComponent<Image>().color = Color.red;

                    foreach (var button in loButtons)
                    {
                        button.GetComponent<Image>().color = Color.white;
                    }
                });

                for (int i = 0; i < loButtons.Count; i++)
                {
                    int buttonIndex = i;
                    loButtons[i].onClick.AddListener(() =>
                    {
                        _setSecondCellLockerId = buttonIndex;
                        buttonNone.GetComponent<Image>().color = Color.white;
                        loButtons[buttonIndex].GetComponent<Image>().color = Color.red;

                        foreach (var button in loButtons)
                        {
                            if (button != loButtons[buttonIndex])
                            {
                                button.GetComponent<Image>().color = Color.white;
                            }
                        }
                    });
                }

                buttonNone.GetComponent<Button>().onClick.Invoke();
            }
        }

        /// <summary>
        /// Adds a cell with level object 0 in every empty grid slot, as one undo step, then
        /// rebuilds borders once. Existing cells keep their content.
        /// </summary>
        void OnFillAllCellsClick()
        {
            RegisterUndo();
            for (int x = 0; x < Level.width; x++)
            {
                for (int y = 0; y < Level.height; y++)
                {
                    LevelCell cell = level.cells[x, y];
                    if (!cell)
                    {
                        cell = CreateEmptyCell(x, y);
                        cell.data.levelObjectId = 0;
                        cell.CreateLevelObjectEditor();
                    }
                }
            }

            level.ClearBorders();
            level.CreateBorders();
        }

        /// <summary>
        /// Alternates two prefabs in a checkerboard: (x + y) even uses cellPrefab. Example: (2,3)
        /// sums to 5, so it gets cell2Prefab. The cell sits at (x, y) times cellSize, matching
        /// where Update places the cursor, and is stored in level.cells.
        /// </summary>
        LevelCell CreateEmptyCell(int x, int y)
        {
            var create = (y + x) % 2 == 0;
            LevelCell cell =
                Instantiate(create ? level.cellPrefab : level.cell2Prefab, new Vector2(x * level.cellSize, y * level.cellSize),
                    Quaternion.identity).GetComponent<LevelCell>();
            cell.Init(level, new LevelCellData());
            cell.x = x;
            cell.y = y;
            cell.name = "Cell_" + x + "_" + y;
            cell.x = x;
            cell.y = y;

            level.cells[x, y] = cell;
            return cell;
        }

        /// <summary>
        /// Clears every cell as one undo step and rebuilds the borders for the empty grid.
        /// </summary>
        void OnClearAllCellsClick()
        {
            RegisterUndo();
            level.ClearField();
            level.ClearBorders();
            level.CreateBorders();
        }

        void OnModeToggleChanged(int mode)
        {
            this.mode = (Mode) mode;
        }

        /// <summary>
        /// Records the mode it applied so Update can spot the next change, and shows only the
        /// matching panels with their buttons in yellow.
        /// </summary>
        void OnModeChange()
        {
            _lastMode = mode;
            if (modePanels != null)
            {
                foreach (var modePanel in modePanels)
                {
                    modePanel.panel.SetActive(modePanel.mode == mode);
                    modePanel.button.GetComponent<Image>().color =
                        mode == modePanel.mode ? Color.yellow : Color.white;
                }
            }

            level.ToggleSpawnersVisibility(true);
        }

        /// <summary>
        /// True only in a frame where the hovered coordinates differ from the previous frame. A
        /// held button then edits each newly entered cell once instead of every frame.
        /// </summary>
        private bool cellChanged = false;
        private int lastX;
        private int lastY;

        /// <summary>
        /// Order matters: cellChanged is computed first because the handlers read it, and panels
        /// are synced before input is handled in the new mode.
        /// </summary>
        void Update()
        {
            cellChanged = false;
            if (level.x != lastX || level.y != lastY)
            {
                lastX = level.x;
                lastY = level.y;
                cellChanged = true;
            }

            if (level.isValidCoords)
            {
                cursor.color = new Color(1, 1, 1, 0.5f);
                cursor.transform.position = new Vector2(level.x * level.cellSize, level.y * level.cellSize);
            }
            else
            {
                cursor.color = new Color(1, 1, 1, 0);
            }

            if (_lastMode != mode)
            {
                OnModeChange();
            }

            switch (mode)
            {
                case Mode.PlaceCells:
                    ProcessPlaceCellsModeInput();
                    break;
                case Mode.SetSpawners:
                    ProcessSetSpawnersInput();
                    break;
                case Mode.SetCellPlates:
                    ProcessSetCellPlatesInput();
                    break;
                case Mode.PlaceLevelobjects:
                    ProcessPlaceLevelobjectsInput();
                    break;
                case Mode.PlaceLevelObjectLockers:
                    ProcessPlaceLevelobjectsLockersInput();
                    break;
                case Mode.PlaceCellLokers:
                    ProcessPlaceCellLockersInput();
                    break;
                case Mode.PlaceSecondCellLockers:
                    ProcessPlaceSecondCellLockersInput();
                    break;
            }


            // F10 renders and uploads a fresh preview for a server level.
            if (Input.GetKeyDown(KeyCode.F10))
            {
                StartCoroutine(UpdatePreview());
            }
        }

        /// <summary>
        /// Replaces a cell's second locker. Any existing one is destroyed before the new id is
        /// written and created, so only one remains.
        /// </summary>
        private void ProcessPlaceSecondCellLockersInput()
        {
            if (Input.GetMouseButtonDown(0) || (Input.GetMouseButton(0) && cellChanged))
            {
                if (level.cellOnMouse)
                {
                    RegisterUndo();
                    if (level.cellOnMouse.secondLocker)
                    {
                        level.cellOnMouse.DestroySecondLocker();
                    }

                    level.cellOnMouse.data.secondLockerId = _setSecondCellLockerId;
                    level.cellOnMouse.CreateSecondLocker();
                }
            }
        }

        /// <summary>
        /// Same replace pattern for the first locker, using _setCellLockerId.
        /// </summary>
        private void ProcessPlaceCellLockersInput()
        {
            if (Input.GetMouseButtonDown(0) || (Input.GetMouseButton(0) && cellChanged))
            {
                if (level.cellOnMouse)
                {
                    RegisterUndo();
                    if (level.cellOnMouse.firstLocker)
                    {
                        level.cellOnMouse.DestroyFirstLocker();
                    }

                    level.cellOnMouse.data.firstLockerId = _setCellLockerId;
                    level.cellOnMouse.CreateFirstLocker();
                }
            }
        }

        /// <summary>
        /// Applies only to cells that already hold a level object, since the locker is created on
        /// that object.
        /// </summary>
        private void ProcessPlaceLevelobjectsLockersInput()
        {
            if (Input.GetMouseButtonDown(0) || (Input.GetMouseButton(0) && cellChanged))
            {
                if (level.cellOnMouse && level.cellOnMouse.levelObject)
                {
                    RegisterUndo();
                    level.cellOnMouse.data.levelObjectBlockerId = _setLevelObjectLockerId;
                    level.cellOnMouse.levelObject.CreateLocker();
                }
            }
        }

        /// <summary>
        /// Writes the chosen object id (-1 for None) into the cell and rebuilds its editor object.
        /// </summary>
        private void ProcessPlaceLevelobjectsInput()
        {
            if (Input.GetMouseButtonDown(0) || (Input.GetMouseButton(0) && cellChanged))
            {
                if (level.cellOnMouse)
                {
                    RegisterUndo();
                    level.cellOnMouse.data.levelObjectId = _setLevelObjectId;
                    level.cellOnMouse.CreateLevelObjectEditor();
                }
            }
        }

        /// <summary>
        /// Writes the chosen plate count (0 for None) and rebuilds the plate.
        /// </summary>
        private void ProcessSetCellPlatesInput()
        {
            if (Input.GetMouseButtonDown(0) || (Input.GetMouseButton(0) && cellChanged))
            {
                if (level.cellOnMouse)
                {
                    RegisterUndo();
                    level.cellOnMouse.data.countPlates = _setCountPlates;
                    level.cellOnMouse.CreatePlate(_setCountPlates, false);
                }
            }
        }

        /// <summary>
        /// In Spawners mode, a click or a drag flips the spawner flag of each cell entered. In
        /// Portals mode, pressing records the start cell and releasing on another cell links the
        /// two.
        /// </summary>
        private void ProcessSetSpawnersInput()
        {
            if (_spawnersMode == SpawnersMode.Spawners)
            {
                if (Input.GetMouseButtonDown(0) || (Input.GetMouseButton(0) && cellChanged))
                {
                    if (level.cellOnMouse)
                    {
                        RegisterUndo();
                        level.cellOnMouse.data.isSpawner = !level.cellOnMouse.data.isSpawner;
                        level.ToggleSpawnersVisibility(true);
                    }
                }
            }
            else
            {
                if (Input.GetMouseButtonDown(0))
                {
                    // The hover is recast at the exact press position so the start matches where
                    // the button went down.
                    level.UpdateLevelCellCast(Input.mousePosition);
                    if (level.isValidCoords)
                    {
                        _portalStart = level.cellOnMouse;
                    }
                    else
                    {
                        _portalStart = null;
                    }
                }

                if (Input.GetMouseButtonUp(0))
                {
                    level.UpdateLevelCellCast(Input.mousePosition);
                    if (level.isValidCoords)
                    {
                        var endCell = level.cellOnMouse;

                        if (_portalStart != null && endCell)
                        {
                            // Releasing on the start cell deletes its outgoing portals, and
                            // registers undo only if there was one to delete.
                            if (_portalStart == endCell)
                            {
                                var samePortalsStart = level.levelData.portals
                                    .Where(t => t.fromX == _portalStart.x && t.fromY == _portalStart.y).ToList();
                                if (samePortalsStart.Count > 0)
                                {
                                    RegisterUndo();
                                    foreach (var samePortal in samePortalsStart)
                                    {
                                        level.levelData.portals.Remove(samePortal);
                                    }
                                }
                            }
                            else
                            {
                                RegisterUndo();
                                CreatePortal(_portalStart, endCell);
                            }
                        }
                    }

                    // The start is cleared and the list pruned on every release, including one off
                    // the grid.
                    _portalStart = null;
                    RefreshPortalsList();
                    level.ToggleSpawnersVisibility(true);
                }
            }
        }

        /// <summary>
        /// Each click, or each newly entered cell during a drag, flips a grid slot. An existing
        /// cell is destroyed with its content, and an empty slot gets a new cell holding level
        /// object 0. Borders are rebuilt after each flip.
        /// </summary>
        private void ProcessPlaceCellsModeInput()
        {
            if (Input.GetMouseButtonDown(0) || (Input.GetMouseButton(0) && cellChanged))
            {
                if (level.isValidCoords)
                {
                    RegisterUndo();
                    LevelCell cell = level.cells[level.x, level.y];
                    if (cell)
                    {
                        cell.DestroyContent();
                        Destroy(cell.gameObject);
                        level.cells[level.x, level.y] = null;
                    }
                    else
                    {
                        cell = CreateEmptyCell(level.x, level.y);
                        level.cells[level.x, level.y] = cell;
                        cell.data.levelObjectId = 0;
                        cell.CreateLevelObjectEditor();
                    }

                    level.ClearBorders();
                    level.CreateBorders();
                }
            }
        }

        /// <summary>
        /// Draws only during Repaint events. In SetSpawners mode each slot is labelled with x + y *
        /// width. Every portal is drawn as a green line with a black copy one pixel off as a
        /// shadow.
        /// </summary>
        public void OnGUI()
        {
            if (Event.current.type == EventType.Repaint)
            {
                var cam = level.levelCamera;

                if (mode == Mode.SetSpawners)
                {
                    for (int y = 0; y < Level.height; y++)
                    {
                        for (int x = 0; x < Level.width; x++)
                        {
                            int resIndexForLabel = x + y * Level.width;
                            var p = cam.WorldToScreenPoint(new Vector3(x - 0.5f, y - 0.5f));
                            // Screen points have their origin at the bottom left and GUI at the
                            // top left, so y is flipped against the screen height.
                            p.y = Screen.height - p.y;
                            GUI.Label(new Rect(p.x + 6, p.y - 20f, 40, 40),
                                (resIndexForLabel) + string.Empty);
                        }
                    }
                }



                foreach (var portal in level.levelData.portals)
                {
                    var startPos = cam.WorldToScreenPoint(new Vector2(portal.fromX, portal.fromY));
                    // After the flip the start is moved 8 pixels down and the end 8 up.
                    startPos.y = Screen.height - startPos.y + 8;
                    var endPos = cam.WorldToScreenPoint(new Vector2(portal.toX, portal.toY));
                    endPos.y = Screen.height - endPos.y - 8;
                    GUI.matrix = Matrix4x4.identity;
                    Drawing.DrawLine(GUIUtility.ScreenToGUIPoint(startPos + new Vector3(1, -1, 0)),
                        GUIUtility.ScreenToGUIPoint(endPos + new Vector3(1, -1, 0)),
                        Color.black, 2);

                    Drawing.DrawLine(GUIUtility.ScreenToGUIPoint(startPos), GUIUtility.ScreenToGUIPoint(endPos), Color.green, 2);
                }

                // While a portal drag is held, an orange line runs from the start cell to the
                // mouse.
                if (mode == Mode.SetSpawners && _spawnersMode == SpawnersMode.Portals && _portalStart && Input.GetMouseButton(0))
                {
                    var startPos = cam.WorldToScreenPoint(_portalStart.transform.position);
                    startPos.y = Screen.height - startPos.y + 8;
                    var endPos = Input.mousePosition;
                    endPos.y = Screen.height - endPos.y - 8;
                    Drawing.DrawLine(GUIUtility.ScreenToGUIPoint(startPos + new Vector3(1, -1, 0)),
                        GUIUtility.ScreenToGUIPoint(endPos + new Vector3(1, -1, 0)),
                        Color.black, 2);


                    Drawing.DrawLine(GUIUtility.ScreenToGUIPoint(startPos),
                        GUIUtility.ScreenToGUIPoint(endPos), new Color(1f, 0.65f, 0f), 2);
                }
            }
        }

        #region Level preview create

        /// <summary>
        /// Static, so the editor instances created by later scene loads share one texture made once
        /// in Awake.
        /// </summary>
        private static RenderTexture _previewRT;
        public Material mat;

        #endregion

        /// <summary>
        /// Scene references to the field-wide controls: the clear and fill buttons, and the timing
        /// toggle and field that Awake links to level data.
        /// </summary>
        [Serializable]
        public class Controls
        {
            public Button clearAllCells;
            public Button fillAllCells;
            public Toggle byTimeToggle;
            public InputField stepsOrSeconds;
            public RectTransform spawningPanel;
        }

        /// <summary>
        /// Pairs a palette button with its level object, so InitSetGemsPanel can sort the buttons
        /// and a click can store that object's id.
        /// </summary>
        private class LevelObjectButton
        {
            public LevelObject levelObject;
            public Button button;
        }
    }
}
