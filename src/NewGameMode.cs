/*
 * Runs the new-game screen, where the player picks a starting level from 1 to 16 and sees the
 * ranking, last score and best score. Enter takes the level from GameState, hides the cockpit and
 * shows the panel. Process refreshes the display every frame and steps the level on held
 * navigation. On submit it starts the game and switches to DockExitMode; on cancel it returns to
 * TitleMode.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewGameMode : NonAtmosphereMode
{
    public NewGameMode(WorldScript world) : base(world) { }

    public override bool AllowPauseMenu => false;

    public override bool AllowConsole => false;

    int startingLevel;
    float selectCooldown = 0;

    public override void Enter()
    {
        // base.Enter turns the cockpit and its canvas on, so the hiding below has to follow it.
        base.Enter();

        startingLevel = World.GameState.StartingLevel;

        UpdateDisplay();

        // Disable 3D cockpit.
        World.Cockpit.SetActive(false);
        World.CockpitCanvas.gameObject.SetActive(false);

        // Enable UI for new game.
        World.NewGamePanel.gameObject.SetActive(true);

        // Setup player container to draw New Game menu.
        World.PlayerContainer.transform.position = new Vector3(-50, -50, -2);
        World.PlayerContainer.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
    }

    public override void Exit()
    {
        base.Exit();

        World.NewGamePanel.gameObject.SetActive(false);
    }

    protected override void Process()
    {
        base.Process();

        UpdateDisplay();

        // Holding a direction repeats every 0.15 because each step re-arms selectCooldown; the
        // bounds stop the level at 16 and at 1.
        if (World.Cooldown(ref selectCooldown))
        {
            if ((World.Inputs.NavUp.Pressed || World.Inputs.NavRight.Pressed) && startingLevel < 16)
            {
                startingLevel++;
                selectCooldown = 0.150f;
                Common.PlaySound(World.AudioMenuUp);
            }
            else if ((World.Inputs.NavDown.Pressed || World.Inputs.NavLeft.Pressed) && startingLevel > 1)
            {
                startingLevel--;
                selectCooldown = 0.150f;
                Common.PlaySound(World.AudioMenuUp);
            }
        }

        if (World.Inputs.NavSubmit.PressedThisFrame)
        {
            // GameState is started with the chosen level before the mode is replaced.
            World.GameState.StartNewGame(startingLevel);
            World.ActiveMode = new DockExitMode(World);
            World.GameState.GameInProgress = true;
        }
        else if (World.Inputs.NavCancel.PressedThisFrame)
        {
            World.ActiveMode = new TitleMode(World);
        }
    }

    void UpdateDisplay()
    {
        // The level text switches between two colours as World.IsBlink changes; the ranking stays
        // blank until RankingLevel is positive.
        World.NewGameStartingLevelText.color = World.IsBlink(4.0f, 0.5f)
            ? new Color(1, 1, 10) : new Color(0.886f, 0.737f, 0);
        World.NewGameStartingLevelText.text = Common.FormatMonospace("{0}", startingLevel);

        if (World.GameState.RankingLevel > 0)
        {
            World.NewGameRankingLevelText.text = Common.FormatMonospace("{0}", World.GameState.RankingLevel);
        }
        else
        {
            World.NewGameRankingLevelText.text = "";
        }

        World.NewGameLastScoreText.text = Common.FormatMonospace(
            "{0}", World.GameHighScores.LastScore);
        World.NewGameHighScoreText.text = Common.FormatMonospace(
            "{0}", World.GameHighScores.PlayerBestHighScore);
    }
}
