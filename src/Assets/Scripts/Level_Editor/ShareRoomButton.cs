using UnityEngine;

public class ShareRoomButton : MonoBehaviour
{
    [SerializeField]
    private GameObject playtestExplanationUIPrefab;

    public string path;

    public static string lastSharedSourcePath; // folder where the pack was ready for playtesting
    public static string lastSharedPath; // path and file name for share .worldpack
    public static string lastSharedName; // name of the pack
    public static string lastSharedSteamID;

    public void Share()
    {
        transform.parent.parent.GetComponent<RoomEditor>().SaveRoomButton();

        Instantiate(playtestExplanationUIPrefab).GetComponent<PlaytestExplanationUI>().Setup(WorldPackSettings.CurrentWorldPackSettings.worldPackName, path);
    }
}
