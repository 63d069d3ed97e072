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

    // One reference to a Java object (or, for AndroidJavaClass, to a Java class). Several
    // references may point at the same Java object; disposing one releases only that reference.
    public class AndroidJavaObject : IDisposable
    {
        private readonly string _className;
        private readonly JavaInstance _instance;
        private bool _disposed;

        public AndroidJavaObject(string className, params object[] args)
        {
            _className = className;
            _instance = JavaSide.NewObject(className, JavaSide.Unwrap(args));
        }

        internal AndroidJavaObject(string className, JavaInstance instance)
        {
            _className = className;
            _instance = instance;
        }

        internal JavaInstance Instance
        {
            get
            {
                CheckAlive();
                return _instance;
            }
        }

        public T GetStatic<T>(string fieldName)
        {
            CheckAlive();
            return JavaSide.Convert<T>(JavaSide.GetStatic(_className, fieldName), fieldName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            CheckAlive();
            return JavaSide.Convert<T>(JavaSide.CallStatic(_className, methodName, JavaSide.Unwrap(args)), methodName);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return JavaSide.Convert<T>(CallInstance(methodName, args), methodName);
        }

        public void Call(string methodName, params object[] args)
        {
            CallInstance(methodName, args);
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private object CallInstance(string methodName, object[] args)
        {
            CheckAlive();
            if (_instance == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no non-static method with name='"
                    + methodName + "' in class java.lang.Class");
            }

            return _instance.Call(methodName, JavaSide.Unwrap(args));
        }

        private void CheckAlive()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(_className, "The Java reference was already disposed.");
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(JavaSide.FindClass(className), (JavaInstance)null)
        {
        }
    }

    internal abstract class JavaInstance
    {
        public abstract string ClassName { get; }

        public abstract object Call(string methodName, object[] args);

        protected AndroidJavaException NoSuchMethod(string methodName, object[] args)
        {
            return new AndroidJavaException("java.lang.NoSuchMethodError: no non-static method with name='"
                + methodName + "' (" + args.Length + " arguments) in class " + ClassName);
        }
    }

    internal sealed class JavaIntent : JavaInstance
    {
        public string Action;
        public string Type;
        public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public override string ClassName
        {
            get { return JavaSide.IntentClass; }
        }

        public override object Call(string methodName, object[] args)
        {
            switch (methodName)
            {
                case "setAction":
                    if (args.Length == 1 && (args[0] == null || args[0] is string))
                    {
                        Action = (string)args[0];
                        return this;
                    }
                    break;
                case "setType":
                    if (args.Length == 1 && (args[0] == null || args[0] is string))
                    {
                        Type = (string)args[0];
                        return this;
                    }
                    break;
                case "putExtra":
                    if (args.Length == 2 && args[0] is string)
                    {
                        Extras[(string)args[0]] = args[1];
                        return this;
                    }
                    break;
            }

            throw NoSuchMethod(methodName, args);
        }

        public string StringExtra(string name)
        {
            object value;
            return Extras.TryGetValue(name, out value) ? value as string : null;
        }
    }

    internal sealed class JavaActivity : JavaInstance
    {
        public override string ClassName
        {
            get { return "com.unity3d.player.UnityPlayerActivity"; }
        }

        public override object Call(string methodName, object[] args)
        {
            if (methodName == "startActivity" && args.Length == 1 && args[0] is JavaIntent)
            {
                StartActivity((JavaIntent)args[0]);
                return null;
            }

            throw NoSuchMethod(methodName, args);
        }

        // A chooser opens the share sheet with its title; a bare send intent opens the system's
        // own picker without one.
        private static void StartActivity(JavaIntent intent)
        {
            string title = "(no title)";
            JavaIntent target = intent;
            if (intent.Action == JavaSide.ActionChooser)
            {
                target = intent.Extras.ContainsKey(JavaSide.ExtraIntent)
                    ? intent.Extras[JavaSide.ExtraIntent] as JavaIntent
                    : null;
                string chooserTitle = intent.StringExtra(JavaSide.ExtraTitle);
                if (chooserTitle != null)
                {
                    title = chooserTitle;
                }
            }

            if (target == null || target.Action != JavaSide.ActionSend)
            {
                string action = target == null ? "null" : target.Action;
                throw new AndroidJavaException("android.content.ActivityNotFoundException: No Activity found to handle Intent { act="
                    + action + " }");
            }

            Host.Report("share sheet: " + OneLine(title)
                + " | subject: " + OneLine(target.StringExtra(JavaSide.ExtraSubject))
                + " | text: " + OneLine(target.StringExtra(JavaSide.ExtraText)));
        }

        // Newlines are shown as \n so that the report stays one line.
        private static string OneLine(string text)
        {
            if (text == null)
            {
                return "";
            }

            return text.Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }
    }

    internal static class JavaSide
    {
        public const string IntentClass = "android.content.Intent";
        public const string UnityPlayerClass = "com.unity3d.player.UnityPlayer";

        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private static readonly JavaActivity CurrentActivity = new JavaActivity();

        public static string FindClass(string className)
        {
            if (className != IntentClass && className != UnityPlayerClass)
            {
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }

            return className;
        }

        public static JavaInstance NewObject(string className, object[] args)
        {
            FindClass(className);
            if (className == IntentClass)
            {
                if (args.Length == 0)
                {
                    return new JavaIntent();
                }

                if (args.Length == 1 && args[0] is string)
                {
                    return new JavaIntent { Action = (string)args[0] };
                }
            }

            throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor with " + args.Length
                + " arguments in class " + className);
        }

        public static object GetStatic(string className, string fieldName)
        {
            if (className == IntentClass)
            {
                switch (fieldName)
                {
                    case "ACTION_SEND": return ActionSend;
                    case "ACTION_CHOOSER": return ActionChooser;
                    case "EXTRA_SUBJECT": return ExtraSubject;
                    case "EXTRA_TEXT": return ExtraText;
                    case "EXTRA_INTENT": return ExtraIntent;
                    case "EXTRA_TITLE": return ExtraTitle;
                }
            }
            else if (className == UnityPlayerClass && fieldName == "currentActivity")
            {
                return CurrentActivity;
            }

            throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field with name='" + fieldName
                + "' in class " + className);
        }

        public static object CallStatic(string className, string methodName, object[] args)
        {
            if (className == IntentClass && methodName == "createChooser"
                && args.Length == 2 && args[0] is JavaIntent && (args[1] == null || args[1] is string))
            {
                var chooser = new JavaIntent { Action = ActionChooser };
                chooser.Extras[ExtraIntent] = args[0];
                if (args[1] != null)
                {
                    chooser.Extras[ExtraTitle] = args[1];
                }

                return chooser;
            }

            throw new AndroidJavaException("java.lang.NoSuchMethodError: no static method with name='" + methodName
                + "' (" + args.Length + " arguments) in class " + className);
        }

        // Arguments cross to the Java side as the objects their references point at.
        public static object[] Unwrap(object[] args)
        {
            if (args == null)
            {
                return new object[0];
            }

            var result = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                var reference = args[i] as AndroidJavaObject;
                result[i] = reference != null ? reference.Instance : args[i];
            }

            return result;
        }

        // A Java object comes back as a new reference; other values must match the asked type.
        public static T Convert<T>(object value, string member)
        {
            if (value == null)
            {
                return default(T);
            }

            var instance = value as JavaInstance;
            if (instance != null)
            {
                if (typeof(T) == typeof(AndroidJavaObject))
                {
                    return (T)(object)new AndroidJavaObject(instance.ClassName, instance);
                }
            }
            else if (value is T)
            {
                return (T)value;
            }

            throw new AndroidJavaException("java.lang.ClassCastException: " + member + " does not give a "
                + typeof(T).Name);
        }
    }
}
