/*
 * Looks up a translated string. It reads "<languageID>.lang" from the folder of the last loaded
 * map and scans the raw text for the key without a JSON parser. A missing file or a missing key
 * gives an empty string.
 */
using UnityEngine;
using PolyMap;
using System;
using System.IO;
using Cat;

namespace ProphecySystem
{
    public class Language : MonoBehaviour
    {
		private static string languageID = "en-US";
    
    	internal static string GetTranslatedString(string key)
        {
            string path = Path.Combine(MapManager.LastLoadedPolyMapPath, languageID + ".lang");

            if(!File.Exists(path))
            	return "";

            return GetValueFromJSON(key, File.ReadAllText(path));
        }

        private static String GetValueFromJSON(string key, string json)
        {
            // The key must be followed by a quote, a colon, exactly one space and a quote, or it
            // is not found.
            string pattern = "\"" + key + "\": \"";
            if (json.IndexOf(pattern) == -1)
                return "";

            string result = "";
            bool isQuoteEscaped = false;
            // Example: for "a": "x\"y", the loop copies x, backslash, quote and y, then stops at
            // the closing quote. Escape backslashes stay in the result.
            for (int i = json.IndexOf(pattern) + pattern.Length; i < json.Length - 1; i++)
            {
                if (!isQuoteEscaped && json[i].CompareTo('"') == 0)
                    break;

                bool escapesNext = !isQuoteEscaped && json[i].CompareTo('\\') == 0;

                result += json[i];

                isQuoteEscaped = escapesNext; 
            }

            return result;
        }
    }
}
