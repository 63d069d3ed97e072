/*
 * Builds, in its constructor, the object graph the game scripts read and sets their public fields
 * to it. This covers the app, the camera, music and sound, a canvas holding every window, the
 * store, the ads with their consent window, the level-map prefabs, and the HUD, board and effect
 * prefabs of a level. Actions are registered by button name. Find adds its own lookups for close,
 * the map's level buttons and the language buttons. Command turns a swipe over grid cells into
 * mouse input. Print renders the active windows as text, reading the same fields back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Selmezo.App;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FruitLink.Start
{
    /// <summary>
    /// The game scene, built in code as the engine's scene would be: every object, window, prefab
    /// and reference that the scripts read. Art and sounds are blank named placeholders.
    /// </summary>
    public class GameScene : Scene
    {
        /// <summary>
        /// Indexed by ColorId - 1: ColorId 1 is red and 6 is purple. Cell prints the first three
        /// letters.
        /// </summary>
        static readonly string[] ColourNames = { "red", "orange", "yellow", "green", "blue", "purple" };

        readonly GodScript _god;
        readonly SwipeManiaScript _swipe;
        readonly Transform _screens;
        /// <summary>
        /// Set by Switch and read back by Print for the settings line.
        /// </summary>
        readonly Toggle _musicToggle;
        readonly Toggle _soundToggle;
        readonly my_button_language _language;
        readonly TextMeshProUGUI _privacyStatus;
        readonly Button _privacyButton;
        /// <summary>
        /// Set by Find from a requested 'language xxx' name just before the shared 'language NAME'
        /// action reads it.
        /// </summary>
        string _languageName;

        public GameScene()
        {
            MyApp app = Node("MyApp", null).AddComponent<MyApp>();

            GameObject camera = Node("Main Camera", null);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>().orthographicSize = 5;
            camera.transform.position = new Vector3(0, 0, -10);

            MusicBase music = Node("MusicBase", null).AddComponent<MusicBase>();
            music.MusicMap = new[] { new AudioClip("map theme 1"), new AudioClip("map theme 2") };
            music.MusicMatch3 = new[] { new AudioClip("match3 theme 1"), new AudioClip("match3 theme 2") };
            SoundBase sound = Node("SoundBase", null).AddComponent<SoundBase>();
            // Every public AudioClip field of SoundBase is found by reflection and gets a clip
            // named after the field, so a newly added clip field is filled too. The array fields
            // are not of type AudioClip and are set below.
            foreach (FieldInfo field in typeof(SoundBase).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
            {
                field.SetValue(sound, new AudioClip(field.Name));
            }
            // Names run from 1: Clips("select", 3) gives 'select 1' to 'select 3'.
            sound.SelectItem = Clips("select", 3);
            sound.itemDestroy = Clips("item destroy", 2);
            sound.drop = Clips("drop", 2);
            sound.gameOver = Clips("game over", 1);
            sound.complete = Clips("complete", 1);
            sound.star = Clips("star", 3);

            // Windows.
            GameObject canvas = Node("Canvas", null);
            _screens = canvas.transform;
            // Each window is passed active false and put under the canvas. Game has no parent, so
            // it is outside the canvas and not among ScreenResolution's Screens.
            GodScript god = Node("GodScript", null).AddComponent<GodScript>();
            _god = god;
            god.MenuBackGround = Node("MenuBackGround", _screens, false);
            god.MenuMain = Node("MenuMain", _screens, false);
            god.MenuSettings = Node("MenuSettings", _screens, false);
            god.MenuCrossPromo = Node("MenuCrossPromo", _screens, false);
            god.MenuPrivacy = Node("MenuPrivacy", _screens, false);
            god.MenuPrivacyADs = Node("MenuPrivacyADs", _screens, false);
            god.MenuSelectLevel = Node("MenuSelectLevel", _screens, false);
            god.PanelTop = Node("PanelTop", _screens, false);
            god.MenuPause = Node("MenuPause", _screens, false);
            god.MenuGameOver = Node("MenuGameOver", _screens, false);
            god.MenuWin = Node("MenuWin", _screens, false);
            god.Game = Node("Game", null, false);

            // Main menu.
            Transform main = god.MenuMain.transform;
            // play goes through GodScript.ShowWindow. settings and privacy go through Over, which
            // only sets their window active and leaves the main menu on.
            Button("play", Node("ButtonPlay", main), () => god.ShowWindow(god.MenuSelectLevel));
            Button("settings", Node("ButtonSettings", main), () => Over(god.MenuSettings));
            Button("privacy", Node("ButtonPrivacy", main), () => Over(god.MenuPrivacy));
            Button("cross promo window", Node("ButtonCrossPromoWindow", main), () => god.ShowWindow(god.MenuCrossPromo));
            Button("rate", Node("ButtonRate", main), app.ShowRate);
            Button("more games", Node("ButtonMoreGames", main), app.ShowMoreGames);
            Button("share", Node("ButtonShare", main), app.ShowAndroidShare);
            god.ButtonNoAds = Node("ButtonNoAds", main);
            // 'noads' is the key MyInAppStoreClass gives its no-ads product, so the store can find
            // that product from this button.
            MyInAppStoreItemClass noAds = god.ButtonNoAds.AddComponent<MyInAppStoreItemClass>();
            noAds.IndependentId = "noads";
            Button("no-ads", god.ButtonNoAds, noAds.BuyButton);
            CrossPromo crossPromo = god.MenuMain.AddComponent<CrossPromo>();
            crossPromo.AztecButton = Node("CrossPromoButton", main);
            Button("cross promo", crossPromo.AztecButton, crossPromo.AdsAztec);
            Button("back", Node("ButtonBack", god.MenuCrossPromo.transform), () => god.ShowWindow(god.MenuMain));

            // Settings, over the main menu.
            Transform settings = god.MenuSettings.transform;
            GameObject musicToggle = Node("ToggleMusic", settings);
            _musicToggle = musicToggle.AddComponent<Toggle>();
            ToggleMusic toggleMusic = musicToggle.AddComponent<ToggleMusic>();
            toggleMusic.MyToggle = _musicToggle;
            GameObject soundToggle = Node("ToggleSound", settings);
            _soundToggle = soundToggle.AddComponent<Toggle>();
            ToggleSound toggleSound = soundToggle.AddComponent<ToggleSound>();
            toggleSound.MyToggle = _soundToggle;
            // On and off are separate buttons, so a press sets a known state rather than flipping
            // it. Pressing 'music on' while the toggle is already on still calls
            // SwitchMusic(true).
            Button("music on", musicToggle, () => Switch(_musicToggle, true, toggleMusic.SwitchMusic));
            Button("music off", musicToggle, () => Switch(_musicToggle, false, toggleMusic.SwitchMusic));
            Button("sound on", soundToggle, () => Switch(_soundToggle, true, toggleSound.SwitchSound));
            Button("sound off", soundToggle, () => Switch(_soundToggle, false, toggleSound.SwitchSound));
            GameObject languageButton = Node("ButtonLanguage", settings);
            _language = languageButton.AddComponent<my_button_language>();
            _language.SelectedImage = languageButton.AddComponent<Image>();
            _language.En = new Sprite("flag English");
            _language.Ru = new Sprite("flag Russian");
            _language.Fr = new Sprite("flag French");
            _language.Sp = new Sprite("flag Spanish");
            // One entry serves every language. Find stores the requested name in _languageName and
            // redirects to this key.
            Button("language NAME", languageButton, () => _language.my_set_language(_languageName));
            Button("policy", Node("ButtonPolicy", settings), app.ShowPolicy);
            // close has no object of its own. CloseOver shuts one open over-window, and Find
            // refuses close while none is open.
            Button("close", null, CloseOver);
            settings.gameObject.AddComponent<UpdatePrivacyUI>();

            // Privacy: the status window and the consent window, over the main menu.
            Transform privacy = god.MenuPrivacy.transform;
            god.MenuPrivacy.AddComponent<UpdatePrivacyUI>();
            _privacyStatus = Node("TrackingStatus", privacy).AddComponent<TextMeshProUGUI>();
            _privacyButton = Node("ButtonPrivacySettings", privacy).AddComponent<Button>();

            GameObject adsObject = Node("MyAds", null);
            MyAds ads = adsObject.AddComponent<MyAds>();
            ads.GDPRWindow = god.MenuPrivacyADs;
            ads.TrackingStatusNotice = _privacyStatus;
            ads.TrackingSettingsUIButton = _privacyButton;
            AdAdapterAdmob admob = adsObject.AddComponent<AdAdapterAdmob>();
            // adAdapter is a non-public MyAds field, set by reflection to the AdMob adapter on the
            // same object. The name must match the field exactly, or GetField returns null and
            // SetValue throws.
            typeof(MyAds).GetField("adAdapter", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ads, admob);
            Button("privacy settings", _privacyButton.gameObject, () =>
            {
                // A press on a non-interactable button does nothing, and Print marks the button as
                // not interactable.
                if (_privacyButton.interactable)
                {
                    ads.ButtounShowGDPRWindow();
                }
            });
            Transform consent = god.MenuPrivacyADs.transform;
            Button("consent yes", Node("ButtonYes", consent), () => ads.SetUserAnswerOnTracking(true));
            Button("consent no", Node("ButtonNo", consent), () => ads.SetUserAnswerOnTracking(false));

            Node("MyInAppStore", null).AddComponent<MyInAppStoreClass>();

            // Level map.
            Transform map = god.MenuSelectLevel.transform;
            god.LevelList = Node("LevelList", map);
            // 20 levels to a page. PrintMap lays out five to a row, so a full page is four rows.
            god.LevelsInOnePage = 20;
            god.PagePrefab = Host.Prefab("Page");
            god.LevelPrefab = LevelPrefab();
            Button("next page", Node("ButtonNext", map), god.UiNextPageButton);
            Button("previous page", Node("ButtonPrevious", map), god.UiPreviousPageButton);
            Button("main menu", Node("ButtonMainMenu", map), () => god.ShowWindow(god.MenuMain));

            // The game: HUD, board and windows of a level. The game script lives on the Game
            // object, so it runs only while a level is on screen.
            SwipeManiaScript swipe = god.Game.AddComponent<SwipeManiaScript>();
            _swipe = swipe;
            god.SwipeManiaGame = swipe;
            Transform hud = god.PanelTop.transform;
            swipe.LevelCurrent = Text("Level", hud);
            swipe.ScoreGoal = Text("Goal", hud);
            swipe.ScoreCurrent = Text("Score", hud);
            swipe.ItemsCount = Text("ItemsCount", hud);
            swipe.TimeBar = Node("TimeBar", hud).AddComponent<Image>();
            swipe.Star1 = Star("Star1", hud);
            swipe.Star2 = Star("Star2", hud);
            swipe.Star3 = Star("Star3", hud);
            swipe.PauseUI = god.MenuPause;
            // Pause and resume are the same call with true and false. restart and exit are on the
            // pause window.
            Button("pause", Node("ButtonPause", hud), () => swipe.Pause(true));
            Transform pause = god.MenuPause.transform;
            Button("resume", Node("ButtonResume", pause), () => swipe.Pause(false));
            Button("restart", Node("ButtonRestart", pause), swipe.Restart);
            Button("exit", Node("ButtonExit", pause), swipe.ExitGame);

            Transform game = god.Game.transform;
            swipe.GameBackGround = Node("BackGround", game).AddComponent<Image>();
            // Four backgrounds, 'background 1' to 'background 4'. PrintLevel shows the name of the
            // sprite in use.
            swipe.BackGroundSprite = Enumerable.Range(1, 4).Select(i => new Sprite("background " + i)).ToArray();
            swipe.Tutorial = Node("Tutorial", game, false);
            swipe.Gratz = new[] { Gratz("Gratz bomb", game), Gratz("Gratz stripe", game), Gratz("Gratz cross", game) };
            swipe.ParentOfFruits = Node("Fruits", game).transform;
            swipe.ParentOfFruits.position = new Vector3(0, -1, 0);
            swipe.ParentOfTempEffects = Node("TempEffects", game).transform;
            Board(game);
            // Sprites and colours follow the ColourNames order, six of each.
            swipe.FruiteSprites = ColourNames.Select(c => new Sprite("fruit " + c)).ToArray();
            swipe.FruiteColors = new[]
            {
                new Color(0.9f, 0.1f, 0.1f), new Color(1f, 0.55f, 0f), new Color(1f, 0.9f, 0.1f),
                new Color(0.2f, 0.8f, 0.2f), new Color(0.2f, 0.4f, 1f), new Color(0.6f, 0.2f, 0.8f)
            };
            swipe.PrefabIce = Effect("Ice");
            swipe.PrefabBomb = Effect("Bomb");
            swipe.PrefabStripe = Effect("Stripe");
            swipe.PrefabCross = Effect("Cross");
            // One score effect per amount, named 'Score -5' up to 'Score +300'.
            swipe.ScoreEffects = new[] { "-5", "+10", "+20", "+100", "+200", "+300" }.Select(s => Effect("Score " + s)).ToArray();
            swipe.LinePrefab = Host.Prefab("Line");
            swipe.FruitsPrefab = FruitPrefab();

            // Game over gets only a restart button; the win window also gets next.
            Window(god.MenuGameOver, "game-over restart", null);
            Window(god.MenuWin, "win restart", "win next");

            ScreenResolution resolution = canvas.AddComponent<ScreenResolution>();
            resolution.RealTimeScale = true;
            resolution.ScaleNarrowing = true;
            resolution.MinNarrowing = 0.7f;
            resolution.ScaleWidening = true;
            resolution.MaxWidening = 1.2f;
            // The canvas's children at this point are every window but Game, which is not under
            // the canvas. Scale reads the first of them.
            resolution.Screens = _screens.Cast<Transform>().Select(t => t.gameObject).ToArray();

            // Registers the name with the map window and a null action. Find answers 'level N'
            // requests itself before the base lookup is reached.
            Buttons["level N"] = new KeyValuePair<GameObject, Action>(god.MenuSelectLevel, null);
        }

        static AudioClip[] Clips(string name, int count)
        {
            return Enumerable.Range(1, count).Select(i => new AudioClip(name + " " + i)).ToArray();
        }

        static TextMeshProUGUI Text(string name, Transform parent)
        {
            return Node(name, parent).AddComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// Each star is passed active false. Stars prints an active star as '*' and an inactive one
        /// as '.'.
        /// </summary>
        static GameObject Star(string name, Transform parent)
        {
            GameObject star = Node(name, parent, false);
            star.AddComponent<_2dxFX_DesintegrationFX>();
            star.AddComponent<StarUi>();
            return star;
        }

        /// <summary>
        /// The text child is passed active false. The Animation on the parent is what
        /// SwipeManiaScript receives in Gratz.
        /// </summary>
        static Animation Gratz(string name, Transform parent)
        {
            GameObject gratz = Node(name, parent);
            Node(name + " text", gratz.transform, false);
            return gratz.AddComponent<Animation>();
        }

        /// <summary>An effect prefab: its particle systems tinted through ListOfParticlesToChangeColor.</summary>
        static GameObject Effect(string name)
        {
            GameObject effect = Host.Prefab(name);
            ParticleSystem particles = Node(name + " particles", effect.transform).AddComponent<ParticleSystem>();
            effect.AddComponent<ListOfParticlesToChangeColor>().ParticleSystems = new[] { particles };
            return effect;
        }

        /// <summary>
        /// The prefab each map level is made from. Its Image shows the locked, open or won sprite,
        /// and PrintMap prints that sprite's name.
        /// </summary>
        static GameObject LevelPrefab()
        {
            GameObject level = Host.Prefab("Level");
            MapInf info = level.AddComponent<MapInf>();
            info.LevelField = level.AddComponent<Image>();
            info.NumberField = Text("Number", level.transform);
            info.Stars = new[] { Node("Star1", level.transform, false), Node("Star2", level.transform, false), Node("Star3", level.transform, false) };
            info.SpriteLevelLocked = new Sprite("locked");
            info.SpriteLevelOpen = new Sprite("open");
            info.SpriteLevelWin = new Sprite("won");
            return level;
        }

        /// <summary>
        /// The X position and rotation are frozen, so a fruit's body can move only up or down in
        /// its column and rests on the floor below.
        /// </summary>
        static GameObject FruitPrefab()
        {
            GameObject prefab = Host.Prefab("Fruit");
            Fruit fruit = prefab.AddComponent<Fruit>();
            GameObject sprite = Node("Sprite", prefab.transform);
            fruit.FruitSprite = sprite.AddComponent<SpriteRenderer>();
            fruit.FruitSpriteHandler = sprite.AddComponent<Animation>();
            fruit.PlaceOfIce = Node("IcePlace", prefab.transform).transform;
            fruit.PrefabIceExplode = Effect("Ice explode");
            fruit.PrefabBombExplode = Effect("Bomb explode");
            fruit.PrefabStripeExplode = Effect("Stripe explode");
            fruit.PrefabCrossExplode = Effect("Cross explode");
            prefab.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.76f);
            prefab.AddComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
            return prefab;
        }

        /// <summary>The board's floor and walls, static colliders below and beside the seven columns (beside the
        /// board parent, whose children the script destroys). The floor's top lies 5.37 below the lowest fruit that
        /// FillGameField spawns (seven rows stack 5.32 high), so new fruits fall in from above the field in order.</summary>
        static void Board(Transform game)
        {
            // The floor is centred at y -5.25 with height 1, so its top is at -4.75 in Game's
            // space. The walls at x ±2.85 are each 1 wide, leaving 4.7 between their inner faces.
            Wall("Floor", game, new Vector3(0, -5.25f, 0), new Vector2(6, 1));
            Wall("WallLeft", game, new Vector3(-2.85f, 1, 0), new Vector2(1, 12));
            Wall("WallRight", game, new Vector3(2.85f, 1, 0), new Vector2(1, 12));
        }

        static void Wall(string name, Transform parent, Vector3 localPosition, Vector2 size)
        {
            GameObject wall = Node(name, parent);
            wall.transform.localPosition = localPosition;
            wall.AddComponent<BoxCollider2D>().size = size;
        }

        /// <summary>
        /// Game over and win share one layout: a MenuWin with the same text fields and stars. next
        /// is null for game over, which then gets no next button.
        /// </summary>
        void Window(GameObject window, string restart, string next)
        {
            MenuWin menu = window.AddComponent<MenuWin>();
            Transform t = window.transform;
            menu.LevelNumberField = Text("LevelNumber", t);
            menu.BestScoreField = Text("BestScore", t);
            menu.CurrentScoreField = Text("CurrentScore", t);
            menu.TargetScoreField = Text("TargetScore", t);
            menu.star1Go = Star("Star1", t);
            menu.star2Go = Star("Star2", t);
            menu.star3Go = Star("Star3", t);
            Button(restart, Node("ButtonRestart", t), menu.UiButtonRestart);
            if (next != null)
            {
                Button(next, Node("ButtonNext", t), menu.UiButtonNext);
            }
        }

        /// <summary>Settings and the privacy windows open over the main menu and close back to it.</summary>
        void Over(GameObject window)
        {
            // Plays the click sound first, through SoundBase.Instance, before showing the window.
            SoundBase.Instance.PlayOneShot(SoundBase.Instance.click);
            window.SetActive(true);
        }

        /// <summary>
        /// Only the first open window is closed, in the order settings, privacy, consent. With
        /// privacy and consent both open, one close shuts privacy and a second shuts consent.
        /// </summary>
        void CloseOver()
        {
            foreach (GameObject window in new[] { _god.MenuSettings, _god.MenuPrivacy, _god.MenuPrivacyADs })
            {
                if (window.activeSelf)
                {
                    window.SetActive(false);
                    return;
                }
            }
        }

        /// <summary>A toggle press: the toggle changes and sends its new value, as its event would.</summary>
        static void Switch(Toggle toggle, bool value, Action<bool> onValueChanged)
        {
            // The Toggle is set before the handler runs, so Print reads the pressed state.
            toggle.isOn = value;
            onValueChanged(value);
        }

        public override Action Find(string name, out string why)
        {
            // close is refused with a reason while none of the three over-windows is active, since
            // CloseOver would then do nothing.
            if (name == "close" && !(_god.MenuSettings.activeSelf || _god.MenuPrivacy.activeSelf || _god.MenuPrivacyADs.activeSelf))
            {
                why = "nothing is open to close";
                return null;
            }
            // 'level 12' parses 12 and takes MapsInMenu[11]. A missing entry, a null list, or a
            // level whose object is not active in the hierarchy gives no action and the reason
            // 'not on screen'.
            if (name.StartsWith("level ") && int.TryParse(name.Substring(6), out int number))
            {
                // A level button of the map: MapsInMenu is indexed by level number - 1.
                MapInf level = GodScript.MapsInMenu?.ElementAtOrDefault(number - 1);
                why = level != null && level.gameObject.activeInHierarchy ? null : "level " + number + " is not on screen";
                return why == null ? level.PlayLevel : null;
            }
            if (name.StartsWith("language "))
            {
                // 'language french' becomes 'French': index 9 is the first character after
                // 'language ', upper-cased, and the rest is kept as given.
                _languageName = char.ToUpperInvariant(name[9]) + name.Substring(10);
                name = "language NAME";
            }
            return base.Find(name, out why);
        }

        public override string Command(string verb, string[] args)
        {
            if (verb != "swipe")
            {
                return null;
            }
            // Each argument is an 'x,y' index into Fruit.FruitMap, so '0,0 1,0 2,1' gathers three
            // cells. A malformed or out-of-range pair throws from int.Parse or the array.
            List<Fruit> cells = new List<Fruit>();
            foreach (string cell in args)
            {
                string[] xy = cell.Split(',');
                cells.Add(Fruit.FruitMap[int.Parse(xy[0]), int.Parse(xy[1])]);
            }
            if (cells.Count == 0 || cells[0] == null)
            {
                return "no fruit in the first cell";
            }
            // The mouse goes down on the first cell and moves over each later one, one frame per
            // cell. An empty later cell leaves the mouse where it was but still takes its frame.
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i] != null)
                {
                    Vector3 at = Camera.main.WorldToScreenPoint(cells[i].transform.position);
                    Host.MouseMove(at.x, at.y);
                }
                if (i == 0)
                {
                    Host.MouseButton(true);
                }
                Session.Frames(1);
            }
            // The release gets its own frame, then Session.Wait(2). Success returns an empty
            // string, unlike the error text above.
            Host.MouseButton(false);
            Session.Frames(1);
            Session.Wait(2);
            return "";
        }

        public override void Print(StringBuilder screen)
        {
            GodScript god = _god;
            // The names of the active windows head the print, in this fixed order, followed by the
            // scale note.
            List<string> windows = new[] { god.MenuMain, god.MenuSettings, god.MenuPrivacy, god.MenuPrivacyADs, god.MenuCrossPromo, god.MenuSelectLevel, god.PanelTop, god.MenuPause, god.MenuGameOver, god.MenuWin }
                .Where(w => w.activeInHierarchy).Select(w => w.name).ToList();
            screen.AppendLine("[" + string.Join(", ", windows) + "]" + Scale());
            if (god.MenuMain.activeInHierarchy)
            {
                screen.AppendLine("Main menu: " + Shown(god.MenuMain));
            }
            if (god.MenuSelectLevel.activeInHierarchy)
            {
                PrintMap(screen);
            }
            if (god.MenuSettings.activeInHierarchy)
            {
                screen.AppendLine("Settings: music " + (_musicToggle.isOn ? "on" : "off") + ", sound " + (_soundToggle.isOn ? "on" : "off") +
                                  ", language " + I2.Loc.LocalizationManager.CurrentLanguage + " (" + _language.SelectedImage.sprite?.name + ")");
            }
            if (god.MenuPrivacy.activeInHierarchy)
            {
                screen.AppendLine("Privacy: " + _privacyStatus.text + " [privacy settings" + (_privacyButton.interactable ? "" : ": not interactable") + "]");
            }
            if (god.MenuPrivacyADs.activeInHierarchy)
            {
                screen.AppendLine("Privacy: may ads be personalised? [consent yes] [consent no]");
            }
            // The level lines print while either the HUD or the board is active; the grid prints
            // only while Game is.
            if (god.PanelTop.activeInHierarchy || god.Game.activeInHierarchy)
            {
                PrintLevel(screen);
            }
            foreach (GameObject window in new[] { god.MenuGameOver, god.MenuWin })
            {
                if (window.activeInHierarchy)
                {
                    MenuWin menu = window.GetComponent<MenuWin>();
                    screen.AppendLine((window == god.MenuWin ? "You win! " : "Game over. ") + "Level " + menu.LevelNumberField.text +
                                      ", best " + menu.BestScoreField.text + ", target " + menu.TargetScoreField.text +
                                      ", score " + menu.CurrentScoreField.text + ", stars " + Stars(menu.star1Go, menu.star2Go, menu.star3Go));
                }
            }
        }

        string Scale()
        {
            // The first screen's x scale stands for all of them. Within 0.001 of 1 nothing prints;
            // 0.85 prints ' screens scaled x0.85'.
            float scale = _screens.GetChild(0).localScale.x;
            return Math.Abs(scale - 1) < 0.001f ? "" : " screens scaled x" + scale.ToString("0.00");
        }

        /// <summary>The buttons on the window that are shown.</summary>
        string Shown(GameObject window)
        {
            // A button is listed when its object is a direct child of the window and active
            // itself.
            return string.Join(" ", Buttons.Where(b => b.Value.Key != null && b.Value.Key.transform.parent == window.transform && b.Value.Key.activeSelf)
                .Select(b => "[" + b.Key + "]").Distinct());
        }

        /// <summary>
        /// One character per star, in the order given: the first two active and the third not print
        /// '**.'.
        /// </summary>
        static string Stars(params GameObject[] stars)
        {
            return new string(stars.Select(s => s.activeSelf ? '*' : '.').ToArray());
        }

        void PrintMap(StringBuilder screen)
        {
            Transform list = _god.LevelList.transform;
            // The first active child of LevelList is taken as the page on screen. With none, only
            // the header prints.
            Transform page = list.Cast<Transform>().FirstOrDefault(t => t.gameObject.activeSelf);
            screen.AppendLine("Level map: page " + page?.name + " of " + list.childCount + "   [previous page] [next page] [main menu]");
            if (page == null)
            {
                return;
            }
            StringBuilder row = new StringBuilder();
            int i = 0;
            foreach (Transform level in page)
            {
                MapInf info = level.GetComponent<MapInf>();
                string look = info.LevelField.sprite?.name ?? "?";
                row.Append(("  " + info.NumberField.text + " " + look + " " + Stars(info.Stars)).PadRight(20));
                // Every fifth level ends a row, and each cell is padded to 20. A page of 20 gives
                // four rows, and any remainder prints after the loop.
                if (++i % 5 == 0)
                {
                    screen.AppendLine(row.ToString().TrimEnd());
                    row.Clear();
                }
            }
            if (row.Length > 0)
            {
                screen.AppendLine(row.ToString().TrimEnd());
            }
        }

        void PrintLevel(StringBuilder screen)
        {
            SwipeManiaScript s = _swipe;
            // fillAmount is scaled to 20 marks: 0.63 gives 12.6, rounded to 13, so 13 '#' and 7
            // '-'.
            int bar = (int)Math.Round(s.TimeBar.fillAmount * 20);
            screen.AppendLine("Level " + s.LevelCurrent.text + "  goal " + s.ScoreGoal.text + "  score " + s.ScoreCurrent.text +
                              "  linked " + s.ItemsCount.text + "  time [" + new string('#', bar) + new string('-', 20 - bar) + "]" +
                              "  stars " + Stars(s.Star1, s.Star2, s.Star3) + "  " + s.GameBackGround.sprite?.name);
            if (s.Tutorial.activeInHierarchy)
            {
                screen.AppendLine("Tutorial: link fruits of one colour; tap to start");
            }
            if (_god.MenuPause.activeInHierarchy)
            {
                screen.AppendLine("Paused   [resume] [restart] [exit]");
            }
            if (!_god.Game.activeInHierarchy)
            {
                return;
            }
            // Rows print from y = dimensionY - 1 down to 0, so row 0 is at the bottom. Each cell
            // is a space plus 6 characters, and the footer's '  x    ' is also 7 for a
            // single-digit x, so the numbers sit under their columns.
            for (int y = Fruit.dimensionY - 1; y >= 0; y--)
            {
                StringBuilder row = new StringBuilder("  " + y + " ");
                for (int x = 0; x < Fruit.dimensionX; x++)
                {
                    row.Append(" " + Cell(Fruit.FruitMap[x, y]));
                }
                screen.AppendLine(row.ToString());
            }
            screen.AppendLine("     " + string.Join("", Enumerable.Range(0, Fruit.dimensionX).Select(x => "  " + x + "    ")).TrimEnd());
        }

        static string Cell(Fruit fruit)
        {
            // An empty cell keeps the same 6-character width.
            if (fruit == null)
            {
                return "  .   ";
            }
            string colour = fruit.ColorId >= 1 && fruit.ColorId <= ColourNames.Length ? ColourNames[fruit.ColorId - 1] : "?";
            string item;
            // Booster marks: '*' freeze, 'B' bomb, '-' and '|' stripes, '+' cross; any other type
            // adds nothing.
            switch (fruit.ItemType)
            {
                case boosterItemTypes.Freeze: item = "*"; break;
                case boosterItemTypes.Bomb: item = "B"; break;
                case boosterItemTypes.StripeHorizontal: item = "-"; break;
                case boosterItemTypes.StripeVertical: item = "|"; break;
                case boosterItemTypes.Cross: item = "+"; break;
                default: item = ""; break;
            }
            // Three letters of the colour plus the mark, padded to 6: a green bomb prints 'greB
            // '.
            return (colour.Substring(0, 3) + item).PadRight(6);
        }
    }
}
