/*
 * Runs one board cell's fruit: its grid position (X, Y) is mirrored in the shared static FruitMap,
 * which the booster routines scan to find neighbours. DestroyFruit first spawns a detached
 * explosion effect, then either removes a frozen fruit's ice (the fruit survives as a plain one)
 * or marks the fruit as destroying, scores it and schedules its object for removal. Bomb, stripe
 * and cross fruits then call DestroyFr on the cells they cover, so boosters can set off other
 * boosters in a chain. The IsDestroing flag is set before that chain runs, so no fruit is
 * destroyed twice and the recursion ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fruit : MonoBehaviour
{
    [Header("References on GameObjects")]
    public Animation FruitSpriteHandler;
    public SpriteRenderer FruitSprite;
    public Transform PlaceOfIce;
    [Header("Properties")]
    public int ColorId;
    public boosterItemTypes ItemType;
    private bool _isDestroing;
    public int X;
    public int Y;
    private bool _isSelected;
    [Header("Effects Explode Prefabs")]
    public GameObject PrefabIceExplode;
    public GameObject PrefabBombExplode;
    public GameObject PrefabStripeExplode;
    public GameObject PrefabCrossExplode;
    /// <summary>
    /// The board is 7 by 7; these sizes bound every FruitMap loop here and in the board manager.
    /// </summary>
    public static readonly int dimensionX = 7;
    public static readonly int dimensionY = 7;

    public bool IsDestroing
    {
        get => _isDestroing;
        private set => _isDestroing = value;
    }

    /// <summary>
    /// Setting true plays the selection animation; setting false stops it and resets the sprite's
    /// scale, because Stop leaves the scale wherever the animation had reached.
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (value)
            {
                Selected();
            }
            else
            {
                UnSelected();
            }

            _isSelected = value;
        }
    }

    /// <summary>
    /// Indexed [X, Y], with Y = 0 as the bottom row; cells may be null between a collapse and a
    /// refill.
    /// </summary>
    public static Fruit[,] FruitMap = new Fruit[dimensionX, dimensionY];

    void Start()
    {
        IsDestroing = false;
        IsSelected = false;
    }

    IEnumerator StartDelayed()
    {
        yield return new WaitForSeconds(0.1f);
        if (ItemType!=boosterItemTypes.Bomb)
        {
            FruitSprite.GetComponent<_2dxFX_BurningFX>().enabled = false;
        }
    }
    void Selected()
    {
        FruitSpriteHandler.GetComponent<Animation>().Play("FruitSelect");
    }

    void UnSelected()
    {
        FruitSpriteHandler.GetComponent<Animation>().Stop();
        FruitSpriteHandler.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// The explosion is spawned while ItemType still holds the booster kind, so a frozen fruit
    /// still gets the ice explosion even though the Freeze branch later resets its type.
    /// </summary>
    public void DestroyFruit()
    {
        SpawnExplode();
        
        // Marking IsDestroing before the booster switch is what stops DestroyFr from re-entering
        // this fruit when its own area is swept. AddScore() with no argument adds the score
        // manager's current per-fruit delta.
        if (ItemType!=boosterItemTypes.Freeze)
        {
            IsDestroing = true;
            SwipeManiaScript.Instance.AddScore();
            SwipeManiaScript.Instance.SpawnScoreEffect(this);
            FruitSpriteHandler.GetComponent<Animation>().Play("FruitDelete");
            // The 0.3 second delay leaves time for the FruitDelete animation to play.
            Destroy(gameObject, 0.3f);
        }
        
        switch (ItemType)
        {
            case boosterItemTypes.StripeHorizontal:
            case boosterItemTypes.StripeVertical:
                SoundBase.Instance.PlayOneShot(SoundBase.Instance.strippedExplosion);
                DestroyStripe(this);
                break;
            case boosterItemTypes.Bomb:
                SoundBase.Instance.PlayOneShot(SoundBase.Instance.destroyPackage);
                DestroyBomb(this);
                break;
            case boosterItemTypes.Cross:
                SoundBase.Instance.PlayOneShot(SoundBase.Instance.strippedExplosion);
                DestroyCross(this);
                break;
            case boosterItemTypes.None:
                break;
            // A frozen fruit takes one hit to lose its ice: the ice object placed under PlaceOfIce
            // and the frozen effect are removed, and it becomes plain. Because IsDestroing stays
            // false, a later hit, even in the same chain, destroys it normally.
            case boosterItemTypes.Freeze:
                SoundBase.Instance.PlayOneShot(SoundBase.Instance.block_destroy);
                Destroy(PlaceOfIce.GetChild(0).gameObject);
                FruitSprite.GetComponent<Animation>().Stop();
                Destroy(FruitSprite.GetComponent<_2dxFX_Frozen>());
                ItemType = boosterItemTypes.None;
                IsSelected = false;
                break;
               
        }
    }

    void SpawnExplode()
    {
        GameObject prefabToSpawn = null;
        float angle = 0;
        switch (ItemType)
        {
            case boosterItemTypes.Freeze:
                prefabToSpawn = PrefabIceExplode;
                break;
            case boosterItemTypes.StripeHorizontal:
                prefabToSpawn = PrefabStripeExplode;
                break;
            case boosterItemTypes.StripeVertical:
                angle = 90;
                prefabToSpawn = PrefabStripeExplode;
                break;
            case boosterItemTypes.Bomb:
                prefabToSpawn = PrefabBombExplode;
                break;
            // A cross gets two stripe-like effects, one here at 90 degrees and one at 0 degrees
            // from the shared call below.
            case boosterItemTypes.Cross:
                prefabToSpawn = PrefabCrossExplode;
                SpawnExplodeCore(prefabToSpawn, 90);
                break;
        }
        SpawnExplodeCore(prefabToSpawn, angle);
    }
    
    void SpawnExplodeCore(GameObject prefabToSpawn, float angle)
    {
        if (prefabToSpawn != null)
        {
           // The effect is created under the fruit so that it takes the fruit's position, then
           // re-parented to the temp-effects container so it outlives the fruit's own delayed
           // destruction; it removes itself after one second.
           var explode = Instantiate(prefabToSpawn, transform);
           explode.transform.localPosition = Vector3.zero;
           explode.transform.localScale = Vector3.one;
           explode.transform.Rotate(Vector3.back,angle);
  
           explode.transform.parent = SwipeManiaScript.Instance.ParentOfTempEffects;
           var particles = explode.GetComponent<ListOfParticlesToChangeColor>();
           if (particles!=null)
           {
               // ColorId is 1-based (CreateFruit indexes the sprite array with it the same way),
               // so colour 1 is FruiteColors[0].
               particles.SetUpColor(SwipeManiaScript.Instance.FruiteColors[ColorId-1]);
           }
           Destroy(explode, 1);
        }
      
    }

    /// <summary>
    /// Clears the 3 by 3 block around the bomb and skips cells off the board; for example, a bomb
    /// at (0,0) covers only (0,0), (0,1), (1,0) and (1,1). The bomb's own cell is skipped because
    /// it is already flagged as destroying.
    /// </summary>
    static void DestroyBomb(Fruit currentFruit)
    {
        for (int t = currentFruit.X - 1; t <= currentFruit.X + 1; t++)
        {
            for (int i = currentFruit.Y - 1; i <= currentFruit.Y + 1; i++)
            {
                if (t >= 0 && t < dimensionX && i >= 0 && i < dimensionY)
                {
                    DestroyFr(Fruit.FruitMap[t, i]);
                }
            }
        }
    }
    
    /// <summary>
    /// A horizontal stripe clears the fruit's whole row (every X at its Y); a vertical one clears
    /// its whole column.
    /// </summary>
    static void DestroyStripe(Fruit currentFruit)
    {
        if (currentFruit.ItemType == boosterItemTypes.StripeHorizontal)
        {
            for (int t = 0; t < dimensionX; t++)
            {
                DestroyFr(Fruit.FruitMap[t, currentFruit.Y]);
            }
        }
        else
        {
            for (int t = 0; t < dimensionY; t++)
            {
                DestroyFr(Fruit.FruitMap[currentFruit.X, t]);
            }
        }
    }
    
    /// <summary>
    /// Clears both the row and the column; the centre cell is visited twice, but it is already
    /// destroying.
    /// </summary>
    static void DestroyCross(Fruit currentFruit)
    {
        
        for (int t = 0; t < dimensionX; t++)
        {
            DestroyFr(Fruit.FruitMap[t, currentFruit.Y]);
        }
        
        for (int t = 0; t < dimensionY; t++)
        {
            DestroyFr(Fruit.FruitMap[currentFruit.X, t]);
        }
        
    }

    /// <summary>
    /// Entry point for chain hits: empty cells are ignored, and fruits already destroying are
    /// skipped so that chains terminate.
    /// </summary>
    static void DestroyFr(Fruit currentFruit)
    {
        if (currentFruit != null)
        {
            if (!currentFruit.IsDestroing)
            {
                currentFruit.DestroyFruit();
            }   
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        SoundBase.Instance.PlayOneShot(SoundBase.Instance.drop[Random.Range(0,SoundBase.Instance.drop.Length)], true);
    }
}
