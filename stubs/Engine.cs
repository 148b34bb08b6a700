// Stand-in for the Unity engine's player loop and its small static services (Time, Application,
// Screen, Debug, QualitySettings, RenderSettings, Cursor, Resources): written for this project, not
// Unity's code. Engine is the host's side: the start program builds a scene and calls Step per frame.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class Engine
    {
        public const float FrameStep = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Object> doomed = new List<Object>();
        static int suspended;

        /// <summary>Errors and exceptions logged since the last Reset, as the engine's console shows them.</summary>
        public static readonly List<string> errors = new List<string>();
        public static bool quitRequested;

        /// <summary>Forgets every object and all engine state, as a new process would start.</summary>
        public static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            doomed.Clear();
            errors.Clear();
            suspended = 0;
            quitRequested = false;
            Time.Reset();
            Input.Reset();
            GUI.Reset();
            Random.InitState(Environment.TickCount);
        }

        /// <summary>While a scene is being built no script wakes; EndScene wakes them as a scene load does.</summary>
        public static void BeginScene() { suspended++; }

        public static void EndScene()
        {
            suspended--;
            var none = new List<Behaviour>();
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null)
                    ActivationChanged(none, LiveBehaviours(go));
        }

        /// <summary>Makes a template (prefab): an asset whose scripts never run and that Find and physics skip.</summary>
        public static GameObject MakeTemplate(GameObject go)
        {
            go.isAsset = true;
            return go;
        }

        internal static List<Behaviour> LiveBehaviours(GameObject root)
        {
            var list = new List<Behaviour>();
            Collect(root.transform, list);
            return list;
        }

        static void Collect(Transform t, List<Behaviour> list)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            foreach (Component c in t.gameObject.components)
                if (c is Behaviour b && !b.destroyed)
                    list.Add(b);
            foreach (Transform child in t.children)
                Collect(child, list);
        }

        internal static void ActivationChanged(List<Behaviour> before, List<Behaviour> after)
        {
            if (suspended > 0)
                return;
            foreach (Behaviour b in before)
                if (!after.Contains(b) && b.awoken && b.enabled)
                    b.Send("OnDisable");
            foreach (Behaviour b in after)
            {
                if (before.Contains(b))
                    continue;
                if (!b.awoken)
                {
                    b.awoken = true;
                    b.Send("Awake");
                }
                if (b.enabled && b.go.activeInHierarchy)
                    b.Send("OnEnable");
            }
        }

        internal static void Awaken(Component c)
        {
            if (c is Behaviour b && suspended == 0 && c.go.activeInHierarchy)
                ActivationChanged(new List<Behaviour>(), new List<Behaviour> { b });
        }

        internal static void Destroy(Object o)
        {
            if (o && !doomed.Contains(o))
                doomed.Add(o);
        }

        static void Kill(Transform t)
        {
            foreach (Transform child in t.children.ToArray())
                Kill(child);
            foreach (Component c in t.gameObject.components)
            {
                c.destroyed = true;
                if (c is Behaviour b)
                    behaviours.Remove(b);
            }
            t.gameObject.destroyed = true;
            objects.Remove(t.gameObject);
        }

        static void DestroyNow()
        {
            foreach (Object o in doomed.ToArray())
            {
                if (!o)
                    continue;
                GameObject go = o as GameObject;
                if (go == null)
                {
                    // A mesh or texture is only marked, since nothing here holds its memory.
                    if (!(o is Component c))
                    {
                        o.destroyed = true;
                        continue;
                    }
                    if (c is Behaviour b && b.awoken && b.isActiveAndEnabled)
                        b.Send("OnDisable");
                    c.destroyed = true;
                    c.go.components.Remove(c);
                    behaviours.Remove(c as Behaviour);
                    continue;
                }
                foreach (Behaviour b in LiveBehaviours(go))
                    if (b.awoken && b.enabled)
                        b.Send("OnDisable");
                if (go.transform.parent != null)
                    go.transform.parent.children.Remove(go.transform);
                Kill(go.transform);
            }
            doomed.Clear();
        }

        /// <summary>Object.Instantiate: copies the hierarchy with its components' field values, and
        /// points the references that lead inside the original at their copies.</summary>
        internal static GameObject Clone(GameObject original, Transform parent, Vector3? position = null, Quaternion? rotation = null)
        {
            suspended++;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(original, map);
            root.name = original.name + "(Clone)";
            foreach (object copy in map.Values)
                if (copy is Component c && !(c is Transform))
                    Remap(c, map);
            if (parent != null)
                root.transform.SetParent(parent, false);
            if (position.HasValue)
                root.transform.SetPositionAndRotation(position.Value, rotation.Value);
            suspended--;
            ActivationChanged(new List<Behaviour>(), LiveBehaviours(root));
            return root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeField = src.activeField;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform)
                    continue;
                var copy = (Component)c.ShallowCopy();
                if (copy is Behaviour b)
                    b.awoken = b.started = false;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void Remap(Component c, Dictionary<object, object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    if (value is Array array)
                    {
                        array = (Array)array.Clone();
                        for (int i = 0; i < array.Length; i++)
                            if (array.GetValue(i) is object e && map.TryGetValue(e, out object m))
                                array.SetValue(m, i);
                        f.SetValue(c, array);
                    }
                    else if (value is System.Collections.IList list && value.GetType().IsGenericType)
                        f.SetValue(c, Activator.CreateInstance(value.GetType(), list));
                    else if (value != null && map.TryGetValue(value, out object mapped))
                        f.SetValue(c, mapped);
                }
            }
        }

        /// <summary>One frame: starts, fixed steps, Update, LateUpdate, OnGUI, then the destroyed objects go.</summary>
        public static void Step()
        {
            Time.Advance(FrameStep);
            Input.BeginFrame();
            for (bool any = true; any; )
            {
                any = false;
                foreach (Behaviour b in behaviours.ToArray())
                {
                    if (b.awoken && !b.started && !b.destroyed && b.isActiveAndEnabled)
                    {
                        b.started = true;
                        any = true;
                        b.Send("Start");
                    }
                }
            }
            while (Time.StepFixed())
                Send("FixedUpdate");
            Send("Update");
            Send("LateUpdate");
            GUI.BeginFrame();
            Send("OnGUI");
            DestroyNow();
            Input.EndFrame();
        }

        static void Send(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (b.started && !b.destroyed && b.isActiveAndEnabled)
                    b.Send(message);
        }

        /// <summary>The scene's top objects.</summary>
        public static IEnumerable<GameObject> Roots()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.isAsset)
                    yield return go;
        }

        /// <summary>The live objects under a root, depth first, as a camera would show them.</summary>
        public static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            if (!root.activeInHierarchy)
                yield break;
            yield return root;
            foreach (Transform child in root.transform.children.ToArray())
                foreach (GameObject go in Hierarchy(child.gameObject))
                    yield return go;
        }
    }

    public static class Time
    {
        static double now, unscaledNow, fixedNow;
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime = Engine.FrameStep;
        public static float time { get { return (float)now; } }
        public static float unscaledTime { get { return (float)unscaledNow; } }
        public static float fixedTime { get { return (float)fixedNow; } }
        public static float timeSinceLevelLoad { get { return (float)now; } }
        public static int frameCount { get; private set; }
        public static int renderedFrameCount { get { return frameCount; } }

        internal static void Reset()
        {
            now = unscaledNow = fixedNow = 0;
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
        }

        internal static void Advance(float step)
        {
            unscaledDeltaTime = step;
            // Each frame's deltaTime is FrameStep times timeScale, a sixtieth of a second at scale
            // 1, whatever time really passes. Unity measures each frame instead.
            deltaTime = step * timeScale;
            now += deltaTime;
            unscaledNow += step;
            frameCount++;
        }

        internal static bool StepFixed()
        {
            if (fixedNow + fixedDeltaTime > now + 1e-6)
                return false;
            fixedNow += fixedDeltaTime;
            return true;
        }
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } = ".";
        /// <summary>
        /// Only stored here and not read by Step, whereas Unity paces its frames by it.
        /// </summary>
        public static int targetFrameRate = -1;

        /// <summary>
        /// Only sets the flag that Wait and Program's loop check, so the host stops stepping.
        /// Unity's Quit closes the player, and is ignored in the editor.
        /// </summary>
        public static void Quit() { Engine.quitRequested = true; }

        /// <summary>
        /// Only prints the address to the console, where Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("Open URL: " + url); }
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1920 by 1080, where Unity reports the current window or screen size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class Debug
    {
        /// <summary>Where Log writes; nothing by default, as a player build keeps its log apart.</summary>
        public static TextWriter output;

        public static void Log(object message) { output?.WriteLine(message); }

        public static void LogError(object message)
        {
            Engine.errors.Add(message.ToString());
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception e) { LogError(e.ToString()); }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Only stored, where Unity sets vertical sync from it.
        /// </summary>
        public static int vSyncCount;
    }

    public static class RenderSettings
    {
        /// <summary>
        /// Only stored and never drawn, where Unity applies fog settings to rendering.
        /// </summary>
        public static Color fogColor;
        public static float fogDensity;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        /// <summary>
        /// Only stored, where Unity locks and hides the system cursor.
        /// </summary>
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>Reads Resources/path.txt beside the program, as the engine ships a Resources folder.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            // Any type but TextAsset gives null here, while Unity's Resources.Load returns other
            // asset kinds too. A text asset is named after the last part of its path.
            if (typeof(T) != typeof(TextAsset) || !File.Exists(file))
                return null;
            return (T)(Object)new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
        }
    }
}
