/*
 * Turns a PlayerInput's actions into per-frame values that game code polls: a flight vector, a
 * throttle axis, and button states with rising-edge detection. Start looks up every action by name
 * once. Update then reads them each frame into InputControl fields, or forces everything off when
 * the controller is disabled. LoadSettings and SaveSettings persist the per-device options and the
 * binding overrides in PlayerPrefs, keyed by the first device's display name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputInstanceScript : MonoBehaviour
{
	public PlayerInput Input;
	public bool EnableController;
	public bool InvertY;
	public bool EnableRumble;
	public bool UseThrottleAxis;
	public bool InvertThrottleAxis;
	public Vector2 FlightControl;
	public float ThrottleAxis;

	/// <summary>
	/// This name is part of every settings key, so devices that share a display name also share
	/// settings. Without a paired device, the settings go under "unknown".
	/// </summary>
	public string DeviceName
	{
		get
		{
			if (Input.devices.Count <= 0)
				return "unknown";
			return Input.devices[0].displayName; 
		}
	}

	public void LoadSettings()
	{
		try
		{
			// Defaults apply only when nothing is stored. Enabled defaults to on when the current
			// control scheme is listed in Common.DefaultEnabledDevices, and rumble defaults to on
			// only for the "Gamepad" scheme.
			bool is_default_device = Common.DefaultEnabledDevices.Contains(Input.currentControlScheme);
			InvertY = (PlayerPrefs.GetInt("Controller_" + DeviceName + "_InvertY", 0) == 1);
			EnableController = PlayerPrefs.GetInt("Controller_" + DeviceName + "_Enabled", (is_default_device ? 1 : 0)) == 1;
			EnableRumble = PlayerPrefs.GetInt("Controller_" + DeviceName + "_Rumble", (Input.currentControlScheme == "Gamepad" ? 1 : 0)) == 1;
			UseThrottleAxis = PlayerPrefs.GetInt("Controller_" + DeviceName + "_UseThrottleAxis", 0) == 1;
			InvertThrottleAxis = PlayerPrefs.GetInt("Controller_" + DeviceName + "_InvertThrottleAxis", 0) == 1;

			var actions = Input.actions;

			// use a dictionary of guids here to avoid issues where the same binding on each platform also seems to have the same id
			Dictionary<Guid, string> bindings = new Dictionary<Guid, string>();
			// Stored overrides use the form guid=path joined by "||". A malformed guid throws here
			// and sends control to the catch below.
			var bindingList = PlayerPrefs.GetString("ControlBindingOverrides_" + DeviceName, "").Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var binding in bindingList)
			{
				var fields = binding.Split(new char[] { '=' }, 2);
				if (fields.Length == 2)
					bindings[new Guid(fields[0])] = fields[1];
			}
			int restoredBindingCount = 0;
			foreach (var map in actions.actionMaps)
			{
				for (int i = 0; i < map.bindings.Count; i++)
				{
					string value;
					// Stored overrides are matched by binding id across every action map, and the
					// override is applied by that binding's index. The log then compares the
					// matches with the number of stored pairs.
					if (bindings.TryGetValue(map.bindings[i].id, out value))
					{
						restoredBindingCount++;
						map.ApplyBindingOverride(i, new InputBinding {
							overridePath = value
						});
					}
				}
			}
			Debug.Log(string.Format("Loaded {0} control overrides of {1} available", restoredBindingCount, bindingList.Length));
		}
		catch(Exception e)
		{
			Debug.LogError(string.Format("Error restoring control overrides: {0}", e));
			try
			{
				// Recovery clears overrides only on the current action map. Overrides already
				// applied to other maps stay in place.
				Input.currentActionMap.RemoveAllBindingOverrides();
			}
			catch(Exception e2)
			{
				Debug.LogError(string.Format("Error resetting control overrides after failure to restore: {0}", e2));
			}
		}
	}

	public void SaveSettings()
	{
		try
		{
			PlayerPrefs.SetInt("Controller_" + DeviceName + "_InvertY", (InvertY ? 1 : 0));
			PlayerPrefs.SetInt("Controller_" + DeviceName + "_Enabled", (EnableController ? 1 : 0));
			PlayerPrefs.SetInt("Controller_" + DeviceName + "_Rumble", (EnableRumble ? 1 : 0));
			PlayerPrefs.SetInt("Controller_" + DeviceName + "_UseThrottleAxis", (UseThrottleAxis ? 1 : 0));
			PlayerPrefs.SetInt("Controller_" + DeviceName + "_InvertThrottleAxis", (InvertThrottleAxis ? 1 : 0));

			var actions = Input.actions;

			Dictionary<Guid, string> bindings = new Dictionary<Guid, string>();
			foreach (var map in actions.actionMaps)
			{
				foreach (var b in map.bindings)
				{
					// Only bindings that carry an override are stored. If two maps share a binding
					// id, the later map's path overwrites the earlier one.
					if (!string.IsNullOrEmpty(b.overridePath))
						bindings[b.id] = b.overridePath;
				}
			}

			string bindingList = "";
			foreach (var key in bindings.Keys)
			{
				// The "n" format writes the guid as 32 hex digits without hyphens, which the Guid
				// constructor in LoadSettings parses back.
				bindingList += key.ToString("n") + "=" + bindings[key] + "||";
			}
			PlayerPrefs.SetString("ControlBindingOverrides_" + DeviceName, bindingList.Trim('|'));
			Debug.Log("Saved control overrides");
		}
		catch(Exception e)
		{
			Debug.LogError(string.Format("Error saving control overrides: {0}", e));
		}
	}

	public class InputActionReferences
	{
		public InputAction InputFlightControl;
		public InputAction InputThrottleAxis;
		public InputAction InputThrottleUp;
		public InputAction InputThrottleDown;
		public InputAction InputFire;
		public InputAction InputSystems;
		public InputAction InputLand;
		public InputAction InputAirlock;
		public InputAction InputReturnToMothership;
		public InputAction InputMenu;
		public InputAction InputNavigation;
		public InputAction InputNavSubmit;
		public InputAction InputNavCancel;
		public InputAction InputDebugTimeAccel;
		public InputAction InputDebugGameTurbo;
		public InputAction InputDebugGameSlow;
		public InputAction InputDebugConsole;
		public InputAction InputDebugScreenshot;
	}

	/// <summary>
	/// Edge detector: PressedThisFrame is true only for the assignment that moves Pressed from
	/// false to true. Update assigns every control exactly once per frame in both branches. So
	/// assigning true, true, false, true on successive frames gives PressedThisFrame true, false,
	/// false, true.
	/// </summary>
	public class InputControl
	{
		private bool pressed = false;
		private bool pressedThisFrame = false;

		public bool Pressed
		{
			get { return pressed; }
			set {
				pressedThisFrame = !pressed && value;
				pressed = value;
			}
		}
		public bool PressedThisFrame
		{
			get { return pressedThisFrame; }
		}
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

	public InputActionReferences InputActions = new InputActionReferences();

	/// <summary>
	/// Unity runs Start before the first Update, so the action references are filled before Update
	/// reads them. The actions come from GetComponent, not from the Input field.
	/// </summary>
	void Start()
	{
		var input = this.GetComponent<PlayerInput>();

		InputActions.InputFlightControl = input.actions["Flight Control"];
		InputActions.InputThrottleAxis = input.actions["Throttle Axis"];
		InputActions.InputThrottleUp = input.actions["Throttle Up"];
		InputActions.InputThrottleDown = input.actions["Throttle Down"];
		InputActions.InputFire = input.actions["Fire"];
		InputActions.InputSystems = input.actions["Systems"];
		InputActions.InputLand = input.actions["Land"];
		InputActions.InputAirlock = input.actions["Airlock"];
		InputActions.InputReturnToMothership = input.actions["Return to Mothership"];
		InputActions.InputMenu = input.actions["Menu"];
		InputActions.InputNavigation = input.actions["Navigate"];
		InputActions.InputNavSubmit = input.actions["Submit"];
		InputActions.InputNavCancel = input.actions["Cancel"];
		InputActions.InputDebugTimeAccel = input.actions["Debug Time Accel"];
		InputActions.InputDebugGameTurbo = input.actions["Debug Game Turbo"];
		InputActions.InputDebugGameSlow = input.actions["Debug Game Slow"];
		InputActions.InputDebugConsole = input.actions["Debug Console"];
		InputActions.InputDebugScreenshot = input.actions["Debug Screenshot"];
	}

	void Update()
	{
		if(EnableController)
		{
			{
				var pos = InputActions.InputFlightControl.ReadValue<Vector2>();
				// The Y component is negated by default, and InvertY passes the raw stick value
				// through.
				FlightControl = (InvertY ? pos : new Vector2(pos.x, -pos.y));
			}

			// In axis mode, the throttle buttons are forced off so that the two throttle inputs
			// never act together.
			if (UseThrottleAxis)
			{
				ThrottleAxis = InputActions.InputThrottleAxis.ReadValue<float>();
				if (InvertThrottleAxis)
					ThrottleAxis = -ThrottleAxis;
				ThrottleUp.Pressed = false;
				ThrottleDown.Pressed = false;
			}
			else
			{
				ThrottleAxis = 0;
				// An action value above 0.5 counts as pressed.
				ThrottleUp.Pressed = InputActions.InputThrottleUp.ReadValue<float>() > 0.5;
				ThrottleDown.Pressed = InputActions.InputThrottleDown.ReadValue<float>() > 0.5;
			}

			Fire.Pressed = InputActions.InputFire.ReadValue<float>() > 0.5;
			Systems.Pressed = InputActions.InputSystems.ReadValue<float>() > 0.5;
			Land.Pressed = InputActions.InputLand.ReadValue<float>() > 0.5;
			Airlock.Pressed = InputActions.InputAirlock.ReadValue<float>() > 0.5;
			ReturnToMothership.Pressed = InputActions.InputReturnToMothership.ReadValue<float>() > 0.5;
			Menu.Pressed = InputActions.InputMenu.ReadValue<float>() > 0.5;

			{
				var pos = InputActions.InputNavigation.ReadValue<Vector2>();
				// A 0.1 dead zone filters small stick drift. A diagonal can press two directions
				// at once, for example (0.5, 0.5) sets both NavUp and NavRight.
				NavUp.Pressed = pos.y > 0.1;
				NavDown.Pressed = pos.y < -0.1;
				NavLeft.Pressed = pos.x < -0.1;
				NavRight.Pressed = pos.x > 0.1;
			}

			NavSubmit.Pressed = InputActions.InputNavSubmit.ReadValue<float>() > 0.5;
			NavCancel.Pressed = InputActions.InputNavCancel.ReadValue<float>() > 0.5;

			DebugTimeAccel.Pressed = InputActions.InputDebugTimeAccel.ReadValue<float>() > 0.5;
			DebugGameTurbo.Pressed = InputActions.InputDebugGameTurbo.ReadValue<float>() > 0.5;
			DebugGameSlow.Pressed = InputActions.InputDebugGameSlow.ReadValue<float>() > 0.5;
			DebugConsole.Pressed = InputActions.InputDebugConsole.ReadValue<float>() > 0.5;
			DebugScreenshot.Pressed = InputActions.InputDebugScreenshot.ReadValue<float>() > 0.5;
		}
		else
		{
			// Forcing every control to false ends any held press. If the controller is enabled
			// again while a button is held, that button reports PressedThisFrame on the next
			// frame.
			FlightControl = Vector2.zero;
			ThrottleAxis = 0;
			ThrottleUp.Pressed = false;
			ThrottleDown.Pressed = false;
			Fire.Pressed = false;
			Systems.Pressed = false;
			Land.Pressed = false;
			Airlock.Pressed = false;
			ReturnToMothership.Pressed = false;
			Menu.Pressed = false;
			NavUp.Pressed = false;
			NavDown.Pressed = false;
			NavLeft.Pressed = false;
			NavRight.Pressed = false;
			NavSubmit.Pressed = false;
			NavCancel.Pressed = false;
			DebugTimeAccel.Pressed = false;
			DebugGameTurbo.Pressed = false;
			DebugGameSlow.Pressed = false;
			DebugConsole.Pressed = false;
			DebugScreenshot.Pressed = false;
		}
	}
}
