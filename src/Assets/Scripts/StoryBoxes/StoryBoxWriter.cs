/*
 * Types queued lists of text into a UI Text field one character at a time. Update starts
 * WriteTextListCoroutine for the head list whenever none is running. That coroutine writes each
 * string through WriteTextCoroutine and waits until writingCoroutine is cleared. After a pause it
 * removes the list and clears writeListCoroutine, which lets the next list start. StopWriting
 * empties the queue, stops both coroutines and blanks the field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace StoryBox {
    public class StoryBoxWriter : MonoBehaviour {

        List<List<string>> queue = new List<List<string>>();

        float cooldownBetweenLetters = 0.032f;
        float cooldownAtEndOfText = 1.25f;

        Coroutine writingCoroutine;
        Coroutine writeListCoroutine;

        [SerializeField] Text textField;

        internal int QueueCount {
            get { return queue.Count; }
        }

        void Start() {
            if (!textField) {
                Debug.LogError("[StoryBoxWriter] Text field not set!");
            }
        }

        void Update() {
            if (queue.Count > 0 && writeListCoroutine == null) {
                writeListCoroutine = StartCoroutine(WriteTextListCoroutine(queue[0]));
            }
        }

        internal void StopWriting() {
            queue = new List<List<string>>();

            if (writingCoroutine != null) {
                StopCoroutine(writingCoroutine);
            }

            if (writeListCoroutine != null) {
                StopCoroutine(writeListCoroutine);
            }

            // Both handles are nulled so Update can start a fresh list once new texts are queued.
            writeListCoroutine = null;
            writingCoroutine = null;

            textField.text = "";
        }

        public void AddTextsToQueue(List<string> texts) {
            queue.Add(texts);
        }

        IEnumerator WriteTextListCoroutine(List<string> textsToWrite) {
            // This initial delay uses scaled time, while the letter and bracket pauses use
            // realtime.
            yield return new WaitForSeconds(0.25f);

            foreach (string text in textsToWrite) {
                writingCoroutine = StartCoroutine(WriteTextCoroutine(text));

                yield return new WaitUntil(() => writingCoroutine == null);
                yield return new WaitForSeconds(cooldownAtEndOfText);
            }

            // The list is removed only after all its strings are written, so QueueCount still
            // includes the list being written.
            queue.RemoveAt(0);
            yield return new WaitForSeconds(cooldownAtEndOfText);

            writeListCoroutine = null;
        }

        IEnumerator WriteTextCoroutine(string textToWrite) {
            bool wait = false;
            string waitTimeString = "";

            textField.text = "";
            foreach (char character in textToWrite.ToCharArray()) {
                // A bracketed number pauses instead of printing. For "Hi[0.5]!", the writer prints
                // H and i, waits 0.5 s, then prints !. The number is parsed with the invariant
                // culture, so it uses a point as the decimal mark, and an unreadable value waits
                // zero seconds.
                if (character.CompareTo('[') == 0) {
                    wait = true;
                    waitTimeString = "";
                }

                if (wait) {
                    if (character.CompareTo(']') == 0) {
                        float waitTime = 0f;
                        try {
                            waitTime = float.Parse(waitTimeString, System.Globalization.CultureInfo.InvariantCulture);
                        }catch {
                            Debug.LogWarning("[StoryBoxWriter] Custom wait time could not be read. Custom wait time: " + waitTimeString);
                        }

                        yield return new WaitForSecondsRealtime(waitTime);

                        wait = false;
                    }else if (character.CompareTo('[') != 0) {
                        waitTimeString += character.ToString();
                    }
                }else {
                    textField.text += character.ToString();
                    yield return new WaitForSecondsRealtime(cooldownBetweenLetters);
                }
            }

            writingCoroutine = null;
        }
    }
}
