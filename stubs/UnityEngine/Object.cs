// Part of the engine stand-in: objects, game objects, components and scripts, with Instantiate
// (a deep clone of a hierarchy) and Destroy (carried out at the end of the frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        /// <summary>
        /// A destroyed object compares equal to null while the reference stays set.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : (o == null && destroyed);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// This gives only the name, where Unity's objects print the name followed by the type in
        /// parentheses.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object obj)
        {
            if (!(obj is null))
                Engine.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Clone(original, parent, true, position, rotation);
        }

        static T Clone<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Value is Component component && !(component is Transform))
                    Remap(component, map);
            }
            copy.transform.SetParent(parent, false);
            if (placed)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            copy.Register(true);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            // The copy keeps the source's name unchanged, whereas Unity appends (Clone) to the
            // name of an instantiated root.
            var copy = new GameObject(source.name, source.transform is RectTransform, false);
            copy.activeSelf = source.activeSelf;
            copy.layer = source.layer;
            map[source] = copy;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform sr)
                ((RectTransform)copy.transform).CopyFrom(sr);
            map[source.transform] = copy.transform;
            foreach (var component in source.components)
            {
                if (component is Transform || component.destroyed)
                    continue;
                var clone = component.Clone();
                clone.gameObject = copy;
                clone.destroyed = false;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform)
            {
                if (child.gameObject.destroyed)
                    continue;
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// <summary>
        /// Fields that pointed inside the original hierarchy point to the matching clones.
        /// </summary>
        static void Remap(Component component, Dictionary<Object, Object> map)
        {
            for (Type t = component.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(component);
                    if (value is Object o && map.TryGetValue(o, out var mapped))
                        field.SetValue(component, mapped);
                    else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                        {
                            if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m))
                                copy.SetValue(m, i);
                        }
                        field.SetValue(component, copy);
                    }
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        public int layer;
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name) : this(name, false, true) { }

        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), true)
        {
            foreach (var type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                    AddComponent(type);
            }
        }

        internal GameObject(string name, bool rect, bool register)
        {
            this.name = name;
            var t = rect ? new RectTransform() : new Transform();
            t.gameObject = this;
            components.Add(t);
            if (register)
                Register(true);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Puts the object and its children in the scene (or takes them out), waking their scripts.
        /// </summary>
        internal void Register(bool scene)
        {
            inScene = scene;
            Engine.Track(this, scene);
            foreach (Transform child in transform)
                child.gameObject.Register(scene);
            if (scene && transform.parent is null)
                Engine.Activate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (!(transform is RectTransform))
                {
                    var rect = new RectTransform();
                    rect.gameObject = this;
                    rect.TakeOver(transform);
                    components[0] = rect;
                }
                return transform;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (inScene && activeInHierarchy && component is MonoBehaviour script)
                Engine.Wake(script);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed)
                    return t;
            }
            return default;
        }

        public Component[] GetComponents(Type type) => components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(list);
            return list.ToArray();
        }

        void Collect<T>(List<T> list)
        {
            if (!activeSelf)
                return;
            list.AddRange(components.OfType<T>());
            foreach (Transform child in transform)
                child.gameObject.Collect(list);
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf)
                return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (inScene && was != activeInHierarchy)
                Engine.ActiveChanged(this, value);
        }

        /// <summary>
        /// Calls the named method, public or private, on every script of the object.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var script in components.OfType<MonoBehaviour>().ToList())
                Engine.Call(script, methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        /// <summary>
        /// Called once a frame after LateUpdate while the component is on an active scene object.
        /// </summary>
        internal virtual void EngineUpdate() { }

        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (value == isEnabled)
                    return;
                isEnabled = value;
                if (this is MonoBehaviour script && gameObject.inScene && gameObject.activeInHierarchy)
                    Engine.Call(script, value ? "OnEnable" : "OnDisable", null);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// A script's clone is built anew, so fields the engine would not carry over keep their
        /// initial values; public fields of plain data, objects and arrays are copied.
        /// </summary>
        internal override Component Clone()
        {
            var clone = (MonoBehaviour)Activator.CreateInstance(GetType(), true);
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    Type ft = field.FieldType;
                    // Unlike Unity, private fields marked for serialization are not carried over.
                    // Public List<T> fields and public fields of serializable classes keep the
                    // fresh instance's initial values, and public non-serialized fields are
                    // copied. Arrays are shared by reference, so an int array edited through the
                    // clone also changes in the original. Only arrays of objects get their own
                    // copy, made later by Remap.
                    if (ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft) || ft.IsArray)
                        field.SetValue(clone, field.GetValue(this));
                }
            }
            clone.isEnabled = isEnabled;
            return clone;
        }
    }

}
