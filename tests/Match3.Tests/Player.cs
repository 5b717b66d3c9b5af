using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

// The game keeps one engine and one data folder per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the Player as a user would, on a fresh data folder of its own.</summary>
public static class Player
{
    static Dictionary<FieldInfo, object> firstValues;

    /// <summary>
    /// A start is a new run of the program: the game's static fields go back to their first
    /// values, as in a new process, then the Player starts at the scene.
    /// </summary>
    public static string Start(string scene = "loader", string dataFolder = null)
    {
        dataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "match3-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataFolder);
        Environment.SetEnvironmentVariable("MATCH3_DATA", dataFolder);
        if (firstValues == null)
        {
            firstValues = new Dictionary<FieldInfo, object>();
            foreach (Type type in typeof(GameData).Assembly.GetTypes())
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!type.ContainsGenericParameters && !f.IsLiteral && !f.IsInitOnly)
                    {
                        firstValues[f] = f.GetValue(null);
                    }
                }
            }
        }
        foreach (var first in firstValues)
        {
            // A collection that started empty starts empty again; other objects are kept.
            object value = first.Value;
            if (value is ICollection collection && collection.Count == 0 && !(value is Array))
            {
                value = Activator.CreateInstance(value.GetType());
            }
            else if (value != null && !(value is string) && !value.GetType().IsValueType)
            {
                continue;
            }
            first.Key.SetValue(null, value);
        }
        Game.Setup(scene);
        return dataFolder;
    }

    /// <summary>Runs each command as typed and returns what the last one printed.</summary>
    public static string Do(params string[] commands)
    {
        string result = "";
        foreach (string command in commands)
        {
            result = Game.Command(command);
        }
        return result;
    }

    /// <summary>Runs each command as typed and returns what the game logged meanwhile.</summary>
    public static string Log(params string[] commands)
    {
        TextWriter error = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try
        {
            Do(commands);
        }
        finally
        {
            Console.SetError(error);
        }
        return log.ToString();
    }

    /// <summary>A first start on a fresh folder: the consent accepted, the main menu shown.</summary>
    public static string Menu(string dataFolder = null)
    {
        dataFolder = Start("loader", dataFolder);
        Do("click Accept", "wait 1");
        return dataFolder;
    }

    /// <summary>A start after the game has reached the level: saved as a won level would leave it.</summary>
    public static string MenuAtLevel(int level, int silver = 0)
    {
        string folder = Menu();
        for (int i = 0; i < level; i++)
        {
            GameData.instance.IncrementLevel();
        }
        GameData.instance.silverMoney += silver;
        GameData.instance.IncrementCounter("MONEY", silver);
        GameData.instance.Save();
        Do("wait 0.1");
        return Menu(folder);
    }

    /// <summary>Buys the k-th shown item of the shop's tab (InteriorsTab, AnimalsTab).</summary>
    public static string Buy(string tab, int k)
    {
        Do("click ShopButton", "click " + tab, "click ShopItem#" + k);
        return Do("click Buy", "show");
    }
}
