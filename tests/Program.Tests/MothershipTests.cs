using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The mother ship: the return, docking and its bonuses, the hangar lift, Continue Game and the
/// end of the game (jobs J5, J11 and J22).
/// </summary>
public class MothershipTests : Play
{
    /// <summary>
    /// Saves a game in progress through the game's own GameState, then starts the Player again
    /// so that it loads it.
    /// </summary>
    void SaveGame(int level, int minLevel, int maxLevel, int score = 0, int record = 0)
    {
        var state = new GameState();
        state.StartNewGame(level);
        (state.MinLevel, state.MaxLevel, state.Score) = (minLevel, maxLevel, score);
        state.PilotsRescuedByLevel[level] = record;
        state.Save();
        Restart();
    }

    // The "GameState" key as the game reads it.
    static GameState Saved()
    {
        var state = new GameState();
        state.Load();
        return state;
    }

    // Boots to the title and takes Continue Game, where the cursor starts.
    string ContinueGame()
    {
        string output = BootToTitle() + Run("enter");
        Assert.Contains("Menu activate 'mainContinueGame'", output);
        Assert.Contains("Switching to mode 'DockedMode'", output);
        return output;
    }

    // Runs debug console commands: the backquote key opens the console and closes it, unless a
    // command left it for another mode.
    string Console(params string[] commands)
    {
        Common.DebugMode = true;
        string output = Run("backquote") + string.Concat(commands.Select(c => Run("type " + c, "enter")));
        return World.ActiveMode is ConsoleMode ? output + Run("backquote") : output;
    }

    // Launches from the hangar until the descent hands over to manual flight.
    string LaunchToFlight() => Run("enter") + RunUntilManualFlight();

    // Sets the ship down a unit short of a crashed ship with a pilot, nose towards it; with systems
    // off the pilot comes out, walks over, and boards through the opened airlock. Ends with systems
    // on.
    string RescuePilot()
    {
        var wreck = World.Entities.First(e => e.Behaviour is EntityCrashedShipScript s && s.Populated != PilotType.None).Position;
        var nose = World.PlayerContainer.transform.forward;
        World.PlayerContainer.transform.position = wreck - new Vector3(nose.x, 0, nose.z).normalized + new Vector3(0, 0.3f, 0);
        string output = Console("mode landed") + Run("wait 0.5", "e", "wait 1.5", "r");
        Assert.Contains("Systems OFF", output);
        Assert.True(output.Contains("Pilot In Range") || output.Contains("It's the Ace!"), output);
        Assert.Contains("Airlock Opened", output);
        return output + RunUntil("Pilot rescued!", 8) + Run("e");
    }

    [Fact]
    public void ReturningWithMoreThanHalfThePilotsCompletesTheLevelAndLiftsToTheNext()
    {
        SaveGame(1, 1, 1);
        ContinueGame();
        LaunchToFlight();
        Assert.Contains("No Mother Ship!", Run("b"));
        Assert.IsType<ManualMode>(World.ActiveMode);

        // Level 1 needs 2 pilots: the mother ship comes once more than 1 is rescued.
        RescuePilot();
        Assert.False(World.WorldMothershipArriving);
        RescuePilot();
        RunUntil("Mother Ship!", 11);
        int score = World.GameState.Score;

        // B fires the boosters and the ship climbs out of the atmosphere.
        string output = Run("b");
        Assert.Contains("Fire Boosters", output);
        Assert.Contains("Switching to mode 'LevelExitMode'", output);
        float startY = World.PlayerContainer.transform.position.y, topY = startY;
        while (World.ActiveMode is LevelExitMode)
        {
            topY = Math.Max(topY, World.PlayerContainer.transform.position.y);
            output += Run("wait 0.25");
        }
        Assert.True(topY > Common.LevelExitAtmosphereAltitude - 5 && topY > startY + 20, $"climbed from {startY} to {topY}");
        Assert.Contains("Switching to mode 'DockEntryMode'", output);

        // Docked: the pilots bonus, the level complete, and the lift up to the next level.
        output = RunUntil("Switching to mode 'DockedMode'", 20);
        Assert.Contains("Pilots Rescued Bonus", output);
        Assert.Contains("Level 01 Completed!", output);
        Assert.Contains("Switching to mode 'DockLevelChangeMode'", output);
        Assert.Contains("LaunchDoorTextBottom: 02", Run("screen"));
        var saved = Saved();
        Assert.True(saved.GameInProgress);
        Assert.Equal((2, 2, 2, 5), (saved.CurrentLevel, saved.PilotsRescuedByLevel[1], saved.MinLevel, saved.MaxLevel));
        Assert.Equal(score + 2 * 500, saved.Score);
    }

    [Fact]
    public void ContinueGameLeadsToTheHangarWhoseLiftRidesBetweenTheAllowedLevels()
    {
        SaveGame(5, 4, 6);
        ContinueGame();
        string screen = Run("screen");
        Assert.Contains("LaunchDoorTextBottom: 05", screen);
        Assert.Contains("LaunchDoorLowerTextBottom: 04", screen);
        Assert.Contains("LaunchDoorUpperTextBottom: 06", screen);

        // Up one level to the highest allowed, where the lift stops though the key is still held.
        string output = Run("hold upArrow 3");
        Assert.Contains("Switching to mode 'DockLevelChangeMode'", output);
        Assert.IsType<DockedMode>(World.ActiveMode);
        Assert.Contains("LaunchDoorTextBottom: 06", Run("screen"));
        Assert.Equal(6, Saved().CurrentLevel);

        // Down, held across level 5, to the lowest allowed; each crossing is saved.
        output = Run("hold downArrow 1.2");
        Assert.Contains("LaunchDoorTextBottom: 05", output);
        Assert.Equal(5, Saved().CurrentLevel);
        RunUntil("Switching to mode 'DockedMode'", 5);
        Assert.Contains("LaunchDoorTextBottom: 04", Run("screen"));
        Assert.Equal(4, Saved().CurrentLevel);
        Assert.DoesNotContain("DockLevelChangeMode", Run("hold downArrow 2"));

        // Started again, Continue Game comes back to the saved level, and Enter launches.
        Restart();
        ContinueGame();
        Assert.Contains("LaunchDoorTextBottom: 04", Run("screen"));
        Assert.Contains("Switching to mode 'DockExitMode'", Run("enter"));
    }

    [Fact]
    public void DockingWithTooFewPilotsStaysOnTheLevelAndCountsOnlyPilotsAboveTheRecord()
    {
        SaveGame(97, 95, 97, 100, record: 1);
        ContinueGame();

        // The ship comes in through the open doors, which close behind it.
        string output = Console("mode dockentry");
        var door = World.LaunchDoorUpper.transform;
        Assert.True(door.localPosition.y > 1);
        output += Run("wait 3.7");
        Assert.IsType<DockEntryMode>(World.ActiveMode);
        Assert.True(World.PlayerContainer.transform.position.x <= -4);
        Assert.Equal(0, door.localPosition.y);

        // 1 pilot of the 20 needed: no bonus, no progress, back to the hangar on the same level.
        output += RunUntil("Switching to mode 'DockedMode'", 10);
        Assert.Contains("1 of 20 Pilots Rescued!", output);
        Assert.DoesNotContain("Bonus", output);
        var saved = Saved();
        Assert.Equal((97, 95, 97, 100, 1), (saved.CurrentLevel, saved.MinLevel, saved.MaxLevel, saved.Score, saved.PilotsRescuedByLevel[97]));

        // All 20 and 2 enemies: 19 pilots above the record pay 500 each, the enemies 400 each; the
        // next levels open up to 99 at most, and the lift goes up to level 98.
        World.StatEnemiesDestroyed = 2;
        output = Console("completelevel", "mode dockentry") + RunUntil("Switching to mode 'DockedMode'", 30);
        Assert.Contains("Level 97 Completed!", output);
        Assert.Contains("Enemies Destroyed Bonus", output);
        saved = Saved();
        Assert.Equal((98, 98, 99, 100 + 19 * 500 + 2 * 400, 20), (saved.CurrentLevel, saved.MinLevel, saved.MaxLevel, saved.Score, saved.PilotsRescuedByLevel[97]));
        Assert.Contains("LaunchDoorTextBottom: 98", Run("screen"));
    }

    [Fact]
    public void DockingWithFewerPilotsThanTheRecordKeepsTheRecord()
    {
        // Level 1 needs 2 pilots: completelevel sets the count to 2, under the record of 3.
        SaveGame(1, 1, 1, record: 3);
        ContinueGame();
        Console("completelevel", "mode dockentry");
        RunUntil("Switching to mode 'DockedMode'", 30);
        Assert.Equal(3, Saved().PilotsRescuedByLevel[1]);
    }

    [Fact]
    public void CompletingLevel99EndsTheGameWithItsScrollingTextThenTheHighScoreEntry()
    {
        SaveGame(99, 99, 99);
        ContinueGame();
        string output = Console("completelevel", "mode dockentry") + RunUntil("Switching to mode 'GameCompleteMode'", 30);
        Assert.Contains("Level 99 Completed!", output);
        Assert.DoesNotContain("DockLevelChangeMode", output);
        Assert.False(Saved().GameInProgress);

        // The text holds still, then scrolls up until it has passed; the score is a high one.
        var text = World.GameCompleteContainer.transform;
        Run("wait 5");
        float before = text.localPosition.y;
        Run("wait 2");
        Assert.True(text.localPosition.y > before + 30, $"{before} -> {text.localPosition.y}");
        output = RunUntil("Switching to mode 'HighScoresMode'", 60);
        var row = Regex.Match(output, @"HighScoreTextLevel\[(\d)\]: 100\n").Groups[1].Value;
        Assert.Contains($"HighScoreTextScore[{row}]: {20 * 500}\n", output);
    }

    [Fact]
    public void CompletingTheGameWithoutAHighScoreGoesToTheTitleWithNoGameToContinue()
    {
        SaveGame(99, 99, 99, record: 20);
        ContinueGame();
        Console("mode dockentry");
        RunUntil("Switching to mode 'GameCompleteMode'", 30);

        // Enter skips the text; with no score to enter, the title's cursor is on Start New Game.
        string output = Run("wait 1.5", "enter");
        Assert.Contains("Switching to mode 'TitleMode'", output);
        Assert.DoesNotContain("HighScoresMode", output);
        Assert.Contains("Menu activate 'mainStartNewGame'", Run("enter"));
        Assert.False(Saved().GameInProgress);
    }
}
