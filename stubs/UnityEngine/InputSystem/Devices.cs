// Part of the engine stand-in: the input system's devices and controls (a keyboard, a mouse, a
// gamepad and a joystick, all plugged in), whose state the host sets through InputSystem.SetValue.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal InputDevice device;
        internal string controlName;
        internal Vector2 value;

        public string displayName { get; internal set; }
        public string layout { get; internal set; }

        /// <summary>
        /// "/Device/control", a form that binding paths accept back.
        /// </summary>
        public string path => device == this ? "/" + controlName : device.path + "/" + controlName;

        /// <summary>
        /// How far the control is actuated: a button or axis by its value, a stick by its length.
        /// </summary>
        internal float magnitude => layout == "Stick" ? value.magnitude : Math.Abs(value.x);
    }

    public class InputDevice : InputControl
    {
        internal readonly List<InputControl> controls = new List<InputControl>();

        internal InputDevice(string layout, params (string name, string layout, string displayName)[] controls)
        {
            device = this;
            controlName = layout;
            this.layout = layout;
            displayName = layout;
            foreach (var c in controls)
                this.controls.Add(new InputControl { device = this, controlName = c.name, layout = c.layout, displayName = c.displayName });
        }

        internal InputControl Control(string name) =>
            controls.FirstOrDefault(c => string.Equals(c.controlName, name, StringComparison.OrdinalIgnoreCase));
    }

    public class Gamepad : InputDevice
    {
        internal Gamepad(params (string, string, string)[] controls) : base("Gamepad", controls) { }

        public static Gamepad current => (Gamepad)InputSystem.devices[2];

        /// <summary>
        /// The rumble motor speeds last set, each clamped to 0-1: x the low-frequency motor, y the
        /// high-frequency one.
        /// </summary>
        public Vector2 motorSpeeds { get; private set; }

        public void SetMotorSpeeds(float lowFrequency, float highFrequency) =>
            motorSpeeds = new Vector2(Mathf.Clamp01(lowFrequency), Mathf.Clamp01(highFrequency));
    }

    public static class InputSystem
    {
        static readonly InputDevice[] all = CreateDevices();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> operations = new List<InputActionRebindingExtensions.RebindingOperation>();

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(all);

        static InputDevice[] CreateDevices()
        {
            var keys = new List<(string, string, string)>();
            for (char c = 'a'; c <= 'z'; c++)
                keys.Add((c.ToString(), "Key", char.ToUpper(c).ToString()));
            for (char c = '0'; c <= '9'; c++)
                keys.Add(("digit" + c, "Key", c.ToString()));
            for (int i = 1; i <= 12; i++)
                keys.Add(("f" + i, "Key", "F" + i));
            keys.AddRange(new[]
            {
                ("space", "Key", "Space"), ("enter", "Key", "Enter"), ("escape", "Key", "Escape"),
                ("backquote", "Key", "`"), ("tab", "Key", "Tab"), ("backspace", "Key", "Backspace"),
                ("leftShift", "Key", "Left Shift"), ("upArrow", "Key", "Up Arrow"),
                ("downArrow", "Key", "Down Arrow"), ("leftArrow", "Key", "Left Arrow"),
                ("rightArrow", "Key", "Right Arrow"),
            });
            var joystick = new List<(string, string, string)> { ("stick", "Stick", "Stick"), ("trigger", "Button", "Trigger"), ("throttle", "Axis", "Throttle") };
            for (int i = 2; i <= 8; i++)
                joystick.Add(("button" + i, "Button", "Button " + i));
            return new[]
            {
                new InputDevice("Keyboard", keys.ToArray()),
                new InputDevice("Mouse", ("leftButton", "Button", "Left Button"), ("rightButton", "Button", "Right Button")),
                new Gamepad(
                    ("buttonSouth", "Button", "Button South"), ("buttonEast", "Button", "Button East"),
                    ("buttonWest", "Button", "Button West"), ("buttonNorth", "Button", "Button North"),
                    ("start", "Button", "Start"), ("select", "Button", "Select"),
                    ("leftShoulder", "Button", "Left Shoulder"), ("rightShoulder", "Button", "Right Shoulder"),
                    ("leftTrigger", "Axis", "Left Trigger"), ("rightTrigger", "Axis", "Right Trigger"),
                    ("leftStick", "Stick", "Left Stick"), ("rightStick", "Stick", "Right Stick"),
                    ("dpad", "Stick", "D-Pad")),
                new InputDevice("Joystick", joystick.ToArray()),
            };
        }

        /// <summary>
        /// Finds the control a binding path names, "&lt;Layout&gt;/control" or "/Device/control",
        /// among the given devices (every device when null).
        /// </summary>
        internal static InputControl Resolve(string path, IEnumerable<InputDevice> among = null)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                return null;
            string deviceName = parts[0].Trim('<', '>');
            var device = (among ?? all).FirstOrDefault(d => string.Equals(d.layout, deviceName, StringComparison.OrdinalIgnoreCase));
            return device?.Control(parts[1]);
        }

        /// <summary>
        /// Host: sets a control's state at once. The control is a keyboard control name ("enter",
        /// "upArrow", "w") or a path ("&lt;Gamepad&gt;/buttonSouth"). A button or axis takes
        /// value.x, a stick the whole value. False for an unknown control.
        /// </summary>
        public static bool SetValue(string control, Vector2 value)
        {
            var c = control.Contains('/') ? Resolve(control) : all[0].Control(control);
            if (c == null)
                return false;
            float before = c.magnitude;
            c.value = c.layout == "Stick" ? value : new Vector2(value.x, 0);
            foreach (var op in operations)
                op.Seen(c, before);
            return true;
        }

        /// <summary>
        /// The input system's step at the start of each frame: rebinding operations watch here.
        /// </summary>
        internal static void Update()
        {
            foreach (var op in operations.ToList())
                op.Tick();
        }
    }
}
