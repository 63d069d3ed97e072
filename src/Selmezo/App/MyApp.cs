/*
 * Tracks the app singleton's lifecycle as flags set from Unity callbacks, which IsActive and
 * IsActiveForce combine into one check for other code. Awake and Start change flags only when this
 * object is the registered Instance. A launch counter kept in PlayerPrefs is incremented once per
 * process, from AwakeSetup or earlier if AppLaunchCnt is read first. Awake also applies global
 * runtime settings. Other methods open store and policy pages, store a rated marker, and send an
 * Android share intent with localised text.
 */
using System.Collections;
using UnityEngine;
using I2.Loc;
 
namespace Selmezo.App
{
    public class MyApp : Selmezo.Utils.Singleton<MyApp>
    {
        /// <summary>
        /// Concatenating the Type yields its full name, so log lines start with
        /// "{Selmezo.App.MyApp}".
        /// </summary>
        private static readonly string Tag = "{" + typeof(MyApp) + "}";

        private MyApp() { }

        public bool IsStarted { get; private set; } = false;
        public bool IsEnabled { get; private set; } = false;
        public bool IsPaused { get; private set; } = false;
        public bool IsOnFocus { get; private set; } = true;
        public bool IsDestroying { get; private set; } = false;
        public bool IsApplicationQuitting { get; private set; } = false;

        /// <summary>
        /// IsActive is evaluated first, so a null Instance still logs its error before the null
        /// check short-circuits. This check also requires focus and no pause.
        /// </summary>
        public static bool IsActiveForce => IsActive && Instance != null && Instance.IsOnFocus && !Instance.IsPaused;
        public static bool IsActive
        {
            get
            {
                if (Instance == null) Debug.LogError(Tag + " Warning: instance is null!");
                // Returns false whenever any lifecycle flag is off its running state, for example
                // between OnDisable and a later OnEnable.
                return Instance && Instance.IsStarted && Instance.IsEnabled && !Instance.IsDestroying && !Instance.IsApplicationQuitting;
            }
        }

        private bool CheckInstance()
        {
            // Only the registered Instance may reset or set flags; another copy logs and changes
            // nothing here. Focus, pause, disable, destroy and quit callbacks update flags without
            // this check.
            if (Instance == this) return true;
            if (Instance == null) Debug.LogWarning(Tag + " Instance == null.");
            else if (Instance && Instance != this) Debug.LogError(Tag + " several instances");
            return false;
        }

        public override string ToString() =>
            "...\nIsStarted=" + IsStarted +
            "\nIsEnabled=" + IsEnabled +
            "\nIsPaused=" + IsPaused +
            "\nIsOnFocus=" + IsOnFocus +
            "\nIsDestroying=" + IsDestroying +
            "\nIsApplicationQuitting=" + IsApplicationQuitting;

        /// <summary>
        /// These fields are static, so the count is shared by all instances and happens once per
        /// process.
        /// </summary>
        static bool _isLaunchCounted = false;
        static int _appLaunchCnt = 0;
        static internal int AppLaunchCnt
        {
            get
            {
                // If a caller reads the count before this object's Awake has run, it is counted
                // here instead of returning 0.
                if (!_isLaunchCounted)
                {
                    Debug.LogWarning(Tag + " IsFirstLaunch=need to count. Please check script execution order.");
                    CountLaunch();
                }
                return _appLaunchCnt;
            }
        }
        /// <summary>
        /// True only when the stored count was 0 before this launch's increment.
        /// </summary>
        static internal bool IsFirstLaunch => AppLaunchCnt == 1;
        /// <summary>
        /// Only the key's presence matters, not the value ShowRate stores.
        /// </summary>
        static internal bool IsRated => PlayerPrefs.HasKey("Rated554");

        private void Awake()
        {
            Debug.Log(Tag + " Awake ==========================================================================");
            if (CheckInstance())
            {
                IsStarted = false;
                IsEnabled = false;
                IsDestroying = false;
                IsApplicationQuitting = false;
                IsPaused = false;
                IsOnFocus = true;
            }
            // Runs even when CheckInstance fails, so global settings are applied by every copy.
            AwakeSetup();
        }
        private void OnEnable()
        {
            Debug.Log(Tag + " OnEnable");
            if (CheckInstance())
            {
                IsEnabled = true;
            }
        }
        private void OnApplicationFocus(bool focusStatus)
        {
            Debug.Log(Tag + " OnApplicationFocus:" + focusStatus);
            IsOnFocus = focusStatus;
        }
        private void OnApplicationPause(bool isPause)
        {
            Debug.Log(Tag + " OnApplicationPause:" + isPause);
            IsPaused = isPause;
        }
        private void Start()
        {
            Debug.Log(Tag + " Start ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
            if (CheckInstance())
            {
                IsStarted = true;
                StartCoroutine(InitAfterStart());
            }
        }
        private void OnApplicationQuit()
        {
            Debug.Log(Tag + " OnApplicationQuit");
            IsApplicationQuitting = true;
        }
        private void OnDisable()
        {
            Debug.Log(Tag + " OnDisable");
            IsEnabled = false;
        }
        private void OnDestroy()
        {
            Debug.Log(Tag + " OnDestroy");
            IsDestroying = true;
        }

        static void CountLaunch()
        {
            // Later calls, from AppLaunchCnt or InitAfterStart, return here, so the stored count
            // rises once per launch. For example, a stored 3 becomes 4 and IsFirstLaunch is false.
            if(_isLaunchCounted)
                return;
            _isLaunchCounted = true;

            _appLaunchCnt = PlayerPrefs.GetInt("cntAL54389", 0);
            _appLaunchCnt++;
            // Reading AppLaunchCnt here does not recurse, because _isLaunchCounted is already
            // true.
            PlayerPrefs.SetInt("cntAL54389", AppLaunchCnt);
            PlayerPrefs.Save();

            Debug.Log(Tag + " Launch cnt=" + _appLaunchCnt + "; IsFirstLaunch=" + IsFirstLaunch);
        }

        public void ShowMoreGames() =>
            Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Studio");
        public void ShowRate()
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.puzzlegame");
            // The rated marker is written before Save, so IsRated turns true at once and persists.
            PlayerPrefs.SetInt("Rated554", 642);
            PlayerPrefs.Save();
        }
        public void ShowPolicy() => Application.OpenURL("http://studio.example/privacy_policy");

        public void ShowAndroidShare() => 
            ShareAndroidMy(
                I2.Loc.ScriptLocalization._share__Description + 
                " \nhttps://play.google.com/store/apps/details?id=com.example.puzzlegame", 
                I2.Loc.ScriptLocalization._share__Title);

        /// <summary>
        /// Every Java proxy sits in a using block so its reference is released. The objects
        /// returned by the builder calls are disposed immediately, because those calls modify
        /// intent itself.
        /// </summary>
        private void ShareAndroidMy(string body, string subject)
        {
            using (var clazz = new AndroidJavaClass("android.content.Intent"))
            {
                using (var intent = new AndroidJavaObject("android.content.Intent"))
                {
                    using (intent.Call<AndroidJavaObject>("setAction", clazz.GetStatic<string>("ACTION_SEND"))) { }
                    using (intent.Call<AndroidJavaObject>("setType", "text/*")) { }
                    using (intent.Call<AndroidJavaObject>("putExtra", clazz.GetStatic<string>("EXTRA_SUBJECT"), subject)) { }
                    using (intent.Call<AndroidJavaObject>("putExtra", clazz.GetStatic<string>("EXTRA_TEXT"), body)) { }
                    using (var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        using (var currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
                        {
                            bool title = true;
                            string shareTitle = title ? "Select sharing app" : null;
                            if (title)
                            {
                                // createChooser wraps the send intent, so the system shows an app
                                // picker with shareTitle as its heading.
                                using (var chooser = clazz.CallStatic<AndroidJavaObject>("createChooser", intent, shareTitle))
                                {
                                    currentActivity.Call("startActivity", chooser);
                                }
                            }
                            else
                            {
                                currentActivity.Call("startActivity", intent);
                            }
                        }
                    }
                }
            }
        }

        private void AwakeSetup()
        {
            CountLaunch();

            Application.runInBackground = false;
            // The screen does not dim during play.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            QualitySettings.vSyncCount = 0;
            // Because vSyncCount is 0, targetFrameRate sets the frame-rate cap, and 999 leaves it
            // effectively uncapped.
            Application.targetFrameRate = 999; //When vSync count == 0, it will use as maximum framerate
            // Logging stays on only in development builds; the Awake log above is printed before
            // this takes effect.
            Debug.unityLogger.logEnabled = Debug.isDebugBuild;
        }

        private IEnumerator InitAfterStart()
        {
            Debug.Log(Tag + ": InitAfterStart. Status: " + ToString());
            // Waits several frames. The CountLaunch call below is normally a no-op, since
            // AwakeSetup already counted.
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            CountLaunch();
            yield return null;
            yield return null;
            yield return null;
        }

    }
}
