// Stand-in for the game's level server (the API behind ServerDataAPI): answers the posted form of
// each request from users in a settings file and levels, previews and results kept in a folder;
// each request is logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

public class LevelServer
{
    const int WrongCode = 1, NoRights = 2, UnknownLevel = 3, UnknownMethod = 4;

    class User
    {
        public int id;
        public string code;
        public string name;
        public int can_edit;
        public int can_edit_other;
    }

    /// <summary>
    /// One stored version of a level, with the field names of the game's ServerLevelInfo.
    /// </summary>
    class Row
    {
        public int id;
        public int level_id;
        public int level_version;
        public int author_id;
        public int editor_id;
        public int is_actual;
        public int is_deleted;
        public string json_data;
        public string date;
        public string author;
        public string editor;
        public int count_results;
        public int count_results_total;
    }

    class Error : Exception
    {
        public int code;
        public Error(int code, string message) : base(message) { this.code = code; }
    }

    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    readonly string levelsFile, previewsFolder, resultsFolder;
    readonly List<User> users;
    List<Row> rows;

    /// <summary>
    /// Keeps its levels under dataFolder/LevelServer; reads users from settingsPath. A new data
    /// folder is seeded with the level files of the "seed" folder beside the settings file.
    /// </summary>
    public LevelServer(string dataFolder, string settingsPath)
    {
        string folder = Path.Combine(dataFolder, "LevelServer");
        levelsFile = Path.Combine(folder, "levels.json");
        previewsFolder = Path.Combine(folder, "previews");
        resultsFolder = Path.Combine(folder, "results");
        users = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(settingsPath), options);
        Directory.CreateDirectory(previewsFolder);
        Directory.CreateDirectory(resultsFolder);
        if (File.Exists(levelsFile))
        {
            rows = JsonSerializer.Deserialize<List<Row>>(File.ReadAllText(levelsFile), options);
            return;
        }
        rows = new List<Row>();
        // Seed level files are numbered from 0, as the game's own levels (Levels/0000.json is level_id 0).
        string seed = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settingsPath)), "seed");
        if (Directory.Exists(seed))
        {
            foreach (string file in Directory.GetFiles(seed, "*.json").OrderBy(f => f))
            {
                AddRow(rows.Count, 1, users[0], users[0], File.ReadAllText(file));
            }
        }
        Store();
    }

    /// <summary>
    /// Answers one request: {"response": ...} or {"error": {"error_code": N, "message": "..."}}.
    /// </summary>
    public string Handle(string url, Dictionary<string, string> form)
    {
        object response;
        // The log shows each request: its method and the level (or stored version) it names.
        Console.Error.WriteLine("Level server: " + Field(form, "method") + " " + Field(form, "level_id") + Field(form, "id"));
        try
        {
            response = Run(Field(form, "method"), form);
        }
        catch (Error e)
        {
            return JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["error"] = new Dictionary<string, object> { ["error_code"] = e.code, ["message"] = e.Message }
            });
        }
        return JsonSerializer.Serialize(new Dictionary<string, object> { ["response"] = response }, options);
    }

    object Run(string method, Dictionary<string, string> form)
    {
        User user = users.Find(u => u.code == Field(form, "code"));
        if (user == null)
            throw new Error(WrongCode, "Wrong access code");
        switch (method)
        {
            case "login":
                return new Dictionary<string, object>
                {
                    ["id"] = user.id, ["name"] = user.name, ["can_edit"] = user.can_edit, ["can_edit_other"] = user.can_edit_other
                };
            case "get_levels":
                return rows.Where(r => r.is_actual != 0 && r.is_deleted == 0).Select(Info).ToList();
            case "get_level_data":
                return Info(Actual(Number(form, "level_id")));
            case "create_level":
            {
                if (user.can_edit == 0)
                    throw new Error(NoRights, "No rights to create levels");
                Row row = AddRow(rows.Count == 0 ? 1 : rows.Max(r => r.level_id) + 1, 1, user, user, Field(form, "data"));
                Store();
                return Info(row);
            }
            case "save_level":
            {
                Row old = Actual(Number(form, "level_id"));
                CheckEditRights(user, old);
                old.is_actual = 0;
                User author = users.Find(u => u.id == old.author_id) ?? new User { id = old.author_id, name = old.author };
                Row row = AddRow(old.level_id, old.level_version + 1, author, user, Field(form, "data"));
                File.WriteAllText(PreviewPath(row.id), Field(form, "preview"));
                Store();
                return Info(row);
            }
            case "save_preview":
            {
                Row row = ById(Number(form, "id"));
                CheckEditRights(user, row);
                File.WriteAllText(PreviewPath(row.id), Field(form, "preview"));
                return new Dictionary<string, object> { ["id"] = row.id };
            }
            case "get_level_preview":
            {
                Row row = ById(Number(form, "id"));
                string path = PreviewPath(row.id);
                return new Dictionary<string, object> { ["id"] = row.id, ["data"] = File.Exists(path) ? File.ReadAllText(path) : "" };
            }
            case "save_level_results":
            {
                // The game sends the level's level_id as "id": the results go to its current version.
                Row row = Actual(Number(form, "id"));
                row.count_results++;
                File.AppendAllText(Path.Combine(resultsFolder, row.id + ".jsonl"), Field(form, "data").Replace("\n", " ") + "\n");
                Store();
                return Info(row);
            }
            default:
                throw new Error(UnknownMethod, "Unknown method: " + method);
        }
    }

    static string Field(Dictionary<string, string> form, string name)
    {
        string value;
        return form != null && form.TryGetValue(name, out value) ? value : "";
    }

    static int Number(Dictionary<string, string> form, string name)
    {
        int value;
        if (!int.TryParse(Field(form, name), out value))
            throw new Error(UnknownLevel, "Unknown level: " + Field(form, name));
        return value;
    }

    static void CheckEditRights(User user, Row row)
    {
        if (row.author_id == user.id ? user.can_edit == 0 : user.can_edit_other == 0)
            throw new Error(NoRights, "No rights to edit level " + row.level_id);
    }

    Row Actual(int levelId)
    {
        Row row = rows.Find(r => r.level_id == levelId && r.is_actual != 0 && r.is_deleted == 0);
        if (row == null)
            throw new Error(UnknownLevel, "Unknown level: " + levelId);
        return row;
    }

    Row ById(int id)
    {
        Row row = rows.Find(r => r.id == id && r.is_deleted == 0);
        if (row == null)
            throw new Error(UnknownLevel, "Unknown level: " + id);
        return row;
    }

    /// <summary>
    /// The row as answered, with the results of all versions of its level counted.
    /// </summary>
    Row Info(Row row)
    {
        row.count_results_total = rows.Where(r => r.level_id == row.level_id).Sum(r => r.count_results);
        return row;
    }

    Row AddRow(int levelId, int version, User author, User editor, string jsonData)
    {
        var row = new Row
        {
            id = rows.Count == 0 ? 1 : rows.Max(r => r.id) + 1,
            level_id = levelId,
            level_version = version,
            author_id = author.id,
            author = author.name,
            editor_id = editor.id,
            editor = editor.name,
            is_actual = 1,
            json_data = jsonData,
            date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
        };
        rows.Add(row);
        return row;
    }

    string PreviewPath(int id)
    {
        return Path.Combine(previewsFolder, id + ".txt");
    }

    void Store()
    {
        File.WriteAllText(levelsFile, JsonSerializer.Serialize(rows, options));
    }
}
