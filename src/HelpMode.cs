/*
 * Help overlay that remembers the mode it interrupted. Enter shows the help panel and the cursor,
 * Exit hides both, and cancel returns to PriorMode. While it is active, cooldowns, sky, entities,
 * ship controls and sound loops are switched off.
 */
using UnityEngine;

public class HelpMode : TransientMode
{
    #region Constructors

    public HelpMode(WorldScript world, Mode priorMode) : base(world, priorMode)
    {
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

    #region Methods

    public override void Enter()
    {
        base.Enter();
        Cursor.visible = true;
        World.HelpPanel.SetActive(true);
    }

    public override void Exit()
    {
        base.Exit();
        World.HelpPanel.SetActive(false);
        Cursor.visible = false;
    }

    /// <summary>
    /// base.Process is not called, so cancel is the only input handled here.
    /// </summary>
    protected override void Process()
    {
        if (World.Inputs.NavCancel.PressedThisFrame)
        {
            World.ActiveMode = PriorMode;
        }
    }

    #endregion
}
