/*
 * Shows a scrollable list of the TextHistory entries, newest at the top, driven by Rewired player
 * 0. Start registers the recovery button and builds the list once; Update scrolls with the
 * vertical axis and closes on cancel. Closing hands the recovery button back to the resume button
 * and destroys this panel one second later.
 */
using System.Collections;
using Language;
using Rewired;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;

public class TextHistoryUI : MonoBehaviour
{
	private Player player;

	[SerializeField]
	private GameObject textPrefab;

	[SerializeField]
	private RectTransform content;

	private void Start()
	{
		player = ReInput.players.GetPlayer(0);
		CanvasManager.SetRecoveryButton(base.transform.GetChild(1).GetComponent<Button>());
		SpawnTexts();
	}

	private void Update()
	{
		MoveContent(player.GetAxis("UIVertical"));
		if (player.GetButtonDown("UICancel"))
		{
			CloseButton();
		}
	}

	private void MoveContent(float direction)
	{
		// Scrolls at 430 units per second of unscaled time, unaffected by Time.timeScale; the sign
		// is inverted, so axis 1 over 0.016 s moves content by -6.88.
		content.anchoredPosition += new Vector2(0f, (0f - direction) * 430f * Time.unscaledDeltaTime);
	}

	public void SpawnTexts()
	{
		float yPosition = 0f;
		// An empty history shows a single bold italic placeholder instead.
		if (TextHistory.History.Count == 0)
		{
			SpawnText(textPrefab, "[ " + UILanguage.CurrentLanguage.TEXTHISTORY_NOHISTORY + " ]", yPosition - 20f).transform.GetChild(0).GetComponent<Text>().fontStyle = FontStyle.BoldAndItalic;
			return;
		}
		// Walks backwards so the newest entry is placed first, each next one 115 units lower.
		for (int i = TextHistory.History.Count - 1; i >= 0; i--)
		{
			SpawnText(textPrefab, TextHistory.History[i], yPosition);
			yPosition -= 115f;
		}
	}

	private GameObject SpawnText(GameObject prefab, string text, float yPos)
	{
		GameObject gameObject = Object.Instantiate(prefab, content);
		gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, yPos);
		gameObject.transform.GetChild(0).GetComponent<Text>().text = text;
		// Grows content 130 units per entry, a little more than the 115 spacing.
		content.sizeDelta += new Vector2(0f, 130f);
		return gameObject;
	}

	public void CloseButton()
	{
		UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
		GetComponent<UIMovement>().Close();
		CanvasManager.SetRecoveryButton(GameObject.Find("Resume Button").GetComponent<Button>());
		StartCoroutine(SelfDestructCoroutine());
	}

	private IEnumerator SelfDestructCoroutine()
	{
		// Real-time wait, so it still ends when the time scale is zero.
		yield return new WaitForSecondsRealtime(1f);
		Object.Destroy(base.gameObject);
	}
}
