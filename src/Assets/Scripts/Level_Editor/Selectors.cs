/*
 * Swaps which selector group is shown by creating a copy of one of the serialized prefabs. On
 * enable it shows group 0. listOpen follows the open and closed state of the group list so the
 * toggle knows which way to go.
 */
using System.Collections.Generic;
using UnityEngine;
using UITransitions;

public class Selectors : MonoBehaviour
{
    private bool listOpen;
    [SerializeField]
    private UIMovement selectorGroupList;
    private GameObject currentSelector;
    [SerializeField]
    private List<GameObject> selectorGroups;

    private void OnEnable()
    {
        SetSelectorGroup(0);
    }

    public void ToggleSelectorGroupList()
    {
        if (listOpen)
        {
            CloseSelectorGroupList();
        }
        else
        {
            OpenSelectorGroupList();
        }
    }

    public void OpenSelectorGroupList()
    {
        selectorGroupList.OpenButton();
        listOpen = true;
    }

    public void CloseSelectorGroupList()
    {
        selectorGroupList.CloseButton();
        listOpen = false;
    }

    public void SetSelectorGroup(int groupIndex)
    {
        if (currentSelector)
        {
            Destroy(currentSelector);
        }
        // Only one copy exists at a time; the previous one is destroyed first.
        currentSelector = Instantiate(selectorGroups[groupIndex], transform);
        currentSelector.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, -10f, 0f);

        // Unity defers Destroy until the end of the frame, so child index 10 still refers to the
        // copy's original hierarchy after child 0 is marked. The prefab needs at least eleven
        // children.
        Destroy(currentSelector.transform.GetChild(0).gameObject);
        Destroy(currentSelector.transform.GetChild(10).gameObject);
        CloseSelectorGroupList();
    }
}
