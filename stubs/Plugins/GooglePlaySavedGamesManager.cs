// Stand-in for the Android native plugin's Google Play saved games (GooglePlaySavedGamesManager,
// GP_Snapshot*): each snapshot is a file under the data folder's Snapshots folder; answers come
// through the events on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using SA.Common.Pattern;
using UnityEngine;

public class GP_SnapshotMeta
{
    public string Title;
    public string Description;
    public string CoverImageUrl;
    public long LastModifiedTimestamp;
    public long TotalPlayedTime;
}

public class GP_Snapshot
{
    public GP_SnapshotMeta meta;
    public byte[] bytes;
}

public class GP_SpanshotLoadResult : GooglePlayResult
{
    public GP_Snapshot Snapshot { get; private set; }

    internal GP_SpanshotLoadResult(int response, string message, GP_Snapshot snapshot) : base(response, message)
    {
        Snapshot = snapshot;
    }
}

/// <summary>
/// Two versions of one snapshot; a single local store never makes one, so ActionConflict is not raised.
/// </summary>
public class GP_SnapshotConflict
{
    public GP_Snapshot Snapshot { get; }
    public GP_Snapshot ConflictingSnapshot { get; }

    /// <summary>
    /// Keeps the chosen version and reports it as the loaded snapshot.
    /// </summary>
    public void Resolve(GP_Snapshot snapshot)
    {
        GooglePlaySavedGamesManager.Instance.Resolved(snapshot);
    }
}

public class GooglePlaySavedGamesManager : Singleton<GooglePlaySavedGamesManager>
{
    public static event Action<GP_SpanshotLoadResult> ActionGameSaveResult = delegate { };
    public static event Action<GP_SpanshotLoadResult> ActionGameSaveLoaded = delegate { };
    public static event Action<GooglePlayResult> ActionAvailableGameSavesLoaded = delegate { };
    public static event Action<GP_SnapshotConflict> ActionConflict = delegate { };

    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    public List<GP_SnapshotMeta> AvailableGameSaves { get; private set; } = new List<GP_SnapshotMeta>();

    static string Folder
    {
        get { return Path.Combine(Application.persistentDataPath, "Snapshots"); }
    }

    static string PathOf(string name)
    {
        return Path.Combine(Folder, name + ".snapshot");
    }

    /// <summary>
    /// Creates or overwrites the snapshot named name; PlayedTime is in milliseconds.
    /// </summary>
    public void CreateNewSnapshot(string name, string description, Texture2D coverImage, byte[] spanshotData, long PlayedTime)
    {
        var snapshot = new GP_Snapshot
        {
            meta = new GP_SnapshotMeta
            {
                Title = name,
                Description = description,
                CoverImageUrl = coverImage != null ? coverImage.name : string.Empty,
                LastModifiedTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                TotalPlayedTime = PlayedTime
            },
            bytes = spanshotData
        };
        Write(snapshot);
        Later(() => ActionGameSaveResult(new GP_SpanshotLoadResult(0, "Snapshot saved", snapshot)));
    }

    public void LoadAvailableSavedGames()
    {
        Later(() =>
        {
            AvailableGameSaves = new List<GP_SnapshotMeta>();
            if (Directory.Exists(Folder))
            {
                foreach (string file in Directory.GetFiles(Folder, "*.snapshot"))
                    AvailableGameSaves.Add(Read(file).meta);
            }
            ActionAvailableGameSavesLoaded(new GooglePlayResult(0, "Snapshots: " + AvailableGameSaves.Count));
        });
    }

    public void LoadSpanshotByName(string name)
    {
        Later(() =>
        {
            string path = PathOf(name);
            ActionGameSaveLoaded(File.Exists(path)
                ? new GP_SpanshotLoadResult(0, "Snapshot loaded", Read(path))
                : new GP_SpanshotLoadResult(4, "No snapshot named " + name, null));
        });
    }

    internal void Resolved(GP_Snapshot snapshot)
    {
        Write(snapshot);
        Later(() => ActionGameSaveLoaded(new GP_SpanshotLoadResult(0, "Conflict resolved", snapshot)));
    }

    /// <summary>
    /// The service ends with its object (Host.Reset); the listeners of that run go with it.
    /// </summary>
    void OnDestroy()
    {
        ActionGameSaveResult = delegate { };
        ActionGameSaveLoaded = delegate { };
        ActionAvailableGameSavesLoaded = delegate { };
        ActionConflict = delegate { };
    }

    static void Write(GP_Snapshot snapshot)
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(PathOf(snapshot.meta.Title), JsonSerializer.Serialize(snapshot, options));
    }

    static GP_Snapshot Read(string path)
    {
        return JsonSerializer.Deserialize<GP_Snapshot>(File.ReadAllText(path), options);
    }
}

public class SA_StatusBar
{
    /// <summary>
    /// The plugin's on-screen status line; the stand-in writes it to the log.
    /// </summary>
    public static string text
    {
        set { Debug.Log("Status: " + value); }
    }
}
