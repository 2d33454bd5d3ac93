/*
 * Shows the game over screen. Enter ends the game and saves, plays game-over music, records the
 * last and best scores, hides the cockpit, moves the player out of view and shows the panel.
 * Process waits for submit, cancel or an 18-second timeout set in Init. It then restarts the theme
 * music and goes to HighScoresMode with the ranking level if the score qualifies, or to
 * NewGameMode otherwise. Exit hides the panel.
 */
using UnityEngine;

public class GameOverMode : NonAtmosphereMode
{
    #region Constructors

    public GameOverMode(WorldScript world) : base(world)
    {
    }

    #endregion

    #region Mode Properties

    public override bool AllowPauseMenu { get { return false; } }
    public override bool AllowConsole { get { return false; } }

    #endregion Mode Properties

    #region Fields

    /// <summary>
    /// Seconds left before the screen closes by itself; World.Cooldown counts it down in Process.
    /// </summary>
    float autocloseTimeout;
    
    #endregion Fields

    #region Methods

    protected override void Init()
    {
        base.Init();

        autocloseTimeout = 18f;
    }

    public override void Enter()
    {
        base.Enter();

        // Shut down ship systems and end the game.
        World.ShipSystemsOn = false;
        World.GameState.GameInProgress = false;
        // Saving after clearing GameInProgress stores that the game has ended.
        World.GameState.Save();

        World.StopAllMusic();
        Common.PlayMusic(World.AudioMusicGameover);

        // Update high scores.
        World.GameHighScores.LastScore = World.GameState.Score;
        // The best score only ever rises: it is the larger of the stored best and this game's
        // score.
        World.GameHighScores.PlayerBestHighScore = Mathf.Max(World.GameState.Score, World.GameHighScores.PlayerBestHighScore);

        // Clear ship movement.
        World.ClearShipMovement();

        // Update display.
        UpdateDisplay();

        // Hide player ship.
        World.Cockpit.SetActive(false);
        World.CockpitCanvas.gameObject.SetActive(false);

        // Show menu.
        World.GameOverPanel.gameObject.SetActive(true);

        // Put player away.
        this.World.PlayerContainer.transform.position = new Vector3(-50, -50, -2);
        this.World.PlayerContainer.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
    }

    public override void Exit()
    {
        base.Exit();

        // Hide UI.
        World.GameOverPanel.gameObject.SetActive(false);
    }

    void UpdateDisplay()
    {
        World.GameOverStartingLevelText.text = Common.FormatMonospace("{0}", this.World.GameState.StartingLevel);
        // A ranking level of zero or below shows as blank text.
        if (World.GameState.RankingLevel > 0)
            World.GameOverRankingLevelText.text = Common.FormatMonospace("{0}", this.World.GameState.RankingLevel);
        else
            World.GameOverRankingLevelText.text = "";
        World.GameOverLastScoreText.text = Common.FormatMonospace("{0}", this.World.GameHighScores.LastScore);
        World.GameOverHighScoreText.text = Common.FormatMonospace("{0}", this.World.GameHighScores.PlayerBestHighScore);
    }

    protected override void Process()
    {
        base.Process();

        // Take game over screen input.
        if (World.Inputs.NavSubmit.PressedThisFrame || World.Inputs.NavCancel.PressedThisFrame || World.Cooldown(ref autocloseTimeout))
        {
            World.StopAllMusic();
            Common.PlayMusic(World.AudioMusicTheme);

            if (World.GameHighScores.IsHighScore(World.GameState.Score))
            {
                int playerScore = World.GameState.Score;
                // Score and ranking level are read before GameState.Clear and passed on to the
                // high score entry.
                int highScoreLevel = World.GameState.RankingLevel;
                World.GameState.Clear();
                World.ActiveMode = new HighScoresMode(World, highScoreLevel, playerScore);
            }
            else
            {
                // New game.
                World.GameState.Clear();
                World.ActiveMode = new NewGameMode(World);
            }
        }
    }

    #endregion Methods
}
