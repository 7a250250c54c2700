// Stand-in for the Unity engine: the player loop (Start, Update, coroutines, agents, deferred Destroy),
// time, input, screen, layers, resources and the log. Engine is the stand-in's own entry point: it steps
// frames and takes input for the program that drives the game headless.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.AI;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> allObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static int frame;
        internal const float FrameTime = 1f / 30f;

        public static void Step()
        {
            frame++;
            // Each Step advances time by a fixed 1/30 s times timeScale, unlike Unity, where
            // deltaTime is the measured length of the last frame.
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.unscaledDeltaTime = FrameTime;
            // fixedTime here grows by each frame's scaled delta, while Unity advances it in steps
            // of Time.fixedDeltaTime as FixedUpdate runs.
            Time.fixedTime += Time.deltaTime;
            MonoBehaviour[] snapshot = behaviours.ToArray();
            foreach (MonoBehaviour b in snapshot)
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Run(b.startCall);
                }
            foreach (MonoBehaviour b in snapshot)
                if (b.started && b.updateCall != null && b.isActiveAndEnabled) Run(b.updateCall);
            int count = coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine c = coroutines[i];
                if (!c.finished && (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)) c.finished = true;
                if (!c.finished && frame >= c.resumeFrame && Time.fixedTime >= c.resumeAt) Advance(c);
            }
            coroutines.RemoveAll(c => c.finished);
            NavMeshAgent.StepAll(Time.deltaTime);
            FlushDestroyed();
            Input.EndFrame();
        }

        static void Run(Action call)
        {
            if (call == null) return;
            try { call(); }
            catch (Exception e) { Report(e); }
        }

        internal static void Report(Exception e)
        {
            Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.finished = true; return; }
                c.resumeFrame = frame + 1;
                c.resumeAt = c.routine.Current is WaitForSeconds w ? Time.fixedTime + w.seconds : 0f;
            }
            catch (Exception e) { c.finished = true; Report(e); }
        }

        internal static void StopCoroutinesUnder(GameObject go)
        {
            foreach (Coroutine c in coroutines)
                if (!c.owner.destroyed && !c.owner.gameObject.activeInHierarchy) c.finished = true;
        }

        static void FlushDestroyed()
        {
            if (destroyQueue.Count == 0) return;
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch)
                {
                    if (o.destroyed) continue;
                    if (o is GameObject go)
                    {
                        go.transform.parentRef?.children.Remove(go.transform);
                        DestroyTree(go);
                    }
                    else if (o is Transform t) { t.parentRef?.children.Remove(t); DestroyTree(t.gameObject); }
                    else if (o is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); c.OnDestroyed(); }
                    else o.destroyed = true;
                }
            }
            allObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void DestroyTree(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) { c.destroyed = true; c.OnDestroyed(); }
            foreach (Transform child in go.transform.children) DestroyTree(child.gameObject);
        }

        public static void RegisterResource(string name, Object asset) => resources[name] = asset;
        public static void SetLayerName(int layer, string name) => LayerMask.names[layer] = name;
        public static void SetKey(string key, bool down) => Input.Set(key, down);
        public static void SetMouseButton(int button, bool down) => Input.SetButton(button, down);
        public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static float timeScale { get; set; } = 1f;
    }

    public enum KeyCode { Tab, LeftShift }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        static readonly bool[] buttonHeld = new bool[3], buttonDown = new bool[3], buttonUp = new bool[3];
        public static Vector3 mousePosition { get; internal set; } = new Vector3(Screen.width / 2, Screen.height / 2, 0);

        static string Name(KeyCode key) => key == KeyCode.Tab ? "tab" : "left shift";
        public static bool GetKey(KeyCode key) => held.Contains(Name(key));
        public static bool GetKey(string name) => held.Contains(name);
        public static bool GetKeyDown(string name) => down.Contains(name);
        public static bool GetKeyUp(KeyCode key) => up.Contains(Name(key));
        public static bool GetMouseButton(int button) => buttonHeld[button];
        public static bool GetMouseButtonDown(int button) => buttonDown[button];
        public static bool GetMouseButtonUp(int button) => buttonUp[button];

        internal static void Set(string key, bool isDown)
        {
            if (isDown && held.Add(key)) down.Add(key);
            if (!isDown && held.Remove(key)) up.Add(key);
        }
        internal static void SetButton(int button, bool isDown)
        {
            if (buttonHeld[button] == isDown) return;
            buttonHeld[button] = isDown;
            if (isDown) buttonDown[button] = true; else buttonUp[button] = true;
        }
        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            for (int i = 0; i < 3; i++) buttonDown[i] = buttonUp[i] = false;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080 in this stub, unlike Unity, where Screen reports the
        /// current window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message == null ? "Null" : message.ToString());
    }

    public static class Resources
    {
        /// <summary>
        /// Assets come only from names given to Engine.RegisterResource, and a path that was never
        /// registered gives null; Unity loads from the project's Resources folders instead.
        /// </summary>
        public static Object Load(string path) => Engine.resources.TryGetValue(path, out Object o) ? o : null;
    }

    public struct LayerMask
    {
        internal static readonly string[] names = new string[32];
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
