// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): no ad network is reached; each
// call reports on screen what it was asked (requests with their extras, banner shown / hidden,
// interstitial shown and closed). Every request loads at once and never fails.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
            Host.Report("ads: initialized " + appId);
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize("SmartBanner");

        private readonly string _name;

        private AdSize(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    public enum AdPosition
    {
        Bottom
    }

    public class AdRequest
    {
        // Key / value pairs sent with the request, in the order they were added ("npa" = "1" asks
        // for non-personalized ads).
        internal readonly List<KeyValuePair<string, string>> Extras;

        private AdRequest(List<KeyValuePair<string, string>> extras)
        {
            Extras = extras;
        }

        // "(extras: k=v, k=v)" or "(no extras)", as the request reports show it.
        internal string Describe()
        {
            if (Extras.Count == 0)
            {
                return "(no extras)";
            }

            return "(extras: " + string.Join(", ", Extras.Select(e => e.Key + "=" + e.Value)) + ")";
        }

        public class Builder
        {
            private readonly List<KeyValuePair<string, string>> _extras = new List<KeyValuePair<string, string>>();

            public Builder AddExtra(string key, string value)
            {
                _extras.Add(new KeyValuePair<string, string>(key, value));
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest(new List<KeyValuePair<string, string>>(_extras));
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class BannerView
    {
        private readonly string _adUnitId;
        private bool _visible;
        private bool _destroyed;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            _adUnitId = adUnitId;
        }

        // The real banner appears once it has loaded; here it stays hidden until Show(), and only
        // changes of visibility are reported (the adapter hides every new banner at once).
        public void LoadAd(AdRequest request)
        {
            if (_destroyed)
            {
                return;
            }

            Host.Report("ads: banner requested " + request.Describe());
        }

        public void Show()
        {
            if (_destroyed || _visible)
            {
                return;
            }

            _visible = true;
            Host.Report("ads: banner shown");
        }

        public void Hide()
        {
            if (_destroyed || !_visible)
            {
                return;
            }

            _visible = false;
            Host.Report("ads: banner hidden");
        }

        public void Destroy()
        {
            Hide();
            _destroyed = true;
        }
    }

    public class InterstitialAd
    {
        private readonly string _adUnitId;
        private bool _loaded;
        private bool _destroyed;

        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId)
        {
            _adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            if (_destroyed)
            {
                return;
            }

            Host.Report("ads: interstitial requested " + request.Describe());
            _loaded = true;
        }

        public bool IsLoaded()
        {
            return _loaded && !_destroyed;
        }

        // The player sees the ad and closes it at once: shown, closed, then OnAdClosed.
        public void Show()
        {
            if (!IsLoaded())
            {
                return;
            }

            _loaded = false;
            Host.Report("ads: interstitial shown");
            Host.Report("ads: interstitial closed");
            if (OnAdClosed != null)
            {
                OnAdClosed(this, EventArgs.Empty);
            }
        }

        public void Destroy()
        {
            _destroyed = true;
            _loaded = false;
        }
    }
}
