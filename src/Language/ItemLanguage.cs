/*
 * Keeps one persistent instance that loads a language's item-name table from the streaming assets
 * folder and exposes it through the static CurrentLanguage. The first instance loads en-US on
 * Start unless a language was already loaded, and it survives scene changes. Later instances
 * destroy themselves. LoadLanguage can be called again with another identifier to replace the
 * table.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Language {

	/// <summary>
	/// SCRIPT.
	/// Loads the item names of a language from the streaming assets.
	/// </summary>
	public class ItemLanguage : MonoBehaviour {

		private static ItemLanguage instance;
		private static bool LanguageLoaded;

		public static ItemLang CurrentLanguage { get; private set; }

		public void Start() {
			if (instance) {
				Destroy(gameObject);
				return;
			}
			instance = this;

			if (!LanguageLoaded) {
				LoadLanguage("en-US");
			}

			DontDestroyOnLoad(gameObject);
		}

		public static void LoadLanguage(string identifier) {
			try {
				// The coroutine reads and parses the file before its first yield, so
				// CurrentLanguage is already replaced when StartCoroutine returns.
				instance.StartCoroutine(instance.LoadLanguageCoroutine(identifier));
				LanguageLoaded = true;
			}
			catch (Exception e) {
				Debug.LogError("[ITEMLANGUAGE] Error loading item language file. More info below.");
				Debug.LogError(e);
			}
		}

		private IEnumerator LoadLanguageCoroutine(string identifier) {
			// The path is the streaming assets folder, then lang, then identifier plus .itemlang;
			// for example, lang/en-US.itemlang. The file is parsed as JSON into ItemLang.
			CurrentLanguage = JsonUtility.FromJson<ItemLang>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "lang", identifier + ".itemlang")));
			Debug.Log("[ITEMLANGUAGE] Item language " + identifier + " loaded successfully.");
			yield return new WaitForEndOfFrame();
		}

		/// <summary>
		/// JsonUtility fills these sixty fields from JSON keys with the same names; any key missing
		/// from the file leaves its field null.
		/// </summary>
		public struct ItemLang {
			public string ITEM_0;
			public string ITEM_1;
			public string ITEM_2;
			public string ITEM_3;
			public string ITEM_4;
			public string ITEM_5;
			public string ITEM_6;
			public string ITEM_7;
			public string ITEM_8;
			public string ITEM_9;
			public string ITEM_10;
			public string ITEM_11;
			public string ITEM_12;
			public string ITEM_13;
			public string ITEM_14;
			public string ITEM_15;
			public string ITEM_16;
			public string ITEM_17;
			public string ITEM_18;
			public string ITEM_19;
			public string ITEM_20;
			public string ITEM_21;
			public string ITEM_22;
			public string ITEM_23;
			public string ITEM_24;
			public string ITEM_25;
			public string ITEM_26;
			public string ITEM_27;
			public string ITEM_28;
			public string ITEM_29;
			public string ITEM_30;
			public string ITEM_31;
			public string ITEM_32;
			public string ITEM_33;
			public string ITEM_34;
			public string ITEM_35;
			public string ITEM_36;
			public string ITEM_37;
			public string ITEM_38;
			public string ITEM_39;
			public string ITEM_40;
			public string ITEM_41;
			public string ITEM_42;
			public string ITEM_43;
			public string ITEM_44;
			public string ITEM_45;
			public string ITEM_46;
			public string ITEM_47;
			public string ITEM_48;
			public string ITEM_49;
			public string ITEM_50;
			public string ITEM_51;
			public string ITEM_52;
			public string ITEM_53;
			public string ITEM_54;
			public string ITEM_55;
			public string ITEM_56;
			public string ITEM_57;
			public string ITEM_58;
			public string ITEM_59;
		}
	}
}
