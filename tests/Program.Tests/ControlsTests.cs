using System;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Title › Options › Controls: the per-device options, rebinding and Reset to Defaults, kept
/// across runs.
/// </summary>
public class ControlsTests : Play
{
    const string FireBinding = "fbc46663155b4ca2aafee15ee92d13a7"; // Keyboard Fire (Space)
    const string GamepadFireBinding = "b45ac75b7c674491b2565d8d0a7696ca"; // Gamepad Fire (Button South)

    // From the start to Options › Controls, by the keyboard.
    string OpenControls() =>
        BootToTitle() + Run("downArrow", "downArrow", "downArrow", "downArrow", "enter", "downArrow", "downArrow", "downArrow", "enter");

    // From the title, with the debug console: a new game, then straight to flight.
    string Fly() =>
        Run("click Start New Game", "enter", "backquote", "type energy", "enter", "type mode manual", "enter");

    [Fact]
    public void EachDeviceOffersItsSchemesRowsAndKeepsItsValuesAfterARestart()
    {
        string keyboard = OpenControls() + Run("click Keyboard");
        foreach (var row in new[] { "Invert Y: NO", "Throttle Up: W", "Throttle Down: S", "Fire: Space", "Systems: E", "Airlock: R", "Land/Launch: L", "Boost: B", "Reset to Defaults" })
            Assert.Contains("PrefabMenuItem: " + row, keyboard);
        Assert.DoesNotContain("Controller Enabled", keyboard);
        Assert.DoesNotContain("Flight:", keyboard);
        Assert.Contains("Invert Y: YES", Run("click Invert Y"));

        string gamepad = Run("escape", "click Gamepad");
        foreach (var row in new[] { "Controller Enabled: YES", "Invert Y: NO", "Rumble: YES", "Flight: Left Stick", "Fire: Button South" })
            Assert.Contains("PrefabMenuItem: " + row, gamepad);
        Assert.DoesNotContain("Throttle Axis", gamepad);
        Assert.Contains("Rumble: NO", Run("click Rumble"));

        string joystick = Run("escape", "click Joystick");
        foreach (var row in new[] { "Controller Enabled: NO", "Flight: Stick", "Use Throttle Axis: NO", "Invert Throttle Axis: NO", "Throttle Axis: Throttle", "Throttle Up: Button 6" })
            Assert.Contains("PrefabMenuItem: " + row, joystick);
        Assert.DoesNotContain("Rumble", joystick);
        Assert.Contains("Controller Enabled: YES", Run("click Controller Enabled"));
        Assert.Contains("Use Throttle Axis: YES", Run("click Use Throttle Axis"));
        Assert.Contains("Invert Throttle Axis: YES", Run("click Invert Throttle Axis"));

        Restart();
        Assert.Contains("Invert Y: YES", OpenControls() + Run("click Keyboard"));
        gamepad = Run("escape", "click Gamepad");
        Assert.Contains("Rumble: NO", gamepad);
        Assert.Contains("Invert Y: NO", gamepad);
        joystick = Run("escape", "click Joystick");
        foreach (var row in new[] { "Controller Enabled: YES", "Use Throttle Axis: YES", "Invert Throttle Axis: YES" })
            Assert.Contains(row, joystick);
        Assert.Equal(1, PlayerPrefs.GetInt("Controller_Joystick_UseThrottleAxis", 0));
    }

    [Fact]
    public void TogglesTakeEffectInFlight()
    {
        Common.DebugMode = true;
        OpenControls();
        Run("click Keyboard", "click Invert Y", "escape", "click Joystick", "click Controller Enabled", "click Use Throttle Axis", "escape", "escape", "escape");
        Assert.Contains("Switching to mode 'ManualMode'", Fly());

        // Rumble (on for the gamepad by default): the motor follows the ship's jitter, at most full speed.
        Assert.True(World.ShipJitter > 1);
        Assert.Contains("Gamepad rumble: 1.00 0.00", Run("screen"));

        // Invert Y: up pitches the nose down.
        float noseY = World.PlayerContainer.transform.forward.y;
        Run("hold upArrow 0.5");
        Assert.True(World.PlayerContainer.transform.forward.y < noseY - 0.1f);

        // Use Throttle Axis: the joystick's throttle sets the speed.
        float speed = World.ShipVelocity;
        Run("hold <Joystick>/throttle 1.5 1");
        Assert.True(World.ShipVelocity > speed + 1.5f);

        // Rumble off, and the throttle inverted, from the pause menu.
        Run("escape", "click Options", "click Controls", "click Gamepad", "click Rumble", "escape",
            "click Joystick", "click Invert Throttle Axis", "escape", "escape", "escape", "escape");
        Assert.IsType<ManualMode>(World.ActiveMode);
        speed = World.ShipVelocity;
        Run("hold <Joystick>/throttle 1.5 1");
        Assert.True(World.ShipVelocity < speed - 1.5f);
        // A scrape on the ground jolts the ship; the motor stays still.
        Run("backquote", "type tp 0 -5 0", "enter", "backquote", "wait 0.1");
        Assert.True(World.ShipJitter > 1);
        Assert.Equal(0, Gamepad.current.motorSpeeds.x);
    }

    [Fact]
    public void ADisabledControllerIsIgnoredAndItsRowsAreLocked()
    {
        OpenControls();
        // The gamepad's Submit opens its own menu while it is enabled.
        Assert.Contains("Controller Enabled: YES", Run("downArrow", "<Gamepad>/buttonSouth"));
        Assert.Contains("Controller Enabled: NO", Run("enter"));
        // Its rows are locked (Rumble can't be changed), and its controls do nothing.
        Assert.DoesNotContain("Rumble: NO", Run("click Rumble"));
        Assert.DoesNotContain("Menu activate", Run("<Gamepad>/buttonSouth", "<Gamepad>/buttonEast", "<Gamepad>/dpad"));
        Restart();
        OpenControls();
        Assert.DoesNotContain("Menu activate", Run("downArrow", "<Gamepad>/buttonSouth"));
        // Enabled again from the keyboard, it answers at once.
        Run("enter", "enter");
        Assert.Contains("Switching to mode 'TitleMode'", Run("escape", "<Gamepad>/buttonEast", "<Gamepad>/buttonEast"));
    }

    [Fact]
    public void ARebindTakesTheNewKeyInFlightAndIsRestored()
    {
        Common.DebugMode = true;
        OpenControls();
        Run("click Keyboard", "downArrow", "downArrow", "downArrow");
        Assert.Contains("ControlRebindCancel: Cancelling in 10...", Run("enter"));
        Assert.Contains("PrefabMenuItem: Fire: K", Run("k", "wait 1.5"));

        Restart();
        Assert.Contains("Fire: K", OpenControls() + Run("click Keyboard"));
        Assert.Contains(FireBinding + "=/Keyboard/k", PlayerPrefs.GetString("ControlBindingOverrides_Keyboard"));
        Run("escape", "escape", "escape");
        Fly();
        Run("space");
        Assert.Equal(0, World.ShipWeaponCooldown);
        Run("k");
        Assert.True(World.ShipWeaponCooldown > 0);
    }

    [Fact]
    public void ARebindIsCancelledByEscapeOrTheCountdownAndTwoControlsOfferAChoice()
    {
        OpenControls();
        Run("click Keyboard", "downArrow", "downArrow", "downArrow", "enter");
        string output = Run("escape", "wait 1.5");
        Assert.Contains("Switching to mode 'OptionsMode'", output);
        Assert.DoesNotContain("Rebound", output);
        Run("enter", "wait 9");
        Assert.IsType<ControlRebindMode>(World.ActiveMode);
        output = Run("wait 1.5", "k", "wait 1.5");
        Assert.Contains("Switching to mode 'OptionsMode'", output);
        Assert.DoesNotContain("Rebound", output);
        Assert.Contains("Fire: Space", Run("screen"));
        Assert.Equal("", PlayerPrefs.GetString("ControlBindingOverrides_Keyboard", ""));

        // The choice: the candidates are listed; the one chosen is bound.
        Run("enter");
        output = Run("k+j", "wait 1.5");
        Assert.Contains("PrefabMenuItem: K", output);
        Assert.Contains("PrefabMenuItem: J", output);
        Assert.Contains("Fire: J", Run("click J"));
        Assert.IsType<OptionsMode>(World.ActiveMode);
        Assert.Contains("/Keyboard/j", PlayerPrefs.GetString("ControlBindingOverrides_Keyboard"));
        // Only the keyboard's binding of the action: not its gamepad's.
        Assert.DoesNotContain(GamepadFireBinding, PlayerPrefs.GetString("ControlBindingOverrides_Keyboard"));
    }

    [Fact]
    public void ResetToDefaultsRemovesTheDevicesOverridesAndIsKept()
    {
        PlayerPrefs.SetString("ControlBindingOverrides_Keyboard", FireBinding + "=/Keyboard/k");
        PlayerPrefs.SetString("ControlBindingOverrides_Gamepad", GamepadFireBinding + "=/Gamepad/buttonWest");
        Restart();
        Assert.Contains("Fire: K", OpenControls() + Run("click Keyboard"));
        Assert.Contains("Fire: Space", Run("click Reset to Defaults"));
        Assert.Equal("", PlayerPrefs.GetString("ControlBindingOverrides_Keyboard"));

        Restart();
        Assert.Contains("Fire: Space", OpenControls() + Run("click Keyboard"));
        // Only the keyboard's were reset.
        Assert.Contains("Fire: Button West", Run("escape", "click Gamepad"));
    }
}
