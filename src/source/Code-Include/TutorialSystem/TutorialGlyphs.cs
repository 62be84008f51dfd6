using System.Collections.Generic;
using UnityEngine;

namespace TutorialSystem
{
    // Class used to find the correct glyph for controllers in tutorial boxes
    // Contains an overview of glyphs for controllers
    public class TutorialGlyphs : MonoBehaviour
    {
        // Singleton
        public static TutorialGlyphs instance;

        // Structs for storing different kinds of glyph
        [System.Serializable]
        public struct Controller
        {
            public string name;
            public string guid;
            public List<Sprite> glyphs;
        }

        [System.Serializable]
        public struct Key
        {
            public string name;
            public Sprite glyph;
        }

        [System.Serializable]
        public struct MobileButton
        {
            public string name;
            public Sprite glyph;
        }

        // Variables for storing glyphs
        public List<Controller> controllers;
        public List<Key> keys;
        public List<MobileButton> mobileButtons;

        private void Awake ()
        {
            instance = this;
        }

        // Get a controller glyph using GUID and ID
        public static Sprite GetGlyph(string guid, int id)
        {
            if (id < 0) return null;
            foreach (Controller c in instance.controllers) {
                if (c.guid == guid) {
                    if (id >= c.glyphs.Count) return null;
                    return c.glyphs[id];
                }
            }
            return null;
        }

        // Get a key glyph using its ID
        public static Sprite GetKeyboardGlyph (int id)
        {
            if (id < 0) return null;
            if (id < instance.keys.Count) return instance.keys[id].glyph;
            return null;
        }

        // Get a mobile button glyph using its name
        public static Sprite GetMobileGlyph (string name)
        {
            foreach (MobileButton b in instance.mobileButtons) {
                if (b.name == name) return b.glyph;
            }
            return null;
        }

        // Check to see if a controller with the provided GUID exists in our dictionary
        public static bool DoGlyphsForGUIDExist (string guid)
        {
            foreach (Controller c in instance.controllers) {
                if (c.guid == guid) return true;
            }
            return false;
        }
    }
}
