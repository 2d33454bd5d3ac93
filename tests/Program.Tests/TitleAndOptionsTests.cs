/*
 * Drives the booted player through the title menu and its branches with scripted key presses,
 * clicks and waits, and checks both the printed log and the live scene objects. The helpers read
 * the menu lines under a container, strip rich-text tags, and tell selected or disabled lines
 * apart by text colour. Several tests restart and boot again to show that options are read back
 * from storage and applied to scene objects before any menu opens. Tests that need a saved game
 * write `GameState` into `PlayerPrefs` before that restart.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The title menu and what it leads to: options kept across runs, the high score table, the
/// credits and Exit Game.
/// </summary>
public class TitleAndOptionsTests : Play
{
    // The menu lines under a container (the live clones of the menu item prefab), in order.
    static List<TextMeshProUGUI> Items(GameObject container) =>
        container.transform.Cast<Transform>().Where(t => t.gameObject != null)
            .Select(t => t.GetComponent<TextMeshProUGUI>()).ToList();

    /// <summary>
    /// Anything between angle brackets is removed, so colour and other rich-text tags don't take
    /// part in comparisons.
    /// </summary>
    static string Text(TMP_Text text) => Regex.Replace(text.text, "<[^>]*>", "");

    /// <summary>
    /// The whole ordered list is compared at once, so a change to any one value on the menu shows
    /// up.
    /// </summary>
    static List<string> Lines(GameObject container) => Items(container).Select(Text).ToList();

    // MenuHandler shows the selected line orange, the others grey, a disabled one darker grey.
    static string Selected(GameObject container) => Text(Items(container).Single(i => i.color.r == 1));

    /// <summary>
    /// The darker grey of a disabled line is the only colour with red below 0.4; Single throws if
    /// the line is missing or appears twice.
    /// </summary>
    static bool Disabled(GameObject container, string line) => Items(container).Single(i => Text(i) == line).color.r < 0.4f;

    [Fact]
    public void TitleMenuMovesSkipsTheDisabledItemAndActivatesByKeyOrMouse()
    {
        BootToTitle();
        var menu = World.TitleMenuContainer;
        // With no saved game, Continue Game is disabled and Deploy Droid is enabled; the pause
        // test below sees the reverse.
        Assert.True(Disabled(menu, "Continue Game"));
        Assert.False(Disabled(menu, "Deploy Droid"));
        Assert.Equal("Start New Game", Selected(menu));
        // Down from Start New Game skips the disabled Continue Game and lands on Deploy Droid.
        Run("downArrow");
        Assert.Equal("Deploy Droid", Selected(menu));
        Run("upArrow");
        Assert.Equal("Start New Game", Selected(menu));
        // Up from the first item wraps to the last.
        Run("upArrow");
        Assert.Equal("Exit Game", Selected(menu));

        // Escape on the title menu does nothing: no mode switch within half a second.
        Assert.DoesNotContain("Switching", Run("escape", "wait 0.5"));
        Assert.IsType<TitleMode>(World.ActiveMode);

        // From Exit Game: down wraps to Start New Game, down skips Continue to Deploy Droid, down
        // reaches High Scores.
        string output = Run("downArrow", "downArrow", "downArrow", "enter");
        Assert.Contains("Menu activate 'mainHighScores'", output);
        Assert.Contains("Switching to mode 'HighScoresMode'", output);
        Run("escape");
        output = Run("click Credits");
        Assert.Contains("Menu activate 'mainCredits' with mouse", output);
        Assert.IsType<CreditsMode>(World.ActiveMode);
    }

    [Fact]
    public void GraphicsAndAudioOptionsShowTakeEffectAndAreKeptAfterARestart()
    {
        BootToTitle();
        // Enter toggles Dust, the first Graphics line, to OFF; two rights move HUD Style from
        // Cockpit to Flat, since one left from the default gives Off in the last test.
        string output = Run("click Options", "click Graphics", "enter", "downArrow", "downArrow", "rightArrow", "rightArrow");
        Assert.Contains("PrefabMenuItem: Dust: OFF", output);
        Assert.Contains("PrefabMenuItem: HUD Style: Flat", output);
        // One left step lowers Music Volume by 5%, to 95%.
        output = Run("escape", "click Audio", "downArrow", "leftArrow");
        Assert.Contains("PrefabMenuItem: Music Volume: 95%", output);
        Run("escape", "escape");

        Restart();
        BootToTitle();
        Assert.All(World.DustAll, dust => Assert.False(dust.activeSelf));
        Assert.True(World.HudFlatPanel.activeSelf);
        Assert.False(World.CockpitMesh.activeSelf);
        Assert.Equal(0.95f, World.AudioMusicTheme.volume, 3);
        output = Run("click Options", "click Graphics", "escape", "click Audio");
        Assert.Contains("PrefabMenuItem: Dust: OFF", output);
        Assert.Contains("PrefabMenuItem: HUD Style: Flat", output);
        Assert.Contains("PrefabMenuItem: Music Volume: 95%", output);
    }

    [Fact]
    public void VideoOptionsApplyOnlyOnApplyAndAreKeptAfterARestart()
    {
        BootToTitle();
        var menu = World.OptionsMenuContainer;
        Run("click Options", "click Video");
        // Snapshot of the real screen and quality, to prove later that escape or discard left them
        // untouched.
        var old = (Screen.fullScreenMode, Screen.currentResolution, QualitySettings.GetQualityLevel());
        var oldLines = Lines(menu);
        var change = new[] { "click Screen Mode", "downArrow", "rightArrow", "downArrow", "rightArrow", "downArrow", "rightArrow" };

        // Escape and Discard Changes leave the screen as it was and show the old values again.
        Run(change);
        // The menu shows pending values at once, before anything is applied.
        Assert.NotEqual(oldLines, Lines(menu));
        Run("escape", "click Video");
        Assert.Equal(oldLines, Lines(menu));
        Run(change);
        Run("click Discard Changes", "click Video");
        Assert.Equal(oldLines, Lines(menu));
        Assert.Equal(old, (Screen.fullScreenMode, Screen.currentResolution, QualitySettings.GetQualityLevel()));

        Run(change);
        var newLines = Lines(menu);
        Run("click Apply Changes");
        Assert.NotEqual(old.fullScreenMode, Screen.fullScreenMode);
        // After Apply, the lines picked on the menu match what the screen and quality settings now
        // report.
        Assert.Contains($"Resolution: {Screen.width}x{Screen.height}", newLines);
        Assert.Contains($"Refresh Rate: {Screen.currentResolution.refreshRate} Hz", newLines);
        Assert.Contains("Quality: " + QualitySettings.names[QualitySettings.GetQualityLevel()], newLines);

        Restart();
        BootToTitle();
        Run("click Options", "click Video");
        // The applied video values come back unchanged after a restart.
        Assert.Equal(newLines, Lines(World.OptionsMenuContainer));
    }

    [Fact]
    public void PauseMenuOpensTheSameOptions()
    {
        // A saved game in progress: Continue is offered and selected, Deploy Droid is not.
        PlayerPrefs.SetString("GameState", "gip=1||cl=4||sl=4||minl=4||maxl=4||");
        // The restart makes the boot read the stored game state.
        Restart();
        BootToTitle();
        Assert.Equal("Continue Game", Selected(World.TitleMenuContainer));
        Assert.True(Disabled(World.TitleMenuContainer, "Deploy Droid"));

        // Enter continues the saved game, and escape during play opens the pause menu.
        Run("enter", "wait 0.5", "escape");
        Assert.IsType<PausedMode>(World.ActiveMode);
        string output = Run("click Options", "click Graphics", "enter");
        Assert.Contains("Switching to mode 'OptionsMode'", output);
        Assert.Contains("PrefabMenuItem: Dust: OFF", output);
        // An option changed from the pause menu takes effect at once on the scene.
        Assert.All(World.DustAll, dust => Assert.False(dust.activeSelf));
        // The first escape leaves Graphics and the second leaves Options, back to the pause menu
        // rather than the title.
        Assert.Contains("Switching to mode 'PausedMode'", Run("escape", "escape"));
    }

    [Fact]
    public void HighScoresShowEightDefaultRowsAndReturnOnEnterOrEscape()
    {
        BootToTitle();
        string output = Run("click High Scores");
        for (int i = 0; i < 8; i++)
        {
            // Each row printed in the log matches the text shown in the scene.
            Assert.Contains($"HighScoreTextName[{i}]: {Text(World.HighScoreTextName[i])}", output);
            Assert.Contains($"HighScoreTextLevel[{i}]: {Text(World.HighScoreTextLevel[i])}", output);
            Assert.Contains($"HighScoreTextScore[{i}]: {Text(World.HighScoreTextScore[i])}", output);
        }
        Assert.Contains("HighScoreTextName[0]: FOX", output);
        // The default scores parse as whole numbers and run from highest to lowest.
        var scores = World.HighScoreTextScore.Select(s => int.Parse(Text(s))).ToList();
        Assert.Equal(scores.OrderByDescending(s => s), scores);

        Assert.Contains("Switching to mode 'TitleMode'", Run("enter"));
        Run("click High Scores");
        Assert.Contains("Switching to mode 'TitleMode'", Run("escape"));
    }

    [Fact]
    public void CreditsScrollAndReturnByThemselvesOrOnEnterOrEscape()
    {
        BootToTitle();
        Run("click Credits");
        Assert.True(World.CreditsPanel.activeSelf);
        float start = World.CreditsContainer.transform.localPosition.y;
        Run("wait 2");
        // Two seconds of scrolling move the container up by 60 to 80 units.
        Assert.InRange(World.CreditsContainer.transform.localPosition.y - start, 60, 80);
        // With no input, the credits end by themselves within 30 seconds and return to the title.
        RunUntil("Switching to mode 'TitleMode'", 30);
        Assert.False(World.CreditsPanel.activeSelf);
        Assert.True(World.TitlePanel.activeSelf);

        Run("click Credits");
        Assert.Contains("Switching to mode 'TitleMode'", Run("enter"));
        Run("click Credits");
        Assert.Contains("Switching to mode 'TitleMode'", Run("escape"));
    }

    [Fact]
    public void ExitGameEndsThePlayerAndKeepsTheSettings()
    {
        BootToTitle();
        Run("click Options", "click Audio", "leftArrow", "escape", "escape");
        Assert.Contains("Menu activate 'mainExit' with mouse", Run("click Exit Game"));
        // Exit Game leaves the player in a quitting state rather than switching mode.
        Assert.True(Engine.Quitting);

        // A second run reads the folder afresh; the host does not save on the way out here.
        Application.persistentDataPath = DataPath;
        // The new run shows 65%, so the single left step was written before the quit.
        Start();
        BootToTitle();
        Assert.Contains("PrefabMenuItem: Master Volume: 65%", Run("click Options", "click Audio"));
    }

    [Fact]
    public void VolumesStopAtTheEndsAndTheMouseStepsBothWays()
    {
        BootToTitle();
        Run("click Options", "click Audio");
        var menu = World.OptionsMenuContainer;
        // Holding the key repeats steps, and the volume stops at 100% instead of wrapping.
        Assert.Contains("PrefabMenuItem: Master Volume: 100%", Run("hold rightArrow 2"));
        Assert.Equal(1f, WorldSettings.Audio.MasterVolume);
        Assert.Contains("PrefabMenuItem: Master Volume: 0%", Run("hold leftArrow 5"));
        Assert.Equal(0f, WorldSettings.Audio.MasterVolume);
        // The listener volume follows the master volume.
        Assert.Equal(0f, AudioListener.volume);

        // The heading between the shared and the single volumes is never selected.
        Run("downArrow", "downArrow", "downArrow");
        Assert.Equal("Ambience: 100%", Selected(menu));
        // A click on the left side steps the volume down by 5%; a plain click steps it back up and
        // also selects the line.
        Assert.Contains("PrefabMenuItem: Explosions: 95%", Run("click left Explosions"));
        Assert.Contains("PrefabMenuItem: Explosions: 100%", Run("click Explosions"));
        Assert.Equal("Explosions: 100%", Selected(menu));

        // A click on a disabled line neither selects nor activates it.
        Assert.DoesNotContain("with mouse", Run("click Individual Sound Volumes"));
        Assert.Equal("Explosions: 100%", Selected(menu));
    }

    [Fact]
    public void HudStylesWrapBothWaysAndEachShowsItsPanels()
    {
        BootToTitle();
        Run("click Options", "click Graphics", "downArrow", "downArrow");
        // One left from the default Cockpit gives Off, which hides the common panel and the
        // cockpit mesh.
        Assert.Contains("PrefabMenuItem: HUD Style: Off", Run("leftArrow"));
        Assert.False(World.HudCommonPanel.activeSelf);
        Assert.False(World.CockpitMesh.activeSelf);

        // name, cockpit mesh, frame, frameless, flat, wide
        var styles = new (string, bool, bool, bool, bool, bool)[]
        {
            ("Cockpit", true, true, false, false, false),
            ("Cockpit (Frameless)", true, false, true, false, false),
            ("Flat", false, false, false, true, false),
            ("Wide", false, false, false, false, true),
            ("Minimal", false, false, false, false, false),
        };
        // Each right moves to the next style in the table's order.
        foreach (var style in styles)
        {
            Assert.Contains("PrefabMenuItem: HUD Style: " + style.Item1, Run("rightArrow"));
            Assert.Equal(style, (style.Item1, World.CockpitMesh.activeSelf, World.CockpitMeshFrame.activeSelf,
                World.CockpitMeshFrameless.activeSelf, World.HudFlatPanel.activeSelf, World.HudWidePanel.activeSelf));
            // Every style other than Off shows the common panel.
            Assert.True(World.HudCommonPanel.activeSelf);
        }
        // Right from Minimal, the last style, wraps back to Off.
        Assert.Contains("PrefabMenuItem: HUD Style: Off", Run("rightArrow"));
    }
}
