// Stand-in for the Unity engine: objects, game objects, components, behaviours and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal readonly int id = ++nextId;
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return b is null || b.destroyed;
            if (b is null) return a.destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => o is Object other ? this == other : (o == null && destroyed);
        public override int GetHashCode() => id;
        public override string ToString() => name;

        public static void Destroy(Object o)
        {
            if (o is null || o.destroyed) return;
            Engine.destroyQueue.Add(o);
        }

        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        string tagName = "Untagged";
        int layerIndex;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObjectRef = this });
            Engine.allObjects.Add(this);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            components.Add(rect ? new RectTransform { gameObjectRef = this } : new Transform { gameObjectRef = this });
            Engine.allObjects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when the tag set is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get => tagName; set => tagName = value; }
        public int layer { get => layerIndex; set => layerIndex = value; }
        public bool activeSelf => activeSelfFlag;
        internal bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentRef)
                    if (!t.gameObjectRef.activeSelfFlag || t.gameObjectRef.destroyed) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            if (!value) Engine.StopCoroutinesUnder(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed) return t;
            return default;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentRef)
            {
                T found = t.gameObjectRef.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    Transform old = transform;
                    var rect = new RectTransform { gameObjectRef = this };
                    rect.TakeOver(old);
                    components[0] = rect;
                }
                return transform;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObjectRef = this;
            if (component is MonoBehaviour behaviour) Serializer.FillDefaults(behaviour);
            components.Add(component);
            component.OnAdded();
            return component;
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.allObjects)
            {
                if (go.destroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parentRef;
                    match = t != null && t.name == parts[i];
                }
                if (match) return go;
            }
            return null;
        }

        /// <summary>
        /// Unity adds a MeshFilter, a MeshRenderer and a collider matching the shape: a
        /// CapsuleCollider for a capsule or cylinder and a MeshCollider for a plane or quad. This
        /// stub adds no MeshFilter and gives every shape but the sphere a BoxCollider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>().material = new Material();
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;
        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef.transform;
        public string tag { get => gameObjectRef.tag; set => gameObjectRef.tag = value; }
        public override string name { get => gameObjectRef.name; set => gameObjectRef.name = value; }
        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        internal virtual void OnAdded() { }
        internal virtual void OnDestroyed() { }
        // copies what Unity serializes; references into the copied hierarchy are re-pointed through map
        internal virtual void CopyFrom(Component source, Dictionary<Object, Object> map) { }
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;
        public bool enabled { get => enabledFlag; set { if (enabledFlag != value) { enabledFlag = value; OnEnabledChanged(); } } }
        internal bool isActiveAndEnabled => enabledFlag && !destroyed && gameObjectRef.activeInHierarchy;
        internal virtual void OnEnabledChanged() { }
        internal override void CopyFrom(Component source, Dictionary<Object, Object> map) => enabledFlag = ((Behaviour)source).enabledFlag;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal float resumeAt;
        internal int resumeFrame;
        internal bool finished;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal Action startCall, updateCall;

        internal override void OnAdded()
        {
            // Only Start and Update are bound here; Unity also sends a MonoBehaviour Awake,
            // OnEnable, FixedUpdate, LateUpdate and other messages.
            startCall = Bind("Start");
            updateCall = Bind("Update");
            Engine.behaviours.Add(this);
        }

        Action Bind(string method)
        {
            for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return (Action)Delegate.CreateDelegate(typeof(Action), this, m);
            }
            return null;
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            Serializer.CopyFields(source, this, map);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(c);
            Engine.Advance(c);
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Engine.coroutines)
                if (c.routine == routine) c.finished = true;
        }
    }

    static class Serializer
    {
        /// <summary>
        /// Custom classes and structs marked Serializable fail this test, though Unity serializes
        /// them. So Instantiate leaves such fields of the copy at their constructor defaults, and
        /// FillDefaults leaves lists of them null.
        /// </summary>
        static bool IsSerializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"));

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Every public field that is not readonly is taken, and no attribute is looked at.
            // Unity also serializes private fields marked SerializeField and skips public ones
            // marked NonSerialized.
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (!f.IsInitOnly) yield return f;
        }

        static Type ListElement(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        // Unity's serializer never leaves a public list, array, event or string of a script null
        internal static void FillDefaults(MonoBehaviour behaviour)
        {
            foreach (FieldInfo f in SerializedFields(behaviour.GetType()))
            {
                if (f.GetValue(behaviour) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(behaviour, "");
                else if (typeof(UnityEventBase).IsAssignableFrom(t)) f.SetValue(behaviour, Activator.CreateInstance(t));
                else if (ListElement(t) is Type e && IsSerializable(e))
                    f.SetValue(behaviour, t.IsArray ? Array.CreateInstance(e, 0) : Activator.CreateInstance(t));
            }
        }

        internal static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(source);
                if (typeof(UnityEventBase).IsAssignableFrom(t))
                    f.SetValue(target, value == null ? null : ((UnityEventBase)value).CloneFor(map));
                else if (ListElement(t) is Type e)
                {
                    if (!IsSerializable(e) || value == null) continue;
                    IList from = (IList)value;
                    IList to = t.IsArray ? Array.CreateInstance(e, from.Count) : (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < from.Count; i++)
                    {
                        object item = Remap(from[i], map);
                        if (t.IsArray) to[i] = item; else to.Add(item);
                    }
                    f.SetValue(target, to);
                }
                else if (IsSerializable(t))
                    f.SetValue(target, Remap(value, map));
            }
        }

        internal static object Remap(object value, Dictionary<Object, Object> map) =>
            value is Object o && !(o is null) && map.TryGetValue(o, out Object copy) ? copy : value;
    }

    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPose, Vector3 position, Quaternion rotation)
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component from) ((Component)pair.Value).CopyFrom(from, map);
            Transform t = copy.transform;
            if (parent != null) t.SetParentRaw(parent);
            if (worldPose) { t.position = position; t.rotation = rotation; }
            foreach (var pair in map)
                if (pair.Value is Component added && !(added is Transform)) added.OnAdded();
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfFlag = source.activeSelfFlag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            for (int i = 1; i < source.components.Count; i++)
            {
                Component from = source.components[i];
                if (from.destroyed) continue;
                var to = (Component)Activator.CreateInstance(from.GetType(), true);
                to.gameObjectRef = copy;
                copy.components.Add(to);
                map[from] = to;
            }
            foreach (Transform child in source.transform.children)
            {
                if (child.destroyed) continue;
                CopyHierarchy(child.gameObject, map).transform.SetParentRaw(copy.transform);
            }
            return copy;
        }
    }
}
