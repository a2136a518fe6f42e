// Plain stand-ins for the Android plug-ins: billing (it answers unpaid), the offer wall, and the
// ad and analytics services, which only log what they are asked.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This stub sends no purchase or billing state back except through purchaseFailedEvent.
/// </summary>
public static class IABAndroid
{
    public static void init(string publicKey) => Debug.Log("IABAndroid.init");
    public static void enableLogging(bool enable) => Debug.Log("IABAndroid.enableLogging " + enable);
    /// <summary>No purchase can be made here: the product's purchase fails.</summary>
    public static void purchaseProduct(string productId)
    {
        Debug.Log("IABAndroid.purchaseProduct " + productId + ": no billing service, purchase failed");
        IABAndroidManager.RaisePurchaseFailed(productId);
    }
}

public static class IABAndroidManager
{
    /// <summary>
    /// In this stub only purchaseFailedEvent is ever raised, with an empty second string; the
    /// plug-in's other events, such as billingSupportedEvent after init, never fire here.
    /// </summary>
    public static event Action<bool> billingSupportedEvent;
    public static event Action<Hashtable> purchaseSignatureVerifiedEvent;
    public static event Action<Hashtable> purchaseSignatureVerificationFailedEvent;
    public static event Action<string, string> purchaseSucceededEvent;
    public static event Action<string, string> purchaseCancelledEvent;
    public static event Action<string, string> confirmationFailedEvent;
    public static event Action<string, string> purchaseRefundedEvent;
    public static event Action<string, string> purchaseFailedEvent;
    public static event Action transactionsRestoredEvent;
    public static event Action<string> transactionRestoreFailedEvent;

    internal static void RaisePurchaseFailed(string productId) => purchaseFailedEvent?.Invoke(productId, string.Empty);
}

public static class TapjoyAndroid
{
    public static void init(string appId, string secretKey, bool debug) => Debug.Log("TapjoyAndroid.init");
    /// <summary>No offer wall is reached here: the balance is 0 points.</summary>
    public static void getTapPoints() => TapjoyAndroidManager.RaiseUpdatePoints(0);
    public static void showOffers() => Debug.Log("TapjoyAndroid.showOffers");
    public static void showFeaturedApp() => Debug.Log("TapjoyAndroid.showFeaturedApp");
}

public static class TapjoyAndroidManager
{
    public static event Action<int> getUpdatePointsEvent;
    public static event Action<string> earnedTapPointsEvent;
    internal static void RaiseUpdatePoints(int points) => getUpdatePointsEvent?.Invoke(points);
}

public static class ChartBoostAndroid
{
    public static void init(string appId, string appSignature) => Debug.Log("ChartBoostAndroid.init");
    public static void cacheInterstitial(string location) => Debug.Log("ChartBoostAndroid.cacheInterstitial");
    public static void cacheMoreApps() => Debug.Log("ChartBoostAndroid.cacheMoreApps");
    public static void showInterstitial(string location) => Debug.Log("ChartBoostAndroid.showInterstitial");
    public static void showMoreApps() => Debug.Log("ChartBoostAndroid.showMoreApps");
}

public static class FlurryAndroid
{
    public static void onStartSession(string apiKey) => Debug.Log("FlurryAndroid.onStartSession");
    public static void onEndSession() => Debug.Log("FlurryAndroid.onEndSession");
}

public static class FlurryHelper
{
    public static void LogStringParameter(string eventName, string key, string value) => Debug.Log("Flurry: " + eventName + " " + key + " = " + value);
}

public class RevMob
{
    public static RevMob Start(Dictionary<string, string> appIds, string gameObjectName)
    {
        Debug.Log("RevMob.Start");
        return new RevMob();
    }

    public void ShowFullscreen() => Debug.Log("RevMob.ShowFullscreen");
}
