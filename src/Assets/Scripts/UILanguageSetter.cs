/*
 * Puts localized strings on its UI object. Each setter is in UILanguage.UILanguageSetters from
 * Awake until OnDestroy, and fills itself once in Start. A Dropdown on the same object takes the
 * keys list, one key per option. Otherwise a Text, given through SetText or found on the object,
 * takes key. GetString reads the field of UILanguage.UILang that has the key's name, on the
 * current language.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Language
{
    public class UILanguageSetter : MonoBehaviour
    {
        public string key;
        public List<string> keys = new List<string>();

        private Text text;

        private void Awake()
        {
            UILanguage.UILanguageSetters.Add(this);
        }

        private void Start()
        {
            UpdateText();
        }

        private void OnDestroy()
        {
            UILanguage.UILanguageSetters.Remove(this);
        }

        public void SetText(Text text)
        {
            this.text = text;
        }

        public void UpdateText()
        {
            Dropdown dropdown = GetComponent<Dropdown>();
            if (dropdown)
            {
                // Stops at the shorter of keys and options; any extra options keep their text.
                for (int i = 0; i < keys.Count && i < dropdown.options.Count; i++)
                {
                    dropdown.options[i].text = GetString(keys[i]);
                }
                dropdown.RefreshShownValue();
                return;
            }

            if (!text)
            {
                text = GetComponent<Text>();
            }
            // An empty key leaves the Text unchanged.
            if (text && !string.IsNullOrEmpty(key))
            {
                text.text = GetString(key);
            }
        }

        private static string GetString(string key)
        {
            FieldInfo field = typeof(UILanguage.UILang).GetField(key);
            string value = field != null ? (string)field.GetValue(UILanguage.CurrentLanguage) : null;
            // A missing field or an empty value returns the key itself, so an untranslated label
            // shows its key.
            return string.IsNullOrEmpty(value) ? key : value;
        }
    }
}
