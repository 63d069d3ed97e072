// Stand-in for Unity's Java bridge (AndroidJavaObject / AndroidJavaClass): a tiny Java side that
// knows android.content.Intent (ACTION_SEND intents and their chooser) and
// com.unity3d.player.UnityPlayer.currentActivity, whose startActivity reports the share sheet it
// would open. Any other class, field or method throws AndroidJavaException, as the real bridge does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message)
            : base(message)
        {
        }
    }

    // A reference to a Java object (an intent holds its action, type and extras by name) or class.
    public class AndroidJavaObject : IDisposable
    {
        const string Intent = "android.content.Intent";
        const string Player = "com.unity3d.player.UnityPlayer";
        const string Activity = Player + "Activity";

        readonly string _className;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args)
        {
            if (className != Intent && className != Player && className != Activity || args.Length > 0)
            {
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }
            _className = className;
        }

        public T GetStatic<T>(string fieldName)
        {
            if (_className == Intent && (fieldName.StartsWith("ACTION_") || fieldName.StartsWith("EXTRA_")))
            {
                string[] parts = fieldName.Split('_', 2);
                return (T)(object)("android.intent." + parts[0].ToLowerInvariant() + "." + parts[1]);
            }
            if (fieldName == "currentActivity" && _className == Player)
            {
                return (T)(object)new AndroidJavaObject(Activity);
            }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
        }

        // Intent.createChooser(target, title).
        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (_className != Intent || methodName != "createChooser")
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
            }
            AndroidJavaObject chooser = new AndroidJavaObject(Intent);
            chooser._values["action"] = "android.intent.action.CHOOSER";
            chooser._values["android.intent.extra.INTENT"] = args[0];
            chooser._values["android.intent.extra.TITLE"] = args[1];
            return (T)(object)chooser;
        }

        // The intent's builders setAction, setType and putExtra return the intent itself.
        public T Call<T>(string methodName, params object[] args)
        {
            if (_className != Intent || methodName != "setAction" && methodName != "setType" && methodName != "putExtra")
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
            }
            _values[args.Length == 2 ? (string)args[0] : methodName.Substring(3).ToLowerInvariant()] = args[args.Length - 1];
            return (T)(object)this;
        }

        // The activity's startActivity(chooser) opens the share sheet with the chooser's title.
        public void Call(string methodName, params object[] args)
        {
            AndroidJavaObject chooser = args.Length == 1 ? args[0] as AndroidJavaObject : null;
            AndroidJavaObject send = chooser?.Value("android.intent.extra.INTENT") as AndroidJavaObject;
            if (_className != Activity || methodName != "startActivity" || (string)send?.Value("action") != "android.intent.action.SEND")
            {
                throw new AndroidJavaException("android.content.ActivityNotFoundException: " + methodName);
            }
            Host.Report("share sheet: " + OneLine(chooser.Value("android.intent.extra.TITLE")) + " | subject: " + OneLine(send.Value("android.intent.extra.SUBJECT"))
                + " | text: " + OneLine(send.Value("android.intent.extra.TEXT")));
        }

        public void Dispose()
        {
        }

        object Value(string name) => _values.GetValueOrDefault(name);

        // Newlines are shown as \n so that the report stays one line.
        static string OneLine(object text)
        {
            return ((string)text ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }
}
