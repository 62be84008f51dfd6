/*
 * Keeps one static, capped list of cleaned-up text lines shared by all instances, and clears it on
 * Awake and whenever the editor mode toggles. Each key may add text only with a higher index than
 * its last accepted one. Accepted text has bracketed spans removed and pipes turned into spaces
 * before it is appended.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TextHistory : MonoBehaviour
{
    private const int HISTORY_LIMIT = 50;

    public static List<string> History { get; private set; } = new List<string>();

    private static Dictionary<string, int> CurrentProphets = new Dictionary<string, int>();
    private void Awake()
    {
        ResetHistory();
        RoomEditor.ModeToggleAction += ResetHistory;
    }

    private void OnDestroy()
    {
        RoomEditor.ModeToggleAction -= ResetHistory;
    }

    /// <summary>
    /// Add string to the history that is for example the info bar
    /// </summary>
    /// <param name="text"></param>
    public static void AddToHistory(string guid, int index, string text)
    {
        // Rejects repeats and older entries: after index 3 is stored for a key, indexes 0 to 3 are
        // ignored and 4 is accepted.
        if (CurrentProphets.ContainsKey(guid) && CurrentProphets[guid] >= index)
        {
            return;
        }
        else
        {
            if (!CurrentProphets.ContainsKey(guid))
            {
                CurrentProphets.Add(guid, index);
            }
            else
            {
                CurrentProphets[guid] = index;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '[')
                {
                    // Advances to the closing ']' and the loop's own increment then skips it, so
                    // "a[x]b" becomes "ab"; an unclosed '[' drops the rest of the text.
                    while (i < text.Length && text[i] != ']') { i++; }
                    continue;
                }
                else if (text[i] == '|')
                {
                    sb.Append(' ');
                    continue;
                }
                sb.Append(text[i]);
            }
            History.Add(sb.ToString());
            // One removal per add is enough, since each call adds at most one line, so the list
            // never exceeds 50 entries.
            if (History.Count > HISTORY_LIMIT) { History.RemoveAt(0); }
        }
    }

    private static void ResetHistory()
    {
        History = new List<string>();
        CurrentProphets.Clear();
    }
}
