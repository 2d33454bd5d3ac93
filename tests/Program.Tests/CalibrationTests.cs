using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// VR calibration, at start and from the options, and TitleScript's scene load.
/// </summary>
public class CalibrationTests : Play
{
    [Fact]
    public void EnterStoresTheHeadOffsetAtStartAndFromTheOptions()
    {
        // The headset's tracked position (the stand-in does not track one).
        World.PlayerCamera.transform.localPosition = new Vector3(0.1f, 0.2f, 0.3f);
        Assert.True(World.VRCalibrationPanel.activeSelf);
        Assert.Contains("Switching to mode 'LoadingMode'", Run("enter"));
        Assert.Equal(new Vector3(0.1f, 0.2f, 0.3f), World.VRCameraOffset);
        Assert.Equal(new Vector3(-0.1f, -0.2f, -0.3f), World.PlayerCameraContainer.transform.localPosition);
        Assert.False(World.VRCalibrationPanel.activeSelf);
        RunUntil("Switching to mode 'TitleMode'", 30);

        // Title › Options › VR Settings › Calibrate VR.
        string options = Run("upArrow", "upArrow", "enter", "upArrow", "upArrow", "enter", "enter");
        Assert.Contains("Menu activate 'optionsVR'", options);
        Assert.Contains("Menu activate 'optionsVRCalibrate'\nSwitching to mode 'VRCalibrationMode'", options);
        Assert.True(World.VRCalibrationPanel.activeSelf);
        World.PlayerCamera.transform.localPosition = new Vector3(0, 0.5f, 0);
        // Back in the options, on the VR Settings menu.
        string back = Run("enter", "wait 0.5");
        Assert.Equal(new Vector3(0, 0.5f, 0), World.VRCameraOffset);
        Assert.False(World.VRCalibrationPanel.activeSelf);
        Assert.Contains("Switching to mode 'OptionsMode'\nPrefabMenuItem: Calibrate VR\nPrefabMenuItem: Back to Options", back);
        Assert.DoesNotContain("TitleMode", back);
    }

    [Fact]
    public void PlayClickLoadsTheGameSceneAfresh()
    {
        BootToTitle();
        var world = World;
        // As the UI event wired to it would.
        Engine.SceneObjects.Select(o => o.GetComponent<TitleScript>()).Single(t => t != null).PlayClick();
        Assert.Contains("Switching to mode 'VRCalibrationMode'", Run("wait 0.1"));
        Assert.True(world.gameObject == null);
        Assert.NotSame(world, World);
        Assert.Contains("Switching to mode 'TitleMode'", BootToTitle());
    }
}
