/*
 * Shows an ad and registers a handler that calls LoadCredits. LoadCredits removes the listener
 * before loading the Credits scene, so each ShowAd registers a fresh handler.
 */
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

public static class AdManager {

    private static SpeedrunStartButtonAdHandler adHandler;

    public static void ShowAd() {
        adHandler = new SpeedrunStartButtonAdHandler(LoadCredits);
        Advertisement.AddListener(adHandler);
        Advertisement.Show();
    }

    private static void LoadCredits() {
        Advertisement.RemoveListener(adHandler);
        adHandler = null;
        SceneManager.LoadScene("Credits");
    }
}
