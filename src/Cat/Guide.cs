/*
 * Shows one page of a guide at a time, either stepping through the pages with wraparound or
 * jumping straight to one. The last instance to wake can be reached through a static call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Guide : MonoBehaviour
{
    static Guide instance;
    [SerializeField] List<GameObject> pages;
    int currentPage;

    private void Awake()
    {
        instance = this;
        AdjustPageIndex(0);
    }

    /// <summary>
    /// Out-of-range steps jump to the opposite end rather than wrapping by modulo. With five pages
    /// at index 3, a step of +3 lands on page 0.
    /// </summary>
    public void AdjustPageIndex(int i)
    {
        if (currentPage + i < 0)
        {
            currentPage = pages.Count - 1;
        }
        else if (currentPage + i > pages.Count - 1)
        {
            currentPage = 0;
        }
        else
        {
            currentPage += i;
        }

        foreach (GameObject page in pages)
        {
            page.SetActive(false);
        }

        pages[currentPage].SetActive(true);
    }
    public void SetPage(int p)
    {
        foreach (GameObject page in pages)
        {
            page.SetActive(false);
        }

        pages[p].SetActive(true);
        currentPage = p;
    }
    public static void StaticSetPage(int p)
    {
        instance.SetPage(p);
    }

    public void Close()
    {
        RoomEditor.CloseGuide();
    }
}
