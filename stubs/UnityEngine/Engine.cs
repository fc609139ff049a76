// Stand-in for the Unity engine's player loop and its static services (Time, Input, Debug, Application,
// Screen, SceneManager, JsonUtility, the inspector attributes). Engine is ours: the frame loop that the
// player and the tests step.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static int frames;
        internal static bool loading, inStep, inEof;
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        public static bool HasQuit { get; internal set; }

        /// <summary>One frame: scene load, Start, Update, LateUpdate, coroutines, end of frame.</summary>
        public static void Step()
        {
            if (HasQuit) return;
            inStep = true;
            try
            {
                if (SceneManager.pending != null) SceneManager.LoadPending();
                foreach (var b in behaviours.ToArray())
                    if (!b.started && b.live && !b.destroyed) { b.started = true; if (Send(b, "Start") is IEnumerator e) b.StartCoroutine(e); }
                foreach (var b in behaviours.ToArray()) if (b.started && b.live && !b.destroyed) Send(b, "Update");
                foreach (var b in behaviours.ToArray()) if (b.started && b.live && !b.destroyed) Send(b, "LateUpdate");
                // Coroutines waiting on null or on seconds resume only after LateUpdate in this
                // stub, unlike Unity, which resumes them between Update and LateUpdate.
                Resume(false);
                inEof = true;
                Resume(true);
            }
            finally { inEof = inStep = false; Input.EndFrame(); frames++; }
        }

        static void Resume(bool eof)
        {
            foreach (var c in routines.ToArray())
                if (!c.done && !c.owner.destroyed && c.Ready(eof)) c.Advance();
            routines.RemoveAll(c => c.done);
        }

        public static void Run(int frames) { for (int i = 0; i < frames && !HasQuit; i++) Step(); }
        public static void RunSeconds(float seconds) => Run((int)System.Math.Ceiling(seconds / Time.deltaTime - 1e-4));

        /// <summary>Destroys every object (kept ones too) and clears input, clock, quit state and render settings.</summary>
        public static void Reset()
        {
            foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform.m_Parent == null) Object.Destroy(g);
            objects.Clear(); behaviours.Clear(); routines.Clear();
            Input.Clear(); Application.Reset(); Random.InitState(0);
            HasQuit = loading = inStep = inEof = false; frames = 0;
            RenderSettings.skybox = null; RenderSettings.ambientLight = default;
            RenderTexture.active = null; UI.Selectable.selected = null;
            SceneManager.active = ""; SceneManager.pending = null;
        }

        public static GameObject Find(string pathOrName) =>
            objects.FirstOrDefault(g => Path(g) == pathOrName) ?? objects.FirstOrDefault(g => g.name == pathOrName);

        static string Path(GameObject g) => g.transform.m_Parent == null ? g.name : Path(g.transform.m_Parent.go) + "/" + g.name;

        public static string Describe(GameObject go)
        {
            var t = go.transform;
            var s = new System.Text.StringBuilder();
            s.AppendLine(Path(go) + " (activeSelf=" + go.activeSelf + ", activeInHierarchy=" + go.activeInHierarchy + ", tag=" + go.tag + ", children=" + t.childCount + ")");
            s.AppendLine("  position=" + t.position + " rotation=" + t.eulerAngles + " localScale=" + t.localScale);
            foreach (var c in go.components)
            {
                string info = c.Info();
                if (c is MonoBehaviour b && c.GetType().Assembly != typeof(Engine).Assembly)
                    info = string.Join(", ", new[] { "enabled=" + b.enabled }.Concat(c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                        .Where(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string))
                        .Select(f => f.Name + "=" + Show(f.GetValue(c)))));
                s.AppendLine("  " + c.GetType().Name + (info != null ? ": " + info : ""));
            }
            return s.ToString();
        }

        internal static string Show(object v) => v is string str ? "\"" + str + "\"" : System.Convert.ToString(v, CultureInfo.InvariantCulture);

        internal static void RefreshTree(Transform t)
        {
            foreach (var c in t.go.components.ToArray()) (c as MonoBehaviour)?.Refresh();
            foreach (var k in t.kids.ToArray()) RefreshTree(k);
        }

        internal static void Kill(GameObject g)
        {
            foreach (var k in g.transform.kids.ToArray()) Kill(k.go);
            foreach (var c in g.components.ToArray()) if (!(c is Transform)) Kill(c);
            g.transform.Link(null);
            objects.Remove(g);
            g.transform.destroyed = g.destroyed = true;
        }

        internal static void Kill(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.live) { b.live = false; Send(b, "OnDisable"); }
                if (b.awake) Send(b, "OnDestroy");
                b.StopAllCoroutines();
                behaviours.Remove(b);
            }
            c.go.components.Remove(c);
            c.destroyed = true;
        }

        // Calls a message method (public or private, declared on the class or a base) and logs what it throws, as Unity does.
        internal static object Send(MonoBehaviour b, string message)
        {
            var type = b.GetType();
            string key = type.AssemblyQualifiedName + ":" + message;
            if (!methods.TryGetValue(key, out var m))
            {
                for (var c = type; m == null && c != null && c != typeof(MonoBehaviour); c = c.BaseType)
                    m = c.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return null;
            try { return m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is a fixed step of 1/60 s, so every frame advances time by the same amount, unlike
        /// Unity, where deltaTime follows the measured frame time.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float time => (float)(Engine.frames * (double)deltaTime);
        /// <summary>
        /// This follows frame time in this stub, unlike Unity, where it is measured real time.
        /// </summary>
        public static float realtimeSinceStartup => time;
        public static int frameCount => Engine.frames;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>Presses or releases a key; GetKeyDown / GetKeyUp then hold for the next frame.</summary>
        public static void SetKey(KeyCode key, bool held) { if (held ? Input.held.Add(key) : Input.held.Remove(key)) (held ? down : up).Add(key); }
        public static void SetAxis(string name, float value) => axes[name] = value;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        /// <summary>
        /// This gives the same value as GetAxis, unlike Unity, where GetAxis is smoothed and
        /// GetAxisRaw is not.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Clear() { held.Clear(); axes.Clear(); EndFrame(); }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
    }

    public static class Debug
    {
        static void Put(string prefix, object m)
        {
            // Only the first line of an exception's stack trace is written here, unlike Unity,
            // which logs the whole trace.
            string s = m is System.Exception e ? e.GetType().FullName + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim() : m?.ToString() ?? "Null";
            System.Console.WriteLine(prefix + s.Replace("\r", "").Replace("\n", "\\n"));
        }
        public static void Log(object message) => Put("", message);
        public static void LogWarning(object message) => Put("Warning: ", message);
        public static void LogError(object message) => Put("Error: ", message);
        /// <summary>
        /// The context argument is ignored in this stub, unlike Unity, where it ties the message to
        /// that object in the Editor.
        /// </summary>
        public static void LogError(object message, Object context) => Put("Error: ", message);
        public static void LogException(System.Exception exception) => Put("Exception: ", exception);
    }

    public static class Application
    {
        public static string dataPath => Directory.GetCurrentDirectory().Replace('\\', '/') + "/Data";
        /// <summary>
        /// This is always true in this stub, unlike Unity, where it is false in edit mode.
        /// </summary>
        public static bool isPlaying => true;
        public static string productName => "Optokinetic";
        public static event System.Func<bool> wantsToQuit;
        static bool quitting;

        /// <summary>OnApplicationQuit to every behaviour, then wantsToQuit: any false cancels the exit.</summary>
        public static void Quit()
        {
            if (quitting || Engine.HasQuit) return;
            quitting = true;
            try
            {
                // OnApplicationQuit is sent here before wantsToQuit is asked, even when the quit
                // is then cancelled, unlike Unity, which asks wantsToQuit first.
                foreach (var b in Engine.behaviours.ToArray()) if (b.awake && !b.destroyed) Engine.Send(b, "OnApplicationQuit");
                bool quit = true;
                foreach (System.Func<bool> f in wantsToQuit?.GetInvocationList() ?? new System.Delegate[0])
                    try { quit &= f(); } catch (System.Exception e) { Debug.LogException(e); }
                if (quit) Engine.HasQuit = true;
            }
            finally { quitting = false; }
        }
        internal static void Reset() { wantsToQuit = null; quitting = false; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// The fullscreen argument is ignored in this stub, unlike Unity, where it sets the
        /// fullscreen mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new UnityFields() });

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            var w = new StringWriter(CultureInfo.InvariantCulture);
            using (var j = new JsonTextWriter(w) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 }) json.Serialize(j, obj);
            return w.ToString();
        }
        public static T FromJson<T>(string json) { using (var r = new JsonTextReader(new StringReader(json))) return JsonUtility.json.Deserialize<T>(r); }

        class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(System.Type t) => Serial.Fields(t, true).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization s)
            {
                var p = base.CreateProperty(m, s);
                p.Readable = p.Writable = true; p.Ignored = false; p.PropertyName = m.Name;
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(System.Type t)
            {
                var c = base.CreateObjectContract(t);
                if (c.DefaultCreator == null) c.DefaultCreator = () => FormatterServices.GetUninitializedObject(t);
                return c;
            }
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)] public sealed class SerializeField : System.Attribute { }
    public abstract class PropertyAttribute : System.Attribute { }
    public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public class TextAreaAttribute : PropertyAttribute
    {
        public readonly int minLines = 3, maxLines = 3;
        public TextAreaAttribute() { }
        public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; }
    }
    public sealed class ExecuteInEditMode : System.Attribute { }
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : System.Attribute { public System.Type m_Type0; public RequireComponent(System.Type requiredComponent) { m_Type0 = requiredComponent; } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, System.Action> scenes = new Dictionary<string, System.Action>();
        internal static string active = "", pending;

        /// <summary>Registers the builder that creates the objects of scene <paramref name="name"/>.</summary>
        public static void RegisterScene(string name, System.Action build) => scenes[name] = build;
        public static Scene GetActiveScene() => new Scene { name = active };

        /// <summary>As Unity: the load happens at the start of the next frame.</summary>
        public static void LoadScene(string sceneName)
        {
            if (scenes.ContainsKey(sceneName)) pending = sceneName;
            else Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
        }

        internal static void LoadPending()
        {
            string name = pending; pending = null;
            foreach (var g in Engine.objects.ToArray()) if (!g.destroyed && !g.keep && g.transform.m_Parent == null) Object.Destroy(g);
            active = name;
            Engine.loading = true;
            try { scenes[name](); }
            catch (System.Exception e) { Debug.LogException(e); }
            finally { Engine.loading = false; }
            foreach (var b in Engine.behaviours.ToArray()) b.Refresh();
        }
    }
}
