/*
 * Runs a rename dialog: Return confirms and the UICancel button dismisses, a confirmed non-empty
 * name is cleaned and kept in finalNewName, and both paths set LoadRoomButton.CancelRename, start
 * the close transition and destroy the dialog a second later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Rewired;

public class RenameUI : MonoBehaviour
{
    private static RenameUI instance;

    private Rewired.Player player;

    [SerializeField] private InputField newName;

    public string finalNewName;

    private void Awake()
    {
        player = ReInput.players.GetPlayer(0);
    }

    void OnEnable()
    {
        instance = this;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            Rename();
        }

        if(player.GetButtonDown("UICancel"))
        {
            CloseButton();
        }
    }

    public void CleanUpNameInput()
    {
        newName.text = NameCleaner.Clean(newName.text);
    }

    public void Rename()
    {
        // An empty field leaves the dialog open and finalNewName unchanged.
        if (newName.text == string.Empty)
        {
            return;
        }

        CleanUpNameInput();
        finalNewName = newName.text;

        CloseButton();
    }

    public void CloseButton()
    {
        StartCoroutine(Close());
    }

    private IEnumerator Close()
    {
        LoadRoomButton.CancelRename = true;
        
        GetComponent<UITransitions.UIMovement>().Close(false, false);

        // The object is destroyed one second after the close transition starts.
        yield return new WaitForSeconds(1f);

        Destroy(gameObject);
    }
}
