/*
 * Asks MyAds to refresh its UI whenever this object is enabled or disabled.
 */
using Selmezo.App;
using UnityEngine;
 
public class UpdatePrivacyUI : MonoBehaviour
{
    private void OnEnable() => MyAds.Instance.UpdateUI();
    private void OnDisable() => MyAds.Instance.UpdateUI();
}
