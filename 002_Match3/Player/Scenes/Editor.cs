/*
 * Builds the startup and editor scenes and their prefabs from code, and renders the edited level
 * as text. Register hands each builder to Host under a scene name or a resource path. Those same
 * paths are later passed to Resources.Load inside the builders, so the strings must stay in step.
 * Startup and Editor fill fields of LoginScreen, SelectLevelPanel and LevelEditor with the UI they
 * create. EditorView reads LevelEditor.instance and its level's data, and uses Symbol to print one
 * character per cell.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Match3;

/// <summary>
/// The "startup" scene (log in to the level server and list its levels) and the "editor" scene
/// (the level editor over a Level in editor mode), and the prefabs they use.
/// </summary>
public static class EditorScenes
{
    public static void Register()
    {
        // The scene names and prefab paths here are the keys. "Startup/LevelView" and
        // "Startup/LevelParameter" are loaded again by these exact paths in Startup and LevelView.
        Host.RegisterScene("startup", Startup);
        Host.RegisterPrefab("Startup/LevelView", LevelView);
        Host.RegisterPrefab("Startup/LevelParameter", LevelParameter);
        Host.RegisterScene("editor", Editor);
        // The text view is stored under the same "editor" key as the scene it describes.
        Game.views["editor"] = EditorView;
        Host.RegisterPrefab("UI/EditorItemButton", EditorItemButton);
        // Both settings prefabs reuse one builder, and only the names differ:
        // "LevelEditor/SpawnItem" gives a row named SpawnItem with a Spawn toggle and a
        // Probability field.
        Host.RegisterPrefab("LevelEditor/SpawnItem", () => SettingItem("SpawnItem", "Spawn", "Probability"));
        Host.RegisterPrefab("LevelEditor/GemTargetItem", () => SettingItem("GemTargetItem", "Target", "Count"));
    }

    /// <summary>The login panel, and the level list that LoginScreen shows after a login.</summary>
    static void Startup()
    {
        Transform canvas = Build.Canvas("Canvas");
        var screen = canvas.gameObject.AddComponent<LoginScreen>();

        screen.loginPanel = Build.UI("LoginPanel", canvas, typeof(Image));
        Build.Text("Title", screen.loginPanel.transform, "Access code");
        screen.code = Build.InputField("Code", screen.loginPanel.transform);
        screen.login = Build.Button("Login", screen.loginPanel.transform, "Log in");
        screen.forgetMe = Build.Button("ForgetMe", screen.loginPanel.transform, "Forget me");

        // The level-selection panel starts hidden. LoginScreen holds it in selectLevelPanel, and
        // its SelectLevelPanel gets the reload and create buttons, the list root and the row
        // prefab.
        GameObject select = Build.Hidden(Build.UI("SelectLevelPanel", canvas, typeof(Image)));
        screen.selectLevelPanel = select;
        var panel = select.AddComponent<SelectLevelPanel>();
        panel.reloadListButton = Build.Button("Reload", select.transform, "Reload");
        panel.createLevelButton = Build.Button("CreateLevel", select.transform, "Create level");
        // The Levels object is the list root, and its VerticalLayoutGroup stacks the rows.
        panel.levelsListRoot = Build.UI("Levels", select.transform, typeof(VerticalLayoutGroup)).transform;
        // This path matches the one registered for LevelView in Register.
        panel.levelViewPrefab = Resources.Load<GameObject>("Startup/LevelView");
    }

    /// <summary>A level of the list: its preview and its parameter rows, added by LevelView.</summary>
    static GameObject LevelView()
    {
        // Build.Button is given a null parent here, and the LevelView component goes on the
        // button's own object.
        var view = Build.Button("LevelView", null).gameObject.AddComponent<LevelView>();
        Build.UI<RawImage>("Preview", Build.UI("PreviewPivot", view.transform).transform);
        view.levelParameterPrefab = Resources.Load<GameObject>("Startup/LevelParameter");
        return view.gameObject;
    }

    static GameObject LevelParameter()
    {
        // Two text children, Text and Value, are added with no content set here.
        GameObject row = Build.UI("Parameter", null);
        Build.Text("Text", row.transform);
        Build.Text("Value", row.transform);
        return row;
    }

    /// <summary>
    /// The level in editor mode with the cursor and the preview camera, and the editor's canvas:
    /// file buttons, a button and a panel per mode (palettes, spawners and portals, the level's
    /// properties with their settings panels).
    /// </summary>
    static void Editor()
    {
        // The level is built before the LevelEditor so it can be assigned straight away.
        Level level = PlayScene.BuildLevel(true);
        var editor = Build.Object("LevelEditor", null).AddComponent<LevelEditor>();
        editor.level = level;
        editor.cursor = Build.Object("Cursor", null, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        editor.previewCamera = Build.Object("PreviewCamera", null, new Vector3(5.5f, 4f, -10f), typeof(Camera)).GetComponent<Camera>();

        Transform canvas = Build.Canvas("EditorCanvas");
        editor.openLevelIndexField = Build.InputField("OpenIndex", canvas);
        editor.openButton = Build.Button("Open", canvas, "Open");
        editor.saveButton = Build.Button("Save", canvas, "Save");
        editor.playButton = Build.Button("Play", canvas, "Play");
        editor.undoButton = Build.Button("Undo", canvas, "Undo");
        editor.redoButton = Build.Button("Redo", canvas, "Redo");

        // Each mode's button goes under Modes, while its panel goes straight on the canvas, as
        // Mode builds them.
        Transform modes = Build.UI("Modes", canvas).transform;
        var controls = new LevelEditor.Controls();
        editor.controls = controls;
        // The order of this array is relied on below: index 0 is Cells, 1 Spawners, 3 Objects and
        // 7 Properties. Inserting or reordering entries would attach the later controls to the
        // wrong panels.
        editor.modePanels = new[]
        {
            Mode(LevelEditor.Mode.PlaceCells, "Cells", modes, canvas),
            Mode(LevelEditor.Mode.SetSpawners, "Spawners", modes, canvas),
            Mode(LevelEditor.Mode.SetCellPlates, "Plates", modes, canvas),
            Mode(LevelEditor.Mode.PlaceLevelobjects, "Objects", modes, canvas),
            Mode(LevelEditor.Mode.PlaceLevelObjectLockers, "Chains", modes, canvas),
            Mode(LevelEditor.Mode.PlaceCellLokers, "Boxes", modes, canvas),
            Mode(LevelEditor.Mode.PlaceSecondCellLockers, "Ice", modes, canvas),
            Mode(LevelEditor.Mode.LevelProperties, "Properties", modes, canvas)
        };
        Transform cells = editor.modePanels[0].panel.transform;
        controls.clearAllCells = Build.Button("ClearAll", cells, "Clear all");
        controls.fillAllCells = Build.Button("FillAll", cells, "Fill all");
        Transform spawners = editor.modePanels[1].panel.transform;
        editor.setSpawnersButton = Build.Button("SetSpawners", spawners, "Spawners");
        editor.setPortalsButton = Build.Button("SetPortals", spawners, "Portals");
        editor.autoPlacePortalsButton = Build.Button("AutoPortals", spawners, "Auto portals");
        // The Objects panel gets a grid-laid Palette child, and nothing is assigned to it here.
        Build.UI("Palette", editor.modePanels[3].panel.transform, typeof(GridLayoutGroup));

        // The Properties panel carries the limit controls, four tab buttons and four settings
        // panels. The spawn and gem panels each get a vertical-layout content child.
        Transform properties = editor.modePanels[7].panel.transform;
        controls.byTimeToggle = Build.Toggle("ByTime", properties, false, "By time");
        controls.stepsOrSeconds = Build.InputField("StepsOrSeconds", properties);
        editor.spawningButton = Build.Button("SpawningTab", properties, "Spawning");
        editor.gemsTargetgButton = Build.Button("GemsTab", properties, "Gems target");
        editor.foodTargetgButton = Build.Button("FoodTab", properties, "Food target");
        editor.fansTargetgButton = Build.Button("FansTab", properties, "Fans");
        editor.spawnInfoPanel = Build.UI("SpawningPanel", properties);
        editor.gemsLevelTargetPanel = Build.UI("GemsPanel", properties);
        editor.spawnInfoContentPanel = Build.UI("SpawnList", editor.spawnInfoPanel.transform, typeof(VerticalLayoutGroup));
        editor.gemsLevelTargetContentPanel = Build.UI("GemTargetList", editor.gemsLevelTargetPanel.transform, typeof(VerticalLayoutGroup));
        editor.foodLevelTargetPanel = Build.UI("FoodPanel", properties);
        editor.foodCountInput = Build.InputField("FoodCount", editor.foodLevelTargetPanel.transform);
        editor.fansSettingsPanel = Build.UI("FansPanel", properties);
        editor.fansStartInput = Build.InputField("FansStart", editor.fansSettingsPanel.transform);
        editor.fansPeriodInput = Build.InputField("FansPeriod", editor.fansSettingsPanel.transform);
    }

    /// <summary>A mode's button (NameMode) and its panel (NamePanel).</summary>
    static LevelEditor.ModePanel Mode(LevelEditor.Mode mode, string name, Transform buttons, Transform canvas)
    {
        return new LevelEditor.ModePanel
        {
            mode = mode,
            button = Build.Button(name + "Mode", buttons, name),
            panel = Build.UI(name + "Panel", canvas, typeof(Image))
        };
    }

    /// <summary>A palette button: its first child shows the item.</summary>
    static GameObject EditorItemButton()
    {
        // Icon is the only child added, so it is the first child.
        var button = Build.Button("EditorItemButton", null);
        Build.Image("Icon", button.transform);
        return button.gameObject;
    }

    /// <summary>A settings row: the item's picture, a toggle and a number.</summary>
    static GameObject SettingItem(string name, string toggle, string field)
    {
        // The toggle gets no label; its argument only names it (Spawn or Target), as the field's
        // does (Probability or Count).
        GameObject row = Build.UI(name, null);
        Build.Image("Image", row.transform);
        Build.Toggle(toggle, row.transform, false);
        Build.InputField(field, row.transform);
        return row;
    }

    /// <summary>
    /// The edited level as its data stands: limits, goals, spawns and fans, a character per cell
    /// for its object (row 0 at the bottom), then the cells with lockers, plates or a spawner,
    /// and the portals.
    /// </summary>
    static string EditorView()
    {
        // An empty string is returned when there is no LevelEditor instance or no level data.
        // Unity's bool test also treats a destroyed instance as missing.
        LevelEditor editor = LevelEditor.instance;
        if (!editor || editor.level.levelData == null)
        {
            return "";
        }
        Level level = editor.level;
        LevelData data = level.levelData;
        // The version part is added only when LevelEditor.serverLevel is set. For example, level
        // name 12, version 3, 30 steps and isByTime false give "Editing level 12, version 3: 30
        // moves".
        var sb = new StringBuilder("Editing level " + Level.levelName + (LevelEditor.serverLevel != null ? ", version " + LevelEditor.serverLevel.level_version : ""));
        sb.Append(": " + data.stepsOrSeconds + (data.isByTime ? " seconds" : " moves") + "\n");
        // Only Gems targets show the object id: a Gems target for id 2 with count 15 reads "Gems 2
        // x15", while other types show just their type and count.
        sb.Append("Targets: " + string.Join(", ", data.levelTargets.Select(t => t.type + (t.type == LevelTargetType.Gems ? " " + t.levelObjectId : "") + " x" + t.count)) + "\n");
        sb.Append("Spawning: " + string.Join(", ", data.spawningInfo.Select(s => s.levelObjectId + " " + s.probability + "%")) + "\n");
        sb.Append("Fans: start " + data.fansStartSteps + ", period " + data.fansPeriod + "\n");
        var marks = new List<string>();
        // Rows run from the top (y = height - 1) down to 0, so row 0 prints last, at the bottom.
        for (int y = Level.height - 1; y >= 0; y--)
        {
            // Each row starts with y padded to two characters, and each cell adds two spaces and a
            // symbol, so cell x lands at column 4 + 3x. The footer's indexes, each padded to
            // three, end on those same columns.
            var row = new StringBuilder(y.ToString().PadLeft(2));
            for (int x = 0; x < Level.width; x++)
            {
                LevelCell c = level.cells[x, y];
                // A null cell (no cell at that place) prints a blank, and a cell with a negative
                // object id prints '.'.
                row.Append("  ").Append(c ? Symbol(c.data.levelObjectId) : ' ');
                if (c)
                {
                    // Marks follow a fixed order: box, ice, chain, plates, spawner. For example,
                    // cell (3,2) with firstLockerId 0 and 2 plates becomes "(3,2) box plates 2".
                    // Ids below 0 and a plate count of 0 add nothing, and a cell with no marks is
                    // left out of the Cells line.
                    string mark = (c.data.firstLockerId >= 0 ? " box" : "") + (c.data.secondLockerId >= 0 ? " ice" : "") + (c.data.levelObjectBlockerId >= 0 ? " chain" : "")
                        + (c.data.countPlates > 0 ? " plates " + c.data.countPlates : "") + (c.data.isSpawner ? " spawner" : "");
                    if (mark.Length > 0)
                    {
                        marks.Add("(" + x + "," + y + ")" + mark);
                    }
                }
            }
            // TrimEnd drops the blanks of missing cells at the row's right end.
            sb.Append(row.ToString().TrimEnd()).Append('\n');
        }
        sb.Append("  ").Append(string.Concat(Enumerable.Range(0, Level.width).Select(x => x.ToString().PadLeft(3)))).Append('\n');
        sb.Append("R random gem, 1-6 gem, B bomb, D dynamite, F food, G gift box, W fan, S super bonus, . empty, blank: no cell\n");
        // With no marked cells or no portals, these lines still print, with nothing after the
        // colon.
        sb.Append("Cells: " + string.Join("; ", marks) + "\n");
        sb.Append("Portals: " + string.Join(", ", data.portals.Select(p => "(" + p.fromX + "," + p.fromY + ")->(" + p.toX + "," + p.toY + ")")) + "\n");
        return sb.ToString();
    }

    /// <summary>
    /// Maps an object id to one character: negative ids to '.', 0 to R, 1 to 6 to their digit, and
    /// 7 upward through the table. Ids past 14 reuse its last entry: 7 gives B, 11 gives W, and 20
    /// gives index min(13, 7) = 7, which is S.
    /// </summary>
    static char Symbol(int id)
    {
        return id < 0 ? '.' : id == 0 ? 'R' : id <= 6 ? (char)('0' + id) : "BDFGWGGS"[System.Math.Min(id - 7, 7)];
    }
}
