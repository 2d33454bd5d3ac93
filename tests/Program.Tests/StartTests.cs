/*
 * Boots a fresh player and checks, from the printed log, that modes switch from calibration
 * through loading and intro to the title, and that the title shows the version and all seven menu
 * items.
 */
using Xunit;

public class StartTests : Play
{
    [Fact]
    public void BootsThroughCalibrationLoadingAndIntroToTheTitleMenu()
    {
        // Before any boot step runs, the calibration panel is already up and waiting for Submit.
        Assert.Contains("VRCalibrationPanelLine0: VR calibration: press Submit", Run("screen"));
        string output = BootToTitle() + Run("screen");
        int calibration = output.IndexOf("Switching to mode 'VRCalibrationMode'");
        int loading = output.IndexOf("Switching to mode 'LoadingMode'");
        int intro = output.IndexOf("Switching to mode 'IntroMovieMode'");
        Assert.True(calibration < loading && loading < intro && intro < output.IndexOf("Switching to mode 'TitleMode'"));
        Assert.Contains("TitleVersionText: Version 1.1", output);
        foreach (var item in new[] { "Start New Game", "Continue Game", "Deploy Droid", "High Scores", "Credits", "Options", "Exit Game" })
            Assert.Contains("PrefabMenuItem: " + item, output);
        // Nothing in the boot path or on the title screen asks for gamepad rumble.
        Assert.DoesNotContain("Gamepad rumble", output);
        Assert.StartsWith("\n** ", World.ConsoleOutput.text);
    }
}
