/*
 * Drives one entry in the official or community level list. When the entry is selected without a
 * mouse click on a non-mobile platform, it scrolls both level lists to its position. On
 * activation, it either builds a "World N/Room M" path from its GameObject name or uses the
 * inspector-set path. It then closes both select canvases and loads that level. Start must run
 * before OnSelect can scroll, because OnSelect needs the cached transforms.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelSelectButton : MonoBehaviour, ISelectHandler
{
    /// <summary>
    /// When true, the level is derived from the GameObject name; when false, path is passed to the
    /// community loader.
    /// </summary>
    public bool autoPath = true;
    public string path = "";

    private string worldName;
    private string roomName;

    private RectTransform parentRectTransform;
    private RectTransform rectTransform;

    private void Start()
    {
        parentRectTransform = transform.parent.GetComponent<RectTransform>();
        rectTransform = GetComponent<RectTransform>();
    }

    public void SetAnimations(bool setTo)
    {
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Selection can fire before Start has cached the transforms, so nothing scrolls until
        // then.
        if (!parentRectTransform)
        {
            return;
        }

        if (!Input.GetMouseButtonDown(0) && !Application.isMobilePlatform)
        {
            // The scroll target is the absolute sum of the parent's and this button's anchored y,
            // giving the button's depth in the list.
            LevelSelect.ScrollTo(Mathf.Abs(parentRectTransform.anchoredPosition.y + rectTransform.anchoredPosition.y));
            CommunityLevelSelect.ScrollTo(Mathf.Abs(parentRectTransform.anchoredPosition.y + rectTransform.anchoredPosition.y));
        }
    }

    public void UpdateWorldAndRoom()
    {
        if (!autoPath)
        {
            return;
        }

        // The name is read as one leading character, the world number, then "R" and the room
        // number; for example, "W2R4" gives IndexOf("R") = 2, so "World 2" and "Room 4".
        worldName = "World " + gameObject.name.Substring(1, gameObject.name.IndexOf("R") - 1);
        roomName = "Room " + gameObject.name.Substring(gameObject.name.IndexOf("R") + 1, gameObject.name.Length - gameObject.name.IndexOf("R") - 1);

        // World numbers start at 1, so world 2 picks worldColors[1].
        Color worldColor = LevelSelect.instance.worldColors[int.Parse(gameObject.name.Substring(1, gameObject.name.IndexOf("R") - 1)) - 1];
        float h = 0f;
        float s = 0f;
        float v = 0f;
        Color.RGBToHSV(worldColor, out h, out s, out v);

        // Raises the HSV value by 0.05 so the tint is slightly brighter than the world colour.
        v += 0.05f;

        worldColor = Color.HSVToRGB(h, s, v);

        transform.GetChild(0).GetComponent<Image>().color = worldColor;
    }

    public void Activate()
    {
        if (LevelSelect.instance && LevelSelect.instance.closing)
        {
            return;
        }

        if (autoPath)
        {
            UpdateWorldAndRoom();
        }
        UIAudio.PlayAudio(UIAudio.Effect.PrimaryClick);
        CanvasManager.SetRecoveryButton(null);
        // Both list canvases are destroyed before loading, whichever screen this button belongs
        // to.
        Destroy(GameObject.Find("Level Select Screen Canvas(Clone)"));
        Destroy(GameObject.Find("Community Level Select Screen Canvas(Clone)"));
        if (autoPath)
        {
            LevelSelect.LoadLevel(Path.Combine("Official Maps", worldName, roomName));
        }
        else
        {
            CommunityLevelSelect.LoadCommunityLevel(path);
        }
        Cursor.visible = false;
    }
}
