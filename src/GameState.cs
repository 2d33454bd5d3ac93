/*
 * Keeps the high-score table and the current game's progress, both persisted to PlayerPrefs as
 * hand-built delimited strings. GameHighScores loads by starting from Defaults and replacing them
 * with the stored list when one exists; CreateNewEntry places a score in descending order and
 * trims the list to eight, and Save writes it back. GameState resets through Clear, then Load
 * overlays the key=value pairs it finds in the stored string; StartNewGame resets the fields and
 * saves at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds at most eight entries after CreateNewEntry. Load pads the list to eight but does not trim
/// a longer stored list.
/// </summary>
public class GameHighScores
{
    public List<GameHighScoreEntry> HighScores = new List<GameHighScoreEntry>();

    public GameHighScores()
    {
    }

    /// <summary>
    /// Each access reads or writes PlayerPrefs directly with no cached copy, and the value defaults
    /// to 0 when the key is absent; the other int properties below work the same way.
    /// </summary>
    public int LastLevel
    {
        get
        {
            return PlayerPrefs.GetInt("GameState_LastLevel", 0);
        }
        set
        {
            PlayerPrefs.SetInt("GameState_LastLevel", value);
        }
    }

    public int LastScore
    {
        get
        {
            return PlayerPrefs.GetInt("HighScores_LastScore", 0);
        }
        set
        {
            PlayerPrefs.SetInt("HighScores_LastScore", value);
        }
    }

    public int PlayerBestHighScore
    {
        get
        {
            return PlayerPrefs.GetInt("HighScores_BestHighScore", 0);
        }
        set
        {
            PlayerPrefs.SetInt("HighScores_BestHighScore", value);
        }
    }

    public string LastNameEntered
    {
        get
        {
            return PlayerPrefs.GetString("HighScores_LastName", "A         ");
        }
        set
        {
            PlayerPrefs.SetString("HighScores_LastName", value);
        }
    }

    public void Defaults()
    {
        HighScores.Clear();
        HighScores.AddRange(new GameHighScoreEntry[] {
                new GameHighScoreEntry("FOX", 6, 35000),
                new GameHighScoreEntry("ZEPHYR", 5, 17000),
                new GameHighScoreEntry("DRAGON", 4, 10000),
                new GameHighScoreEntry("KTW", 3, 2037),
                new GameHighScoreEntry("NOMAD", 3, 1138),
                new GameHighScoreEntry("CROCK", 3, 525),
                new GameHighScoreEntry("RMB", 2, 421),
                new GameHighScoreEntry("TQ", 1, 327),
            });
    }

    /// <summary>
    /// A score qualifies when the table has fewer than eight entries or beats any entry strictly.
    /// If the lowest of eight entries is 327, a score of 327 returns false and 328 returns true.
    /// </summary>
    public bool IsHighScore(int score)
    {
        if (HighScores.Count < 8)
            return true;
        foreach (var entry in HighScores)
        {
            if (entry.Score < score)
                return true;
        }
        return false;
    }

    // Returns the position of the new entry
    public int CreateNewEntry(string name, int level, int score)
    {
        // Entries are placed before the first entry with a strictly lower score, so a tie ranks
        // below the existing entry; a score that beats none goes at the end.
        int position = HighScores.Count;
        // The table is scanned from the top and stops at the first lower score. Inserting 2037
        // into the defaults stops at the existing 2037 entry's successor, so the new entry lands
        // at index 4.
        for (int i = 0; i < HighScores.Count; i++)
        {
            if (score > HighScores[i].Score)
            {
                position = i;
                break;
            }
        }
        HighScores.Insert(position, new GameHighScoreEntry(name, level, score));
        // If the new score beat nobody in a full table, it is inserted at index 8 and removed
        // again here, and the returned position is 8, which is past the kept list.
        while (HighScores.Count > 8)
            HighScores.RemoveAt(HighScores.Count - 1);
        return position;
    }

    public void Load()
    {
        // Defaults runs first, so a missing or empty stored string leaves the built-in table in
        // place.
        Defaults();
        try
        {
            var str = PlayerPrefs.GetString("HighScores");
            if (str != null && str != "")
            {
                // Stored format is name|level|score with entries joined by "||". An entry that
                // does not split into exactly three fields, for example a name containing '|', is
                // skipped.
                var entries = str.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                HighScores.Clear();
                foreach (var this_entry in entries)
                {
                    var fields = this_entry.Split('|');
                    if (fields.Length == 3)
                    {
                        var name = fields[0];
                        int level;
                        // A level or score that does not parse becomes 0 instead of dropping the
                        // entry.
                        if (!int.TryParse(fields[1], out level))
                            level = 0;
                        int score;
                        if (!int.TryParse(fields[2], out score))
                            score = 0;

                        HighScores.Add(new GameHighScoreEntry(name, level, score));
                    }
                }
                // Padding with "--" placeholders keeps the table at eight rows, so IsHighScore
                // treats a short stored list as full.
                while (HighScores.Count < 8)
                    HighScores.Add(new GameHighScoreEntry("--", 0, 0));
            }
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("Error loading high scores: {0}", e));
        }
    }

    public void Save()
    {
        var str = "";
        foreach (var high_score in HighScores)
        {
            str += string.Format("{0}|{1}|{2}||", high_score.Name, high_score.Level, high_score.Score);
        }
        // Trimming removes the trailing "||" left by the loop. Load already drops empty entries,
        // so the trim only keeps the stored string tidy.
        PlayerPrefs.SetString("HighScores", str.Trim('|'));
    }
}

public class GameHighScoreEntry
{
    public string Name;
    public int Level;
    public int Score;

    public GameHighScoreEntry()
    {
    }

    public GameHighScoreEntry(string name, int level, int score)
    {
        Name = name;
        Level = level;
        Score = score;
    }
}

/// <summary>
/// The per-level arrays are fixed at 100 slots and are indexed by level number.
/// </summary>
[System.Serializable]
public class GameState
{
    public bool GameInProgress;
    public int CurrentLevel;
    public int StartingLevel;
    public int MinLevel;
    public int MaxLevel;
    public int RankingLevel;
    public bool DroidMode;
    public string DroidName = "";
    public int Score;
    public int[] PilotsRescuedByLevel;
    public bool[] AceFoundByLevel;

    public GameState()
    {
        Clear();
    }

    /// <summary>
    /// StartNewGame also resets RankingLevel and DroidName, which Clear leaves alone. Saving
    /// immediately replaces any earlier in-progress game in PlayerPrefs.
    /// </summary>
    public void StartNewGame(int startingLevel)
    {
        GameInProgress = true;
        DroidMode = false;
        DroidName = "";
        Score = 0;
        CurrentLevel = startingLevel;
        StartingLevel = startingLevel;
        MinLevel = startingLevel;
        MaxLevel = startingLevel;
        RankingLevel = 0;
        PilotsRescuedByLevel = new int[100];
        AceFoundByLevel = new bool[100];
        this.Save();
    }

    /// <summary>
    /// StartingLevel defaults to 4 while the current, minimum and maximum levels default to 1.
    /// </summary>
    public void Clear()
    {
        GameInProgress = false;
        DroidMode = false;
        Score = 0;
        CurrentLevel = 1;
        StartingLevel = 4;
        MinLevel = 1;
        MaxLevel = 1;
        PilotsRescuedByLevel = new int[100];
        AceFoundByLevel = new bool[100];
    }

    /// <summary>
    /// Clear runs first, so any key missing from the stored string keeps its Clear default.
    /// DroidMode is never saved, so it is always false after Load.
    /// </summary>
    public void Load()
    {
        Clear();
        var str = PlayerPrefs.GetString("GameState");
        if (str != null && str != "")
        {
            var values = str.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var this_value in values)
            {
                // The split is limited to two parts so that a value containing '=' stays whole.
                // Pairs without '=' and unknown keys are ignored.
                var item = this_value.Split(new char[] { '=' }, 2);
                if (item.Length != 2)
                {
                    continue;
                }
                var propName = item[0];
                var propValue = item[1];
                // Each key is parsed under its own try. A bad value only logs and leaves that
                // field as it was, while the other keys still load.
                try
                {
                    switch (propName)
                    {
                        case "gip":
                            // Any value other than "1" reads as false.
                            GameInProgress = propValue == "1";
                            break;
                        case "s":
                            Score = int.Parse(propValue);
                            break;
                        case "cl":
                            CurrentLevel = int.Parse(propValue);
                            break;
                        case "sl":
                            StartingLevel = int.Parse(propValue);
                            break;
                        case "minl":
                            MinLevel = int.Parse(propValue);
                            break;
                        case "maxl":
                            MaxLevel = int.Parse(propValue);
                            break;
                        case "rl":
                            RankingLevel = int.Parse(propValue);
                            break;
                        case "pbl":
                            var pbl = propValue.Split(',');
                            // The loop is bounded by both lengths. A shorter stored list leaves
                            // the remaining levels at 0, and a longer one is cut at 100. A parse
                            // failure midway keeps the elements already written.
                            for (int i = 0; i < pbl.Length && i < PilotsRescuedByLevel.Length; i++)
                                PilotsRescuedByLevel[i] = int.Parse(pbl[i]);
                            break;
                        case "afbl":
                            var afbl = propValue.Split(',');
                            for (int i = 0; i < afbl.Length && i < AceFoundByLevel.Length; i++)
                                AceFoundByLevel[i] = afbl[i] == "1";
                            break;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(string.Format("Error reading game state value for '{0}': {1}", propName, e));
                }
            }
        }
    }

    /// <summary>
    /// Writes keys in a fixed order as key=value||. Load matches keys by name, so the order is not
    /// significant. Each array becomes one comma list, for example 0,3,0,...
    /// </summary>
    public void Save()
    {
        var pbl_str = "";
        for (int i = 0; i < PilotsRescuedByLevel.Length; i++)
            pbl_str += string.Format("{0},", PilotsRescuedByLevel[i]);
        pbl_str = pbl_str.Trim(',');

        var afbl_str = "";
        for (int i = 0; i < AceFoundByLevel.Length; i++)
            afbl_str += (AceFoundByLevel[i] ? "1" : "0") + ",";
        afbl_str = afbl_str.Trim(',');

        PlayerPrefs.SetString("GameState",
                                string.Format("gip={0}||", GameInProgress ? "1" : "0") +
                                string.Format("s={0}||", Score) +
                                string.Format("cl={0}||", CurrentLevel) +
                                string.Format("sl={0}||", StartingLevel) +
                                string.Format("minl={0}||", MinLevel) +
                                string.Format("maxl={0}||", MaxLevel) +
                                string.Format("rl={0}||", RankingLevel) +
                                "pbl=" + pbl_str + "||" +
                                "afbl=" + afbl_str + "||"
                                );
    }
}
