/*
 * Merges the input of every joined device into one set of shared controls for the game to read. On
 * start it joins a player for each device whose layout is neither forbidden nor already held, and
 * the join and leave callbacks add or drop that player's InputInstanceScript. Each frame Update
 * sums the axes of all instances, clamped to -1..1, treats a button as pressed if any device
 * presses it, and drives the current gamepad's rumble.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputManagerScript : MonoBehaviour
{
    public PlayerInputManager PlayerInputManager => GetComponent<PlayerInputManager>();

    public InputActionAsset Actions;
    public Transform PlayerInputInstancePrefab;

    /// <summary>
    /// Tracks a button's held state and whether it went down this frame; the edge is correct only
    /// if Pressed is set exactly once per frame, as Update does.
    /// </summary>
    public class InputControl
    {
        bool pressed;

        bool pressedThisFrame;

        public bool Pressed
        {
            get => pressed;
            set
            {
                // True only on a false-to-true change: setting false, true, true gives
                // PressedThisFrame false, true, false.
                pressedThisFrame = !pressed && value;
                pressed = value;
            }
        }
        public bool PressedThisFrame => pressedThisFrame;
    }

    public InputControl ThrottleUp = new InputControl();
    public InputControl ThrottleDown = new InputControl();
    public InputControl Fire = new InputControl();
    public InputControl Systems = new InputControl();
    public InputControl Land = new InputControl();
    public InputControl Airlock = new InputControl();
    public InputControl ReturnToMothership = new InputControl();
    public InputControl Menu = new InputControl();
    public InputControl NavUp = new InputControl();
    public InputControl NavDown = new InputControl();
    public InputControl NavLeft = new InputControl();
    public InputControl NavRight = new InputControl();
    public InputControl NavSubmit = new InputControl();
    public InputControl NavCancel = new InputControl();
    public InputControl DebugTimeAccel = new InputControl();
    public InputControl DebugGameTurbo = new InputControl();
    public InputControl DebugGameSlow = new InputControl();
    public InputControl DebugConsole = new InputControl();
    public InputControl DebugScreenshot = new InputControl();

    public Vector2 FlightControl; 

    public bool UseThrottleAxis;
    public bool EnableRumble;

    public float ThrottleAxis;
    public float Rumble;

    public List<InputInstanceScript> InputInstances = new List<InputInstanceScript>();

    public void SaveSettings()
    {
        foreach (var iis in InputInstances)
        {
            iis.SaveSettings();
        }
    }

    void Start()
    {
        // Replaces the prefab reference with a runtime copy, so players joined afterwards are
        // created from that copy.
        PlayerInputManager.playerPrefab = Instantiate(PlayerInputManager.playerPrefab);

        foreach (var device in InputSystem.devices)
        {
            // Skips a device whose layout matches the first paired device of an instance already
            // in the list.
            if (InputInstances.Find(iis => iis.Input.devices[0].layout == device.layout) == null)
            {
                if (!Common.ForbiddenInputDevices.Contains(device.layout))
                {
                    PlayerInputManager.JoinPlayer(controlScheme: null, pairWithDevice: device);
                }
            }
        }
    }

    void Update()
    {
        // Summed across devices before the clamp, so inputs from two devices add together before
        // the -1..1 limit applies.
        FlightControl = InputInstances.SumVector2(i => i.FlightControl).Clamp(-1f, 1f);
        // Only instances with EnableController set can turn on throttle-axis mode or rumble.
        UseThrottleAxis = InputInstances.Any(i => i.EnableController && i.UseThrottleAxis);
        EnableRumble = InputInstances.Any(i => i.EnableController && i.EnableRumble);

        // Only the current gamepad is driven: Rumble sets the first motor and the second stays at
        // zero; with rumble off, both motors are zeroed every frame.
        if (Gamepad.current != null)
        {
            if (EnableRumble)
            {
                Gamepad.current.SetMotorSpeeds(Rumble, 0f);
            }
            else
            {
                Gamepad.current.SetMotorSpeeds(0f, 0f);
            }
        }

        ThrottleAxis = InputInstances.SumFloat(i => i.ThrottleAxis).Clamp(-1f, 1f);
        // Setting Pressed here once per frame is what makes each control's PressedThisFrame true
        // for one frame only.
        ThrottleUp.Pressed = InputInstances.Any(i => i.ThrottleUp.Pressed);
        ThrottleDown.Pressed = InputInstances.Any(i => i.ThrottleDown.Pressed);
        Fire.Pressed = InputInstances.Any(i => i.Fire.Pressed);
        Systems.Pressed = InputInstances.Any(i => i.Systems.Pressed);
        Land.Pressed = InputInstances.Any(i => i.Land.Pressed);
        Airlock.Pressed = InputInstances.Any(i => i.Airlock.Pressed);
        ReturnToMothership.Pressed = InputInstances.Any(i => i.ReturnToMothership.Pressed);
        Menu.Pressed = InputInstances.Any(i => i.Menu.Pressed);
        NavUp.Pressed = InputInstances.Any(i => i.NavUp.Pressed);
        NavDown.Pressed = InputInstances.Any(i => i.NavDown.Pressed);
        NavLeft.Pressed = InputInstances.Any(i => i.NavLeft.Pressed);
        NavRight.Pressed = InputInstances.Any(i => i.NavRight.Pressed);
        NavSubmit.Pressed = InputInstances.Any(i => i.NavSubmit.Pressed);
        NavCancel.Pressed = InputInstances.Any(i => i.NavCancel.Pressed);
        DebugTimeAccel.Pressed = InputInstances.Any(i => i.DebugTimeAccel.Pressed);
        DebugGameTurbo.Pressed = InputInstances.Any(i => i.DebugGameTurbo.Pressed);
        DebugGameSlow.Pressed = InputInstances.Any(i => i.DebugGameSlow.Pressed);
        DebugConsole.Pressed = InputInstances.Any(i => i.DebugConsole.Pressed);
        DebugScreenshot.Pressed = InputInstances.Any(i => i.DebugScreenshot.Pressed);
    }

    /// <summary>
    /// The joined player's object must carry an InputInstanceScript; it gets its PlayerInput and
    /// loaded settings before being listed, then is parented under this object.
    /// </summary>
    void OnPlayerJoined(PlayerInput input)
    {
        Debug.Log($"Adding controller input for device '{(input.devices.Count >0 ? input.devices[0].displayName : "unknown")}' using scheme '{input.currentControlScheme}'");
        var inputComponent = input.gameObject.GetComponent<InputInstanceScript>();
        inputComponent.Input = input;
        inputComponent.LoadSettings();
        InputInstances.Add(inputComponent);
        input.gameObject.transform.SetParent(this.transform);
    }

    void OnPlayerLeft(PlayerInput input)
    {
        Debug.Log($"Removing controller input for device '{(input.devices.Count > 0 ? input.devices[0].displayName : "unknown")}' using scheme '{input.currentControlScheme}'");
        var inputComponent = input.gameObject.GetComponent<InputInstanceScript>();
        if (InputInstances.Contains(inputComponent))
        {
            InputInstances.Remove(inputComponent);
        }
    }
}
