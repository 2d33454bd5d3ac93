/*
 * Shows a No/Yes confirmation over the game while pausing, the console, cooldowns, sky, entities,
 * ship controls and sound loops are all switched off. No, or the cancel input, returns to the mode
 * that was active before; Yes clears the level and switches to a game-over mode. Enter shows the
 * cursor and panel and builds the menu's text objects; Exit destroys them and hides both again.
 */
using UnityEngine;

public class AbandonGameMode : TransientMode
{
    public AbandonGameMode(WorldScript world, Mode priorMode) : base(world, priorMode)
    {
    }

    public override bool AllowPauseMenu => false;
    public override bool AllowConsole => false;
    public override bool AllowProcessCooldowns => false;
    public override bool AllowProcessSky => false;
    public override bool AllowProcessEntities => false;
    public override bool AllowProcessShipControls => false;
    public override bool AllowSoundLoops => false;

    MenuHandler menu;
    MenuGroup abandonMenu;

    protected override void Init()
    {
        base.Init();

        menu = new MenuHandler(World, this, World.AbandonGameMenuContainer.gameObject, -80f);
        abandonMenu = new MenuGroup(menu);

        abandonMenu.CreateItem("No", "abandonNo", (item, action) =>
        {
            World.ActiveMode = PriorMode;
        });
        abandonMenu.CreateItem("Yes", "abandonYes", (item, action) =>
        {
            World.ClearLevel();
            World.ActiveMode = new GameOverMode(World);
        });
    }

    public override void Enter()
    {
        base.Enter();

        World.InputVelocityEnabled = false;

        Cursor.visible = true;
        World.AbandonGamePanel.SetActive(true);

        menu.SetActiveMenu(abandonMenu);
    }

    public override void Exit()
    {
        base.Exit();

        menu.SetActiveMenu(null);
        World.AbandonGamePanel.SetActive(false);

        Cursor.visible = false;
    }

    protected override void Process()
    {
        base.Process();

        menu.Process();

        // On cancel, the menu's own handling has already cleared the page this frame, since
        // abandonMenu has no parent; this then returns to the prior mode.
        if (World.Inputs.NavCancel.PressedThisFrame)
        {
            World.ActiveMode = PriorMode;
        }
    }
}
