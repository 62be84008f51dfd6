/*
 * Types a string into a UI Text one character at a time, waiting 0.02 seconds of real time per
 * character so it keeps running when time scale is zero. Text inside square brackets is not shown
 * but read as a pause in seconds: "Hi[0.5]!" shows "Hi", waits half a second, then adds "!". The
 * static WriteText goes through the instance stored in Start and stops any write in progress
 * first, so only the latest text is typed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TextBoxWriter : MonoBehaviour
{
    private static TextBoxWriter instance;

    [SerializeField]
    private Text textField;

    private static Coroutine writingCoroutine;
    private float genericWaitTime = 0.02f;

    void Start()
    {
        instance = this;
        if (!textField)
        {
            Debug.Log("[TextBoxWriter] Text field not set!");
        }
    }

    public static void WriteText(string textToWrite)
    {
        if (writingCoroutine != null)
        {
            instance.StopCoroutine(writingCoroutine);
        }
        writingCoroutine = instance.StartCoroutine(instance.WriteTextCoroutine(textToWrite));
    }

    private IEnumerator WriteTextCoroutine(string textToWrite)
    {
        bool readingWaitTime = false;
        string waitTimeString = "";

        textField.text = "";
        char[] charText = textToWrite.ToCharArray();
        foreach (char character in charText)
        {
            // A '[' restarts the pause buffer even inside an open bracket, so "[1[2]" waits 2
            // seconds. A bracket that is never closed hides every character after it.
            if (character.CompareTo('[') == 0)
            {
                readingWaitTime = true;
                waitTimeString = "";
            }
            if (readingWaitTime)
            {
                if (character.CompareTo(']') == 0)
                {
                    float waitTime = 0;

                    try
                    {
                        waitTime = float.Parse(waitTimeString);
                    }
                    catch
                    {
                        // An unreadable pause, such as "[x]", is logged and treated as zero
                        // seconds.
                        Debug.LogWarning("[TextBoxWriter] Custom wait time could not be read. Custom wait time read as: " + waitTimeString);
                    }

                    yield return new WaitForSecondsRealtime(waitTime);
                    readingWaitTime = false;
                    continue;
                }

                if (character.CompareTo('[') != 0) waitTimeString += character.ToString();
                continue;
            }

            textField.text += character.ToString();
            yield return new WaitForSecondsRealtime(genericWaitTime);
        }
    }
}
