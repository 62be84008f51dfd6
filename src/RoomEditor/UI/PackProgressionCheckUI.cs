/*
 * Builds a vertical outline of a pack's progression from ProgressionArrayGenerator, then stores
 * the pack name and path in RoomEditorSharePlaytest so StartPlaytest can launch it. An entry
 * flagged as a world starts a new heading, with a separator before every heading except when it is
 * the very first entry. Consecutive room entries after a heading are joined into one
 * arrow-separated line.
 */
using UnityEngine;
using UnityEngine.UI;
using UITransitions;
using SimpleFileBrowser;
using Language;

public class PackProgressionCheckUI : MonoBehaviour
{
    [SerializeField]
    private GameObject roomEditorPackCheckUI;

    [SerializeField]
    private UIMovement uiMovement;

    [SerializeField]
    private Transform contentParent;

    [SerializeField]
    private GameObject roomListPrefab;

    [SerializeField]
    private GameObject worldPrefab;

    [SerializeField]
    private GameObject worldSeparatorPrefab;

    // Start is called before the first frame update
    void Start()
    {
        uiMovement.Open(false, false);
    }

    public void Setup(string name, string path)
    {
        // Setup table content
        float contentPos = -20f;
        bool first = true;
        GameObject currentRoomList = null;
        foreach (var d in ProgressionArrayGenerator.GetPackCompleteProgressionAsDisplayArray(path))
        {
            if (d.world == true)
            {
                if (!first)
                {
                    var sep = Instantiate(worldSeparatorPrefab, contentParent);
                    sep.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, contentPos);
                    contentPos -= sep.GetComponent<RectTransform>().sizeDelta.y;
                }

                var world = Instantiate(worldPrefab, contentParent);
                world.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, contentPos);
                contentPos -= world.GetComponent<RectTransform>().sizeDelta.y;
                world.GetComponent<Text>().text = d.name + "\n";
                // Clearing this makes the next room after a world start a new line instead of
                // extending the previous world's list.
                currentRoomList = null;
            }
            else
            {
                if(currentRoomList != null)
                {
                    // Rooms A, B and C in a row under one world end up as "A → B → C" in a single
                    // Text.
                    currentRoomList.GetComponent<Text>().text += " → " + d.name;
                }
                else
                {
                    currentRoomList = Instantiate(roomListPrefab, contentParent);
                    currentRoomList.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, contentPos);
                    contentPos -= currentRoomList.GetComponent<RectTransform>().sizeDelta.y;
                    currentRoomList.GetComponent<Text>().text = d.name ?? "";
                }
            }
            first = false;
        }

        Vector2 size = contentParent.GetComponent<RectTransform>().sizeDelta;
        size.y = -contentPos + 20;
        contentParent.GetComponent<RectTransform>().sizeDelta = size;

        RoomEditorSharePlaytest.packName = name;
        RoomEditorSharePlaytest.packPath = path;
    }

    public void StartPlaytest()
    {
        RoomEditorSharePlaytest.StartPlaytest();
        // Both StartPlaytest and Close destroy this UI one second after the call.
        Destroy(gameObject, 1f);
    }

    public void Close()
    {
        UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
        Destroy(gameObject, 1f);
    }
}
