/*
 * Declares the ad operations each adapter component provides, with Init receiving the consent flag
 * that controls personalized ad requests.
 */
using UnityEngine;

namespace Selmezo.Main.App
{
    public abstract class AdAdapterBase : MonoBehaviour
    {
        public abstract bool IsRewardedVideoIntegrated { get; }
        public abstract void Init(bool hasConsent);
        public abstract void ShowInterstitial();
        public abstract void ShowBanner();
        public abstract void HideBanner();
        public abstract void ShowRewardedVideo();
    }
}
