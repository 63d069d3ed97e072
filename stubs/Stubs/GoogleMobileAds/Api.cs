// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): no ad network is reached; it reports
// each ad request with its extras, the banner shown and hidden, the interstitial shown and closed.
// Every request loads at once and never fails.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition
    {
        Bottom
    }

    public class AdRequest
    {
        internal string Extras;

        public class Builder
        {
            string _extras = "";

            public Builder AddExtra(string key, string value)
            {
                _extras += (_extras.Length > 0 ? ", " : "") + key + "=" + value;
                return this;
            }

            public AdRequest Build() => new AdRequest { Extras = _extras.Length > 0 ? "(extras: " + _extras + ")" : "(no extras)" };
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class BannerView
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        public void LoadAd(AdRequest request) => Host.Report("ads: banner requested " + request.Extras);
        public void Show() => Host.Report("ads: banner shown");
        public void Hide() => Host.Report("ads: banner hidden");

        public void Destroy()
        {
        }
    }

    public class InterstitialAd
    {
        bool _loaded;

        public InterstitialAd(string adUnitId)
        {
        }

        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad { add { } remove { } } // never fails here
        public event EventHandler<EventArgs> OnAdClosed;
        public bool IsLoaded() => _loaded;
        public void Destroy() => _loaded = false;

        public void LoadAd(AdRequest request)
        {
            Host.Report("ads: interstitial requested " + request.Extras);
            _loaded = true;
        }

        // The player sees the ad and closes it at once; closing lets the adapter load the next one.
        public void Show()
        {
            _loaded = false;
            Host.Report("ads: interstitial shown");
            Host.Report("ads: interstitial closed");
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
