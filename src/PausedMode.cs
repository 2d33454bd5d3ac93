/*
 * Pause menu that sits over the mode it interrupted. Init builds the menu, Enter shows the paused
 * panel and cursor, and Exit hides them again. Resume or the cancel input hands control straight
 * back to PriorMode. Options and Help receive this mode as their prior mode, which lets them
 * return here.
 */
using UnityEngine;

public class PausedMode : TransientMode {
    private MenuHandler menu;
    private MenuGroup pauseMenu;

    public PausedMode(WorldScript world, Mode priorMode) : base(world, priorMode) {
    }
    /// <summary>
    /// These flags are fixed to false instead of being forwarded from TransientMode, so the game
    /// stays frozen whatever PriorMode allowed.
    /// </summary>
    public override bool AllowPauseMenu => false;
    public override bool AllowConsole => false;
    public override bool AllowProcessCooldowns => false;
    public override bool AllowProcessSky => false;
    public override bool AllowProcessEntities => false;
    public override bool AllowProcessShipControls => false;
    public override bool AllowSoundLoops => false;

    protected override void Init() {
        base.Init();

        menu = new MenuHandler(World, this, World.PausedMenuContainer.gameObject, 80);
        pauseMenu = new MenuGroup(menu);

        pauseMenu.CreateItem("Resume", "pausedResume", (MenuGroupItem item, MenuGroupItemAction action) => {
            World.ActiveMode = PriorMode;
        });
        pauseMenu.CreateItem("Options", "pausedOptions", (MenuGroupItem item, MenuGroupItemAction action) => {
            World.ActiveMode = new OptionsMode(World, this);
        });
        pauseMenu.CreateItem("Help", "pausedHelp", (MenuGroupItem item, MenuGroupItemAction action) => {
            World.ActiveMode = new HelpMode(World, this);
        });
        // Abandon Game is offered only inside a level and outside droid mode. In every other case,
        // the last item clears the level and opens a new title screen.
        if (PriorMode.IsInLevel && !World.GameState.DroidMode) {
            pauseMenu.CreateItem("Abandon Game", "pausedAbandon", (MenuGroupItem item, MenuGroupItemAction action) => {
                World.ActiveMode = new AbandonGameMode(World, this);
            });
        } else {
            pauseMenu.CreateItem("Return to Title", "pausedTitle", (MenuGroupItem item, MenuGroupItemAction action) => {
                World.ClearLevel();
                World.ActiveMode = new TitleMode(World);
            });
        }
    }
    public override void Enter() {
        base.Enter();

        World.InputVelocityEnabled = false;
        Cursor.visible = true;
        World.PausedPanel.SetActive(true);
        menu.SetActiveMenu(pauseMenu);
    }
    public override void Exit() {
        base.Exit();

        menu.SetActiveMenu(null);
        World.PausedPanel.SetActive(false);
        Cursor.visible = false;
    }
    protected override void Process() {
        menu.Process();

        // The cancel input works as a shortcut for Resume.
        if(World.Inputs.NavCancel.PressedThisFrame) {
            World.ActiveMode = PriorMode;
        }
    }
}
