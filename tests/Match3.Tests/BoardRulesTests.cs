using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the board rests on, each on a level opened from the play button with pieces laid
/// where the rule shows.
/// </summary>
public class BoardRulesTests
{
    // No line anywhere: each row shifts the colours by two from the one below; the 5s leave one
    // move, so that the board is not dealt again.
    static readonly string[] six = { "553534", "123412", "341234", "123412", "341234", "123412" };
    static readonly string[] seven = { "5515123", "3412341", "1234123", "3412341", "1234123", "3412341", "1234123" };

    static Level L
    {
        get { return LevelPlay.L; }
    }

    static string Cells(params (int x, int y)[] cells)
    {
        return string.Join(" ", cells.Select(c => c.x + "," + c.y).OrderBy(s => s));
    }

    [Fact]
    public void BombsBlastTheirRadiusChainAndFillTheSuperBonusMeter()
    {
        LevelPlay.Open(5);
        var seen = LevelPlay.WatchDestroyed();
        // Four 1s in a row make a bomb where the swap put the last one, and its tutorial points at it.
        LevelPlay.Lay(3, six);
        LevelPlay.Lay(3, "112132");
        string shown = Player.Do("drag 5 0 5 1", "wait 1.5", "show");
        Assert.Equal('B', LevelPlay.Rows(shown)[0][5]);
        Assert.Contains("Message: Four in a line make a bomb. Tap it to blow up the pieces around it.", shown);
        Assert.Equal("tap 5 0", LevelPlay.Tutorial());
        seen.Clear();
        shown = Player.Do("tap 5 0", "wait 1", "show");
        Assert.DoesNotContain("Message:", shown);
        // A radius of 1.5: the eight around it (diagonals 1.41 away), not two steps away.
        Assert.Equal(Cells((4, 0), (5, 0), (6, 0), (4, 1), (5, 1), (6, 1)), LevelPlay.Blast(seen));

        // A bomb in the blast goes off too; one two cells away does not.
        LevelPlay.Settle();
        LevelPlay.Lay(3, six);
        LevelPlay.Lay(3, "1BB4B2", "341234", "123412");
        seen.Clear();
        Player.Do("tap 4 2");
        Assert.Equal(Cells((3, 1), (3, 2), (3, 3), (4, 1), (4, 2), (4, 3), (5, 1), (5, 2), (5, 3), (6, 1), (6, 2), (6, 3)), LevelPlay.Blast(seen));
        LevelPlay.Settle();
        Assert.Equal('B', LevelPlay.Rows()[2][7]);
        Assert.Contains("Meter: 0.75", Game.Show());

        // A dynamite's radius of 2.3 reaches two cells straight and a knight's move away, not the corners.
        LevelPlay.Lay(3, six);
        LevelPlay.Put(5, 2, 'D');
        seen.Clear();
        Player.Do("tap 5 2");
        var reach = new List<(int, int)>();
        for (int x = 3; x <= 7; x++)
        {
            for (int y = 0; y <= 4; y++)
            {
                if ((x - 5) * (x - 5) + (y - 2) * (y - 2) <= 5)
                {
                    reach.Add((x, y));
                }
            }
        }
        Assert.Equal(Cells(reach.ToArray()), LevelPlay.Blast(seen));
        // The fourth blast fills the meter: a super bonus flies to the board and the meter starts again.
        LevelPlay.Settle();
        Player.Do("wait 2");
        shown = Game.Show();
        Assert.Contains("Meter: 0.00", shown);
        Assert.Equal(1, LevelPlay.Rows(shown).Sum(r => r.Count(c => c == 'S')));
        Assert.Equal(4, Level.stats.bonuses_exploded);
        Assert.Equal(1, Level.stats.super_bonuses_created);
    }

    [Fact]
    public void SuperBonusClearsTheColourItIsSwappedWithAndTwoTogetherHitTheWholeBoard()
    {
        LevelPlay.Open(5);
        var seen = LevelPlay.WatchDestroyed();
        LevelPlay.Lay(3, six);
        LevelPlay.Put(5, 2, 'S');
        // Swapped with a 4: every 4 on the board goes (fly effects reach them one by one), the bonus too.
        var fours = L.cells.Cast<LevelCell>().Where(c => c && c.levelObject.matchId == 4).Select(c => (c.x, c.y)).ToList();
        Player.Do("drag 5 2 6 2", "wait 3");
        fours.Remove((6, 2));
        fours.Add((5, 2));
        Assert.Empty(fours.Except(seen.Select(s => (s.x, s.y))));
        Assert.Contains(seen, s => (s.x, s.y) == (6, 2) && s.t == seen.Min(a => a.t));
        Assert.Equal(1, Level.stats.super_bonuses_exploded);

        // Two swapped together hit every free piece on the board at once, themselves too, for one move.
        LevelPlay.Settle();
        LevelPlay.Lay(3, six);
        LevelPlay.Put(5, 2, 'S');
        LevelPlay.Put(6, 2, 'S');
        seen.Clear();
        string shown = Player.Do("drag 5 2 6 2", "wait 1", "show");
        var all = L.cells.Cast<LevelCell>().Where(c => c).Select(c => c.x + "," + c.y);
        Assert.Equal(string.Join(" ", all.OrderBy(s => s)), LevelPlay.Blast(seen));
        Assert.Equal(1, Level.stats.super_bonuses_double_exploded);
        Assert.Contains("Level 6: 18 moves left", shown);
    }

    [Fact]
    public void LockersTakeHitsTopLayerFirstThenThePiece()
    {
        LevelPlay.Open(2);
        var seen = LevelPlay.WatchDestroyed();
        LevelPlay.Lay(3, seven.Skip(1).Take(5).Append(seven[0]).ToArray());
        // Ice over a box over a piece: the hammer breaks the ice, then the box; the piece stays.
        LevelCell stacked = L.cells[5, 2];
        stacked.data.firstLockerId = 0;
        stacked.CreateFirstLocker();
        // The board shows the pieces under ice and in chains, marked; a box hides its piece.
        string shown = Game.Show();
        Assert.Contains("\n 2           1 ~2 ~# ~4 ~1 ~2  3\n", shown);
        Assert.Contains("\n 4           1 &2  3  #  1 &2  3\n", shown);
        Assert.Contains("\n 5           3  4  1  #  3  4  1\n", shown);
        Assert.Contains("\n 2           1 ~2  # ~4", Player.Do("click HammerButton", "tap 5 2", "show"));
        Assert.Equal('3', LevelPlay.Rows(Player.Do("click HammerButton", "tap 5 2", "show"))[2][5]);
        Assert.Empty(seen);
        // Now a blast next to it takes the piece; the ice beside it breaks after its distance's delay.
        LevelPlay.Put(5, 1, 'B');
        CellLocker ice = L.cells[4, 2].secondLocker;
        float iceGone = 0;
        LevelPlay.Each(() => iceGone = iceGone == 0 && !ice ? Time.time : iceGone);
        Player.Do("tap 5 1");
        Assert.Equal(Cells((4, 0), (4, 1), (5, 0), (5, 1), (5, 2), (6, 0), (6, 1)), LevelPlay.Blast(seen));
        Assert.InRange(iceGone - seen.Min(s => s.t), 0.14f, 0.2f);
    }

    [Fact]
    public void LineThroughAChainedPieceBreaksTheChainOnlyAndTheBoxBesideIt()
    {
        LevelPlay.Open(2);
        var seen = LevelPlay.WatchDestroyed();
        LevelPlay.Lay(3, seven.Skip(1).Take(5).Append(seven[0]).ToArray());
        LevelPlay.Put(3, 4, '2');
        LevelPlay.Put(5, 3, '2');
        Locker[] lockers = { L.cells[4, 4].levelObject.locker, L.cells[8, 4].levelObject.locker, L.cells[6, 4].firstLocker, L.cells[6, 5].firstLocker };
        string broken = null;
        LevelPlay.Each(() => broken = broken ?? (seen.Count > 0 ? string.Join(" ", lockers.Select(l => l.destroyed)) : null));
        string[] rows = LevelPlay.Rows(Player.Do("drag 5 3 5 4", "wait 1", "show"));
        Assert.Equal(Cells((3, 4), (5, 4)), LevelPlay.Blast(seen));
        // As the line goes: its chain and the box beside it break, the other chain and box stay.
        Assert.Equal("True False True False", broken);
        Assert.InRange(rows[4][4], '1', '5');
        Assert.InRange(rows[4][6], '1', '5');
    }

    [Fact]
    public void PlatesBreakLayerByLayerUntilTheGoalIsMet()
    {
        LevelPlay.Open(1);
        // The second level's tutorial explains the plates goal; a tap closes it.
        string shown = Game.Show();
        Assert.Contains("Message: Match pieces on the plates to break them all. Tap to go on.", shown);
        shown = Player.Do("tap 0 0", "show");
        Assert.DoesNotContain("Message:", shown);
        Assert.Contains("Targets: plates 0 / 10", shown);
        LevelPlay.Lay(3, seven);
        Assert.Equal("   ..121..  ", LevelPlay.Rows(shown, true)[3]);
        // A piece destroyed on two plates breaks the top one.
        shown = Player.Do("click HammerButton", "tap 6 3", "wait 2", "show");
        Assert.Equal("   ..111..  ", LevelPlay.Rows(shown, true)[3]);
        Assert.Contains("Targets: plates 1 / 10", shown);
        // A dynamite on the middle plate breaks the eight around and the last one: the goal is met.
        LevelPlay.Settle();
        LevelPlay.Put(6, 3, 'D');
        Player.Do("tap 6 3");
        LevelPlay.Settle();
        shown = Game.Show();
        Assert.Contains("Targets: plates 10 / 10", shown);
        Assert.All(LevelPlay.Rows(shown, true), r => Assert.True(r.Trim(' ', '.') == ""));
        Assert.Contains("Level 2: 24 moves left, won", shown);
        Assert.Contains("Name: Clear the plates", shown);
    }

    [Fact]
    public void FoodLeavesAtTheBottomRowAndGiftsBreakBesideALineOrInABlast()
    {
        LevelPlay.Open(3);
        Assert.Contains("Targets: gifts 0 / 3, food 0 / 2", Game.Show());
        LevelPlay.Lay(3, seven.Take(6).Append("1 3 1 3").ToArray());
        // Food reaching the bottom row leaves the board and counts.
        foreach (int x in new[] { 5, 7 })
        {
            LevelPlay.Put(x, 1, 'F');
            Player.Do("click HammerButton", "tap " + x + " 0");
            LevelPlay.Settle();
        }
        string shown = Game.Show();
        Assert.Contains("food 2 / 2", shown);
        Assert.DoesNotContain(LevelPlay.Rows(shown), r => r.Contains('F'));

        // A line beside a gift breaks it.
        LevelPlay.Lay(3, seven.Take(6).Append("1 3 1 3").ToArray());
        LevelPlay.Put(5, 1, '5');
        LevelPlay.Put(7, 1, '5');
        LevelPlay.Put(6, 2, '5');
        Player.Do("drag 6 1 6 2");
        LevelPlay.Settle();
        shown = Game.Show();
        Assert.Contains("gifts 1 / 3", shown);
        string[] rows = LevelPlay.Rows(shown);
        Assert.True(rows[0][4] == 'G' && rows[0][6] != 'G' && rows[0][8] == 'G');
        // A dynamite's blast reaches the other two: both goals are met.
        LevelPlay.Put(6, 1, 'D');
        Player.Do("tap 6 1");
        LevelPlay.Settle();
        shown = Game.Show();
        Assert.Contains("Targets: gifts 3 / 3, food 2 / 2", shown);
        Assert.Contains(", won", shown);
        // The food goal comes from the level's targets, not from its gift boxes.
        L.levelData.levelTargets.Clear();
        Assert.False(L._currentLevelTargets.OfType<LevelTargetFood>().Single().IsCurrentLevelTarget(L));
    }

    [Fact]
    public void PortalsCarryPiecesOverTheGapAndTheFanTurnsItsRingEveryThreeMoves()
    {
        LevelPlay.Open(4);
        Assert.Contains("FanText: 3", Game.Show());
        LevelPlay.Lay(3, "341234", "123412", "341234", "12  12", "341234", "1 3412", "341234", "553534");
        LevelPlay.Put(5, 5, '5');
        // The piece under a portal's exit goes: the one at its entrance comes through into its place.
        LevelObject traveller = L.cells[5, 5].levelObject;
        Assert.Equal('5', LevelPlay.Rows(Player.Do("click HammerButton", "tap 5 3", "show"))[3][5]);
        Assert.Same(L.cells[5, 3], traveller.cell);
        Assert.Contains("go_to_portal", traveller.GetComponent<UnityEngine.Animator>().played);

        // The fan (W) shows the moves left before it turns; after three it moves its eight neighbours one step round.
        LevelPlay.Settle();
        var fan = (FanLevelObject)L.cells[4, 2].levelObject;
        Assert.Equal('W', LevelPlay.Rows()[2][4]);
        (int x, int y)[] ring = { (-1, 0), (-1, -1), (0, -1), (1, -1), (1, 0), (1, 1), (0, 1), (-1, 1) };
        LevelObject[] before = null;
        LevelCell[] after = null;
        string start = null;
        LevelPlay.Each(() =>
        {
            if (fan.isWorks && before == null)
            {
                before = ring.Select(r => L.cells[4 + r.x, 2 + r.y].levelObject).ToArray();
                start = L.stepsOrSecondsText.text + " moves left, fan shows " + fan.text.text;
            }
            else if (!fan.isWorks && before != null && after == null)
            {
                after = before.Select(p => p.cell).ToArray();
            }
        });
        Player.Do("drag 5 0 6 0");
        Assert.Contains("FanText: 2", Game.Show());
        for (int i = 0; i < 5 && after == null; i++)
        {
            LevelPlay.Settle();
            Player.Do(LevelPlay.Tutorial() ?? LevelPlay.FindSwap('0'));
        }
        Assert.Equal("22 moves left, fan shows 3", start);
        for (int i = 0; i < ring.Length; i++)
        {
            var to = ring[(i + 1) % ring.Length];
            Assert.Same(L.cells[4 + to.x, 2 + to.y], after[i]);
        }

        // A box on the ring goes round with the next turn (moves spent with no line, so that none
        // breaks it); broken where it stands then, the ice it turns into takes that cell, not its first one.
        LevelPlay.Settle();
        L.cells[3, 2].data.firstLockerId = 0;
        L.cells[3, 2].CreateFirstLocker();
        CellLocker box = L.cells[3, 2].firstLocker;
        box.replaceTo = Resources.Load<GameObject>("Level/Ice");
        for (int i = 0; i < 3; i++)
        {
            L.AddStep();
            LevelPlay.Settle();
        }
        Assert.Same(box, L.cells[3, 1].firstLocker);
        CellLocker cameIn = L.cells[3, 2].firstLocker;
        Player.Do("click HammerButton", "tap 3 1");
        LevelPlay.Settle();
        Assert.Equal("Ice(Clone)", L.cells[3, 1].firstLocker.name);
        Assert.Same(cameIn, L.cells[3, 2].firstLocker);
    }
}
