/*
 * Chooses the interface language at startup, from the saved choice or, the first time, from the
 * system language, and shows a flag for it. my_set_language falls back to English when the
 * localization lacks the language, saves the final name, and picks the sprite.
 */
using UnityEngine;

using UnityEngine.UI;
using I2.Loc;

public class my_button_language : MonoBehaviour
{
    public Image SelectedImage;
    public Sprite En;
    public Sprite Ru;
    public Sprite Fr;
    public Sprite Sp;

    // Use this for initialization
    void Awake()
    {
        if(PlayerPrefs.HasKey("my_language"))
        {
            // The stored value is always a resolved name and never "Auto", because my_set_language
            // saves only after resolving it.
            my_set_language(PlayerPrefs.GetString("my_language"));
        }
        else
        {
            my_set_language("Auto");
        }
    }

    public void my_set_language(string language)
    {
        if(language == "Auto")
        {
            language = my_get_language_auto();
        }

        // Any language the LocalizationManager lacks, including one resolved from "Auto", becomes
        // English.
        if (!LocalizationManager.HasLanguage(language, true, true, true))
        {
            language = "English";
        }

        LocalizationManager.CurrentLanguage = language;
        PlayerPrefs.SetString("my_language", language);
        PlayerPrefs.Save();

        // The sprite choice reads the language back from LocalizationManager rather than using the
        // argument.
        switch (LocalizationManager.CurrentLanguage)
        {
            case "Russian":
                SelectedImage.sprite = Ru;
                break;
            case "French":
                SelectedImage.sprite = Fr;
                break;
            case "Spanish":
                SelectedImage.sprite = Sp;
                break;
            // Languages without their own sprite, such as German and Chinese, show the English flag.
            case "German":
            default:
                SelectedImage.sprite = En;
                break;
        }
    }

    string my_get_language_auto()
    {
        // Any system language other than the six listed falls back to English.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.English:
                return "English";
            case SystemLanguage.Russian:
                return "Russian";
            case SystemLanguage.French:
                return "French";
            case SystemLanguage.German:
                return "German";
            case SystemLanguage.Spanish:
                return "Spanish";
            case SystemLanguage.Chinese:
                return "Chinese";
            default:
                return "English";
        }
    }
}
