/*
 * Pins the matching and scoring rules through whole plays: which pairs of kind 0 connect, how each
 * gravity direction closes the gap a match leaves, and how stars and bonus follow the time left.
 * It also checks that a level won from a save starts new next time.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>Taps the two tiles of kind 0 on that board; true when they vanish.</summary>
    static bool Connects(params string[] board)
    {
        Play play = Play.Level("CandyLevel1", 60, board);
        // Boards are read as 8 columns, with index i at row i/8 and column i%8, and short rows
        // skip missing columns; e.g. .0..0 as the second row gives cells 9 and 12, clicked as
        // (2,2) and (2,5).
        int[] cells = Enumerable.Range(0, board.Length * 8).Where(i => i % 8 < board[i / 8].Length && board[i / 8][i % 8] == '0').ToArray();
        play.Match(cells[0] / 8 + 1, cells[0] % 8 + 1, cells[1] / 8 + 1, cells[1] % 8 + 1);
        return !string.Concat(Play.Board()).Contains('0');
    }

    [Fact]
    public void PairsConnectByAPathOfAtMostTwoTurnsThroughEmptyCellsAndTheRing()
    {
        // Straight along row 2 through two empty cells.
        Assert.True(Connects("", ".0..0", ".1..1"));
        // From (2,2) to (3,4) with two turns, through (2,3) and (3,3).
        Assert.True(Connects("", ".0.1", ".1.0"));
        // Row 3 is blocked between the 0s, so they join over the empty row 2 with two turns.
        Assert.True(Connects("", "", "..0110", "..1111"));
        // Nothing lies above row 1, so the path runs through the ring outside the board.
        Assert.True(Connects("0110", "1111"));
        // Each 0 is boxed by 1s on the sides facing the other, so every route around needs three
        // turns.
        Assert.False(Connects("", "", "..01", "..10"));
    }

    [Fact]
    public void GravityDirectionsCloseTheGapTowardTheirSide()
    {
        string[] board = { "..a.....", ".eXXfg..", "..bd....", "..c.....", "........", "......99" };
        var expected = new[]
        {
            new { gravity = GravityDirection.None, rows = new[] { "..a.....", ".e..fg..", "..bd....", "..c....." } },
            new { gravity = GravityDirection.Left, rows = new[] { "..ad....", ".eb.fg..", "..c.....", "........" } },
            new { gravity = GravityDirection.Right, rows = new[] { "........", ".ea.fg..", "..bd....", "..c....." } },
            new { gravity = GravityDirection.Top, rows = new[] { "..a.....", "...efg..", "..bd....", "..c....." } },
            new { gravity = GravityDirection.Bottom, rows = new[] { "..a.....", ".efg....", "..bd....", "..c....." } },
            new { gravity = GravityDirection.LeftRight, rows = new[] { "..ad....", ".eb.fg..", "........", "..c....." } },
            new { gravity = GravityDirection.TopBottom, rows = new[] { "..a.....", "e...fg..", "..bd....", "..c....." } },
            new { gravity = GravityDirection.HorizontalCenter, rows = new[] { "........", ".ea.fg..", "..bd....", "..c....." } },
            new { gravity = GravityDirection.VerticalCenter, rows = new[] { "..a.....", "..efg...", "..bd....", "..c....." } },
            new { gravity = GravityDirection.Center, rows = new[] { "........", ".eafg...", "..bd....", "..c....." } },
        };
        // Kinds appear as letters so moved tiles can be told apart: X is 0, the pair matched; a to
        // g are 1 to 7, one of each; and 9 and . stay as written. After the match, 99 is the only
        // pair left, so a move remains and no reshuffle disturbs the result.
        const string kinds = "Xabcdefg";
        foreach (var direction in expected)
        {
            Play play = Play.Level("CandyLevel1", 60, board.Select(row => string.Concat(row.Select(k => kinds.IndexOf(k) < 0 ? k : (char)('0' + kinds.IndexOf(k))))).ToArray());
            // The direction is set on the running game just before the match.
            Play.Game.gravity = direction.gravity;
            // Removing X at (2,3) and (2,4): under Left, b and c below climb a row and d rises to
            // row 1; under Bottom, f and g slide two columns left.
            play.Match(2, 3, 2, 4);
            Assert.Equal(direction.rows, Play.Board().Take(4).Select(row => string.Concat(row.Select(k => char.IsDigit(k) && k != '9' ? kinds[k - '0'] : k))));
        }
    }

    [Fact]
    public void StarsAndBonusFollowTheTimeLeft()
    {
        // 10 s left earns one star and 18 s two; the star flags are saved per level.
        foreach (var win in new[] { new { left = 10, stars = "OneStar", star2 = 0 }, new { left = 18, stars = "TwoStar", star2 = 1 } })
        {
            Play play = Play.Level("CandyLevel1", win.left, "00");
            play.Match(1, 1, 1, 2);
            Assert.Equal(new[] { win.stars }, Play.Find<Animator>("FinishPanel").triggers);
            // Bonus is 500 × seconds left / 60, allowing up to 0.4 s of play; for 10 s that is 80
            // to 83.
            Assert.InRange(int.Parse(Play.Text("BonusLabel")), (int)(500f * (win.left - 0.4f) / 60), (int)(500f * win.left / 60));
            Assert.Equal(1, PlayerPrefs.GetInt("MAD_CandyLevel1_star_1"));
            Assert.Equal(win.star2, PlayerPrefs.GetInt("MAD_CandyLevel1_star_2"));
            Assert.Equal(0, PlayerPrefs.GetInt("MAD_CandyLevel1_star_3"));
        }
    }

    [Fact]
    public void AResumedLevelCanBeWonAndOneLeftFinishedComesBackNew()
    {
        Play play = Play.Level("CandyLevel2", 40, "00", "", "...##", "...##");
        play.Match(1, 1, 1, 2);
        Assert.NotNull(GameObject.Find("FinishPanel"));
        play.Do("press ButtonMenuClick");
        play.Do("load CandyLevel2");
        play.Do("wait 0");
        // A level left after it was won is not resumed: the reload deals a fresh 44-tile board.
        Assert.Equal(44, string.Concat(Play.Board()).Count(char.IsDigit));
    }
}
