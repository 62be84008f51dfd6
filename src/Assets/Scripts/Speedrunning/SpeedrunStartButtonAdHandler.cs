/*
 * Adapts Unity Ads listener events to a single callback: any finished ad, whatever its result,
 * runs the action given at construction, while ready, error and start events do nothing.
 */
using System;
using UnityEngine.Advertisements;

public class SpeedrunStartButtonAdHandler : IUnityAdsListener {

    private Action callback;

    public SpeedrunStartButtonAdHandler(Action c) {
        callback = c;
    }
    
    public void OnUnityAdsReady(string s) {
        
    }

    public void OnUnityAdsDidError(string s) {
        
    }

    public void OnUnityAdsDidStart(string s) {
        
    }

    public void OnUnityAdsDidFinish(string s, ShowResult r) {
        callback?.Invoke();
    }
}
