// Stands in for the ad networks (the ads kit's AdsManager and AppLovin): nothing is shown; calls log and answer at once.
using System;
using UnityEngine;

namespace AppAdvisory.Ads
{
    public class AdsManager
    {
        static AdsManager instance;

        public static AdsManager Instance { get { return instance ?? (instance = new AdsManager()); } }

        public void ShowBanner() { Debug.Log("AdsManager.ShowBanner()"); }
        public void HideBanner() { Debug.Log("AdsManager.HideBanner()"); }
        public void ShowInterstitial() { Debug.Log("AdsManager.ShowInterstitial()"); }
        public void CacheAllInterstitial() { Debug.Log("AdsManager.CacheAllInterstitial()"); }
        public bool IsReadyInterstitial() { return true; }
        public bool IsReadyRewardedVideo() { return true; }

        // Answers as a viewer who watched to the end.
        public void ShowRewardedVideo(Action<bool> callback)
        {
            Debug.Log("AdsManager.ShowRewardedVideo()");
            callback(true);
        }
    }
}

public static class AppLovin
{
    static string listenerName;

    public static void InitializeSdk() { Debug.Log("AppLovin.InitializeSdk()"); }
    public static void SetUnityAdListener(string gameObjectName) { listenerName = gameObjectName; }
    public static void LoadRewardedInterstitial() { Answer("LOADEDREWARDED"); }
    public static void PreloadInterstitial() { Answer("LOADEDINTER"); }
    public static void ShowInterstitial() { Answer("HIDDENINTER"); }
    public static void ShowAd(float x, float y) { Debug.Log("AppLovin.ShowAd(" + x + ", " + y + ")"); }
    public static void HideAd() { Debug.Log("AppLovin.HideAd()"); }

    public static void ShowRewardedInterstitial()
    {
        Answer("REWARDAPPROVEDINFO");
        Answer("HIDDENREWARDED");
    }

    // Sent to the listener object's onAppLovinEventReceived, when it exists.
    static void Answer(string ev)
    {
        Debug.Log("AppLovin event " + ev);
        var listener = listenerName == null ? null : GameObject.Find(listenerName);
        if (listener)
            listener.SendMessage("onAppLovinEventReceived", ev);
    }
}
