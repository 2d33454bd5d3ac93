/*
 * Title screen mode. Init resets settings, clears the level and ship movement, and builds the main
 * menu. Enter shows the logo and title panel, hides the cockpit, places the player at a fixed spot
 * and starts the theme. Process keeps velocity input off, holds the sun angle and runs the menu.
 * Each menu item swaps the active mode or quits the application.
 */
using System;
using UnityEngine;

public class TitleMode : NonAtmosphereMode {
    private MenuHandler menu;
    private MenuGroup mainMenu;

    public TitleMode(WorldScript world) : base(world) {
    }
    public override bool AllowPauseMenu => false;
    public override bool AllowConsole => false;

    protected override void Init() {
        base.Init();

        WorldSettings.Defaults();

        World.ClearLevel();
        World.ClearShipMovement();

        menu = new MenuHandler(World, this, World.TitleMenuContainer.gameObject, 40);
        mainMenu = new MenuGroup(menu);
        mainMenu.AllowExit = false;

        mainMenu.CreateItem("Start New Game", "mainStartNewGame", (MenuGroupItem item, MenuGroupItemAction action) => {
            World.ActiveMode = new NewGameMode(World);
        });
        MenuGroupItem continueItem = mainMenu.CreateItem("Continue Game", "mainContinueGame", (MenuGroupItem item, MenuGroupItemAction action) => {
            World.ActiveMode = new DockedMode(World);
        });
        // Continue and Deploy Droid are never enabled together: the saved GameInProgress flag
        // enables one and disables the other.
        continueItem.Enabled = World.GameState.GameInProgress;

        MenuGroupItem deployItem = mainMenu.CreateItem("Deploy Droid", "mainDeployDroid", (MenuGroupItem item, MenuGroupItemAction action) => {
            World.GameState.Clear();
            World.GameState.DroidMode = true;
            // The integer Random.Range excludes its upper bound, so names take a
            // letter-digit-letter-digit form such as K3Q7.
            World.GameState.DroidName = string.Format("{0}{1}{2}{3}",
                (char)('A' + UnityEngine.Random.Range(0, 26)),
                UnityEngine.Random.Range(0, 10),
                (char)('A' + UnityEngine.Random.Range(0, 26)),
                UnityEngine.Random.Range(0, 10));
            // For the same reason, the starting level falls between 8 and 19.
            World.GameState.CurrentLevel = UnityEngine.Random.Range(8, 20);
            World.ActiveMode = new DockExitMode(World);
        });
        deployItem.Enabled = !World.GameState.GameInProgress;

        mainMenu.CreateItem("High Scores", "mainHighScores", (MenuGroupItem item, MenuGroupItemAction action) => {
            World.ActiveMode = new HighScoresMode(World, this);
        });
        mainMenu.CreateItem("Credits", "mainCredits", (MenuGroupItem item, MenuGroupItemAction action) => {
            World.ActiveMode = new CreditsMode(World, this);
        });
        mainMenu.CreateItem("Options", "mainOptions", (MenuGroupItem item, MenuGroupItemAction action) => {
            World.ActiveMode = new OptionsMode(World, this);
        });
        mainMenu.CreateItem("Exit Game", "mainExit", (MenuGroupItem item, MenuGroupItemAction action) => {
            Application.Quit();
        });

        // With a game in progress, the cursor starts on Continue. The ID lookup always succeeds
        // because that item was created just above.
        if(World.GameState.GameInProgress) {
            mainMenu.SelectedIndex = mainMenu.Items.FindIndex(m => m.ID == "mainContinueGame");
        }
    }

    public override void Enter() {
        base.Enter();

        Cursor.visible = true;
        World.TitleLogo.SetActive(true);
        World.Cockpit.SetActive(false);
        World.CockpitCanvas.gameObject.SetActive(false);
        World.TitlePanel.gameObject.SetActive(true);
        World.OptionsPanel.gameObject.SetActive(false);
        World.PlayerContainer.transform.position = new Vector3(-50, -50, -2);
        World.PlayerContainer.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        World.SunLight.GetComponent<Light>().enabled = true;

        menu.SetActiveMenu(mainMenu);

        // Skips the restart when the theme is already playing, for example when the title is
        // entered again.
        if(!World.AudioMusicTheme.isPlaying) {
            World.StopAllMusic();
            Common.PlayMusic(World.AudioMusicTheme);
        }
    }
    public override void Exit() {
        base.Exit();

        Cursor.visible = false;
        menu.SetActiveMenu(null);
    }
    protected override void Process() {
        base.Process();

        World.InputVelocityEnabled = false;

        World.SunLight.transform.localRotation = Quaternion.Euler(new Vector3(45, 0, 0));

        menu.Process();
    }
}
