/*
 * Runs a level of the chain-matching game on the 7 by 7 fruit grid. StartLevel resets state, fills
 * the grid, scatters the level's boosters and starts a delayed countdown. While the level runs, a
 * mouse press starts a drag, held movement extends a chain of adjacent same-colour fruits through
 * CheckTouch, and release scores the chain, destroys it, may award a booster, then collapses
 * columns and refills the gaps. When the time runs out, it shows the lose or win screen and
 * records progress. Fruit reaches back through the static Instance for scoring and effect
 * containers.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class SwipeManiaScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; Fruit relies on it for AddScore, SpawnScoreEffect and the temp-effects parent.
    /// </summary>
    public static SwipeManiaScript Instance;
    [Header("UI")]
    public Image GameBackGround;
    public Sprite[] BackGroundSprite;
    public TextMeshProUGUI ScoreCurrent;
    public TextMeshProUGUI LevelCurrent;
    public TextMeshProUGUI ScoreGoal;
    public TextMeshProUGUI ItemsCount;
    public Image TimeBar;
    public Transform ParentOfFruits;
    public Transform ParentOfTempEffects;
    public GameObject PauseUI;
    public GameObject Star1;
    public GameObject Star2;
    public GameObject Star3;
    public GameObject Tutorial;
    public Animation[] Gratz;
    
   
    [Header("Fruits Prefabs")]
    public GameObject FruitsPrefab;
    [Header("Fruits sprites")]
    public Sprite[] FruiteSprites;
    [Header("Fruits colors")]
    public Color[] FruiteColors;
    [Header("Effects Prefabs")]
    public GameObject PrefabIce;
    public GameObject PrefabBomb;
    public GameObject PrefabStripe;
    public GameObject PrefabCross;
    [Header("Score effects prefabs")]
    public GameObject[] ScoreEffects;
    [Header("Line Prefabs")]
    public GameObject LinePrefab;
    private List<GameObject> Lines = new List<GameObject>();
    private Map _currentLevel;
    private bool _levelStarted;
    private bool _isPause;
    /// <summary>
    /// Seconds left in the level, counted down from the level's LimitTime.
    /// </summary>
    private float _countdown;
    private int _currentScore;
    /// <summary>
    /// Points per destroyed fruit for the most recent chain; AddScore() and SpawnScoreEffect() fall
    /// back to it when no amount is passed.
    /// </summary>
    private int _deltaScore;
    private int _currentStars;
    private List<Fruit> ListOfSelectedFruits = new List<Fruit>();
    private bool _isHold;
    private bool _isLineStarted;
    /// <summary>
    /// Holds the fruit most recently added to the chain; the next fruit must neighbour it.
    /// </summary>
    private Fruit _fruitFirstSelected;
    
    /// <summary>
    /// World x position of each column, indexed by column number 0 to 6.
    /// </summary>
    private readonly float[] _localposx = new float[] {-2f, -1.33f,-0.68f,0f,0.68f, 1.36f, 2.02f}; 

    
    private void Awake()
    {
        Instance = this;  
    }

    private void Start()
    {
        _levelStarted = false;
        _isPause = true;
    }
    
    /// <summary>
    /// Order matters: the board is filled before boosters are placed, because AddItemEffect reads
    /// fruits from FruitMap.
    /// </summary>
    public void StartLevel (Map newLevel)
    {
        _currentLevel = newLevel;
        _levelStarted = false;
        _isPause = true;
        _currentStars = 0;
        _currentScore = 0;
        _countdown = _currentLevel.LimitTime;
        DestroyLines();
        ListOfSelectedFruits.Clear();
        LevelCurrent.text = _currentLevel.LevelNumber.ToString();
        ScoreGoal.text = _currentLevel.TargetScore.ToString();
        ScoreCurrent.text = _currentScore.ToString();
        ItemsCount.text = ListOfSelectedFruits.Count.ToString();
        TimeBar.fillAmount = 1;
        Star1.SetActive(false);
        Star2.SetActive(false);
        Star3.SetActive(false);
        Tutorial.SetActive(false);
        foreach (var gratz in Gratz)
        {
            gratz.transform.GetChild(0).gameObject.SetActive(false);
        }
        
        int backgroundsCount = BackGroundSprite.Length;
        int bgChangeEndValue = 5;
        // The background changes every 5 levels and cycles through the sprites; for example, with
        // 3 sprites, level 12 gives 12/5 = 2 and 2 % 3 = 2, while level 17 gives 3 % 3 = 0.
        int backgroundIndex = _currentLevel.LevelNumber/bgChangeEndValue%backgroundsCount;
        GameBackGround.sprite = BackGroundSprite[backgroundIndex];
        _isHold = false;
        // Destroy is deferred, but FillGameField(true) overwrites every FruitMap cell, so no old
        // fruit stays on the map.
        DestroyAllItems();
        FillGameField(true);
        AddItemEffect(_currentLevel.Freeze, boosterItemTypes.Freeze);
        AddItemEffect(_currentLevel.CountBombs, boosterItemTypes.Bomb);
        AddItemEffect(_currentLevel.CountStripes, boosterItemTypes.StripeHorizontal);
        AddItemEffect(_currentLevel.CountCross, boosterItemTypes.Cross);
        StartTimer();
    }

    /// <summary>
    /// Picks random cells until c plain fruits have become boosters; cells that already hold a
    /// booster are retried.
    /// </summary>
    void AddItemEffect(int c, boosterItemTypes itemType)
    {
        int count = 0;
        while (count<c)
        {
            int randomWidth = Random.Range(0, Fruit.dimensionX);
            int randomheight = Random.Range(0, Fruit.dimensionY);
            var fruit = Fruit.FruitMap[randomWidth, randomheight];
            if (fruit.ItemType==boosterItemTypes.None)
            {
                if (itemType == boosterItemTypes.StripeHorizontal||
                    itemType == boosterItemTypes.StripeVertical)
                {
                    // Each stripe is given its own random orientation; reassigning itemType still
                    // satisfies the stripe check on the next pass.
                    itemType = Random.Range(0,2)==0?boosterItemTypes.StripeHorizontal:boosterItemTypes.StripeVertical;
                }

                fruit.ItemType = itemType;
                SpawnEffect(fruit);
                count++;
            }
            
        }
    }
    
    void Update()
    {
        if (_levelStarted&&!_isPause)
        {
            // A new press resets the chain-start state; the chain itself is built in CheckTouch
            // while the button is held.
            if(Input.GetMouseButtonDown(0))
            {
                _fruitFirstSelected = null;
                _isHold = true;
                _isLineStarted = false;
            }

            if (Input.GetMouseButtonUp(0))
            {
                _isHold = false;
                DestroyLines();

                // The chain is scored and destroyed on release, then cleared so the next drag
                // starts empty.
                DestroyTouchedItems(ListOfSelectedFruits);
                ListOfSelectedFruits.Clear();

                // Star thresholds are 1x, 1.35x and 1.75x the target score; with a target of 100,
                // a score of 140 earns 2 stars. The _currentStars guards let each tier fire only
                // once, and jumping past a tier awards the higher one directly.
                if(_currentScore>=_currentLevel.TargetScore&&_currentScore<_currentLevel.TargetScore*1.35f&&_currentStars<1)
                {
                    _currentStars = 1;
                    Star1.SetActive(true);
                    SoundBase.Instance.PlayOneShot(SoundBase.Instance.getStarIngr);
                }
                else if (_currentScore>=_currentLevel.TargetScore*1.35f&& _currentScore<_currentLevel.TargetScore*1.75f&&_currentStars<2)
                {
                    _currentStars = 2;
                    Star1.SetActive(true);
                    Star2.SetActive(true);
                    SoundBase.Instance.PlayOneShot(SoundBase.Instance.getStarIngr);
                }
                else if (_currentScore>=_currentLevel.TargetScore*1.75f&&_currentStars<3)
                {
                   _currentStars = 3;
                   Star1.SetActive(true);
                   Star2.SetActive(true);
                   Star3.SetActive(true);
                   SoundBase.Instance.PlayOneShot(SoundBase.Instance.getStarIngr);
                }
            }


            if (_isHold)
            {
                CheckTouch(Input.mousePosition);
            }
        }

        // Escape toggles pause, but not while the win or game-over menu is open; Pause itself does
        // nothing before the level starts.
        if (Input.GetKeyDown(KeyCode.Escape) && !_isPause&&!GodScript.Instance.MenuGameOver.activeSelf&&!GodScript.Instance.MenuWin.activeSelf)
        {
            Pause(true);
        }
        else if(Input.GetKeyDown(KeyCode.Escape) && _isPause
                                                 &&!GodScript.Instance.MenuGameOver.activeSelf
                                                 &&!GodScript.Instance.MenuWin.activeSelf)
        {
            Pause(false);
        }

        if (!_isPause && _levelStarted)
        {
            TimeCountdown();
        }
    }

    void StartTimer()
    {
        GodScript.Instance.MenuGameOver.SetActive(false);
        GodScript.Instance.MenuWin.SetActive(false);
        StartCoroutine(startDelay());
    }

    /// <summary>
    /// Level 1 shows the tutorial for at least a second and then waits for a click; other levels
    /// wait one second. Input is only handled once _levelStarted is set at the end.
    /// </summary>
    System.Collections.IEnumerator startDelay()
    {
        if(_currentLevel.LevelNumber == 1)
        {
            Tutorial.SetActive(true);
            yield return new WaitForSeconds(1f);

            bool buttonPressed = false;
            while (!buttonPressed)
            {
                if(Input.GetMouseButtonDown(0))
                {
                    buttonPressed = true;
                }
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(1f);
        }

        Tutorial.SetActive(false);
        _levelStarted = true;
        _isPause = false;
    }

    void TimeCountdown()
    {
        if (!_isPause)
        {
            // The fraction of time left drives the bar; for example, with a LimitTime of 60 and 15
            // seconds left, the fill is 0.25.
            var progress = _countdown / _currentLevel.LimitTime;
            TimeBar.fillAmount = progress;
            _countdown -= Time.deltaTime;
        }

        // Time-out ends the level: input stops through _isPause, the board is cleared, and a score
        // below the target is a loss.
        if (!_isPause && _countdown<=0)
        {
            _isPause = true;
            DestroyLines();
            DestroyAllItems();
            MusicBase.Instance.StopMusic(-1);

            if (_currentScore<_currentLevel.TargetScore)
            {
                GodScript.Instance.MenuGameOver.SetActive(true);
                GodScript.Instance.MenuGameOver.GetComponent<MenuWin>().SetUpWinWindow(_currentScore, 0, _currentLevel, null,false);
            }
            else
            {
                // The highest level won is kept both on GodScript and in PlayerPrefs, but only
                // raised, never lowered.
                if (GodScript.Instance.MaxWinLevel < _currentLevel.LevelNumber)
                {
                    GodScript.Instance.MaxWinLevel = _currentLevel.LevelNumber;
                    PlayerPrefs.SetInt(GodScript.Instance.KeyMaxWinLevel, _currentLevel.LevelNumber);
                    PlayerPrefs.Save();
                }

                if (_currentLevel.BestScore<_currentScore)
                {
                    _currentLevel.BestScore = _currentScore;
                }
                if (_currentLevel.Stars<_currentStars)
                {
                    _currentLevel.Stars = _currentStars;
                }
                
                _currentLevel.Win = true;
                
                // The next level is unlocked and all levels are saved before the two menu entries
                // (indexed LevelNumber - 1) are refreshed.
                var newLevel = GodScript.Instance.GetLevel(_currentLevel.LevelNumber + 1);
                newLevel.Locked = false;
                GodScript.Instance.SaveLevels();
               
                GodScript.MapsInMenu[_currentLevel.LevelNumber -1].SetupLevel(_currentLevel);
                GodScript.MapsInMenu[newLevel.LevelNumber -1].SetupLevel(newLevel);
                GodScript.Instance.MenuWin.SetActive(true);
                GodScript.Instance.MenuWin.GetComponent<MenuWin>().SetUpWinWindow(_currentScore, _currentStars, _currentLevel, newLevel, true);
            }
        }
    }

    /// <summary>
    /// Extends the chain with the fruit under the pointer. The first fruit touched in a drag starts
    /// the chain; after that, a fruit is accepted only if it differs from the tail, has the same
    /// colour and touches the tail, diagonals included.
    /// </summary>
    void CheckTouch(Vector3 pos)
    {
        var wp = Camera.main.ScreenToWorldPoint(pos);
        var touchPos = new Vector2(wp.x, wp.y);
        if (Physics2D.OverlapPoint(touchPos))
        {
            var itemTouched = Physics2D.OverlapPoint(touchPos).gameObject;
            var fruitTouched = itemTouched.GetComponent<Fruit>();
            if (fruitTouched!=null)
            {
                if (!_isLineStarted)
                {
                    ListOfSelectedFruits.Add(fruitTouched);
                    ListOfSelectedFruits[0].IsSelected = true;
                    _fruitFirstSelected = fruitTouched;
                    _isLineStarted = true;
                    SoundBase.Instance.PlayOneShot(SoundBase.Instance.SelectItem[Random.Range(0,SoundBase.Instance.SelectItem.Length)],true);
                    ItemsCount.text = ListOfSelectedFruits.Count.ToString();
                } 
                
                // Right after the first fruit is added, it equals the tail, so this block skips it
                // in the same call.
                if (fruitTouched != _fruitFirstSelected && fruitTouched.ColorId == _fruitFirstSelected.ColorId && distanceCheck(_fruitFirstSelected, fruitTouched))
                {
                    if (!ListOfSelectedFruits.Contains(fruitTouched))
                    {
                        LineSpawn(_fruitFirstSelected, fruitTouched);
                        fruitTouched.IsSelected = true;
                        ListOfSelectedFruits.Add(fruitTouched);
                        SoundBase.Instance.PlayOneShot(SoundBase.Instance.SelectItem[Random.Range(0,SoundBase.Instance.SelectItem.Length)],true);
                        ItemsCount.text = ListOfSelectedFruits.Count.ToString();
                    }
                    else if(ListOfSelectedFruits.Count>1 && fruitTouched == ListOfSelectedFruits[ListOfSelectedFruits.Count - 2])
                    {
                        Destroy(Lines[Lines.Count - 1]);
                        Lines.RemoveAt(Lines.Count - 1);
                        ListOfSelectedFruits[ListOfSelectedFruits.Count - 1].IsSelected = false;
                        ListOfSelectedFruits.RemoveAt(ListOfSelectedFruits.Count - 1);
                        ItemsCount.text = ListOfSelectedFruits.Count.ToString();
                    }

                    _fruitFirstSelected = fruitTouched;
                }
            }
                
        }
        
    }

    /// <summary>
    /// The connector is placed midway between the two fruits, at z -1.5.
    /// </summary>
    void LineSpawn(Fruit obj1, Fruit obj2)
    {
        var midPos = new Vector3((obj1.transform.position.x + obj2.transform.position.x) / 2f, (obj1.transform.position.y + obj2.transform.position.y) / 2f, -1.5f);
        var rot = Quaternion.Euler(0,0,rotationz(obj1, obj2));
        Lines.Add(Instantiate(LinePrefab, midPos, rot));
    }

    /// <summary>
    /// Same column gives 0 degrees and same row gives 90. For diagonals, the sign of dX*dY picks
    /// the angle; for example, from (2,3) to (3,4), (-1)*(-1) = 1 gives -45.
    /// </summary>
    float rotationz(Fruit obj, Fruit selected) 
    {
        if (obj.X == selected.X)
        {
            return 0;
        }

        if (obj.Y == selected.Y)
        {
            return 90f;
        }

        var diagonal = (obj.X - selected.X) * (obj.Y - selected.Y);
        if (diagonal < 0)
        {
            return 45;
        }
        return -45;
    }

    void DestroyLines()
    {
        foreach (var line in Lines)
        {
            Destroy(line);
        }
        Lines.Clear();
    }

    /// <summary>
    /// Adjacency in 8 directions, meaning both grid offsets are at most 1; for example, (2,2) and
    /// (3,3) pass, while (2,2) and (4,2) fail. A null on either side fails.
    /// </summary>
    bool distanceCheck(Fruit obj, Fruit selected)
    {
        if (obj != null && selected != null)
        {
            Vector2 v = new Vector2(Mathf.Abs(obj.X - selected.X), Mathf.Abs(obj.Y - selected.Y));
            if (v.x > 1 || v.y > 1)
            {
                return false;
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// FruitMap is left as is; callers either refill it right away or end the level.
    /// </summary>
    void DestroyAllItems() 
    {
        foreach (Transform child in ParentOfFruits)
        {
            Destroy(child.gameObject); 
        }
    }

    /// <summary>
    /// The per-fruit delta comes from the chain length: 1 to 2 gives -5, 3 to 5 gives 10, and 6 or
    /// more gives 20. An empty list leaves the previous delta.
    /// </summary>
    void DestroyTouchedItems(List<Fruit> ListOfSelectedItems)
    {
        var countItems = ListOfSelectedItems.Count;
        var countCurItems = 0;
        foreach (var fruit in ListOfSelectedItems)
        {
            if (fruit!=null)
            {
                // Counts plain fruits, so that a two-fruit chain is destroyed only when both are
                // plain.
                if (fruit.ItemType==boosterItemTypes.None)
                {
                    countCurItems++;
                }
            }
        }

        if (countItems==1||countItems==2)
        {
            _deltaScore = -5;
            SoundBase.Instance.PlayOneShot(SoundBase.Instance.wrongMatch);
        }
        else if (countItems>=3 && countItems<6)
        {
            _deltaScore = 10;
        }
        else if (countItems>=6)
        {
            _deltaScore = 20;
        }

        // Each DestroyFruit adds _deltaScore, so a 4-fruit chain yields 4 * 10 = 40 points, plus
        // the delta for every fruit its boosters hit.
        if ((ListOfSelectedItems.Count >= 2 && countCurItems > 1) || ListOfSelectedItems.Count >= 3)
        {
            SoundBase.Instance.PlayOneShot(SoundBase.Instance.itemDestroy[Random.Range(0,SoundBase.Instance.itemDestroy.Length)],true);
            foreach (var fruit in ListOfSelectedItems)
            {
                if (fruit!=null && !fruit.IsDestroing)
                {
                    fruit.DestroyFruit();
                }
            }
            // The booster is placed before the collapse; its search skips selected and destroying
            // fruits, so it lands on a surviving fruit.
            AddBooster(ListOfSelectedItems.Count);
            DeleteFromMapAndReSpawn();
        }
        else if (ListOfSelectedItems.Count == 2 && ListOfSelectedItems[0]!=null)
        {
            ListOfSelectedItems[0].IsSelected = false;
            ListOfSelectedItems[1].IsSelected = false;
        }
        else if (ListOfSelectedItems.Count == 1 && ListOfSelectedItems[0] != null)
        {
            ListOfSelectedItems[0].IsSelected = false;
        }
    }

    /// <summary>
    /// Chain length picks the reward: 6 to 8 gives a bomb and 100 points, 9 to 11 a random stripe
    /// and 200, 12 or more a cross and 300. Each tier retries random cells until it finds a plain,
    /// unselected, living fruit.
    /// </summary>
    void AddBooster(int itemsCount)
    {
        if (itemsCount>=6 && itemsCount<9) //package
        {
            AddScore(100);
            bool hasBeenAdded = false;
            while (!hasBeenAdded)
            {
                Fruit curfruit = Fruit.FruitMap[Random.Range(0, Fruit.dimensionX), 
                    Random.Range(0, Fruit.dimensionY)];
                if (!curfruit.IsSelected && !curfruit.IsDestroing && curfruit.ItemType == boosterItemTypes.None)
                {
                    SoundBase.Instance.PlayOneShot(SoundBase.Instance.appearPackage);
                    curfruit.ItemType = boosterItemTypes.Bomb;
                    SpawnEffect(curfruit);
                    SpawnScoreEffect(curfruit, 100);
                    Gratz[0].Play();
                    hasBeenAdded = true;
                }
            }
        }
        else if (itemsCount>=9 && itemsCount<12) //g_package
        {
            AddScore(200); 
            bool hasBeenAdded = false;
            while (!hasBeenAdded)
            {
                Fruit curfruit = Fruit.FruitMap[Random.Range(0, Fruit.dimensionX), 
                    Random.Range(0, Fruit.dimensionY)];
                if (!curfruit.IsSelected && !curfruit.IsDestroing && curfruit.ItemType == boosterItemTypes.None)
                {
                    SoundBase.Instance.PlayOneShot(SoundBase.Instance.appearStipedColorBomb);
                    curfruit.ItemType =Random.Range(0,2)==0?boosterItemTypes.StripeHorizontal:boosterItemTypes.StripeVertical;
                    SpawnEffect(curfruit);
                    SpawnScoreEffect(curfruit, 200);
                    Gratz[1].Play();
                    hasBeenAdded = true;
                }
            }
        }
        else if (itemsCount>=12) //cross
        {
            AddScore(300);
            bool hasBeenAdded = false;
            while (!hasBeenAdded)
            {
                Fruit curfruit = Fruit.FruitMap[Random.Range(0, Fruit.dimensionX), 
                    Random.Range(0, Fruit.dimensionY)];
                if (!curfruit.IsSelected && !curfruit.IsDestroing && curfruit.ItemType == boosterItemTypes.None)
                {    
                    SoundBase.Instance.PlayOneShot(SoundBase.Instance.appearStipedColorBomb);
                    curfruit.ItemType = boosterItemTypes.Cross;
                    SpawnEffect(curfruit);
                    SpawnScoreEffect(curfruit, 300);
                    Gratz[2].Play();
                    hasBeenAdded = true;
                }
            }
        }
    }

    /// <summary>
    /// With no argument, the last chain's delta is added; the total is clamped at zero, so a score
    /// of 3 with a delta of -5 becomes 0.
    /// </summary>
    public void AddScore(int score = 0)
    {
        if (score == 0)
        {
            _currentScore += _deltaScore;
        }
        else
        {
            _currentScore += score;
        }
        
        if (_currentScore<0)
        {
            _currentScore = 0;
        }
        ScoreCurrent.text = _currentScore.ToString();
    }

    public void SpawnScoreEffect(Fruit curFruit, int tempScore = 0)
    {
        if (tempScore == 0)
        {
            tempScore = _deltaScore;
        }
        int i = 0;
        // Maps each known score value to its popup prefab index (-5 to 0, 10 to 1, 20 to 2, 100 to
        // 3, 200 to 4, 300 to 5); any other value uses index 0.
        switch (tempScore)
        {
            case -5:
                i = 0;
                break;
            case 10:
                i = 1;
                break;
            case 20:
                i = 2;
                break;
            case 100:
                i = 3;
                break;
            case 200:
                i = 4;
                break;
            case 300:
                i = 5;
                break;
            default:
                break;
        }
        GameObject go = Instantiate(ScoreEffects[i]);
        go.transform.parent = curFruit.transform;
        
    }
    

    /// <summary>
    /// Attaches the persistent booster marker to a fruit. Freeze and bomb also add their shader
    /// component and looping animation, and ice is placed under PlaceOfIce, where Fruit later finds
    /// and removes it.
    /// </summary>
    void SpawnEffect(Fruit curFruit)
    {
        var pos = curFruit.transform;
        GameObject prefabToSpawn = null;
        float angle = 0;
        switch (curFruit.ItemType)
        {
            case boosterItemTypes.Freeze:
                prefabToSpawn = PrefabIce;
                curFruit.FruitSprite.gameObject.AddComponent<_2dxFX_Frozen>();
                curFruit.FruitSprite.GetComponent<Animation>().Play("ItemIceAnimation");
                pos = curFruit.PlaceOfIce;
                break;
            case boosterItemTypes.StripeHorizontal:
                prefabToSpawn = PrefabStripe;
                break;
            case boosterItemTypes.StripeVertical:
                angle = 90;
                prefabToSpawn = PrefabStripe;
                break;
            case boosterItemTypes.Bomb:
                prefabToSpawn = PrefabBomb;
                curFruit.FruitSprite.gameObject.AddComponent<_2dxFX_BurningFX>();
                curFruit.FruitSprite.GetComponent<Animation>().Play("ItemPackageAnimation");
                break;
            case boosterItemTypes.Cross:
                prefabToSpawn = PrefabCross;
                break;
        }
        
        SpawnExplodeCore(curFruit, prefabToSpawn, pos, angle);
    }
    
    /// <summary>
    /// Unlike Fruit's version, the effect stays parented to the fruit and has no timed removal, so
    /// it lives as long as the fruit.
    /// </summary>
    void SpawnExplodeCore(Fruit curFruit, GameObject prefabToSpawn,  Transform transformToSpawnParent, float angle)
    {
        if (prefabToSpawn != null)
        {
            var effect = Instantiate(prefabToSpawn, transformToSpawnParent);
            effect.transform.localPosition = Vector3.zero;
            effect.transform.localScale = Vector3.one;
            effect.transform.Rotate(Vector3.back,angle);

            var particles = effect.GetComponent<ListOfParticlesToChangeColor>();
            if (particles!=null)
            {
                particles.SetUpColor(FruiteColors[curFruit.ColorId-1]);
            }
        }
    }

    /// <summary>
    /// Applies gravity to the map, column by column, scanning upward. Each empty or destroying cell
    /// takes the nearest live fruit above it, whose old cell is nulled and whose X, Y are updated.
    /// For example, if y=0 is destroyed, the fruit at y=1 moves down, and the now-null y=1 pulls
    /// from y=2. Only map coordinates change here, not transforms, and cells with nothing above
    /// stay null for the refill.
    /// </summary>
    void DeleteFromMapAndReSpawn()
    {
        for (int x = 0; x < Fruit.dimensionX; x++)
        {
            for (int y = 0; y < Fruit.dimensionY; y++)
            {
                if (Fruit.FruitMap[x, y] == null||Fruit.FruitMap[x, y].IsDestroing) 
                {
                    Fruit fruitUpper = GetUpperItem(x, y);
                    if (fruitUpper != null)
                    {
                        Fruit.FruitMap[fruitUpper.X, fruitUpper.Y] = null;
                        fruitUpper.X = x;
                        fruitUpper.Y = y;
                    } 
                    Fruit.FruitMap[x, y] = fruitUpper;
                }
            }
        }
        FillGameField(false);
    }

    Fruit GetUpperItem(int curX, int curY)
    {
        for (int y = curY + 1; y < Fruit.dimensionY; y++)
        {
            Fruit curFruit = Fruit.FruitMap[curX, y];
            if (curFruit!=null&&!curFruit.IsDestroing)
            {
                return curFruit;
            }
        }
        return null;
    }

    /// <summary>
    /// With fullRenew, every cell gets a new fruit; otherwise, only null cells do. New fruits are
    /// stacked above the board, y=0 at height 2 and y=6 at 2 + 4.8 * 1.12 = 7.376.
    /// </summary>
    void FillGameField(bool fullRenew)
    {
        for (int x = 0; x < Fruit.dimensionX; x++)
        {
            for (int y = 0; y < Fruit.dimensionY; y++)
            {
                if (fullRenew||Fruit.FruitMap[x,y]==null)
                {
                    var color = Random.Range(0, _currentLevel.ColorsOfFruits.Length);
                    var posInWorld = new Vector3(_localposx[x], 2 + y*0.8f*(1f+y/50f),-2);
                    CreateFruit(color, boosterItemTypes.None ,x,y,posInWorld);
                }
            }
        }
    }

    /// <summary>
    /// colorIndex selects one of the level's allowed colours; the stored ColorId is that 1-based
    /// value, so the sprite comes from FruiteSprites[ColorId - 1]. The new fruit overwrites
    /// whatever FruitMap held at (x, y).
    /// </summary>
    void CreateFruit(int colorIndex, boosterItemTypes Type, int x, int y, Vector3 localPositionInWorld)
    {
        var fruitObject = Instantiate(FruitsPrefab);
        fruitObject.transform.parent = ParentOfFruits;
        fruitObject.transform.localPosition = localPositionInWorld;
        fruitObject.transform.localScale = Vector3.one;

        var fruit = fruitObject.GetComponent<Fruit>();
        fruit.ColorId = _currentLevel.ColorsOfFruits[colorIndex];
        fruit.FruitSprite.sprite = FruiteSprites[fruit.ColorId-1];
        fruit.X = x;
        fruit.Y = y;
        fruit.ItemType = Type;
        Fruit.FruitMap[x,y] = fruit; 
    }


    public void Pause(bool pause)
    {
        if (_levelStarted)
        {
            SoundBase.Instance.PlayOneShot(SoundBase.Instance.click);
            PauseUI.SetActive(pause);
            _isPause = pause;
        }
    }

    public void Restart()
    {
        SoundBase.Instance.PlayOneShot(SoundBase.Instance.click);
        GodScript.Instance.PlayLevel(_currentLevel, true);
    }
    
    public void ExitGame()
    {
        SoundBase.Instance.PlayOneShot(SoundBase.Instance.click);
        GodScript.Instance.StopLevel();
    }
    
}
