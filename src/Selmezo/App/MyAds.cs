/*
 * Controls ad start-up and tracking consent for a Unity scene, then starts the ad adapter with a
 * consent flag. On Start, PreInitCourutine decides whether tracking is allowed. It checks, in
 * order, the system advertising-identifier setting, a saved user answer and the country found by
 * an IP lookup. If none of these decides, it stops with preinitialisation done, and the next
 * interstitial or rewarded request goes through CheckStatusAndInitIfNeed. That request opens the
 * consent window, and UICourutine waits until SetUserAnswerOnTracking is called. Boolean flags on
 * the one instance form a shared state machine: each step sets its "receiving" flag and the guard
 * properties read them, so steps do not overlap and Init runs once.
 */
using Selmezo.Main.App;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Xml.Linq;
using UnityEngine;
using I2.Loc;
using UnityEngine.Analytics;
using UnityEngine.UI;
using TMPro;

namespace Selmezo.App
{
    /// <summary>
    /// Meant to exist once. Awake and OnEnable set Instance to the first object that runs and only
    /// log an error for any later one, which keeps running.
    /// </summary>
    public class MyAds : MonoBehaviour
    {
        //! STATIC STRINGS (Tag = ClassName)
        static readonly string Tag = $"{{{typeof(MyAds)}}}";

        /// <summary>
        /// Set by the first object whose Awake or OnEnable runs; other code reaches this component
        /// through it.
        /// </summary>
        public static MyAds Instance;

        /// <summary>
        /// The system's answer, written only by the advertising-identifier callback. While it is
        /// unknown, a request may still be made.
        /// </summary>
        private TrackingEnabledStatuses _paramSystemTrackingEnabled;
        /// <summary>
        /// True while the system request is pending. PreInitCourutine clears it after its wait loop
        /// whether or not the callback came.
        /// </summary>
        private bool _isSystemSettingsRecieving;

        /// <summary>
        /// The user's choice, read from PlayerPrefs or set by the consent window; unknown means
        /// there is no answer yet.
        /// </summary>
        private TrackingEnabledStatuses _paramUserAnswerTrackingEnabled;
        /// <summary>
        /// Set when preinit ends without a decision. While it is true IsCanToInit is false, so Init
        /// waits until UICourutine has an answer and clears it.
        /// </summary>
        private bool _isUserAnswerNeedToGet;
        /// <summary>
        /// True while the consent window waits. SetUserAnswerOnTracking clears it, which ends the
        /// waiting loop in UICourutine.
        /// </summary>
        private bool _isUserAnswerUIRecieving;

        /// <summary>
        /// True while GetIpCountry runs; it also stops a second lookup from starting at the same
        /// time.
        /// </summary>
        private bool _isLocationDetecting;
        /// <summary>
        /// Set once a lookup returns a valid two-letter code; it is never cleared here, so later
        /// lookups are skipped.
        /// </summary>
        private bool _isLocationDetected;

        /// <summary>
        /// Opened and closed only through GDPRWindowSetActive, which also hides the banner and
        /// brings it back.
        /// </summary>
        public GameObject GDPRWindow;

        /// <summary>
        /// Text that UpdateUI fills; it may be left unassigned, since every use checks for null.
        /// </summary>
        public TextMeshProUGUI TrackingStatusNotice;

        /// <summary>
        /// UpdateUI makes it clickable only when the user may still change the answer; it may be
        /// unassigned.
        /// </summary>
        public Button TrackingSettingsUIButton;

        /// <summary>
        /// Cache guard, so PlayerPrefs is read once per object by LoadAdsStatus.
        /// </summary>
        private bool _isInAppPlayerPrefsStatusLoaded;
        private bool _needToShowAds;

        /// <summary>
        /// Must be assigned in the inspector before any guard runs, because the guard properties
        /// read IsRewardedVideoIntegrated from it directly.
        /// </summary>
        [SerializeField]
        Selmezo.Main.App.AdAdapterBase adAdapter;

        #region InitializeAndStart

        /// <summary>
        /// Callback passed to the show methods. Each path calls it once, sometimes only after the
        /// consent window closes.
        /// </summary>
        public delegate void AdsDelegate();

        /// <summary>
        /// Statuses shown by UpdateUI. The System ones mean the choice was made without the user,
        /// and the Restart ones mean a new answer differs from the one Init used.
        /// </summary>
        enum trackingStatuses
        {
            Fetching,
            Enabled,
            Disabled,
            EnabledSystem,
            DisabledSystem,
            EnabledRestart,
            DisabledRestart,
            FetchingUI,
        }
        /// <summary>
        /// Starts at Fetching, the first member, until PreInitCourutine sets it.
        /// </summary>
        private trackingStatuses _thisAppTrackingNoticeStatus;

        /// <summary>
        /// The status Init passed to the adapter; it stays unknown until Init runs, and
        /// SetUserAnswerOnTracking compares against it.
        /// </summary>
        private TrackingEnabledStatuses _thisAppTrackingEnabled;

        // This constant will show if we get errors from platform
        private readonly string _systemSettingsERRORinitalValue = "*InitialValue*";
        /// <summary>
        /// These markers take the place of the system error text in analytics, so a missing or
        /// blank error can still be told apart.
        /// </summary>
        private readonly string _systemSettingsERRORisNull = "*ErrorIsNull*";
        private readonly string _systemSettingsERRORisEmpty = "*ErrorIsEmpty*";
        private readonly string _systemSettingsERRORRnoCallBack = "*NoCallBack*";
        /// <summary>
        /// Set when more than 3 s pass with no callback; that value ends the wait loop in
        /// PreInitCourutine.
        /// </summary>
        private readonly string _systemSettingsERRORRtimeExceed = "*TimeExceed*";
        private readonly string _systemSettingsERRORcantRecieve = "*CantReceive*";

        /// <summary>
        /// Holds the last two-letter code, or one of the error markers below when a lookup fails.
        /// </summary>
        private string _paramLocation = "*InitialValue*";

        /// <summary>
        /// These markers serve as exception messages in GetIpCountry and as analytics values, one
        /// per kind of failure.
        /// </summary>
        private readonly string _paramLocationErrorNoError = "*NoError*";
        private readonly string _paramLocationErrorIsNull = "*ErrorCountryIsNull*";
        private readonly string _paramLocationErrorIsEmpty = "*ErrorCountryIsEmpty*";
        private readonly string _paramLocationErrorIsXX = "*ErrorCountryXX*";
        /// <summary>
        /// Thrown for a response whose length is not 2; the raw response stays in _paramLocation.
        /// </summary>
        private readonly string _paramLocationErrorIsNo2Chars = "*ErrorCountryNo2Chars*";  // wrong code

        /// <summary>
        /// Checked by exact, case-sensitive equality against _paramLocation. A match means the
        /// consent window asks the user instead of tracking being turned on automatically.
        /// </summary>
        private string[] _euCountries = new string[] {

                        "LI", // "Lichtenstein"
                        "NO", // "Norway"
                        "IS", // "Iceland"
                        "CH", // "Switzerland"
                        "BE", // "Belgium"
                        "BG", // "Bulgaria"
                        "CZ", // "Czechia"
                        "DK", // "Denmark"
                        "DE", // "Germany"
                        "EE", // "Estonia"
                        "IE", // "Ireland"
                        "GR", // "Greece"
                        "ES", // "Spain"
                        "FR", // "France"
                        "HR", // "Croatia"
                        "IT", // "Italy"
                        "CY", // "Cyprus"
                        "LV", // "Latvia"
                        "LT", // "Lithuania"
                        "LU", // "Luxembourg"
                        "HU", // "Hungary"
                        "MT", // "Malta"
                        "NL", // "Netherlands"
                        "AT", // "Austria"
                        "PL", // "Poland"
                        "PT", // "Portugal"
                        "RO", // "Romania"
                        "SI", // "Slovenia"
                        "SK", // "Slovakia"
                        "FI", // "Finland"
                        "SE", // "Sweden"
                        "UK", // "UnitedKingdom"
                        "GB", // "GreatBritain"
                    };

        /// <summary>
        /// When true, an undecided consent goes to GDPRWindow and the answer is saved. When false,
        /// UICourutine records "disabled" without asking.
        /// </summary>
        private readonly bool _isUIintegrated = true;

        /// <summary>
        /// Allows one system request per object: only while no answer has come and none is pending.
        /// </summary>
        bool IsSystemSettingsCanRecieve
        {
            get
            {
                // Once the callback sets enabled or disabled, this stays false, so the request is
                // not repeated.
                return _paramSystemTrackingEnabled == TrackingEnabledStatuses.unknown   // NO => answer already recieved
                    && !_isSystemSettingsRecieving      // NO => mean we already recieving
                    && MyApp.IsActive;
            }
        }

        /// <summary>
        /// Decides whether CheckStatusAndInitIfNeed may open the consent window. Preinit must be
        /// finished and must have asked for an answer, no answer may be held yet, and no other step
        /// may be running.
        /// </summary>
        bool _isUserAnswerUIcanToGet
        {
            get
            {
                // Ads enabled, or rewarded video integrated, lets this pass, so rewarded video can
                // still ask for consent after ads are turned off.
                return (NeedToShowAds     // NO => no ads at all in this app
                       || adAdapter.IsRewardedVideoIntegrated)                      // NO
                       && _isPreInitialized                     // NO
                       && _isUserAnswerNeedToGet
                       && _paramUserAnswerTrackingEnabled is TrackingEnabledStatuses.unknown// NO => we already got answer
                       && !_isInitialized                           // NO => already initialized
                       && !_isPreInitCourutine                      // NO => mean we already recieving
                       && !_isLocationDetecting                     // NO => mean we still recieving location
                       && !_isSystemSettingsRecieving               // NO => mean we still recieving system answer
                       && !_isUserAnswerUIRecieving;                // NO => mean we already recieving
            }
        }

        /// <summary>
        /// Read by UICourutine just before it shows the window; false once an answer exists.
        /// </summary>
        bool IsUserAnswerUICanRecieve => _paramUserAnswerTrackingEnabled is TrackingEnabledStatuses.unknown // NO => we already have answer
                                        && MyApp.IsActive;

        /// <summary>
        /// Both flags must be false, so after one service finds the country the second call in
        /// PreInitCourutine is skipped.
        /// </summary>
        bool IsCanConnectToLocationService =>
                                       !_isLocationDetected     // mean we already detected locaton
                                       && !_isLocationDetecting  // mean we already detecting location
                                       && MyApp.IsActive;

        /// <summary>
        /// Loads on first read, so code that runs before Awake still gets the stored value.
        /// </summary>
        public bool NeedToShowAds
        {
            get
            {
                if (!_isInAppPlayerPrefsStatusLoaded)
                {
                    LoadAdsStatus();
                }
                return _needToShowAds;
            }
        }

        /// <summary>
        /// True until Init succeeds, as long as there is any ad use at all.
        /// </summary>
        bool _isNeedToInit => (NeedToShowAds      // NO => no ads at all in this app
                             || adAdapter.IsRewardedVideoIntegrated)                       // NO => ads is integrated
                             && !_isInitialized;                        // NO => already initialized

        /// <summary>
        /// Preinit is needed only once, and not after Init.
        /// </summary>
        bool _isNeedToPreInit => (NeedToShowAds   // NO => no ads at all in this app
                                || adAdapter.IsRewardedVideoIntegrated)                    // NO => ads is integrated
                                && !_isPreInitialized                      // NO => mean we already recieving
                                && !_isInitialized;                        // NO =>

        /// <summary>
        /// Extra gates keep preinit from starting while any of its own steps is still running.
        /// </summary>
        bool IsCanToPreInit => _isNeedToPreInit             // yes
                             && !_isLocationDetecting      // mean location is not detecting now
                             && !_isSystemSettingsRecieving// mean system settings is not gettig now
                             && !_isUserAnswerUIRecieving  // mean user is not answer on ui
                             && MyApp.IsActive;

        /// <summary>
        /// Init needs preinit finished and no answer still pending. Callers therefore set
        /// _isPreInitialized, and clear _isUserAnswerNeedToGet, before they call Init.
        /// </summary>
        bool IsCanToInit => _isNeedToInit    // yes
                          && _isPreInitialized   // mean we got all preliminary setting already
                          && !_isUserAnswerUIRecieving    // mean user is not answer anymore
                          && !_isUserAnswerNeedToGet
                          && MyApp.IsActive;

        /// <summary>
        /// Re-entry guard for PreInitCourutine; every exit path of that coroutine clears it.
        /// </summary>
        private bool _isPreInitCourutine = false;
        private bool _isInitialized = false;
        private bool _isPreInitialized = false;
        /// <summary>
        /// Tracks whether this class asked the adapter for a banner, so ShowBanner and HideBanner
        /// are not called twice.
        /// </summary>
        private bool _isBannerShown = false;
        /// <summary>
        /// Remembers that the consent window hid a visible banner, so the banner comes back when
        /// the window closes.
        /// </summary>
        private bool _isBannerNeedToShowAfterGDPRWindow = false;

        #endregion


        /// <summary>
        /// Set and cleared by the adapter callbacks below. Init and UICourutine also clear it.
        /// </summary>
        public bool MyFlagRewardedAdsIsReady => _myFlagRewardedAdsIsReady;
        private bool _myFlagRewardedAdsIsReady;

        public bool MyFlagInterstitialAdsIsReady => _myFlagInterstitialAdsIsReady;

        private bool _myFlagInterstitialAdsIsReady = false;

        #region varibles and lifecycle

        /// <summary>
        /// Lazy-load guard for the counter, which is kept across sessions in PlayerPrefs.
        /// </summary>
        bool _cntInterstitialLoaded;
        int _cntInterstitial;

        /// <summary>
        /// Stored under the "cntInt423" key. ShowInterstitial increments it on each call and shows
        /// ads only once it reaches 5.
        /// </summary>
        internal int CntInterstitial
        {
            get
            {
                // The first read loads the stored value, or 0 when the key is absent.
                if (!_cntInterstitialLoaded)
                {
                    _cntInterstitial = PlayerPrefs.GetInt("cntInt423", 0);
                    _cntInterstitialLoaded = true;
                }
                Debug.LogWarning(Tag + " _cntInterstitial GET= " + _cntInterstitial);
                return _cntInterstitial;
            }
            set
            {
                // Writes and saves only on a change, so each ShowInterstitial call leads to one
                // PlayerPrefs.Save.
                if (value != _cntInterstitial)
                {
                    _cntInterstitial = value;
                    PlayerPrefs.SetInt("cntInt423", _cntInterstitial);
                    PlayerPrefs.Save();

                    Debug.LogWarning(Tag + " _cntInterstitial SET= " + _cntInterstitial);
                }
            }
        }


        /// <summary>
        /// Registers the instance, then loads the ads flag early so that OnEnable's check sees the
        /// stored value.
        /// </summary>
        void Awake()
        {
            Debug.Log(Tag + " === Awake ===");
            if (Instance == null)
            {
                Instance = this;
            }

            if (Instance != this)
            {
                Debug.LogError(Tag + " several instances!");
            }
            LoadAdsStatus();
        }

        void OnEnable()
        {
            Debug.Log(Tag + " === OnEnable ===");
            if (Instance == null)
            {
                Instance = this;
            }

            if (Instance != this)
            {
                Debug.LogError(Tag + " several instances!");
            }

            // Takes down a banner left up when ads are off for good.
            if (!NeedToShowAds)
            {
                HideBanner();
            }

            // Refreshes the notice each time the object is enabled, so it matches the current
            // status.
            UpdateUI();
        }

        // Use this for initialization
        void Start()
        {
            Debug.Log(Tag + " === Start ===");


            // Start-up path: preinit begins on its own, but Init may still wait for the user's
            // answer.
            StartCoroutine(PreInitCourutine());

        }

        #endregion

        //! Load(), Update() and Save() in memory status 'NeedToShowAds'
        #region Save load 'NeedToShowAds'

        void LoadAdsStatus()
        {

            if (!_isInAppPlayerPrefsStatusLoaded)
            {

                // Only the stored value 254343 means ads are off; an absent key (0) or any other
                // value leaves them on.
                _needToShowAds = PlayerPrefs.GetInt("42345",
                        0) != 254343;     // 254343 == TurnOff ; 0 == not set


                if (_needToShowAds)
                {
                    LoadAdsStatusAdditional();
                }
                // Set after loading, so later reads of NeedToShowAds return the cached value.
                _isInAppPlayerPrefsStatusLoaded = true;
            }
        }

        private void LoadAdsStatusAdditional()
        {
        }

        /// <summary>
        /// Turns ads off for good through the same key LoadAdsStatus reads. ShowRewardedVideo does
        /// not check this flag, so rewarded video still plays.
        /// </summary>
        public void TurnOffAdsInApp()
        {
            if (NeedToShowAds)
            {
                _needToShowAds = false;
                PlayerPrefs.SetInt("42345", 254343);
                PlayerPrefs.Save();
                HideBanner();
            }
        }

        #endregion



        #region Selmezo 3.0

        /// <summary>
        /// Path for show requests made before Init. It starts preinit if it can, opens the consent
        /// window if preinit left the answer open, or inits with a known answer; otherwise it only
        /// logs. In every branch the callback is called once.
        /// </summary>
        void CheckStatusAndInitIfNeed(AdsDelegate callback)
        {
            if (_isNeedToInit)
            {
                if (IsCanToPreInit)
                {
                    Debug.LogWarning($"{Tag} MyAds was not preInitialized yet");
                    // The callback runs at once while preinit goes on in the background, so this
                    // request shows no ad.
                    StartCoroutine(PreInitCourutine());
                    callback?.Invoke();
                    return;
                }
                else
                {
                    Debug.Log(Tag + " _isUserAnswerUIcanToGet = " + _isUserAnswerUIcanToGet);
                    Debug.Log($"===\n NeedToShowAds = {NeedToShowAds} ||  IsRewardedVideoIntegrated = {adAdapter.IsRewardedVideoIntegrated}\n" +
                        $" _isPreInitialized = {_isPreInitialized}\n" +
                        $" _isUserAnswerNeedToGet = {_isUserAnswerNeedToGet}\n" +
                        $" _paramUserAnswerTrackingEnabled = {_paramUserAnswerTrackingEnabled}\n" +
                        $" _isInitialized = {_isInitialized}\n" +
                        $" _isPreInitCourutine = {_isPreInitCourutine}\n" +
                        $" _isLocationDetecting = {_isLocationDetecting}\n" +
                        $" _isSystemSettingsRecieving = {_isSystemSettingsRecieving}\n" +
                        $" _isUserAnswerUIRecieving = {_isUserAnswerUIRecieving}"
                        );
                    if (_isUserAnswerUIcanToGet)
                    {
                        Debug.Log("=== StartCoroutine(UICourutine(callback)); ===");
                        // UICourutine calls the callback after the user answers, so this branch
                        // returns without calling it here.
                        StartCoroutine(UICourutine(callback));

                        return;
                    }
                    else
                    {
                        if (_paramUserAnswerTrackingEnabled != TrackingEnabledStatuses.unknown)
                        {
                            Debug.LogWarning(Tag + " Cant to get user answer. But we already have answer:" + _paramUserAnswerTrackingEnabled);
                            // Init may still refuse, for example while _isUserAnswerNeedToGet is
                            // set, and then only logs.
                            Init(_paramUserAnswerTrackingEnabled);
                        }
                        else Debug.LogWarning(Tag + " Cant to get user answer.");
                    }
                }
            }
            else Debug.LogWarning(Tag + (_isInitialized ? " Already initialized" : " No reason to init."));
            callback?.Invoke();
            return;
        }

        /// <summary>
        /// Decides consent in three steps, each of which can end the coroutine by calling Init.
        /// First the system setting, where a disabled setting decides. Then a saved user answer.
        /// Then the IP country, where a detected country not in _euCountries enables tracking. If
        /// none of them decides, it marks that a user answer is needed and stops.
        /// </summary>
        IEnumerator PreInitCourutine()
        {

            // Start and CheckStatusAndInitIfNeed can both start this coroutine, and the guard
            // keeps the two runs from overlapping.
            if (_isPreInitCourutine)
            {
                yield break;
            }

            _isPreInitCourutine = true;
            _thisAppTrackingNoticeStatus = trackingStatuses.Fetching;
            // Shows the fetching notice at once, with the settings button disabled, while the
            // checks run.
            UpdateUI();


            // Waits one frame and then 0.1 s before reading the guards.
            yield return null;
            yield return new WaitForSeconds(0.1f);

            Debug.Log(Tag + " PreInitCourutine");


            if (IsCanToPreInit)
            {

                #region SystemSettings
                //STEP 1. Get system tracking settings

                string systemSettingsERROR = _systemSettingsERRORinitalValue;
                // Asks the platform at most once. Later preinit runs go straight to the
                // cant-receive marker.
                if (IsSystemSettingsCanRecieve)
                {
                    _isSystemSettingsRecieving = true;
                    Debug.Log(Tag + " SystemSettingsRecieving");
                    // Stays at the no-callback marker until the callback replaces it with the
                    // platform's error value; the wait loop below depends on this.
                    systemSettingsERROR = _systemSettingsERRORRnoCallBack;

                    // The call's return value becomes the receiving flag. On a platform that does
                    // not support the request it is false, and the wait loop is skipped.
                    _isSystemSettingsRecieving = Application.RequestAdvertisingIdentifierAsync(
                        (advertisingId, trackingEnabled, error) =>
                        {
                            Debug.Log(Tag + " advertisingId " + advertisingId + " " + trackingEnabled + " " + error);
                            systemSettingsERROR = error;
                            _isSystemSettingsRecieving = false;
                            _paramSystemTrackingEnabled = trackingEnabled ? TrackingEnabledStatuses.enabled : TrackingEnabledStatuses.disabled;
                        });
                }
                else
                {
                    systemSettingsERROR = _systemSettingsERRORcantRecieve;
                }


                // The timeout counts game time from here. Each pass waits 1 s; the first check
                // that finds more than 3 s gone sets the time-exceeded marker, which ends the
                // loop, usually on the third or fourth pass.
                float startTime = Time.time;

                // wait system answer, let it time to call CB
                // END waiting when:     1) someone already answer
                //                   or  2) there is no chance the some one answer
                while (_isSystemSettingsRecieving
                    && systemSettingsERROR == _systemSettingsERRORRnoCallBack
                    && _paramSystemTrackingEnabled == TrackingEnabledStatuses.unknown)
                {
                    Debug.Log(Tag + " Recieving system settings...");

                    yield return new WaitForSeconds(1f);
                    if (_isSystemSettingsRecieving
                        && systemSettingsERROR == _systemSettingsERRORRnoCallBack
                        && _paramSystemTrackingEnabled == TrackingEnabledStatuses.unknown
                        && Time.time - startTime > 3f)
                    {
                        systemSettingsERROR = _systemSettingsERRORRtimeExceed;
                    }
                }

                // Cleared whatever the outcome. A callback that comes later can still set
                // _paramSystemTrackingEnabled.
                _isSystemSettingsRecieving = false;

                // An error value that is null or empty is logged as its own marker, so the event
                // always carries readable text.
                if (systemSettingsERROR == null)
                {
                    systemSettingsERROR = _systemSettingsERRORisNull;
                }
                else if (systemSettingsERROR == string.Empty)
                {
                    systemSettingsERROR = _systemSettingsERRORisEmpty;
                }

                #region logSystemSettings
                Analytics.CustomEvent(Tag, new Dictionary<string, object>
                        {
                            {"SystemEnabled", _paramSystemTrackingEnabled},
                            {"SystemError", systemSettingsERROR},
                        });

                #endregion

                // Only a system "disabled" ends preinit here; unknown and enabled both go on to
                // the saved user answer.
                switch (_paramSystemTrackingEnabled)
                {
                    // STEP 2. If the system forbids tracking, init with disabled tracking, otherwise go on
                    case TrackingEnabledStatuses.unknown:
                        break;

                    case TrackingEnabledStatuses.enabled:
                        break;

                    case TrackingEnabledStatuses.disabled:
                        _thisAppTrackingNoticeStatus = trackingStatuses.DisabledSystem;
                        _isPreInitCourutine = false;
                        _isPreInitialized = true;
                        // The flags are set before Init, because IsCanToInit needs
                        // _isPreInitialized to be true.
                        Init(_paramSystemTrackingEnabled);
                        UpdateUI();
                        yield break;
                }

                #endregion
                #region UserSavedAnswer
                // A saved enabled or disabled answer decides without a lookup; unknown goes on to
                // the location step.
                _paramUserAnswerTrackingEnabled = GetUserSavedAnswer();
                Debug.Log(Tag + " Recieving User Saved Answer...");

                switch (_paramUserAnswerTrackingEnabled)
                {
                    case TrackingEnabledStatuses.unknown:         // if UserIsNotAnswer
                        break;                              // => nothing
                    case TrackingEnabledStatuses.enabled:         // if UserIsAnswer
                    case TrackingEnabledStatuses.disabled:      // if UserIsAnswer
                        _thisAppTrackingNoticeStatus = _paramUserAnswerTrackingEnabled == TrackingEnabledStatuses.enabled ? trackingStatuses.Enabled : trackingStatuses.Disabled;
                        _isPreInitCourutine = false;
                        _isPreInitialized = true;
                        Init(_paramUserAnswerTrackingEnabled);
                        UpdateUI();
                        yield break;
                }
                #endregion

                #region Location(STEP 3)

                // Tries the first service, with up to 3 attempts. Its delays are 1, 3 and 10 s,
                // about 14 s plus download time if all attempts fail.
                if (IsCanConnectToLocationService)
                {
                    yield return StartCoroutine(GetIpCountry(1, 3));
                }

                // The second service is tried only if the first found no country, as
                // IsCanConnectToLocationService checks.
                if (IsCanConnectToLocationService)
                {
                    yield return StartCoroutine(GetIpCountry(2, 3));
                }

                bool isUserInEU = false;
                // The array is searched linearly and stops at the first match.
                foreach (string euCountry in _euCountries)
                {
                    if (Equals(_paramLocation, euCountry))
                    {
                        isUserInEU = true;
                        break;
                    }
                }

                // An unknown location is not taken as outside the EU: the user is asked then.
                if (_isLocationDetected && !isUserInEU)
                {
                    _thisAppTrackingNoticeStatus = trackingStatuses.EnabledSystem;
                    _isPreInitialized = true;
                    _isPreInitCourutine = false;
                    Init(TrackingEnabledStatuses.enabled);
                    UpdateUI();
                    yield break;
                }

                #endregion

                //! Preinit done, the user answer is received via UI
                Debug.Log(Tag + " Need to get user answer via UI...");
                // Holds Init back through IsCanToInit until UICourutine gets an answer.
                _isUserAnswerNeedToGet = true;
                _myFlagRewardedAdsIsReady = false;

                _isPreInitialized = true;
                _isPreInitCourutine = false;
                // FetchingUI makes the settings button clickable, so the user can open the consent
                // window now.
                _thisAppTrackingNoticeStatus = trackingStatuses.FetchingUI;
                UpdateUI();


                // With no window to show, the request goes straight to CheckStatusAndInitIfNeed,
                // which records a default answer through UICourutine.
                if (!_isUIintegrated)
                {
                    CheckStatusAndInitIfNeed(null);
                }
                yield break;
            }
            else
            {
                // Reached when preinit is not needed or is blocked, for example while
                // MyApp.IsActive is false or a step is still running.
                if (_isInitialized)
                {
                    Debug.LogWarning(Tag + " Already initialized!");
                }
                else
                {
                    Debug.LogWarning(Tag + " Is not ready or no reason to initialize!");
                }
            }



            // Cleared so that a later call can start preinit again.
            _isPreInitCourutine = false;
        }

        /// <summary>
        /// Maps a status to the adapter's consent flag: enabled gives true, disabled or unknown
        /// gives false. Only the first call that passes IsCanToInit reaches the adapter, and later
        /// calls only log.
        /// </summary>
        void Init(TrackingEnabledStatuses status)
        {
            if (IsCanToInit)
            {
                _thisAppTrackingEnabled = status;
                bool hasConsent;

                switch (status)
                {
                    case TrackingEnabledStatuses.enabled:
                        hasConsent = true;
                        break;
                    case TrackingEnabledStatuses.disabled:
                        hasConsent = false;
                        break;
                    case TrackingEnabledStatuses.unknown:
                    default:
                        hasConsent = false;

                        break;
                }

                #region log Init
                // Logs the status Init uses, which is separate from the UI answer event.
                Analytics.CustomEvent(Tag, new Dictionary<string, object>
                        {
                            {"TrackingEnabled", _thisAppTrackingEnabled},
                        });

                #endregion
                // Both ready flags are cleared when the adapter starts, so they become true again
                // only after its load callbacks run.
                _myFlagRewardedAdsIsReady = false;
                _myFlagInterstitialAdsIsReady = false;

                // Reset so that the next ShowBanner asks the newly started adapter for a banner.
                _isBannerShown = false;

                adAdapter.Init(hasConsent);
                _isInitialized = true;

                Debug.Log(Tag + " Initialized, hasConsent = " + hasConsent);

            }
            else Debug.LogWarning(Tag + (_isInitialized ? " Is already initialized" : " No oppotunity to init."));
        }

        #endregion


        #region IP&GetStatus


        /// <summary>
        /// Looks up the country code through one of three services chosen by serviceNumber; any
        /// other number leaves the address empty. It retries until a valid code arrives, maxRetries
        /// attempts are used, or MyApp.IsActive turns false. The result and the error are logged as
        /// analytics values keyed by service number.
        /// </summary>
        IEnumerator GetIpCountry(int serviceNumber = 1, int maxRetries = 5)
        {
            // A second start returns at once, so two lookups never run together.
            if (_isLocationDetecting)
            {
                Debug.LogWarning(Tag + " already getting ip country");
                yield break;
            }

            _isLocationDetecting = true;

            Exception debugException = null;

            string locationServiceUrl = string.Empty;

            switch (serviceNumber)
            {
                case 1:
                    locationServiceUrl = "http://api.wipmania.com/";
                    break;
                case 2:
                    locationServiceUrl = "http://ipinfo.io/country";
                    break;
                case 3:
                    string ipstackApiAcessKey = "YOUR_IPSTACK_ACCESS_KEY";
                    locationServiceUrl = $"http://api.ipstack.com/check?access_key={ipstackApiAcessKey}&output=xml&fields=country_code";
                    break;
            }

            if (string.IsNullOrEmpty(locationServiceUrl))
            {
                Debug.LogError(Tag + " no server !!!");
            }

            int connectionRetries = 0;

            // The loop ends as soon as any lookup sets _isLocationDetected.
            while (MyApp.IsActive && !_isLocationDetected && connectionRetries < maxRetries)
            {
                Debug.Log(Tag + " Connecting to location service " + locationServiceUrl);
                connectionRetries++;

                // Waits before every attempt, including the first: 1, 3, 10, 30 s, and 60 s from
                // the fifth attempt on. With maxRetries 3 only the first three delays are used.
                float sec = 60;

                if (connectionRetries == 1) { sec = 1f; }
                if (connectionRetries == 2) { sec = 3f; }
                if (connectionRetries == 3) { sec = 10f; }
                if (connectionRetries == 4) { sec = 30f; }

                yield return new WaitForSeconds(sec);


                var webClient = new WebClient();
                // The download runs beside the game; the frames go on until it ends.
                var download = webClient.DownloadStringTaskAsync(locationServiceUrl);
                // WaitUntil checks the task each frame, so the game keeps running during the
                // download.
                yield return new WaitUntil(() => download.IsCompleted);
                string locationResponse = string.Empty;

                try
                {
                    // GetResult rethrows a failed download, which the catch below logs before the
                    // next attempt.
                    locationResponse = download.GetAwaiter().GetResult();
                    Debug.Log(Tag + " Raw location response: " + locationResponse);

                    switch (serviceNumber)
                    {
                        case 1:
                            // Expects a response split by <br> and takes the second part. A
                            // response with no <br> raises IndexOutOfRangeException, which is
                            // caught.
                            _paramLocation = locationResponse.Replace("<br>", "~").Split('~')[1];
                            break;
                        case 2:
                            // Takes the first line of a plain-text reply.
                            _paramLocation = locationResponse.Split('\n')[0];
                            break;

                        case 3:
                            // Reads result/country_code from the XML reply. A missing element
                            // raises an exception that is caught below.
                            XElement doc = XDocument.Parse(locationResponse).Element("result");
                            _paramLocation = doc.Element("country_code").Value;
                            break;
                    }

                    // A valid code is two characters and not "XX". For example, "DE" marks the
                    // location as detected and clears any earlier exception.
                    if (!string.IsNullOrEmpty(_paramLocation) && _paramLocation.Length == 2 && _paramLocation != "XX")
                    {
                        _isLocationDetected = true;
                        debugException = null;
                    }
                    else
                    {
                        // A reply that is reachable but invalid ends the retries on this service
                        // at once. For example, "XX" sets connectionRetries to maxRetries and then
                        // throws the XX marker for the log.
                        connectionRetries = maxRetries;

                        if (_paramLocation == null)
                        {
                            _paramLocation = _paramLocationErrorIsNull;
                            throw new Exception(_paramLocationErrorIsNull);
                        }
                        if (_paramLocation == string.Empty)
                        {
                            _paramLocation = _paramLocationErrorIsEmpty;
                            throw new Exception(_paramLocationErrorIsEmpty);
                        }
                        // The raw value of the wrong length is kept in _paramLocation, and only
                        // the message carries the marker.
                        if (!string.IsNullOrEmpty(_paramLocation) && _paramLocation.Length != 2)
                        {
                            throw new Exception(_paramLocationErrorIsNo2Chars);

                        }
                        if (_paramLocation == "XX")
                        {
                            throw new Exception(_paramLocationErrorIsXX);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    debugException = e;
                }
                finally
                {
                    webClient.Dispose();
                }
            }

            // The message stays at the no-error marker unless the last attempt left an exception.
            string message = _paramLocationErrorNoError;

            if (debugException != null)
            {
                message = debugException.Message;
            }

            if (message == null)
            {
                message = _paramLocationErrorIsNull;
            }
            else if (message == string.Empty)
            {
                message = _paramLocationErrorIsEmpty;
            }

            Debug.Log(Tag + " Country" + serviceNumber + "=" + _paramLocation + "; chars=" + _paramLocation.Length + "; CountryError" + serviceNumber + "=" + message);

            #region logIPCountry
            // Keys carry the service number, for example Country1 and CountryError1, so both
            // services show up separately in one session's analytics.
            Analytics.CustomEvent(Tag, new Dictionary<string, object>
                {
                    {$"Country{serviceNumber}", _paramLocation},
                    {$"CountryError{serviceNumber}", message},
                });

            #endregion

            // Cleared only at the end, so IsCanConnectToLocationService stays false for the whole
            // lookup.
            _isLocationDetecting = false;
        }

        #endregion

        /// <summary>
        /// Reads the answer SetUserAnswerOnTracking saved. Only its two stored values map to
        /// disabled or enabled; a missing key or any other number gives unknown.
        /// </summary>
        TrackingEnabledStatuses GetUserSavedAnswer()
        {
            TrackingEnabledStatuses result = TrackingEnabledStatuses.unknown;
            if (PlayerPrefs.HasKey("TrackingKey542534"))
            {
                int value = PlayerPrefs.GetInt("TrackingKey542534", -1);
                if (value == 372189)
                {
                    result = TrackingEnabledStatuses.disabled;
                }
                else if (value == 574386)
                {
                    result = TrackingEnabledStatuses.enabled;
                }
            }
            return result;
        }

        #region privacy



        /// <summary>
        /// Handler for the settings button. After Init it opens the window so the user can change
        /// the answer; before Init it goes through CheckStatusAndInitIfNeed, which may open the
        /// window through UICourutine.
        /// </summary>
        public void ButtounShowGDPRWindow()
        {
            if (_isUIintegrated && _isInitialized)
            {
                GDPRWindowSetActive(true);
            }
            else
            {
                CheckStatusAndInitIfNeed(null);
            }
        }

        /// <summary>
        /// Hides a visible banner while the window is open and shows it again on close. A banner
        /// hidden for other reasons stays hidden, because the flag is set only when this code hid
        /// it.
        /// </summary>
        void GDPRWindowSetActive(bool isActive)
        {
            if (isActive)
            {
                if (_isBannerShown)
                {
                    _isBannerNeedToShowAfterGDPRWindow = true;
                }
                HideBanner();
            }
            else
            {
                if (_isBannerNeedToShowAfterGDPRWindow)
                    ShowBanner();
                _isBannerNeedToShowAfterGDPRWindow = false;
            }
            GDPRWindow.SetActive(isActive);
        }

        /// <summary>
        /// Waits for the consent answer, then calls Init with it and calls the callback. With
        /// _isUIintegrated false it records "disabled" at once. The callback runs on every path but
        /// the re-entry guard.
        /// </summary>
        IEnumerator UICourutine(AdsDelegate callback)
        {
            if (_isUserAnswerUIRecieving)
            {
                Debug.LogWarning(Tag + " already UI answer receiving...");
                yield break;
            }

            _isUserAnswerUIRecieving = true;
            // Cleared during the question; Init clears it again, and only the adapter's load
            // callback sets it.
            _myFlagRewardedAdsIsReady = false;

            if (_isUIintegrated)
            {
                // False when an answer already exists or MyApp.IsActive is false; then the window
                // is not opened.
                if (IsUserAnswerUICanRecieve)
                {
                    GDPRWindowSetActive(true);
                }
                else
                {
                    Debug.LogWarning(Tag + " cant receive UI answer now");
                    // No answer can come from a window that is not shown: this request ends, the next one asks again.
                    _isUserAnswerUIRecieving = false;
                    callback?.Invoke();
                    yield break;
                }
            }
            else
            {
                Debug.LogWarning(Tag + " UI not integrated. User answer by default is FALSE");
                // SetUserAnswerOnTracking clears the receiving flag, so the loop below ends at
                // once.
                SetUserAnswerOnTracking(false);
            }

            // Checks each frame until SetUserAnswerOnTracking clears the flag.
            while (_isUserAnswerUIRecieving)
            {
                Debug.Log(Tag + " Recieving user answer on UI...");
                yield return null;
            }

            Debug.Log(Tag + " Stop waiting for the answer.");

            // Must be cleared before Init, which refuses while an answer is still pending.
            _isUserAnswerNeedToGet = false;

            Init(_paramUserAnswerTrackingEnabled);
            callback?.Invoke();
        }

        /// <summary>
        /// Window handler that records the answer. After Init it only updates the notice and the
        /// saved value; the adapter keeps the earlier consent, and the notice shows a Restart
        /// status when the two differ.
        /// </summary>
        public void SetUserAnswerOnTracking(bool enabled)
        {
            _paramUserAnswerTrackingEnabled = enabled ? TrackingEnabledStatuses.enabled : TrackingEnabledStatuses.disabled;
            _thisAppTrackingNoticeStatus = _paramUserAnswerTrackingEnabled == TrackingEnabledStatuses.enabled ? trackingStatuses.Enabled : trackingStatuses.Disabled;


            // For example, if Init used enabled and the user now picks disabled, the notice
            // becomes DisabledRestart.
            if (_thisAppTrackingEnabled != TrackingEnabledStatuses.unknown && _thisAppTrackingEnabled != _paramUserAnswerTrackingEnabled)
            {
                _thisAppTrackingNoticeStatus = _paramUserAnswerTrackingEnabled == TrackingEnabledStatuses.enabled ? trackingStatuses.EnabledRestart : trackingStatuses.DisabledRestart;
            }
            UpdateUI();

            if (_isUIintegrated)
            {
                GDPRWindowSetActive(false);
                // Saves the answer so the next session's GetUserSavedAnswer finds it and skips the
                // question.
                PlayerPrefs.SetInt("TrackingKey542534", enabled ? 574386 : 372189);
                PlayerPrefs.Save();
            }

            // Cleared after the window is closed; this is what ends UICourutine's waiting loop.
            _isUserAnswerUIRecieving = false;
            #region log SetUserAnswer User answered at the ui
            Analytics.CustomEvent(Tag, new Dictionary<string, object>
                                {
                                    {"UIanswer", enabled},
                                });

            #endregion
        }

        /// <summary>
        /// Turns the notice status into the button state and the localised text; each case checks
        /// for null before it writes. The Fetching and System statuses disable the button, and the
        /// rest enable it.
        /// </summary>
        public void UpdateUI()
        {
            if (_isUIintegrated)
            {

                switch (_thisAppTrackingNoticeStatus)
                {
                    case trackingStatuses.Fetching:
                        if (TrackingSettingsUIButton != null)
                        {
                            TrackingSettingsUIButton.interactable = false;
                        }
                        if (TrackingStatusNotice != null)
                        {
                            // FetchingUI below shows the same text but enables the button, so the
                            // user can answer.
                            TrackingStatusNotice.text = ScriptLocalization._privacy__FetchingSettings;
                        }
                        break;

                    case trackingStatuses.FetchingUI:
                        if (TrackingSettingsUIButton != null)
                        {
                            TrackingSettingsUIButton.interactable = true;
                        }
                        if (TrackingStatusNotice != null)
                        {
                            TrackingStatusNotice.text = ScriptLocalization._privacy__FetchingSettings;
                        }
                        break;

                    case trackingStatuses.Enabled:
                        if (TrackingSettingsUIButton != null)
                        {
                            TrackingSettingsUIButton.interactable = true;
                        }
                        if (TrackingStatusNotice != null)
                        {
                            TrackingStatusNotice.text = ScriptLocalization._privacy__Enabled;
                        }
                        break;

                    case trackingStatuses.Disabled:
                        if (TrackingSettingsUIButton != null)
                        {
                            TrackingSettingsUIButton.interactable = true;
                        }
                        if (TrackingStatusNotice != null)
                        {
                            TrackingStatusNotice.text = ScriptLocalization._privacy__Disabled;
                        }

                        break;

                    case trackingStatuses.EnabledRestart:
                        if (TrackingSettingsUIButton != null)
                        {
                            TrackingSettingsUIButton.interactable = true;
                        }
                        if (TrackingStatusNotice != null)
                        {
                            // The restart text is added when the new answer differs from the
                            // consent Init used.
                            TrackingStatusNotice.text = ScriptLocalization._privacy__Enabled + ". " + ScriptLocalization._privacy__Restart;
                        }
                        break;

                    case trackingStatuses.DisabledRestart:
                        if (TrackingSettingsUIButton != null)
                        {
                            TrackingSettingsUIButton.interactable = true;
                        }
                        if (TrackingStatusNotice != null)
                        {
                            TrackingStatusNotice.text = ScriptLocalization._privacy__Disabled + ". " + ScriptLocalization._privacy__Restart;
                        }

                        break;

                    case trackingStatuses.EnabledSystem:
                        if (TrackingSettingsUIButton != null)
                        {
                            TrackingSettingsUIButton.interactable = false;
                        }
                        if (TrackingStatusNotice != null)
                        {
                            // System means the system setting or location decided, so the button
                            // is disabled and the text adds the ChangeSystem note.
                            TrackingStatusNotice.text = ScriptLocalization._privacy__Enabled + ". " + ScriptLocalization._privacy__ChangeSystem;
                        }
                        break;

                    case trackingStatuses.DisabledSystem:
                        if (TrackingSettingsUIButton != null)
                        {
                            TrackingSettingsUIButton.interactable = false;
                        }
                        if (TrackingStatusNotice != null)
                        {
                            TrackingStatusNotice.text = ScriptLocalization._privacy__Disabled + ". " + ScriptLocalization._privacy__ChangeSystem;
                        }
                        break;
                }

            }
        }
        #endregion

        #region Show

        /// <summary>
        /// Counts every call, and the count is saved, so ads start only from the fifth call onward.
        /// Calls 1 to 4 just run the callback. From call 5 on, an ad shows if Init has run;
        /// otherwise the call only starts the consent or Init path and shows nothing. The counter
        /// is not reset here.
        /// </summary>
        public void ShowInterstitial(AdsDelegate callback)
        {

            CntInterstitial++;

            if (CntInterstitial >= 5)
            {
                if (_isInitialized)
                {
                    // The callback is called whether or not an ad was shown.
                    if (MyApp.IsActiveForce && NeedToShowAds)
                    {
                        adAdapter.ShowInterstitial();
                    };

                    callback?.Invoke();
                }
                else
                {
                    CheckStatusAndInitIfNeed(callback);
                }
            }
            else
            {
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Needs Init first. The shown flag keeps a second call from asking the adapter for another
        /// banner.
        /// </summary>
        public void ShowBanner()
        {
            if (_isInitialized)
            {
                if (MyApp.IsActiveForce && NeedToShowAds && !_isBannerShown)
                {
                    adAdapter.ShowBanner();
                    _isBannerShown = true;
                }
            }
            else Debug.LogWarning(Tag + " Befor show banner you should initiazize ADs by showing interstitial or rewarded video");

        }

        /// <summary>
        /// Calls the adapter only for a banner this class showed.
        /// </summary>
        public void HideBanner()
        {
            if (_isBannerShown)
            {
                adAdapter.HideBanner();
                _isBannerShown = false;
            }
        }

        /// <summary>
        /// Not gated by NeedToShowAds, so it works after TurnOffAdsInApp; before Init it only
        /// starts the consent path.
        /// </summary>
        public void ShowRewardedVideo(AdsDelegate callback)
        {
            if (_isInitialized)
            {
                if (MyApp.IsActiveForce && adAdapter.IsRewardedVideoIntegrated)
                {
                    adAdapter.ShowRewardedVideo();
                }
                callback?.Invoke();
            }
            else
            {
                CheckStatusAndInitIfNeed(callback);
            }
        }
        #endregion


        #region OnEvents

        //ONINTERSTITIAL
        public void onInterstitialLoaded(bool isPrecache)
        {
            // Read through MyFlagInterstitialAdsIsReady; set on both a normal load and a precache
            // load.
            _myFlagInterstitialAdsIsReady = true;
        }

        public void onInterstitialFailedToLoad()
        {
            _myFlagInterstitialAdsIsReady = false;
        }

        public void onInterstitialShown()
        {
        }

        public void onInterstitialClosed()
        {
        }

        public void onInterstitialClicked()
        {
        }

        public void onInterstitialExpired()
        {
        }

        //ONREWARDED
        public void onRewardedVideoLoaded(bool precache)
        {
            // Read through MyFlagRewardedAdsIsReady; Init and UICourutine clear it again.
            _myFlagRewardedAdsIsReady = true;
        }

        public void onRewardedVideoFailedToLoad()
        {
            _myFlagRewardedAdsIsReady = false;
        }

        public void onRewardedVideoShown()
        {
        }

        public void onRewardedVideoFinished(double amount, string nameOfReward)
        {
        }

        public void onRewardedVideoClosed(bool finished)
        {
        }

        public void onRewardedVideoExpired()
        {
        }

        #endregion

    }
}
