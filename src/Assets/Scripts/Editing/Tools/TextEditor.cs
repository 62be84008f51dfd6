/*
 * Edits the list of strings held by an opened StoryBoxTrigger through one prefab row per string
 * under textFieldParent. OpenText stores the trigger and builds the rows; adding, removing and
 * moving entries change the list and then rebuild every row from it, while SaveTexts copies row
 * text back into the list by child index. The rows and the list must stay index-aligned, so every
 * change goes through RecreateTextFields.
 */
using System.Collections;
using StoryBox;
using UnityEngine;
using UnityEngine.UI;

public class TextEditor : MonoBehaviour
{
	[SerializeField]
	private GameObject textFieldPrefab;

	[SerializeField]
	private Transform textFieldParent;

	private StoryBoxTrigger openedText;

	public void OpenText(StoryBoxTrigger storyBoxTrigger)
	{
		openedText = storyBoxTrigger;
		RecreateTextFields();
	}

	public void CloseText()
	{
		SaveTexts();
		openedText = null;
	}

	/// <summary>
	/// Runs through a coroutine so the save and rebuild happen at the end of the frame.
	/// </summary>
	public void CreateNewTextField()
	{
		StartCoroutine(CreateNewTextFieldCoroutine());
	}

	private IEnumerator CreateNewTextFieldCoroutine()
	{
		// Unity destroys objects only at the end of the frame, so waiting here lets rows destroyed
		// by an earlier rebuild disappear before SaveTexts counts children.
		yield return new WaitForEndOfFrame();
		SaveTexts();
		openedText.texts.Add("");
		RecreateTextFields();
		UIAudio.PlayAudio(UIAudio.Effect.ShortClick);
	}

	public void RemoveTextField(int i)
	{
		openedText.texts.RemoveAt(i);
		RecreateTextFields();
		UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
	}

	public void MoveTextField(int textFieldIndex, int moveAmount)
	{
		// Stops the first entry moving up, the last moving down, and any zero move. With [a,b,c],
		// index 0 and move 1: removal gives [b,c], insertion at 1 gives [b,a,c].
		if (textFieldIndex == 0 && moveAmount < 0 || (textFieldIndex == openedText.texts.Count - 1 && moveAmount > 0) || moveAmount == 0)
		{
			return;
		}
		string item = openedText.texts[textFieldIndex];
		openedText.texts.RemoveAt(textFieldIndex);
		openedText.texts.Insert(textFieldIndex + moveAmount, item);
		RecreateTextFields();
		UIAudio.PlayAudio(UIAudio.Effect.ShortClick);
	}

	private void DestroyAllTextFields()
	{
		// Destroy is deferred, so childCount stays constant during this loop.
		for (int i = 0; i < textFieldParent.childCount; i++)
		{
			Object.Destroy(textFieldParent.GetChild(i).gameObject);
		}
	}

	public void RecreateTextFields()
	{
		DestroyAllTextFields();
		for (int i = 0; i < openedText.texts.Count; i++)
		{
			GameObject gameObject = Object.Instantiate(textFieldPrefab, textFieldParent);
			// Stacks rows 250 units apart from -30: row 2 sits at -530.
			gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, -30 + -250 * i);
			// Text is set before the listener is added, so this assignment does not trigger
			// SaveTexts.
			gameObject.transform.GetChild(0).GetComponent<InputField>().text = openedText.texts[i];
			gameObject.transform.GetChild(0).GetComponent<InputField>().onValueChanged.AddListener(delegate
			{
				SaveTexts();
			});
			// Copies the loop variable so each row's buttons act on their own index.
			int index = i;
			gameObject.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate
			{
				RemoveTextField(index);
			});
			gameObject.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate
			{
				MoveTextField(index, 1);
			});
			gameObject.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate
			{
				MoveTextField(index, -1);
			});
		}
	}

	private void SaveTexts()
	{
		// Unity's null check; text changes after CloseText are ignored.
		if (!openedText)
		{
			return;
		}
		for (int i = 0; i < textFieldParent.childCount; i++)
		{
			openedText.texts[i] = textFieldParent.GetChild(i).GetComponentInChildren<InputField>().text;
		}
	}
}
