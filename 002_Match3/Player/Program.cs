using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Unity player's part: registers the scenes, prefabs and the level server, runs frames at
/// the host's fixed step and turns the user's commands into input.
/// </summary>
public static class Game
{
    /// <summary>Game time run after each command, so that the game reacts.</summary>
    const float settleTime = 0.5f;

    /// <summary>What the user may type, as the start and an unknown command tell.</summary>
    public const string commands = "show, click NAME, type NAME TEXT, drag X1 Y1 X2 Y2, tap X Y, key NAME, wait SECONDS, pause, resume, quit";

    /// <summary>What `show` adds below the screen's objects in a scene (the play scene's board).</summary>
    public static readonly Dictionary<string, Func<string>> views = new Dictionary<string, Func<string>>();

    public static bool quit;
    static bool paused;

    /// <summary>
    /// Starts afresh at the scene: every builder is registered here, one line per scene file.
    /// The data folder is the one MATCH3_DATA names.
    /// </summary>
    public static void Setup(string scene = "loader")
    {
        Host.Reset();
        views.Clear();
        quit = paused = false;
        Prefabs.Register();
        LoaderScene.Register();
        MainMenuScene.Register();
        PlayScene.Register();
        EditorScenes.Register();

        string url = (string)typeof(ServerDataAPI).GetField("apiUrl", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        var server = new LevelServer(Application.persistentDataPath, Path.Combine(AppContext.BaseDirectory, "users.json"));
        Host.RegisterWebHandler(new Uri(url).Host, server.Handle);

        Host.LoadScene(scene);
        Host.Run(settleTime);
    }

    /// <summary>Runs one command line and returns what it prints.</summary>
    public static string Command(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        string rest = line.Trim().Substring(words[0].Length).Trim();
        string result = "";
        switch (words[0])
        {
            case "show":
                return Show();
            case "click":
                result = Click(rest);
                break;
            case "type":
                result = Type(words.Length > 1 ? words[1] : "", words.Length > 2 ? rest.Substring(words[1].Length).Trim() : "");
                break;
            case "drag":
                result = Drag(Number(words, 1), Number(words, 2), Number(words, 3), Number(words, 4));
                break;
            case "tap":
                result = Drag(Number(words, 1), Number(words, 2), Number(words, 1), Number(words, 2));
                break;
            case "wait":
                if (!paused)
                {
                    Host.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                }
                return "";
            case "pause":
                paused = true;
                Host.Pause(true);
                return "";
            case "resume":
                paused = false;
                Host.Pause(false);
                break;
            case "key":
                KeyCode key;
                if (!Enum.TryParse(rest, out key))
                {
                    return "No key '" + rest + "'. Keys: " + string.Join(", ", Enum.GetNames(typeof(KeyCode))) + "\n";
                }
                Input.SetKey(key);
                break;
            case "quit":
                // As a phone does: the app is paused before it closes.
                if (!paused)
                {
                    Host.Pause(true);
                }
                quit = true;
                Host.Quit();
                return "";
            default:
                return "Unknown command: " + words[0] + ". Commands: " + commands + "\n";
        }
        if (!paused)
        {
            Host.Run(settleTime);
        }
        return result;
    }

    static int Number(string[] words, int i)
    {
        return words.Length > i ? int.Parse(words[i]) : 0;
    }

    /// <summary>Active objects of the scene, depth first in hierarchy order.</summary>
    static IEnumerable<GameObject> Active()
    {
        var stack = new Stack<Transform>(Host.SceneObjects().Select(g => g.transform).Reverse());
        while (stack.Count > 0)
        {
            Transform t = stack.Pop();
            if (!t.gameObject.activeInHierarchy)
            {
                continue;
            }
            yield return t.gameObject;
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                stack.Push(t.GetChild(i));
            }
        }
    }

    /// <summary>An object's name as shown: a copy's "(Clone)" is left out.</summary>
    public static string Shown(GameObject go)
    {
        return go.name.Replace("(Clone)", "");
    }

    static bool Clickable(GameObject go)
    {
        return go.GetComponent<Button>() || go.GetComponent<Toggle>() || go.GetComponent<InputField>();
    }

    /// <summary>
    /// The object a user names: NAME is the last active one of that name (the one on top), NAME#k
    /// the k-th; failing a name, a button whose label reads NAME.
    /// </summary>
    static GameObject Find(string name, Func<GameObject, bool> kind)
    {
        int k = 0;
        int hash = name.LastIndexOf('#');
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out k))
        {
            name = name.Substring(0, hash);
        }
        var found = Active().Where(g => Shown(g) == name && kind(g)).ToList();
        if (found.Count == 0)
        {
            found = Active().Where(g => kind(g) && Enumerable.Range(0, g.transform.childCount)
                .Select(i => g.transform.GetChild(i).GetComponent<Text>()).Any(t => t && t.gameObject.activeInHierarchy && t.text == name)).ToList();
        }
        if (found.Count == 0)
        {
            return null;
        }
        return k > 0 ? (k <= found.Count ? found[k - 1] : null) : found[found.Count - 1];
    }

    static string Click(string name)
    {
        GameObject go = Find(name, g => g.GetComponent<Button>() || g.GetComponent<Toggle>());
        if (go == null)
        {
            return "No active button or toggle '" + name + "'\n";
        }
        var button = go.GetComponent<Button>();
        var toggle = go.GetComponent<Toggle>();
        if (!(button ? button.interactable : toggle.interactable))
        {
            return name + " is not interactable\n";
        }
        if (button)
        {
            button.OnPointerClick();
        }
        else
        {
            toggle.OnPointerClick();
        }
        return "";
    }

    static string Type(string name, string text)
    {
        GameObject go = Find(name, g => g.GetComponent<InputField>());
        if (go == null)
        {
            return "No active input field '" + name + "'\n";
        }
        var field = go.GetComponent<InputField>();
        field.text = text;
        field.DeactivateInputField();
        return "";
    }

    /// <summary>
    /// A finger: pressed at the first point, moved over a few frames to the second, lifted there
    /// (a tap when both are the same). Points are board cells when a level is open, otherwise
    /// screen pixels (the room, for the laser).
    /// </summary>
    static string Drag(int x1, int y1, int x2, int y2)
    {
        Match3.Level level = Match3.Level.instance;
        bool board = level && level.levelCamera;
        if (board && (!Match3.Level.IsValidCoords(x1, y1) || !Match3.Level.IsValidCoords(x2, y2)))
        {
            return "Cells are 0.." + (Match3.Level.width - 1) + " by 0.." + (Match3.Level.height - 1) + "\n";
        }
        Vector3 from = board ? CellOnScreen(level, x1, y1) : new Vector3(x1, y1, 0f);
        Vector3 to = board ? CellOnScreen(level, x2, y2) : new Vector3(x2, y2, 0f);
        Input.SetMouse(from, true);
        Host.Frame();
        const int steps = 5;
        for (int i = 1; i <= steps && from != to; i++)
        {
            Input.SetMouse(Vector3.Lerp(from, to, (float)i / steps), true);
            Host.Frame();
        }
        Input.SetMouse(to, false);
        Host.Frame();
        return "";
    }

    static Vector3 CellOnScreen(Match3.Level level, int x, int y)
    {
        Match3.LevelCell cell = level.cells[x, y];
        Vector3 world = cell ? cell.transform.position : level.transform.TransformPoint(new Vector3(x * level.cellSize, y * level.cellSize, 0f));
        return level.levelCamera.WorldToScreenPoint(world);
    }

    /// <summary>
    /// The screen: per root object, its active texts, buttons (* when not interactable), toggles,
    /// sliders, input fields, windows, speech bubbles and pictures set by the game, indented by
    /// nesting; then the scene's own view.
    /// </summary>
    public static string Show()
    {
        var sb = new StringBuilder("scene: " + Host.activeScene + "\n");
        var clickables = Active().Where(Clickable).ToList();
        foreach (GameObject root in Host.SceneObjects().Where(g => g.activeInHierarchy))
        {
            var lines = new StringBuilder();
            for (int i = 0; i < root.transform.childCount; i++)
            {
                Describe(root.transform.GetChild(i), 1, lines, clickables);
            }
            string head = Line(root, clickables);
            if (lines.Length > 0 || head != null)
            {
                sb.Append((head ?? Shown(root)) + "\n").Append(lines);
            }
        }
        Func<string> view;
        if (Host.activeScene != null && views.TryGetValue(Host.activeScene, out view))
        {
            sb.Append(view());
        }
        return sb.ToString();
    }

    static void Describe(Transform t, int depth, StringBuilder sb, List<GameObject> clickables)
    {
        GameObject go = t.gameObject;
        if (!go.activeInHierarchy)
        {
            return;
        }
        string line = Line(go, clickables);
        if (line != null)
        {
            sb.Append(new string(' ', depth * 2)).Append(line).Append('\n');
            depth++;
        }
        if (go.GetComponent<InputField>())
        {
            return;
        }
        for (int i = 0; i < t.childCount; i++)
        {
            if (Label(go) == null || !IsLabel(t.GetChild(i)))
            {
                Describe(t.GetChild(i), depth, sb, clickables);
            }
        }
    }

    static bool IsLabel(Transform t)
    {
        return (t.name == "Text" || t.name == "Label") && t.GetComponent<Text>();
    }

    /// <summary>A button's or toggle's own label (its child "Text" or "Label"), shown on its line.</summary>
    static string Label(GameObject go)
    {
        if (!go.GetComponent<Button>() && !go.GetComponent<Toggle>())
        {
            return null;
        }
        for (int i = 0; i < go.transform.childCount; i++)
        {
            Transform t = go.transform.GetChild(i);
            if (IsLabel(t) && t.gameObject.activeInHierarchy)
            {
                return " " + t.GetComponent<Text>().text;
            }
        }
        return null;
    }

    static string Line(GameObject go, List<GameObject> clickables)
    {
        string name = Shown(go);
        if (Clickable(go) && clickables.Count(g => Shown(g) == name) > 1)
        {
            name += "#" + (clickables.Where(g => Shown(g) == name).ToList().IndexOf(go) + 1);
        }
        var button = go.GetComponent<Button>();
        if (button)
        {
            return "[" + name + "]" + (button.interactable ? "" : " *") + Label(go);
        }
        var toggle = go.GetComponent<Toggle>();
        if (toggle)
        {
            return "<" + name + ": " + (toggle.isOn ? "on" : "off") + ">" + (toggle.interactable ? "" : " *") + Label(go);
        }
        var field = go.GetComponent<InputField>();
        if (field)
        {
            return "{" + name + ": " + field.text + "}";
        }
        var slider = go.GetComponent<Slider>();
        if (slider)
        {
            return name + ": " + slider.value.ToString("0.00", CultureInfo.InvariantCulture);
        }
        var text = go.GetComponent<Text>();
        if (text)
        {
            string value = text.text.Trim();
            return value.Length > 0 ? name + ": " + value.Replace("\r", "").Replace("\n", " | ") : null;
        }
        if (go.GetComponent<Window>())
        {
            return "(window) " + name;
        }
        if (go.GetComponent<PetsM3.PetMessage>())
        {
            return "(bubble) " + name;
        }
        var image = go.GetComponent<Image>();
        if (image && image.sprite)
        {
            return name + ": picture " + image.sprite.name;
        }
        return null;
    }
}

public static class Program
{
    /// <summary>
    /// dotnet run --project 002_Match3/Player [-- SCENE]: starts at loader (or SCENE) and reads
    /// commands from stdin until quit or the end of input.
    /// </summary>
    public static int Main(string[] args)
    {
        Game.Setup(args.Length > 0 ? args[0] : "loader");
        Console.WriteLine("Started at " + Host.activeScene + ". Commands: " + Game.commands);
        string line;
        while (!Game.quit && (line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected)
            {
                Console.WriteLine("> " + line);
            }
            try
            {
                Console.Write(Game.Command(line));
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e);
            }
        }
        if (!Game.quit)
        {
            Game.Command("quit");
        }
        return 0;
    }
}
