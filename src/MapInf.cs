/*
 * Shows one level entry on the map: SetupLevel fills in the number, star icons and state sprite
 * from a Map, and PlayLevel passes that same Map on to GodScript.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapInf : MonoBehaviour
{
    public Map Level;
    public TextMeshProUGUI NumberField;
    public Image LevelField;
    public GameObject[] Stars;

    public Sprite SpriteLevelLocked;
    public Sprite SpriteLevelOpen;
    public Sprite SpriteLevelWin;

    /// <summary>
    /// Настройка уровня, показ спрайта, звезд и прочего
    /// </summary>
    public void SetupLevel(Map curLevel)
    {
        Level = curLevel;

        if (NumberField != null)
        {
            NumberField.text = Level.LevelNumber.ToString();
        }

        // All three stars are hidden first, so a reused entry shows exactly Level.Stars stars,
        // counted from the first.
        Stars[0].SetActive(false);
        Stars[1].SetActive(false);
        Stars[2].SetActive(false);
        for (int i = 0; i < Level.Stars; i++)
        {
            Stars[i].SetActive(true);
        }

        // A locked level shows the locked sprite even if it is also marked as won.
        if (Level.Locked)
        {
            LevelField.sprite = SpriteLevelLocked;
        }
        else
        {
            if (Level.Win)
            {
                LevelField.sprite = SpriteLevelWin;
            }
            else
            {
                LevelField.sprite = SpriteLevelOpen;
            }
        }
    }

    /// <summary>
    /// Кнопка, запускает выбранный уровень из мапы
    /// </summary>
    public void PlayLevel()
    {
        if (GodScript.Instance != null)
        {
            // The false flag differs from the restart and next buttons of the win window, which
            // pass true.
            GodScript.Instance.PlayLevel(Level, false);
        }
    }
}
