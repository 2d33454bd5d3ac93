// Part of the engine stand-in: PlayerInput (one player's actions, scheme and devices) and
// PlayerInputManager (joins players by cloning a prefab).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : Behaviour
    {
        internal List<InputDevice> pairedDevices = new List<InputDevice>();

        public InputActionAsset actions { get; set; }
        public string currentControlScheme { get; internal set; }
        public InputActionMap currentActionMap { get; internal set; }
        public ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(pairedDevices.ToArray());

        internal override Component Clone()
        {
            var clone = (PlayerInput)base.Clone();
            clone.pairedDevices = new List<InputDevice>(pairedDevices);
            return clone;
        }
    }

    public class PlayerInputManager : Behaviour
    {
        public GameObject playerPrefab { get; set; }

        /// <summary>
        /// Clones playerPrefab, pairs its PlayerInput with the device, gives it its own copy of the
        /// actions with the scheme that fits the device, and sends OnPlayerJoined.
        /// </summary>
        public PlayerInput JoinPlayer(int playerIndex = -1, int splitScreenIndex = -1, string controlScheme = null, InputDevice pairWithDevice = null)
        {
            var input = Object.Instantiate(playerPrefab).GetComponent<PlayerInput>();
            if (pairWithDevice != null)
                input.pairedDevices.Add(pairWithDevice);
            if (input.actions != null)
            {
                var actions = input.actions.Copy();
                input.actions = actions;
                var scheme = actions.schemes.FirstOrDefault(s => controlScheme != null
                    ? s.name == controlScheme
                    : pairWithDevice != null && s.devices.Any(d => string.Equals(d.Trim('<', '>'), pairWithDevice.layout, StringComparison.OrdinalIgnoreCase)));
                input.currentControlScheme = scheme.name;
                actions.devices = input.pairedDevices;
                actions.bindingMask = scheme.group == null ? null : new InputBinding { groups = scheme.group };
                input.currentActionMap = actions.maps.FirstOrDefault();
                foreach (var action in input.currentActionMap?.actions ?? new List<InputAction>())
                    action.Enable();
            }
            gameObject.SendMessage("OnPlayerJoined", input);
            return input;
        }
    }
}
