/*
 * Builds the end-of-run results list: one world row with summed times, then one row per room, each
 * comparing a new time with a stored one. Rows are spawned into a content rect that grows 100
 * units per row and scrolls with player 0's UIVertical axis. UICancel or the close button closes
 * the panel, gives recovery focus back to the start button, and destroys the panel one second
 * later.
 */
using System;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;

public class SpeedrunCompleteUI : MonoBehaviour {
    private Rewired.Player player;

    [SerializeField] private GameObject roomTimePrefab;
    [SerializeField] private GameObject worldTimePrefab;
    [SerializeField] private RectTransform content;

    [SerializeField] private Color green;
    [SerializeField] private Color red;

    private void Start() {
        player = Rewired.ReInput.players.GetPlayer(0);

        // The second child is used as the button that takes focus back when selection is lost.
        CanvasManager.SetRecoveryButton(transform.GetChild(1).GetComponent<Button>());
    }

    private void Update() {
        MoveContent(player.GetAxis("UIVertical"));

        if (player.GetButtonDown("UICancel"))
            CloseButton();
    }

    private void MoveContent(float direction) {
        // At full axis the content moves 430 units per second, and a positive axis lowers it.
        content.anchoredPosition += new Vector2(0, -direction * 430 * Time.deltaTime);
    }

    /// <summary>
    /// Times are in milliseconds. The room loop runs to oldTimes.Length, so newTimes needs at least
    /// that many entries.
    /// </summary>
    public void GenerateWorldUI(string worldName, long[] newTimes, long[] oldTimes, float yModifier) {
        long newTime = 0;
        long oldTime = 0;
        
        foreach (long nTime in newTimes) {
            newTime += nTime;
        }
        
        foreach (long oTime in oldTimes) {
            oldTime += oTime;
        }
        
        
        SpawnTime(worldTimePrefab, worldName, newTime, oldTime, -5 + yModifier);
        
        for (var i = 0; i < oldTimes.Length; i++) {
            SpawnTime(roomTimePrefab, $"{Language.UILanguage.CurrentLanguage.GENERIC_ROOM} {i + 1}", newTimes[i], oldTimes[i], GetSpeedrunWorldUIOffset(i) + yModifier);
        }
    }

    /// <summary>
    /// Gives each room row's y below the world row: room 0 sits at -98, room 1 at -188, and each
    /// later room is 90 units lower.
    /// </summary>
    public float GetSpeedrunWorldUIOffset(int rooms) {
        return -90 * (rooms + 1) - 8;
    }
    
    private void SpawnTime(GameObject prefab, string name, long newTime, long oldTime, float yPos) {
        GameObject newObj = Instantiate(prefab, content);
        
        newObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPos);

        // Wooooooooo magic numbers!
        newObj.transform.GetChild(0).GetComponent<Text>().text = name;

        newObj.transform.GetChild(1).GetComponent<Text>().text =
            TimeSpan.FromMilliseconds(newTime).ToString(@"hh\:mm\:ss\.fff");

        // A stored time of 0 or less counts as no previous record, so the comparison child is
        // hidden.
        if (oldTime > 0) //Checking to see if the old time is above 0
        {
            // The custom hh:mm:ss format drops the sign of a negative TimeSpan, so the sign is
            // added separately. A new time equal to or slower than the old one shows "+" in red.
            TimeSpan comparison =
                TimeSpan.FromMilliseconds(newTime - oldTime); //Calculating comparison as either -/+ depending on success
            string sign = newTime >= oldTime ? "+" : "-"; //Failure or success
            
            newObj.transform.GetChild(2).GetComponent<Text>().text =
                "[" + sign + comparison.ToString(@"hh\:mm\:ss\.fff") + "]";
            
            newObj.transform.GetChild(2).GetComponent<Text>().color =
                newTime >= oldTime ? red : green;
        } else {
            newObj.transform.GetChild(2).gameObject.SetActive(false);
        }

        // Growing the content keeps every spawned row inside the scrollable area.
        content.sizeDelta += new Vector2(0, 100);
    }

    public void CloseButton() {
        UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
        GetComponent<UIMovement>().Close(false);
        CanvasManager.SetRecoveryButton(GameObject.Find("Start Button").GetComponent<Button>());
        // The one-second delay lets the close transition play before the panel is removed.
        Destroy(gameObject, 1f);
    }
}
