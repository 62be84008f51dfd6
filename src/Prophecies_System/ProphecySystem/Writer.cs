/*
 * Types dialogue into a UI text field one letter at a time with click sounds, and sets the box's
 * visibility, font and performer icons. Every entry point is static and works on the single
 * instance set in Awake. WriteText stops any running text and starts the typing coroutine;
 * StopWriting cancels it and clears the field. While typing, a backslash makes the next character
 * literal, '#' triggers a translation lookup, '[seconds]' pauses and '|' starts a new line.
 */
using System.Collections;
using System.Collections.Generic;
using DOOFUS;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;

namespace ProphecySystem {

	/// <summary>
	/// SCRIPT.
	/// Controls UI and Writing sounds.
	/// </summary>
	public class Writer : MonoBehaviour {

		internal enum FontType { Default, Character }
		
		private static Writer instance;
		private static List<Image> performerIcons = new List<Image>();
		
		private Coroutine writingCoroutine;

		[SerializeField] private AudioSource audioSource;

		[SerializeField] private RectTransform box;
		[SerializeField] private RectTransform mobileBox;

		[SerializeField] private Text textField;
		[SerializeField] private Font defaultFont, characterFont;

		[SerializeField] private List<Vector2> performerIconPositions = new List<Vector2>();
		[SerializeField] private GameObject performerIconPrefab;
		
		private float cooldownBetweenLetters = 0.032f;
		
		internal static bool IsWriting { get; private set; }

		/// <summary>
		/// Lets StopWriting end the letter loop. The coroutine clears it only after its first
		/// frame, so the stop that WriteText issues just before starting new text does not cancel
		/// that text.
		/// </summary>
		private bool forceStop = false;
		
		private void Awake() {
			instance = this;
			if (!textField) {
				Debug.LogError("[ProphecySystem.Writer] Text field not set!");
			}
		}

		public static void StopWriting() {
			instance.forceStop = true;
			if (instance.writingCoroutine != null) {
				instance.StopCoroutine(instance.writingCoroutine);
				instance.writingCoroutine = null;
			}
			instance.textField.text = "";
			IsWriting = false;
		}
		
		
		internal static void Show() {
			instance.GetComponent<UIMovement>().OpenButton();
		}


		internal static void Hide() {
			instance.GetComponent<UIMovement>().CloseButton();
		}

		
		internal static void SpawnPerformerSprites(List<Sprite> sprites) {
			RemovePerformerSprites();
			
			for (int i = 0; i < sprites.Count; i++) {
				Image image = Instantiate(instance.performerIconPrefab, Vector2.zero, Quaternion.identity, instance.transform).GetComponent<Image>();
				image.sprite = sprites[i];
				if (!image.sprite) {
					image.enabled = false;
				}
				performerIcons.Add(image);
				// The icon for sprite i takes the i-th configured position, so there must be at
				// least as many positions as sprites. A null sprite keeps its slot, with its image
				// disabled.
				performerIcons[i].GetComponent<RectTransform>().anchoredPosition = instance.performerIconPositions[i];
			}
		}
		
		
		internal static void RemovePerformerSprites() {
			for (int i = 0; i < performerIcons.Count; i++) {
				if (performerIcons[i]) Destroy(performerIcons[i].gameObject);
			}
			performerIcons.Clear();
		}


		internal static void SetFontType(FontType fontType) {
			switch (fontType) {
				case FontType.Default:
					instance.textField.font = instance.defaultFont;
					break;
				case FontType.Character:
					instance.textField.font = instance.characterFont;
					break;
			}
		}
		
		
		internal static void WriteText(string textToWrite) {
			// First check if one text is already being written, and stop
			if (IsWriting) {
				StopWriting();
			}

			// Start writing
			instance.writingCoroutine = instance.StartCoroutine(instance.WriteTextCoroutine(textToWrite));
		}

		
		private IEnumerator WriteTextCoroutine(string textToWrite) {
			IsWriting = true;
			bool wait = false;
			string waitTimeString = "";

			bool ignoreNextCustomInput = false;
			
			textField.text = "";
			yield return new WaitForEndOfFrame();
			
			forceStop = false;

			char[] splittingTextString = textToWrite.ToCharArray();
			foreach(char c in splittingTextString) {
				if (forceStop) break;
				
				// Filter out the \ (backslash)
				if (c.CompareTo('\\') == 0) {
					ignoreNextCustomInput = true;
					continue;
				}
				
				if (forceStop) break;
				
				// Try to translate text at this point if the text has #
				if (!ignoreNextCustomInput && c.CompareTo('#') == 0) {
					// The lookup key is the whole text minus its first character, wherever the '#'
					// appears; for example, '#INTRO' looks up 'INTRO'. An empty result lets typing
					// continue and print the '#'.
					string translated = Language.GetTranslatedString(textToWrite.Remove(0, 1));
					if (translated != "") {
						WriteText(translated);
						yield break;
					}
				}
				
				if (forceStop) break;
				
				// Filter out the [ (bracket opening)
				if (!ignoreNextCustomInput && c.CompareTo('[') == 0) {
					
					// Stop text writing for a while
					wait = true;
					waitTimeString = "";
				}

				if (forceStop) break;
				
				if (wait) {
					
					// Filter out the ] (bracket ending)
					if (c.CompareTo(']') == 0) {
						// Get the wait timer...
						bool failParse = true;
						float waitFor = 0f;
						try {
							// Parses with the current culture first. On failure the dot is swapped
							// for a comma and parsed again, and if both attempts fail the pause is
							// 0 and a warning is logged. Example: '[1.5]' gives a 1.5 second
							// pause.
							waitFor = (float)double.Parse(waitTimeString);
							failParse = false;
						}
						catch {
							// ignore.
						}
						
						if (failParse) {
							try {
								waitTimeString = waitTimeString.Replace('.', ',');
								waitFor = (float)double.Parse(waitTimeString);
								failParse = false;
							}
							catch {
								Debug.LogWarning("[ProphecySystem.Writer] Wait time could not be read. Got this: " + waitTimeString);
							}
						}
						
						// WaitForSeconds uses scaled time, unlike the per-letter delay below.
						yield return new WaitForSeconds(waitFor);
						
						audioSource.pitch = Random.Range(0.8f, 1.2f);
						audioSource.Play();
						wait = false;
					}
					// If no ]'s not [, then continue adding to the timer string...
					else if (c.CompareTo('[') != 0) {
						waitTimeString += c;
					}
				}
				else {
					// Play sound...
					if (textToWrite.IndexOf(c) == 0 || textToWrite.IndexOf(c) == textToWrite.Length - 1 || Random.Range(0, 2) == 0 && !audioSource.isPlaying) {
						audioSource.pitch = Random.Range(0.8f, 1.2f);
						audioSource.Play();
					}

					if (!ignoreNextCustomInput && c == '|') {
						textField.text += "\n";
					}
					else {
						textField.text += c;
					}

					float t = 0f;
					while (t < cooldownBetweenLetters) {
						yield return new WaitForEndOfFrame();
						// Unscaled time that stops adding up while the pause screen is open, so
						// typing halts during a pause. Otherwise it takes 0.032 seconds per
						// letter, and never more than one letter per frame.
						t += Time.unscaledDeltaTime * (PauseScreen.Paused ? 0f : 1f);
					}
				}
				
				if (forceStop) break;

				ignoreNextCustomInput = false;
			}

			forceStop = false;
			IsWriting = false;
			writingCoroutine = null;
		}


		private void SetMobilePosition() {
			box.anchorMax = mobileBox.anchorMax;
			box.anchorMin = mobileBox.anchorMin;
			box.pivot = mobileBox.pivot;
			box.anchoredPosition = mobileBox.anchoredPosition - new Vector2(0, 50);
			box.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			box.GetComponent<UIMovement>().Awake();
			box.GetComponent<UIMovement>().closedPosition = new Vector3(0, 1000, 0);

			for (int i = 0; i < performerIconPositions.Count; i++) {
				var pos = performerIconPositions[i];
				// Forces every icon's y below the anchor and 20 further down; for example, 30 and
				// -30 both become -50.
				pos.y = -Mathf.Abs(pos.y) - 20;
				performerIconPositions[i] = pos;
			}
		}
	}
}
