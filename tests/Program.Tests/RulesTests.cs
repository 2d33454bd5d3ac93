/*
 * Checks the game's plain rules without booting the player: `Common` level tables and setting
 * lookups, `GameHighScores` ranking and its stored string, and `GameState` save and load through
 * `PlayerPrefs`. Tests share static state such as `PlayerPrefs` and
 * `Application.persistentDataPath`, so parallel runs are turned off.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The rules the jobs rest on, through the game's own classes.
/// </summary>
public class RulesTests
{
    public RulesTests()
    {
        // xUnit builds a new instance for each test, so each test gets its own random folder under
        // the temp path.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "rules-" + Path.GetRandomFileName());
    }

    [Fact]
    public void ByLevelClampsToTheTable()
    {
        int[] table = { 10, 20, 30 };
        // An index below zero clamps to the first entry, so -5 gives 10; 1 reads index 1 directly,
        // giving 20; 99 clamps to the last index, 2, giving 30.
        Assert.Equal(10, Common.ByLevel(-5, table));
        Assert.Equal(20, Common.ByLevel(1, table));
        Assert.Equal(30, Common.ByLevel(99, table));
    }

    [Fact]
    public void RotateMappedSettingWrapsBothWays()
    {
        string[] styles = { "A", "B", "C" };
        // "A" sits at index 0 and right moves to 1, "B"; from "C" at index 2 right wraps to 0;
        // left from index 0 wraps to 2.
        Assert.Equal("B", Common.RotateMappedSetting(styles, "A", false));
        Assert.Equal("A", Common.RotateMappedSetting(styles, "C", false));
        Assert.Equal("C", Common.RotateMappedSetting(styles, "A", true));
        // An unknown value starts from -1: right gives the first, left the last.
        Assert.Equal("A", Common.RotateMappedSetting(styles, "X", false));
        Assert.Equal("C", Common.RotateMappedSetting(styles, "X", true));
    }

    [Fact]
    public void MappedSettingFallsBackForUnknownValues()
    {
        string[] styles = { "A", "B" };
        PlayerPrefs.SetString("Style", "B");
        // A stored value found in the list is returned as it is; the unknown "Z" below gives the
        // default "A" instead.
        Assert.Equal("B", Common.GetMappedSetting(styles, "Style", "A"));
        PlayerPrefs.SetString("Style", "Z");
        Assert.Equal("A", Common.GetMappedSetting(styles, "Style", "A"));
    }

    [Fact]
    public void HighScoreEntriesKeepOrderAndEightRows()
    {
        var table = new GameHighScores();
        table.Defaults();
        Assert.False(table.IsHighScore(327));
        // 328 is the smallest score that qualifies against the default table.
        Assert.True(table.IsHighScore(328));
        // A tie ranks below the existing entry, and the lowest row drops out.
        Assert.Equal(2, table.CreateNewEntry("NEW", 7, 17000));
        Assert.Equal("ZEPHYR", table.HighScores[1].Name);
        Assert.Equal(8, table.HighScores.Count);
        Assert.Equal("RMB", table.HighScores[7].Name);
        // A short table takes a score that beats no entry at its end.
        table.HighScores.RemoveAt(7);
        // Seven rows remain, so a score of 5 is appended as the eighth row, at index 7.
        Assert.Equal(7, table.CreateNewEntry("LOW", 1, 5));
    }

    [Fact]
    public void HighScoresSaveAndLoadTheirStoredForm()
    {
        var table = new GameHighScores();
        table.Defaults();
        table.CreateNewEntry("ACE", 9, 50000);
        table.Save();
        // Rows are joined by "||" and fields by "|", as name|level|score; ACE leads because 50000
        // beats FOX's 35000.
        Assert.StartsWith("ACE|9|50000||FOX|6|35000||", PlayerPrefs.GetString("HighScores"));
        Assert.EndsWith("RMB|2|421", PlayerPrefs.GetString("HighScores"));

        // Malformed entries are skipped and the table is padded back to eight rows.
        PlayerPrefs.SetString("HighScores", "ONE|3|300||broken||TWO|x|200");
        var loaded = new GameHighScores();
        loaded.Load();
        Assert.Equal(8, loaded.HighScores.Count);
        Assert.Equal("ONE", loaded.HighScores[0].Name);
        // Only ONE survives, so index 1 is already a padding row with level 0.
        Assert.Equal(0, loaded.HighScores[1].Level);
        Assert.Equal("--", loaded.HighScores[2].Name);
    }

    [Fact]
    public void GameStateRoundTripsThroughPlayerPrefs()
    {
        var state = new GameState();
        state.StartNewGame(7);
        state.Score = 1234;
        state.RankingLevel = 6;
        state.PilotsRescuedByLevel[7] = 5;
        state.AceFoundByLevel[7] = true;
        state.Save();
        // Keys are written as key=value pairs joined by "||"; pbl holds one count per level
        // starting at level 0, so the 5 sits in the eighth slot.
        Assert.StartsWith("gip=1||s=1234||cl=7||sl=7||minl=7||maxl=7||rl=6||pbl=0,0,0,0,0,0,0,5,", PlayerPrefs.GetString("GameState"));

        var loaded = new GameState();
        loaded.Load();
        Assert.True(loaded.GameInProgress);
        Assert.Equal(1234, loaded.Score);
        Assert.Equal(7, loaded.MinLevel);
        Assert.Equal(6, loaded.RankingLevel);
        Assert.Equal(5, loaded.PilotsRescuedByLevel[7]);
        Assert.True(loaded.AceFoundByLevel[7]);
    }

    [Fact]
    public void GameStateKeepsClearedValuesForMissingOrBadKeys()
    {
        // "cl=x" does not parse and "junk" has no '=', so both are skipped while gip and maxl
        // still load.
        PlayerPrefs.SetString("GameState", "gip=1||cl=x||maxl=9||junk");
        var loaded = new GameState();
        loaded.Load();
        Assert.True(loaded.GameInProgress);
        // CurrentLevel keeps 1 and StartingLevel keeps 4, the values Load keeps when a key is bad
        // or missing.
        Assert.Equal(1, loaded.CurrentLevel);
        Assert.Equal(9, loaded.MaxLevel);
        Assert.Equal(4, loaded.StartingLevel);
    }
}
