/*
 * Tests that game over, name entry, the pause menu and the droid demo behave correctly, by driving
 * the game through Play's Run and RunUntil input lines. Each test checks the printed log (mode
 * switches, menu activations, screen texts) together with World fields and the PlayerPrefs keys
 * the game writes. Most tests start a game with the debug console enabled. The console then forces
 * modes and scores, so a test does not need to play to reach them.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Game over and the high score name entry, the pause menu, and the droid demo.
/// </summary>
public class GameOverPauseTests : Play
{
    // From the title: Start New Game, then the launch (DockExitMode), with the debug console on.
    void StartNewGame()
    {
        BootToTitle();
        // Set after BootToTitle, so that the backquote key later opens the console during play.
        Common.DebugMode = true;
        Assert.Contains("Switching to mode 'DockExitMode'", Run("enter", "enter"));
    }

    [Fact]
    public void GameOverGoesToTheNameEntryThatStoresTheNameInTheTable()
    {
        StartNewGame();
        (World.GameState.Score, World.GameState.RankingLevel) = (50000, 6);
        string over = Run("backquote", "type mode gameover", "enter");
        Assert.Contains("Switching to mode 'GameOverMode'", over);
        foreach (var text in new[] { "StartingLevelText: 4", "RankingLevelText: 6", "LastScoreText: 50000", "HighScoreText: 50000" })
            Assert.Contains("GameOver" + text, over);
        // The saved game state begins with gip=0 and the score, so no game is left to continue.
        Assert.StartsWith("gip=0||s=50000||", PlayerPrefs.GetString("GameState"));
        Assert.Equal(50000, PlayerPrefs.GetInt("HighScores_LastScore", 0));
        Assert.Equal(50000, PlayerPrefs.GetInt("HighScores_BestHighScore", 0));

        Assert.Contains("Switching to mode 'HighScoresMode'", Run("escape"));
        // Up and down change the letter, right and Enter move on, left and Escape move back.
        Run("upArrow", "rightArrow", "upArrow", "upArrow", "downArrow", "enter", "enter", "escape", "leftArrow", "upArrow");
        // Traced: position 0 goes A to B; right moves to position 1, a space; up, up, down leaves
        // A; two Enters reach position 3; Escape and left return to position 1; up gives B.
        Assert.Equal("BB        ", World.GameHighScores.HighScores[0].Name);
        // Nothing is written to the table until the whole name is confirmed.
        Assert.Equal("", PlayerPrefs.GetString("HighScores"));
        // From position 1, eight Enters reach position 9, the last of the ten characters.
        Run(Enumerable.Repeat("enter", 8).ToArray());
        Assert.Equal("", PlayerPrefs.GetString("HighScores"));
        // Enter on the last character confirms the name, and the new row is saved ahead of the
        // lower 35000 row.
        Run("enter");
        Assert.StartsWith("BB        |6|50000||FOX|6|35000||", PlayerPrefs.GetString("HighScores"));
        Assert.Equal("BB        ", PlayerPrefs.GetString("HighScores_LastName"));
        Assert.Contains("Switching to mode 'TitleMode'", Run("enter"));

        // Restart keeps the same data folder, so the saved table is read back from the title's
        // high scores entry, two rows down.
        Restart();
        BootToTitle();
        string table = Run("downArrow", "downArrow", "enter");
        Assert.Contains("Menu activate 'mainHighScores'", table);
        Assert.Contains("HighScoreTextName[0]: BB", table);
        Assert.Contains("HighScoreTextLevel[0]: 6", table);
        Assert.Contains("HighScoreTextScore[0]: 50000", table);
    }

    [Fact]
    public void GameOverWithoutAHighScoreGoesToTheNewGameScreenAfterItsTimeout()
    {
        StartNewGame();
        World.GameState.Score = 300;
        Run("backquote", "type mode gameover", "enter");
        // 300 is not a high score, so no ranking text is shown.
        Assert.Equal("", World.GameOverRankingLevelText.text);
        // No switch happens by 17.5 s, and one appears within the next second, so the timeout
        // falls between 17.5 and 18.5 game seconds.
        Assert.DoesNotContain("Switching", Run("wait 17.5"));
        string output = RunUntil("Switching to mode 'NewGameMode'", 1);
        Assert.DoesNotContain("HighScoresMode", output);
        Assert.Equal(300, PlayerPrefs.GetInt("HighScores_LastScore", 0));
    }

    [Fact]
    public void NameEntryWrapsTheLettersAndKeepsTheCursorInTheName()
    {
        StartNewGame();
        // The console command opens name entry directly with a level and score.
        Assert.Contains("Switching to mode 'HighScoresMode'", Run("backquote", "type newhighscore 3 99999", "enter"));
        // Down from 'A' wraps to the last character, a space; the cursor stops at both ends.
        Run("downArrow", "leftArrow", "escape", "upArrow", "upArrow", "hold rightArrow 2", "downArrow");
        // Enter on the last character confirms the name; Escape then leaves for the title.
        Assert.Equal("B        ?", World.GameHighScores.HighScores[0].Name);
        Assert.Contains("Switching to mode 'TitleMode'", Run("enter", "escape"));
        Assert.Equal("B        ?", PlayerPrefs.GetString("HighScores_LastName"));
    }

    [Fact]
    public void PauseStopsTheWorldAndLeadsToOptionsHelpAndAbandon()
    {
        StartNewGame();
        // Docked: the pause menu offers Return to Title, not Abandon Game.
        Run("backquote", "type mode docked", "enter");
        string docked = Run("escape");
        Assert.Contains("Switching to mode 'PausedMode'", docked);
        Assert.Contains("PrefabMenuItem: Return to Title", docked);
        Assert.DoesNotContain("Abandon Game", docked);
        Assert.Contains("Switching to mode 'DockedMode'", Run("escape"));
        // The third row down is Return to Title; the game stays in progress, so Continue Game
        // returns to the hangar.
        string title = Run("escape", "downArrow", "downArrow", "downArrow", "enter");
        Assert.Contains("Menu activate 'pausedTitle'", title);
        Assert.Contains("Switching to mode 'TitleMode'", title);
        Assert.Contains("Menu activate 'mainContinueGame'\nSwitching to mode 'DockedMode'", Run("enter"));

        // In flight, with a saucer about.
        Run("backquote", "type tp 0 20 0", "enter", "type spawn saucer 10 25 10", "enter", "type mode manual", "enter", "wait 1");
        var saucer = World.Entities.Single(e => e.Behaviour is EntitySaucerScript).ObjectC;
        string paused = Run("escape");
        Assert.Contains("PrefabMenuItem: Abandon Game", paused);
        Assert.DoesNotContain("Return to Title", paused);
        // Snapshot taken while paused; holding thrust and fire for a second must change none of
        // these values.
        var (time, saucerAt, shipAt, energy) = (World.TimeOfDay, saucer.position, World.PlayerContainer.transform.position, World.ShipEnergy);
        Run("hold w 1", "hold space 1", "wait 1");
        Assert.Equal(time, World.TimeOfDay);
        Assert.Equal(saucerAt, saucer.position);
        Assert.Equal(shipAt, World.PlayerContainer.transform.position);
        Assert.Equal(energy, World.ShipEnergy);
        // One Escape resumes, and half a second of play must move both the clock and the saucer.
        Assert.Contains("Switching to mode 'ManualMode'", Run("escape", "wait 0.5"));
        Assert.True(World.TimeOfDay > time && saucer.position != saucerAt);

        // After leaving Options the cursor stays on it, so one more down reaches Help. The three
        // PausedMode switches come from the first Escape and the two returns.
        string menus = Run("escape", "downArrow", "enter", "escape", "downArrow", "enter", "escape");
        Assert.Contains("Menu activate 'pausedOptions'\nSwitching to mode 'OptionsMode'", menus);
        Assert.Contains("Menu activate 'pausedHelp'\nSwitching to mode 'HelpMode'\nHelpPanelLine0: Help", menus);
        Assert.Equal(3, Regex.Matches(menus, "Switching to mode 'PausedMode'").Count);

        // Abandon: No and Escape lead back to the pause menu, Yes to the game over.
        string abandon = Run("downArrow", "enter", "enter", "enter", "escape");
        // The cursor is still on Abandon Game, so the second Enter reopens it after No. Escape
        // leaves it the second time.
        Assert.Equal(2, Regex.Matches(abandon, "Switching to mode 'AbandonGameMode'\nPrefabMenuItem: No\nPrefabMenuItem: Yes").Count);
        Assert.Equal(2, Regex.Matches(abandon, "Switching to mode 'PausedMode'").Count);
        Assert.Contains("Menu activate 'abandonNo'", abandon);
        string yes = Run("enter", "downArrow", "enter");
        Assert.Contains("Menu activate 'abandonYes'", yes);
        Assert.Contains("Switching to mode 'GameOverMode'", yes);
    }

    [Fact]
    public void DroidDemoFliesAndFiresByItselfAndACrashReturnsToTheTitle()
    {
        BootToTitle();
        Assert.Contains("Menu activate 'mainDeployDroid'\nSwitching to mode 'DockExitMode'", Run("downArrow", "enter"));
        Assert.True(World.GameState.DroidMode);
        // The droid's name alternates letter and digit, and its level is drawn from 8 to 19.
        Assert.Matches("^[A-Z][0-9][A-Z][0-9]$", World.GameState.DroidName);
        Assert.InRange(World.GameState.CurrentLevel, 8, 19);
        RunUntilManualFlight();
        // Rich text tags are stripped before the cockpit level text is compared.
        Assert.Equal("DROID " + World.GameState.DroidName, Regex.Replace(World.CockpitTextLevel.text, "<[^>]*>", ""));
        // The demo label blinks.
        var label = Enumerable.Range(0, 8).Select(i => Run("wait 0.25", "screen").Contains("CockpitTextDemoDroid: DEMO")).ToList();
        Assert.Contains(true, label);
        Assert.Contains(false, label);

        // No key is pressed: the autopilot flies and fires.
        var start = World.PlayerContainer.transform.position;
        bool fired = false;
        // Up to 240 half-second waits gives the autopilot 120 game seconds to fire a bolt.
        for (int i = 0; i < 240 && !fired; i++)
        {
            Run("wait 0.5");
            fired = World.Entities.Any(e => e.Behaviour is EntityAMBBoltScript);
        }
        Assert.True(fired);
        Run("wait 5");
        Assert.True(Vector3.Distance(start, World.PlayerContainer.transform.position) > 5);
        // The droid's pause menu offers Return to Title; the second Escape resumes the demo.
        Assert.Contains("PrefabMenuItem: Return to Title", Run("escape"));
        Run("escape");

        // Damage above the maximum energy crashes the ship. In the demo the crash leads to the
        // title without a game over, and droid mode is cleared.
        World.DamageShip(World.ShipMaxEnergy + 1, false);
        string crash = RunUntil("Switching to mode 'TitleMode'", 30);
        Assert.Contains("Switching to mode 'ShipCrashedMode'", crash);
        Assert.DoesNotContain("GameOverMode", crash);
        Assert.False(World.GameState.DroidMode);
    }
}
