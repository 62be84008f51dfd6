// Stand-in for Unity Ads (UnityEngine.Advertisements): the ad service can't be reached, so Show tells its listeners at once that it failed.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed }

    public interface IUnityAdsListener
    {
        void OnUnityAdsReady(string placementId);
        void OnUnityAdsDidError(string message);
        void OnUnityAdsDidStart(string placementId);
        void OnUnityAdsDidFinish(string placementId, ShowResult showResult);
    }

    public static class Advertisement
    {
        static readonly List<IUnityAdsListener> listeners = new List<IUnityAdsListener>();

        public static void AddListener(IUnityAdsListener listener) { if (!listeners.Contains(listener)) listeners.Add(listener); }
        public static void RemoveListener(IUnityAdsListener listener) => listeners.Remove(listener);

        /// <summary>
        /// Reports Failed at once; Unity Ads would try showing an ad.
        /// </summary>
        public static void Show(string placementId = "video")
        {
            foreach (var l in listeners.ToArray()) l.OnUnityAdsDidFinish(placementId, ShowResult.Failed);
        }
    }
}
