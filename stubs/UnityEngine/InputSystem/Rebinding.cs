// Part of the engine stand-in: binding overrides and interactive rebinding
// (InputActionRebindingExtensions and its RebindingOperation).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        /// <summary>
        /// Overrides the path of the action's binding at bindingIndex (counted among the action's
        /// bindings).
        /// </summary>
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path) =>
            action.map.bindingArray[action.Indices[bindingIndex]].overridePath = path;

        /// <summary>
        /// Overrides the path of the map's binding at bindingIndex with the given override path.
        /// </summary>
        public static void ApplyBindingOverride(this InputActionMap actionMap, int bindingIndex, InputBinding bindingOverride) =>
            actionMap.bindingArray[bindingIndex].overridePath = bindingOverride.overridePath;

        public static void RemoveAllBindingOverrides(this InputActionMap actionMap)
        {
            for (int i = 0; i < actionMap.bindingArray.Length; i++)
                actionMap.bindingArray[i].overridePath = null;
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action) => new RebindingOperation(action);

        /// <summary>
        /// Once started, watches the devices of the action's player each frame. Every control whose
        /// actuation rises past the magnitude while it watches, and whose path does not contain the
        /// excluded text, becomes a candidate; the canceling control cancels. After the wait with
        /// no new candidate (and at least one) it is completed; Complete then applies the first
        /// candidate to the binding the mask selects.
        /// </summary>
        public class RebindingOperation
        {
            readonly InputAction action;
            readonly List<InputControl> actuated = new List<InputControl>();
            InputControlList<InputControl> found;
            InputBinding? mask;
            string excluding;
            string cancelPath;
            float magnitude;
            float wait;
            float quiet;
            Action<RebindingOperation> onPotentialMatch;

            internal RebindingOperation(InputAction action)
            {
                this.action = action;
            }

            public InputControlList<InputControl> candidates => found;
            public bool completed { get; private set; }

            public RebindingOperation WithBindingMask(InputBinding? bindingMask) { mask = bindingMask; return this; }
            public RebindingOperation WithControlsExcluding(string path) { excluding = path; return this; }
            public RebindingOperation WithCancelingThrough(string path) { cancelPath = path; return this; }
            public RebindingOperation WithMagnitudeHavingToBeGreaterThan(float value) { magnitude = value; return this; }
            public RebindingOperation OnMatchWaitForAnother(float seconds) { wait = seconds; return this; }
            public RebindingOperation OnPotentialMatch(Action<RebindingOperation> callback) { onPotentialMatch = callback; return this; }

            public RebindingOperation Start()
            {
                if (!InputSystem.operations.Contains(this))
                    InputSystem.operations.Add(this);
                return this;
            }

            public void Cancel() => InputSystem.operations.Remove(this);

            public void Dispose()
            {
                Cancel();
                found.Dispose();
            }

            public void Complete()
            {
                InputSystem.operations.Remove(this);
                completed = true;
                if (found.Count == 0)
                    return;
                // A plain binding in the mask's group first; else the first composite part in it.
                var inGroup = action.Indices.Where(i => !action.map.bindingArray[i].isComposite && action.map.bindingArray[i].InGroup(mask)).ToList();
                if (inGroup.Count == 0)
                    return;
                int index = inGroup.Cast<int?>().FirstOrDefault(i => !action.map.bindingArray[i.Value].isPartOfComposite) ?? inGroup[0];
                action.map.bindingArray[index].overridePath = found[0].path;
            }

            /// <summary>
            /// Notes a control whose actuation rose past the magnitude: one of the watched devices,
            /// or the canceling control.
            /// </summary>
            internal void Seen(InputControl control, float before)
            {
                var watched = action.map.asset.devices;
                if (before <= magnitude && control.magnitude > magnitude
                    && (watched == null || watched.Contains(control.device) || control == InputSystem.Resolve(cancelPath)))
                    actuated.Add(control);
            }

            internal void Tick()
            {
                bool added = false;
                foreach (var control in actuated)
                {
                    if (control == InputSystem.Resolve(cancelPath))
                    {
                        Cancel();
                        return;
                    }
                    if ((excluding != null && control.path.Contains(excluding, StringComparison.OrdinalIgnoreCase)) || found.Contains(control))
                        continue;
                    found.Add(control);
                    added = true;
                    onPotentialMatch?.Invoke(this);
                }
                actuated.Clear();
                quiet = added ? 0 : quiet + Time.deltaTime;
                if (found.Count > 0 && quiet >= wait)
                {
                    completed = true;
                    InputSystem.operations.Remove(this);
                }
            }
        }
    }
}
