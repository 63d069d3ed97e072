/*
 * Shows a promotion button one second after enabling, unless a saved PlayerPrefs flag says it was
 * already pressed. Pressing it sets that flag, hides the button, logs an analytics event and opens
 * a store page. The first instance to wake or enable is held in the static Instance, which any
 * instance clears when destroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Analytics;

public class CrossPromo : MonoBehaviour {
    public static CrossPromo Instance;

    public GameObject AztecButton;

    private bool IsAztecPressed {
        get {
            return PlayerPrefs.GetInt("adsAztec", 0) == 1;
        }
        set {
            PlayerPrefs.SetInt("adsAztec", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public bool IsPressed {
        get {
            return IsAztecPressed;
        }
    }

    private void Awake() {
        if (Instance == null) {
            Instance = this;
        }
    }

    private void OnEnable() {
        if (Instance == null) {
            Instance = this;
        }

        AztecButton.SetActive(false);

        StartCoroutine(ShowButton());
    }

    private void OnDisable() {
    }

    private void OnDestroy() {
        Instance = null;
    }

    private IEnumerator ShowButton() {
        yield return new WaitForSeconds(1.0f);
        // Integer Random.Range excludes its max, so rnd is always 1 and the button appears
        // whenever the flag is unset.
        int rnd = Random.Range(1, 2);
        if (rnd == 1) {
            if (!IsAztecPressed) {
                AztecButton.SetActive(true);
            }
        }
    }

    public void AdsAztec() {
        IsAztecPressed = true;
        AztecButton.SetActive(false);
        Analytics.CustomEvent("CrossPromo", new System.Collections.Generic.Dictionary<string, object>
            {
                { "app", "aztec"}
            });
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.crosspromo.game");
    }
}
