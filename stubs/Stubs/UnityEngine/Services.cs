// Stand-in for the engine's static services: Time, Input, Screen, Application, QualitySettings,
// PlayerPrefs (kept in a file in the data folder), Debug (to standard error) and the attributes
// the scripts carry. Settings of the stand-in (environment): FRUITLINK_DATA, the data folder;
// FRUITLINK_AD_TRACKING, the device's ad-tracking setting (allowed, limited or none).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        /// <summary>
        /// The members take the values 0, 1 and 2 here, so a cast to int does not give Unity's key
        /// codes, where Escape is 27 and W is 119.
        /// </summary>
        None,
        Escape,
        W
    }

    public static class Input
    {
        internal static bool mouseDown;
        internal static bool mouseUp;
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Only button 0 can report a press or release here. Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public enum SystemLanguage
    {
        Chinese,
        English,
        French,
        German,
        Russian,
        Spanish,
        Unknown
    }

    public static class Application
    {
        static string _dataPath;

        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }

        public static string persistentDataPath
        {
            get
            {
                if (_dataPath == null)
                {
                    _dataPath = Environment.GetEnvironmentVariable("FRUITLINK_DATA");
                    if (string.IsNullOrEmpty(_dataPath))
                    {
                        _dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FruitLink");
                    }
                    Directory.CreateDirectory(_dataPath);
                }
                return _dataPath;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "en": return SystemLanguage.English;
                    case "ru": return SystemLanguage.Russian;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "es": return SystemLanguage.Spanish;
                    case "zh": return SystemLanguage.Chinese;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        public static void OpenURL(string url)
        {
            // Nothing is opened here, and the address only goes to Host.Report. Unity hands it to
            // the system.
            Host.Report("opened " + url);
        }

        public static void Quit()
        {
            Host.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            Host.QuitRequested = true;
            Host.Report("quit");
        }

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        /// <summary>
        /// Answers the device's ad-tracking setting on the next frame: "allowed" (the default) with
        /// tracking enabled, "limited" with it disabled; "none" has no such id and returns false.
        /// </summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            string setting = Environment.GetEnvironmentVariable("FRUITLINK_AD_TRACKING");
            if (setting == "none")
            {
                return false;
            }
            bool enabled = setting != "limited";
            Host.Later(() => delegateMethod(enabled ? "38400000-8cf0-11bd-b23e-10b96e40000d" : "00000000-0000-0000-0000-000000000000", enabled, ""));
            return true;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0)
                            {
                                values[line.Substring(0, tab)] = line.Substring(tab + 1);
                            }
                        }
                    }
                }
                return values;
            }
        }

        static string Get(string key) => Values.TryGetValue(key, out string value) ? value : null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        /// <summary>
        /// Newlines become spaces here, so each key and value stays on one line of the file. Unity
        /// stores the string as given.
        /// </summary>
        public static void SetString(string key, string value) => Values[key] = value.Replace("\n", " ");

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in Values)
            {
                lines.Add(pair.Key + "\t" + pair.Value);
            }
            File.WriteAllLines(FilePath, lines);
        }
    }

    public sealed class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();

        /// <summary>
        /// This is always true here. Unity gives false in a player that is not a development build.
        /// </summary>
        public static bool isDebugBuild => true;

        static void Write(string level, object message)
        {
            if (unityLogger.logEnabled)
            {
                Console.Error.WriteLine(level + message);
            }
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is dropped here, so nothing is added alongside the script. Unity adds the
        /// required component when the script is added.
        /// </summary>
        public RequireComponent(Type type)
        {
        }
    }
}
