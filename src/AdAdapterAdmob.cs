/*
 * Shows Google Mobile Ads banners and interstitials through the AdAdapterBase interface. Init
 * stores the consent flag, initializes the SDK and starts loading both ads. Each public method
 * returns early until Init has run. Every request is built by GetRequest, which asks for
 * non-personalized ads when consent is absent. The interstitial is recreated after each close, and
 * after a load failure it is reloaded on the next show call instead of being shown.
 */
using System;
using Selmezo.Main.App;
using UnityEngine;
using GoogleMobileAds.Api;

public class AdAdapterAdmob : AdAdapterBase
{
    private const string AppId = "ca-app-pub-0000000000000000~0000000000";
    private const string BannerId = "ca-app-pub-0000000000000000/0000000001";
    private const string InterstitialId = "ca-app-pub-0000000000000000/0000000002";

    private bool _isRewardedVideoIntegrated;
    private bool _hasConsent;
    private BannerView _bannerView;
    private InterstitialAd _interstitial;
    private bool _interstitialFailedToLoad;
    private bool _isInited;

    public override bool IsRewardedVideoIntegrated
    {
        get { return _isRewardedVideoIntegrated; }
    }

    public override void Init(bool hasConsent)
    {
        // Stored before the requests below because GetRequest reads it for every request,
        // including later reloads.
        _hasConsent = hasConsent;

        MobileAds.Initialize(AppId);

        RequestBanner();
        RequestInterstitial();

        // Set only after both ads are created, so the guards in the public methods never reach a
        // null banner or interstitial.
        _isInited = true;
    }

    public override void ShowInterstitial()
    {
        if (_isInited == false)
        {
            return;
        }

        // An ad that is still loading is skipped without any action, and only a failed one
        // triggers a reload, so a failed interstitial first appears on a later call.
        if (_interstitial.IsLoaded())
        {
            _interstitial.Show();
        }
        else if (_interstitialFailedToLoad)
        {
            RequestInterstitial();
        }
    }

    public override void ShowBanner()
    {
        if (_isInited == false)
        {
            return;
        }

        _bannerView.Show();
    }

    public override void HideBanner()
    {
        if (_isInited == false)
        {
            return;
        }

        _bannerView.Hide();
    }

    public override void ShowRewardedVideo()
    {
        if (_isInited == false)
        {
            return;
        }
    }
    
    private void RequestBanner()
    {
        if (_bannerView != null)
        {
            _bannerView.Destroy();
        }

        // Any previous banner was destroyed above, so only one banner view exists at a time.
        _bannerView = new BannerView(BannerId, AdSize.SmartBanner, AdPosition.Bottom);
        var adRequest = GetRequest();

        _bannerView.LoadAd(adRequest);
        // Hidden as soon as loading starts, so the banner appears only once ShowBanner is called.
        _bannerView.Hide();
    }
    
    private void RequestInterstitial()
    {
        if (_interstitial != null)
        {
            _interstitial.Destroy();
        }

        _interstitial = new InterstitialAd(InterstitialId);
        // Reset for each new instance, so the flag reflects only this instance's load attempt.
        _interstitialFailedToLoad = false;
        _interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
        _interstitial.OnAdClosed += HandleInterstitialClosed;
        var adRequest = GetRequest();
    
        _interstitial.LoadAd(adRequest);
    }

    private void HandleInterstitialClosed(object sender, EventArgs e)
    {
        // An interstitial instance is shown once, so a fresh one is loaded after each close.
        RequestInterstitial();
    }

    private void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        _interstitialFailedToLoad = true;
    }
    
    private AdRequest GetRequest()
    {
        AdRequest result;
        if (_hasConsent)
        {
            result = new AdRequest.Builder().Build();
        }
        else
        {
            // The "npa" extra set to "1" asks the SDK for non-personalized ads.
            result = new AdRequest.Builder().AddExtra("npa", "1").Build();
        }

        return result;
    }
}
