/*
 * Opens its panel on Start. Setup hands a pack name and path to static fields on
 * RoomEditorSharePlaytest for StartPlaytest to use. Starting or closing destroys the panel one
 * second later.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaytestExplanationUI : MonoBehaviour
{
    [SerializeField] private UITransitions.UIMovement uiMovement;

    void Start()
    {
        uiMovement.Open(false, false);
    }

    public void Setup(string name, string path)
    {
        RoomEditorSharePlaytest.packName = name;
        RoomEditorSharePlaytest.packPath = path;
    }

    public void StartPlaytest()
    {
        RoomEditorSharePlaytest.StartPlaytest();
        Destroy(gameObject, 1f);
    }

    public void Close()
    {
        UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);

        Destroy(gameObject, 1f);
    }
}
