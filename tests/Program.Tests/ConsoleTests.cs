/*
 * Drives the game through the Play harness, which presses keys, types, holds and waits via Run and
 * returns the log lines written meanwhile; the tests then check that text and the World state. For
 * the console tests, OpenConsole stores a saved game in PlayerPrefs, restarts, boots to the title,
 * turns on DebugMode, enters the hangar and opens the console. Each console command is then typed
 * and sent with Enter. The key tests hold F5, F6 or F7 for a second and measure how far the day
 * clock and game time moved. The screenshot test reads back the PNG that the key writes to
 * DataPath.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The debug console (with -debug), the debug keys and the screenshot key.
/// </summary>
public class ConsoleTests : Play
{
    // Docked in a saved game (Title › Continue Game), where the console is allowed, and opened
    // with the backquote. Docked, no terrain is being generated beside the console's commands.
    void OpenConsole()
    {
        // The saved game is written before Restart so that the restarted game reads it; here it
        // sits at level 4 with score 0.
        PlayerPrefs.SetString("GameState", "gip=1||s=0||cl=4||sl=4||minl=4||maxl=4");
        Restart();
        BootToTitle();
        // DebugMode is set only after Restart and BootToTitle, so the console below opens with it
        // on.
        Common.DebugMode = true;
        Assert.Contains("Switching to mode 'DockedMode'", Run("enter"));
        Assert.Contains("Switching to mode 'ConsoleMode'", Run("backquote"));
    }

    /// <summary>
    /// The returned log holds the echoed "&gt; command" line followed by the command's own output.
    /// </summary>
    string Command(string command) => Run("type " + command, "enter");

    [Fact]
    public void ConsoleRunsCommandsAndPrintsResultsUsageAndErrors()
    {
        OpenConsole();
        Assert.True(World.ConsolePanel.activeSelf);
        Assert.Contains("ConsoleOutput: > help 2\nConsoleOutput: Help <2/4>\nConsoleOutput:   debug (on/off)", Command("help 2"));
        Command("tp 0 30 0");
        Assert.Equal(new Vector3(0, 30, 0), World.PlayerContainer.transform.position);
        Assert.Contains("ConsoleOutput: Location: (0.00, 30.00, 0.00)", Command("loc"));
        Assert.Contains("ConsoleOutput: Energy = 100", Command("energy 100"));
        Assert.Equal(100, World.ShipEnergy);
        Assert.Contains("ConsoleOutput: Spawned saucer at (0.00, 30.00, 0.00)", Command("spawn saucer 0 30 0"));
        Assert.Single(World.Entities, e => e.Behaviour is EntitySaucerScript);
        Assert.Contains("ConsoleOutput: Seed 42", Command("seed 42"));
        Assert.Equal(42, World.TerrainGen.Seed);
        Assert.Contains($"ConsoleOutput: lat={World.Latitude}\n", Command("lat"));

        Assert.Contains("ConsoleOutput: Usage: tp (x) (y) (z)", Command("tp 1 2"));
        // A number that fails to parse is reported as an ERROR line carrying the exception
        // message, and the next assert shows the failed tp left the ship where it was.
        Assert.Contains("ConsoleOutput: ERROR: The input string 'a' was not in a correct format.", Command("tp a b c"));
        Assert.Equal(new Vector3(0, 30, 0), World.PlayerContainer.transform.position);
        // An empty line is not ignored: it is reported as an out-of-bounds ERROR.
        Assert.Contains("ConsoleOutput: ERROR: Index was outside the bounds of the array.", Command(""));
        // The command matches despite its capitals, while the message repeats the name in lower
        // case.
        Assert.Contains("ConsoleOutput: Unknown command 'bogus'", Command("Bogus"));

        // The backquote and Escape close it.
        Assert.Contains("Switching to mode 'DockedMode'", Run("backquote"));
        Assert.False(World.ConsolePanel.activeSelf);
        Assert.Contains("Switching to mode 'ConsoleMode'", Run("backquote"));
        Assert.Contains("Switching to mode 'DockedMode'", Run("escape"));
        // Escape also leaves the input field empty.
        Assert.Equal("", World.ConsoleInput.text);

        Run("backquote");
        // A score of 99999 enters the table, so newhighscore leaves the console for
        // HighScoresMode, and the new entry is at index 0.
        Assert.Contains("Switching to mode 'HighScoresMode'", Command("newhighscore 5 99999"));
        Assert.Equal(99999, World.GameHighScores.HighScores[0].Score);
        Assert.Equal(5, World.GameHighScores.HighScores[0].Level);
    }

    [Fact]
    public void ConsoleCommandsKeepToTheirBranches()
    {
        OpenConsole();
        // Page 5 is past the last of the 4 help pages.
        Assert.Contains("ConsoleOutput: Invalid help page", Command("help 5"));
        // Three words are no form of spawn; a count of 0 spawns nothing; despawn counts.
        Assert.Contains("Usage: spawn (entitytype) [count] OR [x] [y] [z]", Command("spawn saucer 1 2"));
        Assert.DoesNotContain("Spawned", Command("spawn saucer 0"));
        Assert.Contains("Unknown entity type 'bogus'", Command("spawn bogus"));
        Command("spawn saucer 2");
        Assert.Contains("ConsoleOutput: Removed 2 saucers", Command("despawn saucer"));
        // Energy without a value fills up; the time command reports the start time.
        Command("energy 10");
        Assert.Contains("Energy = 5000", Command("energy"));
        Assert.Contains("ConsoleOutput: Time = 300 (Start: 232.2)", Command("time 300"));
        // Only an exact "on" is on.
        Command("debug on");
        Assert.True(World.DebugPanel.activeSelf);
        Command("debug On");
        Assert.False(World.DebugPanel.activeSelf);
        Command("droid on");
        Assert.True(World.GameState.DroidMode);
        Assert.Matches("^[A-Z][0-9][A-Z][0-9]$", World.GameState.DroidName);
        Command("droid off");
        // A score that does not make the table, and an unknown mode, change nothing.
        Assert.DoesNotContain("Switching", Command("newhighscore 5 10"));
        Assert.Contains("Usage: newhighscore (level) (score)", Command("newhighscore 5"));
        Assert.DoesNotContain("Switching", Command("mode bogus"));
        Assert.Contains("Usage: mode (modename)", Command("mode"));
        // The output keeps at most 25 lines and 1024 characters.
        for (int i = 0; i < 10; i++)
            Command("help 3");
        // Ten pages of help 3 overflow both limits, so older text is dropped while the newest
        // page's last line stays at the end.
        Assert.InRange(World.ConsoleOutput.text.Count(c => c == '\n'), 20, 25);
        Assert.InRange(World.ConsoleOutput.text.Length, 1, 1024);
        Assert.EndsWith("  trand (level)", World.ConsoleOutput.text);

        // sshot leaves the console and writes the screenshot; mode title goes to the title.
        Assert.Contains("Switching to mode 'DockedMode'", Command("sshot"));
        // The file appears only after the mode switch, so a short wait comes before the files are
        // counted.
        Run("wait 0.1");
        Assert.Single(Directory.GetFiles(DataPath, "screenshot-*.png"));
        // Reopened from DockedMode, so that mode title is run from the console.
        Run("backquote");
        Assert.Contains("Switching to mode 'TitleMode'", Command("mode title"));
        Assert.False(World.ConsolePanel.activeSelf);
    }

    [Fact]
    public void DebugKeysSpeedTheDayAndScaleTimeWhileHeld()
    {
        BootToTitle();
        Common.DebugMode = true;
        float day = World.TimeOfDay;
        // With debug on, one second of F5 moves TimeOfDay by about 20, against about 1 a second at
        // normal speed.
        Run("hold f5 1");
        Assert.InRange(World.TimeOfDay - day, 19, 20.2f);
        float time = Time.time;
        Run("hold f6 1");
        // F6 runs game time about five times faster while it is held.
        Assert.InRange(Time.time - time, 4.5f, 5.1f);
        Run("wait 0.1");
        time = Time.time;
        Run("hold f7 1");
        // F7 slows game time to roughly a tenth to a fifth of real time.
        Assert.InRange(Time.time - time, 0.1f, 0.2f);
        Run("wait 0.1");
        // Once the key is released and a frame has passed, timeScale is back to 1.
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void ScreenshotKeyWorksWithoutDebugWhileTheOtherKeysDoNot()
    {
        BootToTitle();
        float day = World.TimeOfDay, time = Time.time;
        Run("hold f5 1", "hold f6 1");
        // Without DebugMode, holding F5 then F6 for two seconds in all moves the day and game time
        // by only about 2, the normal rate.
        Assert.InRange(World.TimeOfDay - day, 2, 2.1f);
        Assert.InRange(Time.time - time, 2, 2.1f);

        Run("f12");
        string file = Assert.Single(Directory.GetFiles(DataPath, "screenshot-*.png"));
        byte[] png = File.ReadAllBytes(file);
        // Every PNG opens with the byte 0x89 followed by the letters P, N and G.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        // Width and height are the big-endian integers at offsets 16 and 20, after the 8-byte
        // signature and the IHDR chunk's length and type.
        Assert.Equal(Screen.width, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
        Assert.Equal(Screen.height, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
    }
}
