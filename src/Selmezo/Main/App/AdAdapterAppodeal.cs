/*
 * Acts as an ad adapter whose ad methods have empty bodies and which reports that rewarded video
 * is not integrated. As a MonoBehaviour it receives Unity's focus callback and only logs it.
 */
using UnityEngine;

namespace Selmezo.Main.App
{
    public class AdAdapterAppodeal : AdAdapterBase
    {
        /// <summary>
        /// Wraps the full type name in braces, giving "{Selmezo.Main.App.AdAdapterAppodeal}" as the
        /// log prefix.
        /// </summary>
        private static readonly string Tag = $"{{{typeof(AdAdapterAppodeal)}}}";

        public override bool IsRewardedVideoIntegrated
        {
            get { return false; }
        }

        public override void Init(bool hasConsent)
        {
        }

        public override void ShowInterstitial()
        {
        }

        public override void ShowBanner()
        {
        }

        public override void HideBanner()
        {
        }

        public override void ShowRewardedVideo()
        {
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            Debug.Log(Tag + " === OnApplicationFocus === hasFocus=" + hasFocus);
        }
    }
}
