// Part of the engine stand-in: the input system's collection types (ReadOnlyArray, InputControlList).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>
    /// A read-only view of an array; it reads the array live, so later changes show through it.
    /// </summary>
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;

        public ReadOnlyArray(TValue[] array)
        {
            this.array = array;
        }

        public int Count => array?.Length ?? 0;
        public TValue this[int index] => array[index];

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return array[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A list of controls. A struct as in the engine: a default value is an empty list that can be
    /// filled through Clear and AddRange.
    /// </summary>
    public struct InputControlList<TControl> : IReadOnlyList<TControl> where TControl : InputControl
    {
        List<TControl> list;

        public int Count => list?.Count ?? 0;
        public TControl this[int index] => list[index];

        public void Clear() => (list ??= new List<TControl>()).Clear();

        public void AddRange(IEnumerable<TControl> controls) => (list ??= new List<TControl>()).AddRange(controls);

        public void Dispose() => list = null;

        internal void Add(TControl control) => (list ??= new List<TControl>()).Add(control);

        internal bool Contains(TControl control) => list != null && list.Contains(control);

        public IEnumerator<TControl> GetEnumerator() => (list ?? new List<TControl>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
