/*
 * Plays the two candy levels through the Play driver and checks what a player would see: the
 * opening board, tapping and matching, combos, gravity, reshuffles, hints, winning and losing,
 * pause, restart, settings, leaving and moving on. The checks read rendered tiles, labels, audio
 * sources and saved preferences. Most tests start from Play.Level, which writes a saved board and
 * clock so the level resumes that exact layout, and the rest deal a fresh board with new Play. A
 * tile counts as selected or hinted when its sprite's blue channel is below 1.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LevelTests
{
    [Fact]
    public void LevelStartsWithPairsRocksLabelsTimerAndSavedSound()
    {
        Play play = new Play("CandyLevel2");
        // MUSIC is set before any frame has run, so the level reads it when it starts and comes up
        // with the music source muted while the sound source stays on.
        PlayerPrefs.SetInt("MUSIC", 0);
        play.Do("wait 2");
        string[] board = Play.Board();
        // Substring(3, 2) takes columns 4 and 5, so rows 3 and 4 hold a 2 by 2 block of rocks in
        // this level.
        Assert.Equal(new[] { "##", "##" }, new[] { board[2].Substring(3, 2), board[3].Substring(3, 2) });
        // Every kind must occur an even number of times, so the deal can be cleared in pairs.
        Assert.All(string.Concat(board).Where(char.IsDigit).GroupBy(kind => kind), kind => Assert.Equal(0, kind.Count() % 2));
        Assert.Equal(44, string.Concat(board).Count(char.IsDigit));
        // (3,4) is one of the rocks, and clicking it leaves its blue at 1, so a rock does not get
        // selected.
        play.Do("click 3 4");
        Assert.Equal(1f, Player.Tile(3, 4).GetComponent<SpriteRenderer>().color.b);
        Assert.Equal("2", Play.Text("LevelText"));
        Assert.Equal("0", Play.Text("ScoreText"));
        Assert.Equal("3", Play.Text("HelpCount"));
        // Two seconds of a 60-second clock leave about 58, and 58/60 is about 0.967 for the bar's
        // scale; the ranges allow for frame timing and rounding of the label.
        Assert.InRange(int.Parse(Play.Text("TimeText")), 57, 58);
        Assert.InRange(GameObject.Find("TimeBar").transform.localScale.x, 0.95f, 0.97f);
        Assert.True(Play.Music.mute);
        Assert.False(Play.Game.GetComponent<AudioSource>().mute);
        Assert.Equal("CandyLevel2", PlayerPrefs.GetString("CURRENT_LEVEL"));
        // Entering a level removes the banner that the menu showed.
        Assert.Contains("StartApp: banner removed", play.Output);
    }

    [Fact]
    public void TappingSelectsDeselectsAndMatchesAConnectedPair()
    {
        // Row 1 holds two 0s with an empty cell between them, and rows 2 and 3 stack a 1 and a 2
        // in columns 1 and 2.
        Play play = Play.Level("CandyLevel1", 60, "0.0", "12", "12");
        play.Do("click 1 1");
        // A selected tile is tinted to half blue, and a second tap on it clears the tint.
        Assert.Equal(0.5f, Player.Tile(1, 1).GetComponent<SpriteRenderer>().color.b);
        play.Do("click 1 1");
        Assert.Equal(1f, Player.Tile(1, 1).GetComponent<SpriteRenderer>().color.b);
        play.Do("click 1 1");
        // Tapping a tile of another kind after a 0 drops the selection and plays the error clip.
        play.Do("click 2 1");
        Assert.Equal(1f, Player.Tile(1, 1).GetComponent<SpriteRenderer>().color.b);
        Assert.Equal("error", Play.Game.GetComponent<AudioSource>().clip.name);
        play.Do("click 1 1");
        // The 0s at columns 1 and 3 join across the empty (1,2); the tiles stay while the line is
        // drawn, then go 0.2 s later, leaving the effect and 10 points for the pair.
        play.Do("click 1 3");
        Assert.NotNull(GameObject.Find("vline(Clone)"));
        Assert.Equal("0.0.....", Play.Board()[0]);
        play.Do("wait 0.2");
        Assert.Equal("........", Play.Board()[0]);
        Assert.Null(GameObject.Find("vline(Clone)"));
        Assert.NotNull(GameObject.Find("effect1"));
        Assert.Equal("10", Play.Text("ScoreText"));
    }

    [Fact]
    public void QuickMatchesFlyAComboBonusToTheScore()
    {
        // Five pairs, each matched within its own row.
        Play play = Play.Level("CandyLevel1", 60, "00", "11", "22", "33", "44");
        play.Match(1, 1, 1, 2);
        // A 21-second gap means the next match shows no flying bonus.
        play.Do("wait 21");
        play.Match(2, 1, 2, 2);
        Assert.Null(GameObject.Find("PlusScore(Clone)"));
        // Row 3 is clicked right after the previous match's 0.3 s wait, which counts as quick:
        // this pair earns 10 plus a bonus of 20, so the score is 10+10+30 = 50 once the 0.6 s
        // flight lands.
        play.Do("click 3 1");
        play.Do("click 3 2");
        Assert.Equal("20", Play.Text("PlusText(Clone)"));
        play.Do("wait 0.6");
        Assert.Equal("50", Play.Text("ScoreText"));
        Assert.Contains("AddScore", Play.Find<Animator>("Score").triggers);
        // A further quick match earns 10 plus 30, taking 50 to 90.
        play.Match(4, 1, 4, 2);
        play.Do("wait 0.6");
        Assert.Equal("90", Play.Text("ScoreText"));
    }

    [Fact]
    public void TilesSlideTowardTheLevelsGravityPastNoRock()
    {
        // CandyLevel2 pulls tiles toward column 1: removing the 00 at the front of row 1 slides
        // 123 two columns left.
        Play play = Play.Level("CandyLevel2", 60, "00123...", "123.4...", "55.##4..", "...##...");
        play.Match(1, 1, 1, 2);
        // In row 3 the 4 beyond the rocks stays at column 6 after the 55 goes, because tiles do
        // not slide past a rock.
        play.Match(3, 1, 3, 2);
        Assert.Equal(new[] { "123.....", "123.4...", "...##4.." }, Play.Board().Take(3));
    }

    [Fact]
    public void NoMoveLeftReshufflesUntilAPairConnects()
    {
        // Once the 00 goes, the eight tiles left sit in two 2 by 2 blocks with each kind on a
        // diagonal, so no pair can connect and the board must reshuffle.
        Play play = Play.Level("CandyLevel1", 60, "00", "", "..12.34.", "..21.43.");
        play.Match(1, 1, 1, 2);
        string[] board = Play.Board();
        // The reshuffle moves kinds only among occupied cells: the pattern of filled cells and the
        // multiset of kinds stay the same, and the hint then finds a connecting pair.
        Assert.Equal(new[] { "..xx.xx.", "..xx.xx." }, board.Skip(2).Take(2).Select(row => Regex.Replace(row, "[0-9]", "x")));
        Assert.Equal("11223344", string.Concat(string.Concat(board).Where(char.IsDigit).OrderBy(kind => kind)));
        play.Do("press ButtonShowHintClick");
        Assert.Equal(2, Play.Tinted().Length);
    }

    [Fact]
    public void HintFlashesAConnectablePairHelpCountTimes()
    {
        Play play = new Play("CandyLevel1");
        // wait 0 runs the first frame so the level has dealt before the hint is asked for.
        play.Do("wait 0");
        play.Do("press ButtonShowHintClick");
        BoxController[] flashing = Play.Tinted();
        Assert.Equal(2, flashing.Length);
        Assert.Equal(flashing[0].Id, flashing[1].Id);
        Assert.Equal("2", Play.Text("HelpCount"));
        // Matching the hinted pair while it flashes, then letting the flash time run, must log no
        // exception.
        play.Match(flashing[0].Row, flashing[0].Col, flashing[1].Row, flashing[1].Col);
        play.Do("wait 0.5");
        Assert.DoesNotContain("Exception", play.Output);
        play.Do("press ButtonShowHintClick");
        play.Do("press ButtonShowHintClick");
        play.Do("press ButtonShowHintClick");
        // From 2, three presses bring the count to 0 and the extra press leaves it there.
        Assert.Equal("0", Play.Text("HelpCount"));
    }

    [Fact]
    public void ClearingTheBoardWinsWithBonusStarsAndRecords()
    {
        // A board with a single pair, so the match clears it and wins with 30 s left.
        Play play = Play.Level("CandyLevel1", 30, "00");
        play.Match(1, 1, 1, 2);
        Assert.False(TimerController.Instance.IsRunning);
        Assert.Contains("ThreeStar", Play.Find<Animator>("FinishPanel").triggers);
        int bonus = int.Parse(Play.Text("BonusLabel"));
        // The bonus is 500 × seconds left / 60, so 30 s would give 250; the 0.3 s spent in Match
        // lowers it to about 247, hence the range.
        Assert.InRange(bonus, 245, 250);
        Assert.Equal("10", Play.Text("ScoreLabel"));
        Assert.Equal((10 + bonus).ToString(), Play.Text("TotalLabel"));
        Assert.Equal((10 + bonus).ToString(), Play.Text("BestScoreLabel"));
        // The best score, the star flag and the completion flag are saved, and CURRENT_LEVEL moves
        // on so the next start opens CandyLevel2.
        Assert.Equal(10 + bonus, PlayerPrefs.GetInt("MAX_SCORE_2"));
        Assert.Equal(1, PlayerPrefs.GetInt("MAD_CandyLevel1_star_3"));
        Assert.Equal(1, PlayerPrefs.GetInt("MAD_CandyLevel1_completed"));
        Assert.Equal("CandyLevel2", PlayerPrefs.GetString("CURRENT_LEVEL"));
        play.Do("wait 1");
        // The finish shows an ad about a second later.
        Assert.Contains("StartApp: ad shown", play.Output);
    }

    [Fact]
    public void TimeRunningOutLoses()
    {
        Play play = Play.Level("CandyLevel1", 1, "00", "11");
        // With one second on the clock, 1.2 s runs it out: the lose panel shows and the music
        // stops, and an ad follows a second later.
        play.Do("wait 1.2");
        Assert.NotNull(GameObject.Find("LosePanel"));
        Assert.False(Play.Music.isPlaying);
        play.Do("wait 1");
        Assert.Contains("StartApp: ad shown", play.Output);
    }

    [Fact]
    public void PauseStopsTimerAndMusicAndResumeStartsThem()
    {
        Play play = new Play("CandyLevel1");
        play.Do("wait 1");
        play.Do("press ButtonPauseClick");
        // The remaining time is taken while paused and must not change during the 3 s wait.
        float left = TimerController.Instance.GetRemainTime();
        play.Do("wait 3");
        Assert.Equal(left, TimerController.Instance.GetRemainTime());
        Assert.False(Play.Music.isPlaying);
        play.Do("press ButtonResumeClick");
        play.Do("wait 2");
        // After resume two seconds run off again, within a tenth either way.
        Assert.InRange(TimerController.Instance.GetRemainTime(), left - 2.1f, left - 1.9f);
        Assert.True(Play.Music.isPlaying);
    }

    [Fact]
    public void RestartDealsANewBoardWithScoreHintsAndTimeReset()
    {
        Play play = Play.Level("CandyLevel1", 20, "00", "11");
        play.Match(1, 1, 1, 2);
        play.Do("press ButtonShowHintClick");
        play.Do("press ButtonResetGameClick");
        // Reset deals a full new board of 48 tiles instead of the one pair left, and resets score,
        // hints and clock to 0, 3 and 60.
        Assert.Equal(48, string.Concat(Play.Board()).Count(char.IsDigit));
        Assert.Equal("0", Play.Text("ScoreText"));
        Assert.Equal("3", Play.Text("HelpCount"));
        Assert.InRange(TimerController.Instance.GetRemainTime(), 59.9f, 60f);
    }

    [Fact]
    public void SettingsShowAndKeepTheMutes()
    {
        Play play = new Play("CandyLevel1");
        play.Do("wait 0");
        play.Do("press ToogleSettings");
        Assert.NotNull(GameObject.Find("pnlSetting"));
        // At first no mute marker shows; the two ToogleMute presses turn on both the music and the
        // sound mute.
        Assert.Null(GameObject.Find("MusicMute"));
        play.Do("press ToogleMute true");
        play.Do("press ToogleMute false");
        Assert.NotNull(GameObject.Find("MusicMute"));
        Assert.NotNull(GameObject.Find("SoundMute"));
        play.Do("press ToogleSettings");
        Assert.Null(GameObject.Find("pnlSetting"));
        // Both mutes hold in the next level loaded, so they are saved, not only set on the current
        // scene.
        play.Do("load CandyLevel2");
        play.Do("wait 0");
        Assert.True(Play.Music.mute);
        Assert.True(Play.Game.GetComponent<AudioSource>().mute);
    }

    [Fact]
    public void LeavingKeepsBoardScoreAndTimeForOneReturn()
    {
        // 40 s on the clock; matching the 00 empties row 1 and leaves the 11 in row 2.
        Play play = Play.Level("CandyLevel2", 40, "00", "11", "...##", "...##");
        play.Match(1, 1, 1, 2);
        play.Do("press ButtonMenuClick");
        Assert.Equal("MainMenu", Application.loadedLevelName);
        play.Do("load CandyLevel2");
        play.Do("wait 0");
        Assert.Equal(new[] { "........", "11......", "...##...", "...##..." }, Play.Board().Take(4));
        Assert.Equal("10", Play.Text("ScoreText"));
        // About 0.3 s ran during the match, so at most 39.7 s remain on return.
        Assert.InRange(TimerController.Instance.GetRemainTime(), 39f, 39.7f);
        play.Do("press ButtonLevelClick");
        Assert.Equal("LevelSelect", Application.loadedLevelName);
        // Leaving by the level button also keeps the game, so the same board comes back.
        play.Do("load CandyLevel2");
        play.Do("wait 0");
        Assert.Equal("11......", Play.Board()[1]);
        // This load comes with no leave before it and deals a new board: each leave keeps the game
        // for one return only.
        play.Do("load CandyLevel2");
        play.Do("wait 0");
        Assert.Equal(44, string.Concat(Play.Board()).Count(char.IsDigit));
    }

    [Fact]
    public void NextLevelLoadsTheNextThenTheMenu()
    {
        Play play = new Play("CandyLevel1");
        // After the last level, CandyLevel2, the next-level button goes to the main menu.
        play.Do("press ButtonNextLevelClick");
        Assert.Equal("CandyLevel2", Application.loadedLevelName);
        play.Do("press ButtonNextLevelClick");
        Assert.Equal("MainMenu", Application.loadedLevelName);
    }
}
