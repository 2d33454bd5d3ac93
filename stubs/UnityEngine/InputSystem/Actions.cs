// Part of the engine stand-in: input actions (InputActionAsset, InputActionMap, InputAction,
// InputBinding), read from the engine's JSON form of an action asset and resolved against the
// devices of the player that owns them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public Guid id { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;

        /// <summary>
        /// True when the binding belongs to the group the mask names (any binding for no mask).
        /// </summary>
        internal bool InGroup(InputBinding? mask) =>
            mask?.groups == null || (groups ?? "").Split(';').Contains(mask.Value.groups, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True when the binding belongs to the group this mask names.
        /// </summary>
        public bool Matches(InputBinding binding) => binding.InGroup(this);
    }

    public class InputActionAsset : Object
    {
        internal readonly List<InputActionMap> maps = new List<InputActionMap>();
        internal readonly List<(string name, string group, string[] devices)> schemes = new List<(string, string, string[])>();

        /// <summary>
        /// The owning player's devices and scheme group (null: every device, every binding).
        /// </summary>
        internal List<InputDevice> devices;
        internal InputBinding? bindingMask;

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(maps.ToArray());

        public InputAction this[string actionName] =>
            maps.SelectMany(m => m.actions).FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase))
            ?? throw new KeyNotFoundException($"Cannot find action '{actionName}' in '{name}'");

        public static InputActionAsset FromJson(string json)
        {
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var root = doc.RootElement;
            var asset = new InputActionAsset { name = Str(root, "name") };
            foreach (var m in Items(root, "maps"))
            {
                var map = new InputActionMap { name = Str(m, "name"), asset = asset };
                asset.maps.Add(map);
                foreach (var a in Items(m, "actions"))
                    map.actions.Add(new InputAction { name = Str(a, "name"), map = map });
                map.bindingArray = Items(m, "bindings").Select(b => new InputBinding
                {
                    id = Guid.TryParse(Str(b, "id"), out var id) ? id : Guid.NewGuid(),
                    name = Str(b, "name"),
                    path = Str(b, "path"),
                    groups = Str(b, "groups"),
                    action = Str(b, "action"),
                    isComposite = Bool(b, "isComposite"),
                    isPartOfComposite = Bool(b, "isPartOfComposite"),
                }).ToArray();
            }
            foreach (var s in Items(root, "controlSchemes"))
                asset.schemes.Add((Str(s, "name"), Str(s, "bindingGroup"), Items(s, "devices").Select(d => Str(d, "devicePath")).ToArray()));
            return asset;
        }

        static IEnumerable<JsonElement> Items(JsonElement e, string property) =>
            e.TryGetProperty(property, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray() : Enumerable.Empty<JsonElement>();

        static string Str(JsonElement e, string property) =>
            e.TryGetProperty(property, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";

        static bool Bool(JsonElement e, string property) =>
            e.TryGetProperty(property, out var v) && v.ValueKind == JsonValueKind.True;

        /// <summary>
        /// A deep copy, overrides included, for one player.
        /// </summary>
        internal InputActionAsset Copy()
        {
            var copy = new InputActionAsset { name = name };
            copy.schemes.AddRange(schemes);
            foreach (var m in maps)
            {
                var map = new InputActionMap { name = m.name, asset = copy, bindingArray = (InputBinding[])m.bindingArray.Clone() };
                map.actions.AddRange(m.actions.Select(a => new InputAction { name = a.name, map = map, enabled = a.enabled }));
                copy.maps.Add(map);
            }
            return copy;
        }
    }

    public class InputActionMap
    {
        internal InputActionAsset asset;
        internal readonly List<InputAction> actions = new List<InputAction>();

        /// <summary>
        /// The bindings live here; an action's bindings are views of this array.
        /// </summary>
        internal InputBinding[] bindingArray = new InputBinding[0];

        internal string name;

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(bindingArray);
    }

    public class InputAction
    {
        internal InputActionMap map;
        internal bool enabled;

        public string name { get; internal set; }

        /// <summary>
        /// Indices into the map's bindings of this action's bindings, composite parts included.
        /// </summary>
        internal int[] Indices => Enumerable.Range(0, map.bindingArray.Length)
            .Where(i => string.Equals(map.bindingArray[i].action, name, StringComparison.OrdinalIgnoreCase)).ToArray();

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(Indices.Select(i => map.bindingArray[i]).ToArray());

        public InputBinding? bindingMask => map.asset.bindingMask;

        public ReadOnlyArray<InputControl> controls =>
            new ReadOnlyArray<InputControl>(Sources().SelectMany(s => s.Select(p => p.control)).Distinct().ToArray());

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        /// <summary>
        /// The value of the most actuated binding. A 2D vector composite gives (right - left,
        /// up - down), normalized; a float read of a stick or composite gives its length.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 best = Vector2.zero;
            float bestFloat = 0;
            if (enabled)
            {
                foreach (var source in Sources())
                {
                    Vector2 v;
                    float f;
                    if (source.Count == 1 && source[0].part == null)
                    {
                        var c = source[0].control;
                        v = c.value;
                        f = c.layout == "Stick" ? c.magnitude : c.value.x;
                    }
                    else
                    {
                        float Part(string part) => source.Where(p => string.Equals(p.part, part, StringComparison.OrdinalIgnoreCase)).Select(p => p.control.magnitude).DefaultIfEmpty(0).Max();
                        v = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                        if (v.magnitude > 0)
                            v = v * (1 / v.magnitude);
                        f = v.magnitude;
                    }
                    if (Math.Abs(f) > Math.Abs(bestFloat))
                    {
                        best = v;
                        bestFloat = f;
                    }
                }
            }
            if (typeof(TValue) == typeof(float))
                return (TValue)(object)bestFloat;
            if (typeof(TValue) == typeof(Vector2))
                return (TValue)(object)best;
            throw new InvalidOperationException($"Cannot read a {typeof(TValue).Name} from action '{name}'");
        }

        /// <summary>
        /// The bound controls on the player's devices within its scheme group, one list per plain
        /// binding or composite (with the part name of each control of a composite).
        /// </summary>
        List<List<(InputControl control, string part)>> Sources()
        {
            var result = new List<List<(InputControl, string)>>();
            List<(InputControl, string)> composite = null;
            foreach (int i in Indices)
            {
                var b = map.bindingArray[i];
                if (b.isComposite)
                {
                    composite = new List<(InputControl, string)>();
                    result.Add(composite);
                    continue;
                }
                if (!b.isPartOfComposite)
                    composite = null;
                var control = b.InGroup(map.asset.bindingMask) ? InputSystem.Resolve(b.effectivePath, map.asset.devices) : null;
                if (control == null)
                    continue;
                if (b.isPartOfComposite)
                    composite?.Add((control, b.name));
                else
                    result.Add(new List<(InputControl, string)> { (control, null) });
            }
            result.RemoveAll(s => s.Count == 0);
            return result;
        }
    }
}
