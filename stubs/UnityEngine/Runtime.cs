// Stand-in for the engine's services: time, application and levels, screen, PlayerPrefs kept in a
// file, input as the host sets it, the log, and the attributes and yield instructions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Holds the engine's global services as static state set from outside: Time's clock and
    /// Input's buttons are given by the host. PlayerPrefs reads its file on first access and writes
    /// it only in Save, and Debug keeps every logged line in memory.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 and read-only here; Unity's default is the same, but there it can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, WindowsWebPlayer, WindowsEditor, IPhonePlayer, Android }
    public enum ThreadPriority { Low, BelowNormal, Normal, High }

    public static class Application
    {
        public static bool isEditor { get; set; }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        /// <summary>Set by the host.</summary>
        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Data");
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static void LoadLevel(int index) => Host.QueueLoad(index, false);
        public static void LoadLevelAdditive(int index) => Host.QueueLoad(index, true);
        public static bool CanStreamedLevelBeLoaded(int index) => Host.HasLevel(index);
        public static float GetStreamProgressForLevel(int index) => Host.HasLevel(index) ? 1f : 0f;
        public static void Quit() => Host.QuitRequested = true;

        /// <summary>Writes a blank PNG of the screen's size.</summary>
        public static void CaptureScreenshot(string path) => File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1024 by 768 here, whereas Unity reports the actual screen or window size.
        /// </summary>
        public static int width => 1024;
        public static int height => 768;
    }

    public static class SystemInfo
    {
        public static int processorCount { get; set; } = Environment.ProcessorCount;
    }

    /// <summary>Kept in a file whose path the host sets; one "type key value" line an entry.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string file = Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.txt");

        /// <summary>Host side: where the values live. They are read from there anew.</summary>
        public static string FilePath { get => file; set { file = value; values = null; } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(file)) return values;
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] p = line.Split('\t');
                    if (p.Length != 3) continue;
                    string key = Unescape(p[1]), text = Unescape(p[2]);
                    values[key] = p[0] == "i" ? int.Parse(text, CultureInfo.InvariantCulture)
                        : p[0] == "f" ? float.Parse(text, CultureInfo.InvariantCulture) : (object)text;
                }
                return values;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", "\\t");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char n = s[++i];
                sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
            }
            return sb.ToString();
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            string Line(KeyValuePair<string, object> e) => (e.Value is int ? "i" : e.Value is float ? "f" : "s") + "\t" + Escape(e.Key) + "\t"
                + Escape(e.Value is IFormattable fm ? fm.ToString(null, CultureInfo.InvariantCulture) : (string)e.Value);
            string dir = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(file, Values.Select(Line));
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
        public Touch(Vector2 position, TouchPhase phase) { this.position = position; this.phase = phase; }
    }

    /// <summary>Input as the host sets it. A press counts as "down" in the next frame only.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        public static Vector3 acceleration { get; set; }
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount => touches.Length;

        /// <summary>
        /// Returns the axis value exactly as set, with none of the smoothing Unity applies to
        /// keyboard axes.
        /// </summary>
        public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0f;
        public static bool GetButton(string name) => held.Contains(name);
        public static bool GetButtonDown(string name) => down.Contains(name);
        public static bool GetButtonUp(string name) => up.Contains(name);
        public static bool GetKeyDown(string name) => down.Contains(name);

        // Host side.
        public static void SetAxis(string name, float value) => axes[name] = value;
        public static void Press(string name) { held.Add(name); down.Add(name); }
        public static void Release(string name) { held.Remove(name); up.Add(name); }

        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset() { axes.Clear(); held.Clear(); down.Clear(); up.Clear(); acceleration = Vector3.zero; mousePosition = Vector3.zero; touches = new Touch[0]; }
    }

    public static class Debug
    {
        /// <summary>Host side: every line logged, for whoever wants to read them back.</summary>
        public static readonly List<string> Lines = new List<string>();
        public static bool Quiet { get; set; }
        static void Write(string line) { lock (Lines) Lines.Add(line); if (!Quiet) Console.Error.WriteLine(line); }
        public static void Log(object message) => Write(message?.ToString());
        public static void LogError(object message) => Write("ERROR: " + message);
    }

    /// <summary>
    /// The required type is discarded, so nothing is added for it, unlike Unity, which adds the
    /// required component alongside.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
