/*
 * Shows the stored best time for a whole pack (fullGame) or for a world, read as milliseconds plus
 * a flag; a false flag shows the old-time indicator. A time of zero or less shows placeholder
 * dashes instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SpeedrunTimeLevelSelectDisplay : MonoBehaviour {
    [SerializeField] private Text timeText;

    [SerializeField] private bool fullGame = true;
    public int worldIndex = 0;

    [SerializeField] private GameObject oldTimeIndicator;

    /// <summary>
    /// The indicator starts hidden until Load reads the flag.
    /// </summary>
    private void Awake() {
        oldTimeIndicator.SetActive(false);
    }

    public void Load(string guid, int version) {
        TimeSpan timeSpan = TimeSpan.FromMilliseconds(0);

        if (fullGame) {
            var tuple = SpeedrunSaveSystem.GetPackTime(guid, true, version);
            timeSpan = TimeSpan.FromMilliseconds(tuple.Item1);
            oldTimeIndicator.SetActive(!tuple.Item2);
        } else {
            var tuple = SpeedrunSaveSystem.GetWorldTime(guid, false, version);
            timeSpan = TimeSpan.FromMilliseconds(tuple.Item1);
            oldTimeIndicator.SetActive(!tuple.Item2);
        }

        if (timeSpan.TotalMilliseconds <= 0) {
            timeText.text = "--:--:--.--";
            return;
        }

        timeText.text = (timeSpan + TimeSpan.FromMilliseconds(1)).ToString(@"hh\:mm\:ss\.fff"); // Adding 1ms since the timeText precision is fff
    }
}
