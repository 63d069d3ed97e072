/*
 * Runs the menu side of the game: on start it loads the level list through FileUtils, builds pages
 * of level buttons, opens the main menu and starts the map music. Menus are GameObjects switched
 * on and off, and ShowWindow hides every window before it enables one window plus the background.
 * PlayLevel and StopLevel can pass through an interstitial ad whose callback finishes the switch,
 * with _levelToPlayAfterADs carrying the chosen level across the ad. A start counter kept in
 * PlayerPrefs holds back interstitials, the banner and the no-ads button until three levels have
 * been started.
 */
using System.Collections.Generic;
using UnityEngine;

public class GodScript : MonoBehaviour
{
    private static readonly string TAG = "[" + typeof(GodScript) + "]";

    /// <summary>
    /// Set in Awake so other scripts can reach this object; a later instance overwrites it.
    /// </summary>
    public static GodScript Instance;

    /// <summary>
    /// PlayerPrefs key for the highest won level. Start reads it into MaxWinLevel, which decides
    /// the page that opens first.
    /// </summary>
    public string KeyMaxWinLevel = "MaxWinLevel";

    public GameObject MenuMain;

    public GameObject MenuSettings;
    public GameObject MenuCrossPromo;
    public GameObject MenuPrivacy;
    public GameObject MenuPrivacyADs;

    public GameObject MenuSelectLevel;
    public GameObject MenuPause;
    public GameObject MenuGameOver;
    public GameObject MenuWin;

    public GameObject MenuBackGround;
    public GameObject PanelTop;

    public GameObject Game;

    public GameObject ButtonNoAds;

    public SwipeManiaScript SwipeManiaGame;

    [Header("Level List")]
    public GameObject LevelList;

    public GameObject PagePrefab;
    public int LevelsInOnePage;
    public GameObject LevelPrefab;
    public int MaxWinLevel;

    private GameObject[] _pages;
    /// <summary>
    /// One-based: page n is stored in _pages[n - 1].
    /// </summary>
    private int _currentPage;
    private List<Map> _maps;
    /// <summary>
    /// MapInf components in the same order as _maps. Update indexes it by LevelNumber - 1, so level
    /// numbers must run 1, 2, 3 and so on in list order.
    /// </summary>
    public static List<MapInf> MapsInMenu;

    /// <summary>
    /// PlayerPrefs key for the number of levels started so far, counted up in PlayLevelAfterAds.
    /// </summary>
    private string StartCountKey = "gui493";
    /// <summary>
    /// Holds the level chosen in PlayLevel until the interstitial callback, which takes no
    /// arguments, starts it.
    /// </summary>
    private Map _levelToPlayAfterADs;
    private FileUtils _levelGetter;
    private int StartCountValue;


    void Awake()
    {
        Instance = this;

        StartCountValue = PlayerPrefs.GetInt(StartCountKey, 0);
    }

    // Use this for initialization
    void Start()
    {
        _maps = new List<Map>();

        _levelGetter = new FileUtils("LinkFruit", "LinkFruit.dat");

        _maps = _levelGetter.GetLevels();

        MakePages();

        MaxWinLevel = PlayerPrefs.GetInt(KeyMaxWinLevel, 0);

        // Starting from the last page lets ShowPage clamp down to the page holding level
        // MaxWinLevel + 1. For example, with 20 levels per page and MaxWinLevel 25, 25 / 20 + 1
        // gives page 2, which holds levels 21 to 40.
        _currentPage = _pages.Length;
        ShowPage();

        ShowWindow(MenuMain);
        MusicBase.Instance.PlayMusic(MusicType.Map);
    }

    private void Update()
    {
        // Pressing W unlocks every level, marks it won with one star and a best score of 100, and
        // refreshes its button. Nothing is saved here.
        if (Input.GetKeyDown(KeyCode.W))
        {
            foreach (var level in _maps)
            {
                level.Locked = false;
                level.Win = true;
                level.Stars = 1;
                level.BestScore = 100;

                MapsInMenu[level.LevelNumber - 1].SetupLevel(level);
            }
        }

        // Escape quits only from the main menu, and only when no settings or privacy window is
        // open over it.
        if (Input.GetKeyDown(KeyCode.Escape) && MenuMain.activeSelf && !MenuSettings.activeSelf &&
            !MenuPrivacy.activeSelf && !MenuPrivacyADs.activeSelf)
        {
            Application.Quit();
        }
    }

    //making of level pages
    void MakePages()
    {
        MapsInMenu = new List<MapInf>();

        // Ceiling division: 45 levels at 20 per page gives 2 full pages plus 1 for the last 5
        // levels, so 3 pages. LevelsInOnePage must be above zero.
        var pagesCount = _maps.Count / LevelsInOnePage;
        if ((_maps.Count % LevelsInOnePage) != 0)
        {
            pagesCount++;
        }

        _pages = new GameObject[pagesCount];
        var pageNumber = 0;
        for (int i = 0; i < _maps.Count; i++)
        {
            var j = i + 1;
            // A new page starts at every index divisible by LevelsInOnePage, so at indexes 0, 20
            // and 40 with 20 per page. Pages start hidden and ShowPage picks the one to show.
            if (((j - 1) % LevelsInOnePage) == 0)
            {
                pageNumber++;
                _pages[pageNumber - 1] = Instantiate(PagePrefab, LevelList.transform);
                _pages[pageNumber - 1].name = pageNumber.ToString();
                _pages[pageNumber - 1].SetActive(false);
            }
            MakeLevelInList(_maps[i], _pages[pageNumber - 1].transform);
        }
    }

    //make level object
    void MakeLevelInList(Map Level, Transform parentTransform)
    {
        var levelObject = Instantiate(LevelPrefab);
        // SetParent keeps the world position by default, so the local position and scale are reset
        // to fit the page's layout.
        levelObject.transform.SetParent(parentTransform);
        levelObject.transform.localPosition = new Vector3(0, 0, 0);
        levelObject.transform.localScale = new Vector3(1, 1, 1);
        levelObject.name = Level.LevelNumber.ToString();
        levelObject.GetComponent<MapInf>().SetupLevel(Level);
        MapsInMenu.Add(levelObject.GetComponent<MapInf>());
    }

    public void UiNextPageButton()
    {
        SoundBase.Instance.PlayOneShot(SoundBase.Instance.click);
        _currentPage++;
        // Paging wraps around: going past the last page gives page 1, and going back from page 1
        // gives the last page.
        if (_currentPage > _pages.Length)
        {
            _currentPage = 1;
        }

        ShowPage(_currentPage);
    }

    public void UiPreviousPageButton()
    {
        SoundBase.Instance.PlayOneShot(SoundBase.Instance.click);
        _currentPage--;
        if (_currentPage < 1)
        {
            _currentPage = _pages.Length;
        }

        ShowPage(_currentPage);
    }

    /// <summary>
    /// With no argument it recomputes _currentPage, capping it at the page of the next unbeaten
    /// level and keeping it within 1 to _pages.Length. An explicit page number is only clamped and
    /// leaves _currentPage unchanged. Afterward exactly one page is active, or none if there are no
    /// pages.
    /// </summary>
    private void ShowPage(int PageNumber = -1)
    {
        if (PageNumber == -1)
        {
            if (_currentPage > ((MaxWinLevel / LevelsInOnePage) + 1))
            {
                _currentPage = (MaxWinLevel / LevelsInOnePage) + 1;
            }
            if (_currentPage > _pages.Length)
            {
                _currentPage = _pages.Length;
            }
            if (_currentPage < 1)
            {
                _currentPage = 1;
            }
            PageNumber = _currentPage;
        }

        if (PageNumber > _pages.Length)
        {
            PageNumber = _pages.Length;
        }
        if (PageNumber < 1)
        {
            PageNumber = 1;
        }
        for (int i = 0; i < _pages.Length; i++)
        {
            if (PageNumber == (i + 1))
            {
                _pages[i].SetActive(true);
            }
            else
            {
                _pages[i].SetActive(false);
            }
        }
    }

    public void MoreGames()
    {
        Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Studio");
    }

    public void PrivacyPolicy()
    {
        Application.OpenURL("http://studio.example/privacy_policy");
    }

    public void Rate()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.fruit.link");
        PlayerPrefs.SetInt("Rated", 1);
        PlayerPrefs.Save();
    }

    public void PlayLevel(Map levelToPlay, bool showInterstitial)
    {
        SoundBase.Instance.PlayOneShot(SoundBase.Instance.click);
        // A locked level only plays the click sound.
        if (levelToPlay.Locked)
        {
            return;
        }

        MusicBase.Instance.PlayMusic(MusicType.Match3);
        HideAllWindows();
        _levelToPlayAfterADs = levelToPlay;

        // The interstitial needs the start count, an ads instance and the caller's
        // showInterstitial flag. When shown, its callback runs PlayLevelAfterAds; otherwise
        // PlayLevelAfterAds runs at once.
        if (IsAdStartCountReached() && (Selmezo.App.MyAds.Instance != null) && (showInterstitial))
        {
            Selmezo.App.MyAds.Instance.ShowInterstitial(PlayLevelAfterAds);
        }
        else
        {
            PlayLevelAfterAds();
        }
    }

    private void PlayLevelAfterAds()
    {
        HideAllWindows();
        Game.SetActive(true);
        PanelTop.SetActive(true);
        // The counter goes up before the banner check. So the third start shows a banner, because
        // the count is now 3, but skipped its interstitial, because the count was still 2 when
        // PlayLevel checked.
        StartCountValue++;
        PlayerPrefs.SetInt(StartCountKey, StartCountValue);
        PlayerPrefs.Save();
        SwipeManiaGame.StartLevel(_levelToPlayAfterADs);

        if ((IsAdStartCountReached()) && (Selmezo.App.MyAds.Instance != null))
        {
            Selmezo.App.MyAds.Instance.ShowBanner();
        }
    }

    public void StopLevel()
    {
        MusicBase.Instance.PlayMusic(MusicType.Map);

        // Unlike PlayLevel, leaving a level has no flag to skip the interstitial.
        if (IsAdStartCountReached() && (Selmezo.App.MyAds.Instance != null))
        {
            Selmezo.App.MyAds.Instance.ShowInterstitial(StopLevelAfterADs);
        }
        else
        {
            StopLevelAfterADs();
        }
    }

    private void StopLevelAfterADs()
    {
        ShowWindow(MenuSelectLevel);
    }

    public void ShowWindow(GameObject window)
    {
        SoundBase.Instance.PlayOneShot(SoundBase.Instance.click);
        // Hiding first leaves only the requested window and the background visible. The ShowPage
        // call also moves the level page back toward the next unbeaten level.
        HideAllWindows();

        UpdateNoAdsButton();
        ShowPage();

        // The banner shown during play is hidden only for the main menu; other windows keep it.
        if ((window == MenuMain) && (Selmezo.App.MyAds.Instance != null))
            Selmezo.App.MyAds.Instance.HideBanner();

        window.SetActive(true);
        MenuBackGround.SetActive(true);
    }

    private void HideAllWindows()
    {
        if (MenuMain != null)
        {
            MenuMain.SetActive(false);
        }

        if (MenuSettings != null)
        {
            MenuSettings.SetActive(false);
        }

        if (MenuCrossPromo != null)
        {
            MenuCrossPromo.SetActive(false);
        }

        if (MenuPrivacy != null)
        {
            MenuPrivacy.SetActive(false);
        }

        if (MenuPrivacyADs != null)
        {
            MenuPrivacyADs.SetActive(false);
        }

        if (MenuSelectLevel != null)
        {
            MenuSelectLevel.SetActive(false);
        }

        if (MenuPause != null)
        {
            MenuPause.SetActive(false);
        }

        if (MenuGameOver != null)
        {
            MenuGameOver.SetActive(false);
        }

        if (MenuWin != null)
        {
            MenuWin.SetActive(false);
        }

        if (MenuBackGround != null)
        {
            MenuBackGround.SetActive(false);
        }

        // The top panel and the game view are hidden too, so opening any window leaves the in-game
        // view.
        PanelTop.SetActive(false);
        Game.SetActive(false);
    }

    // get level by its number
    public Map GetLevel(int levelNumber)
    {
        // Numbers above the count wrap to the first level and negatives to the last, e.g. with 30 levels,
        // 31 looks up level 1 and -1 looks up level 30. Returns null when no level has the resulting number.
        if (levelNumber > _maps.Count)
        {
            levelNumber = 1;
        }

        if (levelNumber < 0)
        {
            levelNumber = _maps.Count;
        }

        Map gotLevel = null;
        // Searches by LevelNumber, so the position of a level in the list does not matter here.
        for (var i = 0; i < _maps.Count; i++)
        {
            if (_maps[i].LevelNumber == levelNumber)
            {
                gotLevel = _maps[i];
                break;
            }
        }

        return gotLevel;
    }

    // Save all levels
    public void SaveLevels()
    {
        // Writes the current in-memory state of every level through the same FileUtils object that
        // loaded them.
        _levelGetter.SaveAllLevels(_maps);
    }

    private bool IsAdStartCountReached()
    {
        // Three started levels is the threshold for interstitials, the banner and the no-ads
        // button.
        if (StartCountValue >= 3)
        {
            return true;
        }

        return false;
    }

    public void UpdateNoAdsButton()
    {
        // The button shows only when an ads instance exists, it reports that ads are still needed,
        // and the start count has been reached.
        if ((Selmezo.App.MyAds.Instance != null) && (Selmezo.App.MyAds.Instance.NeedToShowAds) && IsAdStartCountReached())
        {
            ButtonNoAds.SetActive(true);
        }
        else
        {
            ButtonNoAds.SetActive(false);
        }
    }
}
