/*
 * Drives the startup scene through Player commands to check the level server and the level editor:
 * login by code, the level listing, the rights to create and edit, undo and redo, saving and
 * playing, previews, portals and level settings. The helpers read what the show command prints.
 * Listed cuts one level's block out of a listing, Level keeps the editor's printout from "Editing
 * level" on, and Row picks one board line. Drop swaps the web handler so that chosen request
 * methods fail with an IOException. Tests that pass their folder back to Login keep the server's
 * saved data across logins.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The level server from the startup scene, and the level editor. The server
/// starts with the game's levels 0 to 5 by the user Editor.
/// </summary>
public class EditorAndServerTests
{
    /// <summary>Starts at the startup scene (on the folder if given) and logs in with the code.</summary>
    static string Login(string code, string folder = null)
    {
        // Each login is a new run: Player.Start resets the game's static fields and sets up the
        // scene, and a given folder carries the server's files over from the run before.
        Player.Start("startup", folder);
        return Player.Do("type Code " + code, "click Login", "wait 0.5", "show");
    }

    /// <summary>The values of the k-th level of the list: ID, author, editor, version, tests.</summary>
    static string[] Listed(string shown, int k)
    {
        // Group 1 holds the lines indented by four spaces under a "[LevelView#n]" header. The
        // matches are counted from 0, so k is 1-based: k 6 reads the sixth view in printed order.
        string view = Regex.Matches(shown, @"\[LevelView#\d+\]((\n    .*)+)")[k - 1].Groups[1].Value;
        // Each "Value: " line of the block gives one entry, in printed order.
        return Regex.Matches(view, "Value: (.*)").Select(m => m.Groups[1].Value).ToArray();
    }

    /// <summary>Opens the k-th level of the list in the editor and returns the edited level.</summary>
    static string Edit(int k)
    {
        Player.Do("click LevelView#" + k, "click Редактировать", "wait 0.5");
        return Level();
    }

    /// <summary>What show prints of the edited level.</summary>
    static string Level(params string[] commands)
    {
        string shown = Player.Do(commands.Concat(new[] { "show" }).ToArray());
        // When the printout has no "Editing level", IndexOf gives -1 and Substring throws, so this
        // fails unless the editor is open.
        return shown.Substring(shown.IndexOf("Editing level"));
    }

    /// <summary>
    /// Board lines begin with the row number right-aligned in two characters and a space, so y 0
    /// matches lines starting " 0 ". First throws if no line has that prefix.
    /// </summary>
    static string Row(string level, int y)
    {
        return level.Split('\n').First(l => l.StartsWith(y.ToString().PadLeft(2) + " "));
    }

    [Fact]
    public void AWrongCodeIsRefusedTheRightOneListsTheLevelsNewestFirstToPlay()
    {
        // The folder is kept so that the later login reaches the same server data.
        string folder = Player.Start("startup");
        string shown = Player.Do("type Code wrong", "click Login", "wait 0.5", "show");
        Assert.Contains("[Login]", shown);
        Assert.DoesNotContain("LevelView", shown);

        shown = Login("editor-code", folder);
        Assert.DoesNotContain("[Login]", shown);
        // The listing is newest first: level 5 comes first and level 0 sixth, each by Editor at
        // version 1 with 0 tests.
        Assert.Equal(new[] { "5", "Editor", "Editor", "1", "0" }, Listed(shown, 1));
        Assert.Equal(new[] { "0", "Editor", "Editor", "1", "0" }, Listed(shown, 6));

        // Level 1 has plates in the middle and a bomb.
        shown = Player.Do("click LevelView#5", "click Играть", "wait 0.5", "show");
        Assert.Contains("scene: play", shown);
        Assert.Contains("Targets: plates 0 / 10", shown);
        Assert.Contains("  B  ", shown);
    }

    /// <summary>Answers through the level server, but the network drops the requests of the methods.</summary>
    static void Drop(params string[] methods)
    {
        var server = new LevelServer(Application.persistentDataPath, Path.Combine(System.AppContext.BaseDirectory, "users.json"));
        // Each call registers a new handler over a new LevelServer. A request whose form method is
        // listed throws before the server sees it. Drop() with no methods lets every request
        // through.
        Host.RegisterWebHandler("api.example", (url, form) => methods.Contains(form["method"]) ? throw new IOException("Network is unreachable") : server.Handle(url, form));
    }

    [Fact]
    public void WithTheNetworkDownTheListStaysAndNothingOpens()
    {
        Player.Start("startup");
        Drop("get_level_preview");
        string log = Player.Log("type Code editor-code", "click Login", "wait 0.5");
        // Only the preview requests fail, and there are six of them, while the list itself still
        // loads.
        Assert.Equal(6, Regex.Matches(log, "Error: Network is unreachable").Count);
        string shown = Player.Do("show");
        Assert.Contains("[LevelView#6]", shown);

        Drop("get_levels", "create_level", "get_level_data");
        log += Player.Log("click Reload", "wait 0.5", "click CreateLevel", "click Да", "wait 0.5",
            "click LevelView#1", "click Играть", "wait 0.5", "click LevelView#1", "click Редактировать", "wait 0.5");
        // Ten is the six earlier errors plus four new ones: Reload, the confirmed CreateLevel, and
        // the two clicks on LevelView#1 that fetch level data for Играть and Редактировать.
        Assert.Equal(10, Regex.Matches(log, "Error: Network is unreachable").Count);
        // The old printout is a prefix of the new one, so none of the failed requests changed the
        // screen.
        Assert.StartsWith(shown, Player.Do("show"));

        // The editor keeps the level it could not save.
        Drop();
        Edit(6);
        Drop("save_level");
        log += Player.Log("click ObjectsMode", "click EditorItemButton#9", "tap 3 0", "click Save", "wait 0.5");
        Assert.StartsWith("Editing level 1, version 1", Level());
        // The one new error is the dropped save_level, and the editor still shows version 1.
        Assert.Equal(11, Regex.Matches(log, "Error: Network is unreachable").Count);
        Assert.DoesNotContain("Exception", log);
    }

    [Fact]
    public void CreatingNeedsEditRightsAndEditingAnothersLevelNeedsMore()
    {
        string folder = Player.Start("startup");
        string shown = Login("player-code", folder);
        Assert.Contains("[CreateLevel] * Create level", shown);
        shown = Player.Do("click LevelView#1", "show");
        Assert.Contains("[Button1] * Редактировать", shown);
        Assert.Contains("[Button2] Играть", shown);

        // A designer edits only their own levels: not the seeded ones, but a new one.
        shown = Login("designer-code", folder);
        Assert.Contains("[Button1] * Редактировать", Player.Do("click LevelView#1", "show"));
        Assert.Contains("Создать уровень?", Player.Do("click Отмена", "click CreateLevel", "show"));
        string level = Level("click Да", "wait 0.5");
        Assert.StartsWith("Editing level 7, version 1", level);
        // No printed line starts with a padded row number 0 to 8, so the new level shows no board
        // rows.
        Assert.DoesNotMatch(@"\n [0-8] ", level);

        shown = Login("designer-code", folder);
        Assert.Equal(new[] { "6", "Designer", "Designer", "1", "0" }, Listed(shown, 1));
        // After the new login the designer's own level 6 is listed first, and its Редактировать
        // button lacks the * that the seeded levels' button carried.
        Assert.Contains("[Button1] Редактировать", Player.Do("click LevelView#1", "show"));
    }

    [Fact]
    public void EachEditChangesTheLevelAndUndoAndRedoRestoreAndReapplyIt()
    {
        Login("editor-code");
        string before = Edit(6);
        Assert.Contains("Cells: (3,5) spawner; (4,5) spawner", before);
        string[] edits =
        {
            "click CellsMode", "tap 11 0",
            "click ObjectsMode", "click EditorItemButton#9", "tap 3 0",
            "click PlatesMode", "click EditorItemButton#3", "tap 4 0",
            "click ChainsMode", "click EditorItemButton#2", "tap 5 0",
            "click BoxesMode", "click EditorItemButton#2", "tap 6 0",
            "click IceMode", "click EditorItemButton#2", "tap 7 0",
            "click SpawnersMode", "tap 8 0",
            "click SetPortals", "drag 3 4 8 1"
        };
        string after = Level(edits);
        // The list makes eight edits, one per mode and one of them a portal.
        Assert.Equal(" 0           B  1  2  3  4  1        R", Row(after, 0));
        Assert.Contains("(4,0) plates 2; (5,0) chain; (6,0) box; (7,0) ice; (8,0) spawner", after);
        Assert.Contains("Portals: (3,4)->(8,1)", after);

        string[] undo = Enumerable.Repeat("click Undo", 8).ToArray();
        // Seven undos leave only the first edit, the cell at 11,0 still printed R, and the B at x
        // 3 is back to the gem 4. The eighth undo restores the level exactly.
        Assert.Equal(" 0           4  1  2  3  4  1        R", Row(Level(undo.Take(7).ToArray()), 0));
        Assert.Equal(before, Level("click Undo"));
        Assert.Contains("[Undo] * Undo", Player.Do("show"));
        Assert.Equal(after, Level(Enumerable.Repeat("click Redo", 8).ToArray()));
        Assert.Contains("[Redo] * Redo", Player.Do("show"));
    }

    [Fact]
    public void SavingSendsTheLevelToTheServerAndPlayOpensIt()
    {
        string folder = Player.Start("startup");
        Login("editor-code", folder);
        Edit(6);
        string level = Level("click ObjectsMode", "click EditorItemButton#9", "tap 3 0", "click PropertiesMode", "type StepsOrSeconds 1", "click Save", "wait 0.5");
        // Saving raises the version from 1 to 2, and StepsOrSeconds 1 shows as "1 moves".
        Assert.StartsWith("Editing level 1, version 2: 1 moves", level);

        string shown = Login("editor-code", folder);
        // The listing, read on a new login, now shows level 0 at version 2.
        Assert.Equal(new[] { "0", "Editor", "Editor", "2", "0" }, Listed(shown, 6));
        Assert.Equal(level, Edit(6));

        // Play: the edited level with its one move; a swap of three 1s loses it, the result goes
        // to the server and the editor opens again.
        shown = Player.Do("click Play", "wait 0.5", "show");
        Assert.Contains("Level 1: 1 moves left", shown);
        // Row 0 keeps the saved B at x 3, so Play opens the edited level and not the shipped one.
        Assert.Contains(" 0           B  1  2  3  4  1", shown);
        shown = Player.Do("click StartButton", "wait 0.5", "drag 6 3 6 4", "wait 3", "show");
        Assert.Contains("Level failed", shown);
        Assert.Contains("scene: editor", Player.Do("click ContinueButton", "wait 0.5", "show"));

        // A level of the game's files opened in another mode: its settings, and Play names it
        // from 1 as the editor does.
        Player.Do("click CellsMode", "type OpenIndex 2", "click Open", "click PropertiesMode");
        Assert.Contains("<Target#2: on>\n  {Count#2: 15}", Player.Do("click GemsTab", "show"));
        shown = Player.Do("type OpenIndex 0", "click Open", "type StepsOrSeconds 1", "click Play", "wait 0.5", "show");
        Assert.Contains("Level 1: 1 moves left", shown);
        Player.Do("click StartButton", "wait 0.5", "drag 6 3 6 4", "wait 3", "click ContinueButton", "wait 0.5");
        Assert.StartsWith("Editing level 1: 1 moves", Level());
        // After the two plays, the listing counts one test for level 0 at version 2.
        Assert.Equal(new[] { "0", "Editor", "Editor", "2", "1" }, Listed(Login("editor-code", folder), 6));
    }

    [Fact]
    public void F10SendsThePreviewOfTheOpenedVersionWithoutSavingTheLevel()
    {
        string folder = Player.Start("startup");
        Login("editor-code", folder);
        Edit(6);
        // The preview goes to LevelServer/previews under the data folder, named by the opened
        // level's server id.
        string preview = Path.Combine(folder, "LevelServer", "previews", Match3.LevelEditor.serverLevel.id + ".txt");
        Assert.False(File.Exists(preview));
        Player.Do("key F10", "wait 0.5");
        Assert.NotEmpty(File.ReadAllText(preview));
        // The version stays 1 because F10 saved nothing.
        Assert.Equal(new[] { "0", "Editor", "Editor", "1", "0" }, Listed(Login("editor-code", folder), 6));
    }

    [Fact]
    public void APortalIsUniquePerStartAndEndAndGoesWithACell()
    {
        Login("editor-code");
        Edit(6);
        Player.Do("click SpawnersMode", "click SetPortals");
        // A second drag from the same start replaces the first portal, so one start has one end.
        Assert.Contains("Portals: (3,5)->(4,0)\n", Level("drag 3 5 3 0", "drag 3 5 4 0"));
        // A new start to the same end replaces the older portal, so one end has one start.
        Assert.Contains("Portals: (5,5)->(4,0)\n", Level("drag 5 5 4 0"));
        Assert.Contains("Portals: (5,5)->(4,0), (6,5)->(7,2)\n", Level("drag 6 5 7 2"));
        // Tapping a start cell removes its portal.
        Assert.Contains("Portals: (6,5)->(7,2)\n", Level("tap 5 5"));

        // Without its end the portal goes; the gap left in column 7 gets one of its own.
        Assert.Contains("Portals: (6,5)->(7,2)\n", Level("click CellsMode", "tap 7 2"));
        // AutoPortals leaves only a portal across the gap in column 7, from 7,3 to 7,1.
        Assert.Contains("Portals: (7,3)->(7,1)\n", Level("click SpawnersMode", "click AutoPortals"));
    }

    [Fact]
    public void SettingsSetTheGoalsSpawnsAndFans()
    {
        Login("editor-code");
        Edit(6);
        Player.Do("click ObjectsMode", "click EditorItemButton#13", "tap 3 0", "click PropertiesMode");
        string level = Level("click GemsTab", "click Target#2", "type Count#2 15", "click SpawningTab", "click Spawn#5", "type Probability#5 30");
        // Target#2 turns on the second gem target, and its count is typed as 15.
        Assert.Contains("Targets: Gems 1 x10, Gems 2 x15\n", level);
        Assert.Contains("Spawning: 1 100%, 2 100%, 3 100%, 4 100%, 5 30%\n", level);

        // One food target at most, gone at 0.
        Assert.Contains("Food x3\n", Level("click FoodTab", "type FoodCount 3"));
        Assert.Contains("Food x5\n", Level("type FoodCount 5"));
        // A food count of 0 drops the food target from the list.
        Assert.Contains("Targets: Gems 1 x10, Gems 2 x15\n", Level("type FoodCount 0"));

        // The fan shows the moves before it first turns.
        string shown = Player.Do("click FansTab", "type FansStart 4", "type FansPeriod 2", "show");
        Assert.Contains("Fans: start 4, period 2", shown);
        // FanText prints the start value of 4.
        Assert.Contains("FanText: 4", shown);
    }
}
