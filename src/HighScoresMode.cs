/*
 * Shows the eight-row high score table. When built with a level and score, it first lets the
 * player type a name into a new entry. Enter creates that entry from the last name entered and
 * fills the table. Process moves a cursor over ten name slots, cycles the character under it
 * through a fixed alphabet with up and down, and flashes the entry's row in random colours. Submit
 * on the last slot stores the name, saves the scores and makes TitleMode the prior mode; after
 * that, submit or cancel leaves to PriorMode.
 */
using UnityEngine;

public class HighScoresMode : TransientMode
{
    #region Constructors

    public HighScoresMode(WorldScript world, Mode priorMode) : base(world, priorMode)
    {
    }

    /// <summary>
    /// PriorMode starts null and is replaced by TitleMode when name entry finishes, which is the
    /// only way out of this mode.
    /// </summary>
    public HighScoresMode(WorldScript world, int level, int score) : base(world, null)
    {
        IsEnteringNewHighScore = true;
        NewHighScoreLevel = level;
        NewHighScore = score;
    }

    #endregion

    #region Mode Properties

    public override bool AllowPauseMenu { get { return false; } }
    public override bool AllowConsole { get { return false; } }

    #endregion

    #region Cooldown/Processing Properties

    public override bool AllowProcessCooldowns { get { return false; } }
    public override bool AllowProcessSky { get { return false; } }
    public override bool AllowProcessEntities { get { return false; } }
    public override bool AllowProcessShipControls { get { return false; } }

    #endregion

    #region Audio Properties

    public override bool AllowSoundLoops { get { return false; } }

    #endregion

    #region Fields

    public bool IsEnteringNewHighScore;
    public int NewHighScoreLevel;
    public int NewHighScore;
    /// <summary>
    /// Stays -1 until Enter creates the entry; afterwards it indexes the row text arrays.
    /// </summary>
    public int NewHighScoreIndex = -1;
    /// <summary>
    /// Cursor slot in the name, kept within 0 to 9 by the checks in Process.
    /// </summary>
    public int NewHighScoreCharIndex;
    GameHighScoreEntry newHighScoreEntry;
    /// <summary>
    /// These three cooldowns are in seconds and are counted down by World.Cooldown; each one gates
    /// its action until it expires.
    /// </summary>
    float newHighScoreCharIndexCooldown;
    float newHighScoreCharSelectCooldown;
    float newHighScoreColorCooldown;

    /// <summary>
    /// 39 symbols. Up steps forward and down steps back, both wrapping, so up on ' ' gives 'A' and
    /// up on 'Z' gives '0'.
    /// </summary>
    char[] scoreNameChars = new char[]
    {
        'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J',
        'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T',
        'U', 'V', 'W', 'X', 'Y', 'Z', '0', '1', '2', '3',
        '4', '5', '6', '7', '8', '9', '!', '?', ' '
    };

    #endregion Fields

    #region Methods

    public override void Enter()
    {
        base.Enter();

        if (IsEnteringNewHighScore)
        {
            NewHighScoreIndex =  World.GameHighScores.CreateNewEntry(World.GameHighScores.LastNameEntered, NewHighScoreLevel, NewHighScore);
            newHighScoreEntry = World.GameHighScores.HighScores[NewHighScoreIndex];
        }

        UpdateHighScoreTable();
        World.TitleLogo.SetActive(false);
        World.HighScoresPanel.SetActive(true);
    }

    public override void Exit()
    {
        base.Exit();
        World.HighScoresPanel.SetActive(false);
        World.TitleLogo.SetActive(true);
    }

    protected override void Process()
    {
        base.Process();

        if (IsEnteringNewHighScore)
        {
            if (World.Cooldown(ref newHighScoreCharIndexCooldown))
            {
                // Left or cancel moves back, stopping at slot 0. Right or submit moves forward,
                // stopping at slot 9.
                if(World.Inputs.NavCancel.PressedThisFrame || World.Inputs.NavLeft.Pressed)
                {
                    if(NewHighScoreCharIndex > 0)
                    {
                        --NewHighScoreCharIndex;
                        newHighScoreCharIndexCooldown = 0.10f;
                    }
                }
                else if (World.Inputs.NavSubmit.PressedThisFrame || World.Inputs.NavRight.Pressed)
                {
                    if(NewHighScoreCharIndex < 9)
                    {
                        ++NewHighScoreCharIndex;
                        newHighScoreCharIndexCooldown = 0.125f;
                    }
                }
            }

            if(World.Cooldown(ref newHighScoreCharSelectCooldown))
            {
                if (World.Inputs.NavUp.Pressed || World.Inputs.NavDown.Pressed)
                {
                    // Padding to ten characters keeps every cursor slot 0 to 9 a valid index, even
                    // for short names.
                    string name = newHighScoreEntry.Name;
                    {
                        // Pad with spaces to bring it to our maximum length.
                        if (name.Length < 10)
                        {
                            name += new string(' ', 10 - name.Length);
                        }
                    }

                    char oldChar = name[NewHighScoreCharIndex];
                    int oldCharIndex = scoreNameChars.IndexOf(oldChar);

                    if (World.Inputs.NavUp.Pressed)
                    {
                        ++oldCharIndex;
                        if (oldCharIndex >= scoreNameChars.Length)
                        {
                            oldCharIndex = 0;
                        }
                    }
                    else
                    {
                        --oldCharIndex;
                        if (oldCharIndex < 0)
                        {
                            oldCharIndex = scoreNameChars.Length - 1;
                        }
                    }

                    // After any edit the stored name is always ten characters long.
                    newHighScoreEntry.Name = ReplaceChar(name, NewHighScoreCharIndex, scoreNameChars[oldCharIndex]);
                    newHighScoreCharSelectCooldown = 0.125f;
                }
            }

            // The row's name text is rebuilt every frame so the blinking cursor shows.
            World.HighScoreTextName[NewHighScoreIndex].text = Common.FormatMonospace(BlinkNewHighScoreText());

            if (World.Cooldown(ref newHighScoreColorCooldown))
            {
                Color c = new Color(UnityEngine.Random.Range(0.25f, 1f), UnityEngine.Random.Range(0.25f, 1f), UnityEngine.Random.Range(0.25f, 1f));
                World.HighScoreTextName[NewHighScoreIndex].color = c;
                World.HighScoreTextLevel[NewHighScoreIndex].color = c;
                World.HighScoreTextScore[NewHighScoreIndex].color = c;

                newHighScoreColorCooldown = 0.05f;
            }

            // Take input and finish entering score.
            if (World.Inputs.NavSubmit.PressedThisFrame && NewHighScoreCharIndex == 9 && World.IsCool(newHighScoreCharIndexCooldown))
            {
                World.GameHighScores.LastNameEntered = newHighScoreEntry.Name;
                IsEnteringNewHighScore = false;
                PriorMode = new TitleMode(World);
                // Redrawing resets every row to its normal colours, which stops the flashing.
                UpdateHighScoreTable();

                World.GameHighScores.Save();
            }
        }
        else
        {
            // Take input and return to prior mode.
            if (World.Inputs.NavSubmit.PressedThisFrame || World.Inputs.NavCancel.PressedThisFrame)
            {
                World.ActiveMode = PriorMode;
            }
        }
    }

    /// <summary>
    /// Splices one character into the string; for example "ABC" with index 1 and 'X' gives "AXC".
    /// </summary>
    string ReplaceChar(string input, int index, char replace)
    {
        return
            (index > 0 ? input.Substring(0, index) : "") +
            replace +
            (index < input.Length - 1 ? input.Substring(index + 1) : "");
    }

    string BlinkNewHighScoreText()
    {
        string text = newHighScoreEntry.Name;

        // Pad with spaces to bring it to our maximum length.
        if (text.Length < 10)
        {
            text += new string(' ', 10 - text.Length);
        }

        // The underscore shows while the cursor has just moved, or during World.IsBlink's on phase
        // when no character was changed recently.
        if (!World.IsCool(newHighScoreCharIndexCooldown) || (World.IsBlink(2, 0.5f) && World.IsCool(newHighScoreCharSelectCooldown)))
        {
            text = ReplaceChar(text, NewHighScoreCharIndex, '_');
        }
        return text;
    }

    void UpdateHighScoreTable()
    {
        // Any row whose entry cannot be read falls into the catch and shows "--" in all three
        // columns.
        for (int i = 0; i < 8; i++)
        {
            World.HighScoreTextName[i].color = World.HighScoreColorName;
            World.HighScoreTextLevel[i].color = World.HighScoreColorLevel;
            World.HighScoreTextScore[i].color = World.HighScoreColorScore;

            try
            {
                var entry = World.GameHighScores.HighScores[i];
                World.HighScoreTextName[i].text = Common.FormatMonospace(entry.Name);
                // A level of 0 shows as "-".
                if(entry.Level == 0)
                {
                    World.HighScoreTextLevel[i].text = "-";
                }
                else
                {
                    World.HighScoreTextLevel[i].text = Common.FormatMonospace(entry.Level.ToString());
                }
                World.HighScoreTextScore[i].text = Common.FormatMonospace(entry.Score.ToString());
            }
            catch
            {
                World.HighScoreTextName[i].text = "--";
                World.HighScoreTextLevel[i].text = "--";
                World.HighScoreTextScore[i].text = "--";
            }
        }
    }

    #endregion
}
