using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Match3;
using UnityEngine;
using Xunit;

/// <summary>
/// A level opened from the main menu's play button, its board read as `show` prints it, and the
/// moves a player would make.
/// </summary>
static class LevelPlay
{
    public static Level L
    {
        get { return Level.instance; }
    }

    /// <summary>
    /// Accepts, raises the save's level to `level` (GameData's own IncrementLevel), runs `setup`,
    /// clicks play, waits for the board and starts it unless told not to. Returns the data folder.
    /// </summary>
    public static string Open(int level = 0, bool start = true, string data = null, Action setup = null)
    {
        data = Player.Start("loader", data);
        Player.Do("click Accept");
        for (int i = 0; i < level; i++)
        {
            GameData.instance.IncrementLevel();
        }
        setup?.Invoke();
        Player.Do("click PlayButton");
        // The level's own random pieces, the same on every run.
        while (Host.activeScene != "play")
        {
            Host.Frame();
        }
        UnityEngine.Random.InitState(level + 1);
        Player.Do("wait 1");
        if (start)
        {
            Player.Do("click StartButton");
        }
        return data;
    }

    /// <summary>rows[y][x] of the board that `show` prints (the plates grid when asked).</summary>
    public static string[] Rows(string shown = null, bool plates = false)
    {
        var rows = new string[Level.height];
        bool found = false;
        foreach (string line in (shown ?? Game.Show()).Split('\n'))
        {
            found |= line == "Plates:";
            int y;
            if (found == plates && line.Length > 1 && int.TryParse(line.Substring(0, 2), out y) && y >= 0 && y < Level.height && rows[y] == null)
            {
                rows[y] = new string(Enumerable.Range(0, Level.width).Select(x => 4 + 3 * x < line.Length ? line[4 + 3 * x] : ' ').ToArray());
            }
        }
        return rows;
    }

    /// <summary>Lays pieces from column x0, rows top to bottom ending at row 0: 1-6 gems, B D F G S; a blank keeps the cell's piece.</summary>
    public static void Lay(int x0, params string[] rows)
    {
        for (int i = 0; i < rows.Length; i++)
        {
            for (int k = 0; k < rows[i].Length; k++)
            {
                Put(x0 + k, rows.Length - 1 - i, rows[i][k]);
            }
        }
    }

    public static void Put(int x, int y, char piece)
    {
        if (piece != ' ')
        {
            L.cells[x, y].CreateGem(piece <= '6' ? piece - '0' : piece == 'S' ? 14 : 7 + "BDFG".IndexOf(piece));
        }
    }

    /// <summary>
    /// Runs frames until the board is still, no goal counter is in flight and no tutorial is on
    /// its way; a cell tutorial that shows (a bomb made by a cascade) is followed.
    /// </summary>
    public static void Settle()
    {
        for (int i = 0; i < 600 && L && (L.IsAnyAction || L.inputLockers.Count > 0 || L._currentLevelTargets.Any(t => t.HasActions) || L._state == Level.LevelState.WaitingTutorial); i++)
        {
            Host.Frame();
        }
        Player.Do("wait 0.2");
        if (L && !L.levelCompleted && Tutorial() != null)
        {
            Player.Do(Tutorial());
            Settle();
        }
    }

    /// <summary>Runs `each` at the end of every frame from now on, in the scene.</summary>
    public static void Each(Action each)
    {
        new GameObject("Probe").AddComponent<FrameProbe>().each = each;
    }

    /// <summary>From now on, the cell and time of each piece as it starts to be destroyed.</summary>
    public static List<(int x, int y, float t)> WatchDestroyed()
    {
        var seen = new List<(int, int, float)>();
        var going = new HashSet<LevelObject>();
        Each(() =>
        {
            foreach (LevelObject p in UnityEngine.Object.FindObjectsOfType<LevelObject>())
            {
                if (p.State != LevelObject.LevelObjectState.Destroying)
                {
                    going.Remove(p);
                }
                else if (going.Add(p))
                {
                    seen.Add((p.cell.x, p.cell.y, Time.time));
                }
            }
        });
        return seen;
    }

    /// <summary>The cells whose pieces went first, all in one frame (a blast), sorted.</summary>
    public static string Blast(List<(int x, int y, float t)> seen)
    {
        return string.Join(" ", seen.Where(s => s.t == seen.Min(a => a.t)).Select(s => s.x + "," + s.y).OrderBy(s => s));
    }

    /// <summary>What a shown cell tutorial asks: the swap of its two lit cells or a tap on its one.</summary>
    public static string Tutorial()
    {
        if (L._state != Level.LevelState.CellTutorial)
        {
            return null;
        }
        var lit = L.cells.Cast<LevelCell>().Where(c => c && !c.ManuallyLocked).ToList();
        return lit.Count == 1 ? "tap " + lit[0].x + " " + lit[0].y : "drag " + lit[0].x + " " + lit[0].y + " " + lit[1].x + " " + lit[1].y;
    }

    /// <summary>A swap that lines up three on the shown board, of the wanted gem when there is one.</summary>
    public static string FindSwap(char want)
    {
        string[] rows = Rows();
        string any = null;
        for (int y = 0; y < Level.height; y++)
        {
            for (int x = 0; x < Level.width; x++)
            {
                for (int d = 0; d < 2; d++)
                {
                    int x2 = x + 1 - d, y2 = y + d;
                    if (x2 >= Level.width || y2 >= Level.height || !IsGem(rows[y][x]) || !IsGem(rows[y2][x2]))
                    {
                        continue;
                    }
                    char[][] g = rows.Select(r => r.ToCharArray()).ToArray();
                    g[y][x] = rows[y2][x2];
                    g[y2][x2] = rows[y][x];
                    char a = Line(g, x, y), b = Line(g, x2, y2);
                    string move = "drag " + x + " " + y + " " + x2 + " " + y2;
                    if (a == want || b == want)
                    {
                        return move;
                    }
                    any = any ?? (a != 0 || b != 0 ? move : null);
                }
            }
        }
        return any;
    }

    static bool IsGem(char c)
    {
        return c >= '1' && c <= '6';
    }

    static char Line(char[][] g, int x, int y)
    {
        foreach (var (dx, dy) in new[] { (1, 0), (0, 1) })
        {
            int n = 1;
            for (int k = 1; Same(g, x + dx * k, y + dy * k, g[y][x]); k++, n++)
            {
            }
            for (int k = 1; Same(g, x - dx * k, y - dy * k, g[y][x]); k++, n++)
            {
            }
            if (n >= 3)
            {
                return g[y][x];
            }
        }
        return (char)0;
    }

    static bool Same(char[][] g, int x, int y, char c)
    {
        return x >= 0 && y >= 0 && x < Level.width && y < Level.height && g[y][x] == c;
    }

    /// <summary>Makes up to `moves` moves (a shown tutorial's first), the wanted gem's lines first.</summary>
    public static void Play(char want, int moves = 60)
    {
        for (int i = 0; i < moves && !L.levelCompleted; i++)
        {
            Settle();
            Player.Do(Tutorial() ?? FindSwap(want) ?? "wait 1");
        }
        Settle();
    }

    /// <summary>The lines that `show` prints under a line starting with `head`, indented deeper.</summary>
    public static string Under(string shown, string head)
    {
        string[] lines = shown.Split('\n');
        int i = Array.FindIndex(lines, l => l.TrimStart().StartsWith(head));
        int indent = lines[i].Length - lines[i].TrimStart().Length;
        return string.Join("\n", lines.Skip(i + 1).TakeWhile(l => l.Length - l.TrimStart().Length > indent));
    }
}

/// <summary>Runs a test's check at the end of every frame.</summary>
public class FrameProbe : MonoBehaviour
{
    public Action each;

    void LateUpdate()
    {
        each?.Invoke();
    }
}

public class PlayTests
{
    static Level L
    {
        get { return LevelPlay.L; }
    }

    [Fact]
    public void SwapThatLinesUpThreeRemovesItAndTheBoardRefillsOtherwiseItGoesBack()
    {
        LevelPlay.Open();
        Assert.Equal("   411341   ", LevelPlay.Rows()[4]);
        var seen = LevelPlay.WatchDestroyed();
        string shown = Player.Do("drag 6 3 6 4", "wait 2", "show");
        Assert.Equal("4,4 5,4 6,4", LevelPlay.Blast(seen));
        string[] rows = LevelPlay.Rows(shown);
        // The three 1s of row 4 (x 4..6) go, row 5's 3 4 1 fall into their place and the spawners refill
        // row 5 (with the seed set on opening, with nothing that lines up again).
        Assert.Equal("   234323   ", rows[3]);
        Assert.Equal("   434141   ", rows[4]);
        Assert.All(new[] { 4, 5, 6 }, x => Assert.InRange(rows[5][x], '1', '4'));
        Assert.Contains("Level 1: 19 moves left", shown);
        Assert.Contains("gem 1 3 / 10", shown);
        Assert.Contains("Counter: 3 / 10", shown);

        // No line: the pieces swap back and no move is spent.
        shown = Player.Do("drag 3 0 4 0", "wait 1", "show");
        Assert.Equal(rows, LevelPlay.Rows(shown));
        Assert.Contains("Level 1: 19 moves left", shown);
    }

    [Fact]
    public void LevelPlayedToItsTargetWinsAndThenPaysItsRewardAndOpensTheNext()
    {
        string folder = LevelPlay.Open();
        LevelPlay.Play('1');
        string shown = Game.Show();
        Assert.Contains("Win: Level complete!", shown);
        Assert.Contains("Name: Collect the gems", shown);
        int left = int.Parse(shown.Split("Level 1: ")[1].Split(' ')[0]);
        Assert.Contains("Level 1: " + left + " moves left, won", shown);
        // The level's bonus (130 on the first), 10 a star (3 with half the moves left) and 5 a move left.
        int reward = 130 + 10 * (1 + (left * 4 >= 20 ? 1 : 0) + (left * 2 >= 20 ? 1 : 0)) + 5 * left;
        Assert.Equal(reward, Level.attempts.Last().totalMoney);

        shown = Player.Do("click ContinueButton", "wait 5", "show");
        Assert.Contains("scene: main_menu", shown);
        Assert.Contains("Silver: " + (1000 + reward), shown);
        Assert.Contains("Lives: 5", shown);
        Assert.Contains("[PlayButton] 2", shown);

        // Quit pauses the app first, as a phone does: the win is kept for the next start.
        Player.Do("quit");
        Player.Start("loader", folder);
        shown = Player.Do("wait 1", "show");
        Assert.Contains("Silver: " + (1000 + reward), shown);
        Assert.Contains("[PlayButton] 2", shown);
    }

    [Fact]
    public void EveryShippedLevelsResultGoesToItsLevelOnTheServer()
    {
        // The third level: level_id 2 of its _info file, stored on the server as version 3.
        string folder = LevelPlay.Open(2);
        LevelPlay.Play('2');
        Assert.True(Level.stats.is_win);
        Player.Do("wait 1");
        Assert.Single(File.ReadAllLines(Path.Combine(folder, "LevelServer", "results", "3.jsonl")));
    }

    [Fact]
    public void LevelLostWhenTimeRunsOutTakesALife()
    {
        LevelPlay.Open(3);
        string shown = Player.Do("wait 60", "show");
        Assert.Contains("Level 4: 30 seconds left", shown);
        shown = Player.Do("wait 31", "show");
        Assert.Contains("Level 4: 0 seconds left, lost", shown);
        Assert.Contains("Lose: Level failed", shown);
        Assert.Contains("Name: Not all gifts were brought down\n  Counter: 0 / 3\n  Name: Not all food was collected\n  Counter: 0 / 2", shown);

        shown = Player.Do("click ContinueButton", "wait 5", "show");
        Assert.Contains("Lives: 4", shown);
        Assert.Contains("Silver: 1000", shown);
        Assert.Contains("[PlayButton] 4", shown);
    }

    [Fact]
    public void BonusesBoughtWithCrystalsAreCountedAndUsedOnTheBoard()
    {
        // The sixth level opens the bombs; the two free ones went on earlier levels.
        LevelPlay.Open(5, false, setup: () =>
        {
            GameData.instance.AddCrystals(30);
            GameData.instance.DecrementBonus(LevelBonusType.Bombs);
            GameData.instance.DecrementBonus(LevelBonusType.Bombs);
        });
        string shown = Game.Show();
        Assert.Contains("Add: +", LevelPlay.Under(shown, "[BombsButton]"));
        Assert.Contains("SuperBonusLocked: locked", shown);
        shown = Player.Do("click BombsButton", "show");
        Assert.Contains("Info: Two bombs on the board at the start", shown);
        Assert.Contains("Cost: 11", shown);
        shown = Player.Do("click BuyButton", "show");
        Assert.DoesNotContain("BuyButton", shown);
        Assert.Equal(19, GameData.instance.goldMoney);
        Assert.Contains("Count: 2", LevelPlay.Under(shown, "[BombsButton]"));
        shown = Player.Do("click BombsButton", "show");
        Assert.Contains("Used: picture BonusUsed", LevelPlay.Under(shown, "[BombsButton]"));
        shown = Player.Do("click StartButton", "show");
        Assert.Equal(2, LevelPlay.Rows(shown).Sum(r => r.Count(c => c == 'B')));
        Assert.Equal(1, GameData.instance.GetBonusCount(LevelBonusType.Bombs));

        // The hammer breaks a tapped piece without a move; when none are left it is bought.
        LevelPlay.Settle();
        for (int i = 1; i <= 3; i++)
        {
            if (i == 3)
            {
                Assert.Contains("Add: +", LevelPlay.Under(Game.Show(), "[HammerButton]"));
                shown = Player.Do("click HammerButton", "show");
                Assert.Contains("Cost: 12", shown);
                shown = Player.Do("click BuyButton", "show");
                Assert.Equal(7, GameData.instance.goldMoney);
                Assert.Contains("Count: 2", LevelPlay.Under(shown, "[HammerButton]"));
            }
            var watch = LevelPlay.WatchDestroyed();
            string left = L.stepsOrSecondsText.text;
            Player.Do("click HammerButton", "tap 3 0");
            Assert.Equal("3,0", LevelPlay.Blast(watch));
            Assert.Equal(left, L.stepsOrSecondsText.text);
            LevelPlay.Settle();
            Assert.Equal(i, Level.stats.count_hammer_usages);
        }
        Assert.Contains("Count: 1", LevelPlay.Under(Game.Show(), "[HammerButton]"));
    }

    [Fact]
    public void FirstLevelTutorialWaitsForItsSwapAndIsNotShownAgain()
    {
        string data = LevelPlay.Open();
        string shown = Game.Show();
        Assert.Contains("Message: Swap these two pieces to line up three of a kind.", shown);
        Assert.Contains("Arrow: picture TutorialArrow", shown);
        // Another swap that would line up the 1s is not taken.
        shown = Player.Do("drag 6 5 6 4", "wait 1", "show");
        Assert.Equal("   411341   ", LevelPlay.Rows(shown)[4]);
        Assert.Contains("Level 1: 20 moves left", shown);
        // Nor does the armed hammer break a cell that the tutorial locked.
        string[] rows = LevelPlay.Rows(shown);
        int hammers = GameData.instance.GetBonusCount(LevelBonusType.Hammer);
        Assert.Equal(rows, LevelPlay.Rows(Player.Do("click HammerButton", "tap 3 0", "wait 1", "show")));
        Assert.Equal(hammers, GameData.instance.GetBonusCount(LevelBonusType.Hammer));
        shown = Player.Do("drag 6 3 6 4", "wait 1", "show");
        Assert.DoesNotContain("Message: Swap these", shown);
        Assert.Contains("Level 1: 19 moves left", shown);
        Assert.Equal(1, PlayerPrefs.GetInt("TutorialCompleted_Swap"));

        // The next time the game starts, the first level opens without it.
        LevelPlay.Open(data: data);
        shown = Game.Show();
        Assert.DoesNotContain("Message:", shown);
        Assert.Equal(Level.LevelState.GamePlay, L._state);
        shown = Player.Do("drag 6 5 6 4", "wait 1", "show");
        Assert.Contains("Level 1: 19 moves left", shown);
    }
}
