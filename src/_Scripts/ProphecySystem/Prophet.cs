#if UNITY_SWITCH
using nn.hid;
#endif
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PolyMap;
using Rewired;
using Cat;

namespace ProphecySystem
{
    [DataEditorComponent("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHET_TITLE")]
    [DataEditorScrollbar]
    [DataEditorComponentControlButtons(new string[] { "AddTalkAction", "AddMoveAction", "AddWaitAction" }, new string[] { "TEXT", "ARROW_RIGHT", "WAIT" })]
    [DataEditorComponentControlButtons(new string[] { "AddThemeAction", "AddEmoteAction", "AddEffectAction" }, new string[] { "THEME", "TALK", "EFFECT" })]
    [DataEditorComponentControlButtons(new string[] { "AddMusicAction", "AddFaceAction", "AddButtonAction" }, new string[] { "MUSIC", "FACE", "BUTTON" })]
    public class Prophet : MonoBehaviour
    {
        #region Variables
        private Player player;
        [SerializeField]
        private List<string> prophecyStrings = new List<string>();
        [SerializeField]
        private List<string> prophecyTypeStrings = new List<string>();

        [IgnoreWhenSaving]
        public List<MonoBehaviour> prophecies = new List<MonoBehaviour>();

        private bool active = false;
        private static Coroutine talkCoroutine;
        private List<bool> parallelTalkProphecysRunning = new List<bool>();

        private bool triggered = false;
        private bool propheciesAdded = false;

        [DataEditorToggle("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHET_REMOVEPLAYERCONTROL_TOGGLE_LABEL")]
        public bool removePlayerControlUntilTold = false;
        [DataEditorToggle("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHET_COMPANIONACTIVATED_TOGGLE_LABEL")]
        public bool companionActivated = false;

        private CatControls catControls;

        private System.Action<string> polyMapLoadedHandler;

        public static bool Prophecising { get { return prophecising; } }
        private static bool prophecising = false;

        public static int ActiveProphecyProhibitsControl = 0;
        public static System.Action<string> SaidMessage;

        public static float SkipHeldDownDuration { get; private set; } = 0;
        public static float SkipHeldDownMax { get; private set; } = 0.5f;
        public static bool CanSkipCurrentTalkProphecy { get; private set; } = false;
        #endregion

        #region Data editor functions

        public void AddTalkAction()
        {
            AddAction(ActionType.Talk);
        }

        public void AddMoveAction()
        {
            AddAction(ActionType.Move);
        }

        public void AddWaitAction()
        {
            AddAction(ActionType.Wait);
        }

        public void AddThemeAction()
        {
            AddAction(ActionType.Theme);
        }

        public void AddEmoteAction()
        {
            AddAction(ActionType.Emote);
        }

        public void AddEffectAction()
        {
            AddAction(ActionType.Effect);
        }

        public void AddMusicAction()
        {
            AddAction(ActionType.Music);
        }

        public void AddFaceAction()
        {
            AddAction(ActionType.Face);
        }

        public void AddButtonAction()
        {
            AddAction(ActionType.Button);
        }
        #endregion

        #region Unity functions
        void Start()
        {
            player = ReInput.players.GetPlayer(0);
            catControls = GameObject.Find("Cat").GetComponent<CatControls>();
            GetComponent<Item>().ItemDataChangedAction += ConvertPropheciesToStringList;
            MapManager.PolyMapAboutToBeSavedAction += ConvertPropheciesToStringList;
            polyMapLoadedHandler = (mapName) => { ConvertStringListToProphecies(false); };
            MapManager.PolyMapLoadedAction += polyMapLoadedHandler;
            MapManager.PolyMapLoadedToEditorAction += polyMapLoadedHandler;
            ConvertStringListToProphecies(); // For converting old data and after an update has been released
        }

        private void OnDisable()
        {
            prophecising = false;
            ActiveProphecyProhibitsControl = 0;

            if (GameObject.Find("Cat"))
            {
                GameObject.Find("Cat").GetComponent<CatHealth>().defaultFace = "Neutral";
                GameObject.Find("Cat").GetComponent<CatControls>().PlayerControlled = true;
            }
            try
            {
                Writer.Hide();
            }
            catch { }
            // If we were interrupted while waiting for movement to be done, make sure the cat and/or NPCs get new commands:
            foreach(NPCPathfinder npc in FindObjectsOfType<NPCPathfinder>())
            {
                npc.PerformAction(CatAction.StopMoving);
                npc.PerformAction(CatAction.StopClimb);
                npc.PerformAction(CatAction.SwitchToDefaultState);
            }
        }

        private void OnDestroy()
        {
            prophecising = false;
            ActiveProphecyProhibitsControl = 0;

            GetComponent<Item>().ItemDataChangedAction -= ConvertPropheciesToStringList;
            MapManager.PolyMapAboutToBeSavedAction -= ConvertPropheciesToStringList;
            MapManager.PolyMapLoadedAction -= polyMapLoadedHandler;
            MapManager.PolyMapLoadedToEditorAction -= polyMapLoadedHandler;
        }

        void Update()
        {
            if(active)
            {
                prophecising = true;
                if(CanSkipCurrentTalkProphecy)
                {
                    if (Input.touchCount > 0 || player.GetButton("Action"))
                    {
                        SkipHeldDownDuration += Time.unscaledDeltaTime;
                    }
                    else
                    {
                        SkipHeldDownDuration = 0;
                    }
                }
                else
                {
                    SkipHeldDownDuration = 0;
                }
            }
            
        }

        void OnTriggerEnter2D(Collider2D c)
        {
            if(triggered)
            {
                return;
            }
            if ((!companionActivated && (c.gameObject.tag == "Player" || c.gameObject.name == "Cat Ice Block(Clone)" || c.gameObject.name == "Pipe Cat Representation(Clone)")) || 
                (companionActivated && c.gameObject.name == "Companion"))
            {
                StartCoroutine(Tell());
                triggered = true;
            }
        }
        #endregion
        
        #region Tell function
        IEnumerator Tell()
        {
            if (SpeedrunMode.Active)
            {
                yield break;
            }
            active = true;
            if (removePlayerControlUntilTold)
            {
                ActiveProphecyProhibitsControl++;
            }
            if (removePlayerControlUntilTold)
            {
                catControls.TurnInto(Cat.State.Normal);
            }
            for (int i = 0; i < prophecies.Count; i++)
            {

                if(prophecies[i].GetType() == typeof(TalkProphecy))
                {
                    if(talkCoroutine != null)
                    {
                        StopCoroutine(talkCoroutine);
                        yield return new WaitForEndOfFrame();
                    }
                    if((prophecies[i] as TalkProphecy).runParallel)
                    {
                        talkCoroutine = StartCoroutine(TalkPerformer(prophecies[i] as TalkProphecy, true));
                    }
                    else
                    {
                        talkCoroutine = StartCoroutine(TalkPerformer(prophecies[i] as TalkProphecy, false));
                        yield return talkCoroutine;
                    }

                    if(!(prophecies[i] as TalkProphecy).startNextAutomatically)
                    {
#if UNITY_SWITCH
                        yield return new WaitUntil(() => (
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.A) || Input.GetJoyButtonDown(Controller.Left, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.X) || Input.GetJoyButtonDown(Controller.Left, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.A) || Input.GetJoyButtonDown(Controller.Right, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.X) || Input.GetJoyButtonDown(Controller.Right, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.A) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.X) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.Y)
                            || Input.touchCount > 0 || Input.GetMouseButtonUp(0)));
#else
                        // Wait for a key, touch or click before hiding the text:
                        yield return new WaitUntil(() => Input.anyKeyDown || Input.touchCount > 0 || Input.GetMouseButtonUp(0));
#endif
                        if(!Writer.IsWriting)
                        {
                            Writer.Hide();
                        }
                    }
                }
                else if (prophecies[i].GetType() == typeof(WaitProphecy))
                {
                    yield return new WaitForSeconds((prophecies[i] as WaitProphecy).duration / 10);
                    if(!(prophecies[i] as WaitProphecy).startNextAutomatically)
                    {
#if UNITY_SWITCH
                        yield return new WaitUntil(() => (
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.A) || Input.GetJoyButtonDown(Controller.Left, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.X) || Input.GetJoyButtonDown(Controller.Left, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.A) || Input.GetJoyButtonDown(Controller.Right, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.X) || Input.GetJoyButtonDown(Controller.Right, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.A) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.X) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.Y)
                            || Input.touchCount > 0 || Input.GetMouseButtonUp(0)));
#else
                        yield return new WaitUntil(() => Input.anyKeyDown || Input.touchCount > 0 || Input.GetMouseButtonUp(0));
#endif
                    }
                }
                else if (prophecies[i].GetType() == typeof(MoveProphecy))
                {
                    if((prophecies[i] as MoveProphecy).runParallel)
                    {
                        StartCoroutine(MovePerformer(prophecies[i] as MoveProphecy));
                    }
                    else
                    {
                        Coroutine c = StartCoroutine(MovePerformer(prophecies[i] as MoveProphecy));
                        yield return c;
                    }
                    if(!(prophecies[i] as MoveProphecy).startNextAutomatically)
                    {
#if UNITY_SWITCH
                        yield return new WaitUntil(() => (
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.A) || Input.GetJoyButtonDown(Controller.Left, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.X) || Input.GetJoyButtonDown(Controller.Left, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.A) || Input.GetJoyButtonDown(Controller.Right, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.X) || Input.GetJoyButtonDown(Controller.Right, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.A) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.X) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.Y)
                            || Input.touchCount > 0 || Input.GetMouseButtonUp(0)));
#else
                        yield return new WaitUntil(() => Input.anyKeyDown || Input.touchCount > 0 || Input.GetMouseButtonUp(0));
#endif
                    }
                }
                else if (prophecies[i].GetType() == typeof(ThemeProphecy))
                {
                    ThemeSystem.ApplyTheme((prophecies[i] as ThemeProphecy).themeID);
                }
                else if (prophecies[i].GetType() == typeof(EmoteProphecy))
                {
                    if((prophecies[i] as EmoteProphecy).runParallel)
                    {
                        StartCoroutine(EmotePerformer(prophecies[i] as EmoteProphecy));
                    }
                    else
                    {
                        Coroutine c = StartCoroutine(EmotePerformer(prophecies[i] as EmoteProphecy));
                        yield return c;
                    }
                    if(!(prophecies[i] as EmoteProphecy).startNextAutomatically)
                    {
#if UNITY_SWITCH
                        yield return new WaitUntil(() => (
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.A) || Input.GetJoyButtonDown(Controller.Left, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.X) || Input.GetJoyButtonDown(Controller.Left, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.A) || Input.GetJoyButtonDown(Controller.Right, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.X) || Input.GetJoyButtonDown(Controller.Right, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.A) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.X) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.Y)
                            || Input.touchCount > 0 || Input.GetMouseButtonUp(0)));
#else
                        yield return new WaitUntil(() => Input.anyKeyDown || Input.touchCount > 0 || Input.GetMouseButtonUp(0));
#endif
                    }
                }
                else if (prophecies[i].GetType() == typeof(FaceProphecy))
                {
                    if((prophecies[i] as FaceProphecy).runParallel)
                    {
                        StartCoroutine(FacePerformer(prophecies[i] as FaceProphecy));
                    }
                    else
                    {
                        Coroutine c = StartCoroutine(FacePerformer(prophecies[i] as FaceProphecy));
                        yield return c;
                    }
                    if(!(prophecies[i] as FaceProphecy).startNextAutomatically)
                    {
#if UNITY_SWITCH
                        yield return new WaitUntil(() => (
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.A) || Input.GetJoyButtonDown(Controller.Left, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.X) || Input.GetJoyButtonDown(Controller.Left, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.A) || Input.GetJoyButtonDown(Controller.Right, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.X) || Input.GetJoyButtonDown(Controller.Right, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.A) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.X) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.Y)
                            || Input.touchCount > 0 || Input.GetMouseButtonUp(0)));
#else
                        yield return new WaitUntil(() => Input.anyKeyDown || Input.touchCount > 0 || Input.GetMouseButtonUp(0));
#endif
                    }
                }
                else if (prophecies[i].GetType() == typeof(EffectProphecy))
                {
                    if((prophecies[i] as EffectProphecy).runParallel)
                    {
                        StartCoroutine(EffectPerformer(prophecies[i] as EffectProphecy));
                    }
                    else
                    {
                        Coroutine c = StartCoroutine(EffectPerformer(prophecies[i] as EffectProphecy));
                        yield return c;
                    }
                    if(!(prophecies[i] as EffectProphecy).startNextAutomatically)
                    {
#if UNITY_SWITCH
                        yield return new WaitUntil(() => (
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.A) || Input.GetJoyButtonDown(Controller.Left, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.X) || Input.GetJoyButtonDown(Controller.Left, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.A) || Input.GetJoyButtonDown(Controller.Right, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.X) || Input.GetJoyButtonDown(Controller.Right, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.A) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.X) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.Y)
                            || Input.touchCount > 0 || Input.GetMouseButtonUp(0)));
#else
                        yield return new WaitUntil(() => Input.anyKeyDown || Input.touchCount > 0 || Input.GetMouseButtonUp(0));
#endif
                    }
                }
                else if (prophecies[i].GetType() == typeof(ButtonProphecy))
                {
                    (prophecies[i] as ButtonProphecy).Activate();
#if UNITY_SWITCH
                    if(!(prophecies[i] as ButtonProphecy).startNextAutomatically)
                    {
                        yield return new WaitUntil(() => (
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.A) || Input.GetJoyButtonDown(Controller.Left, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Left, NpadButton.X) || Input.GetJoyButtonDown(Controller.Left, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.A) || Input.GetJoyButtonDown(Controller.Right, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Right, NpadButton.X) || Input.GetJoyButtonDown(Controller.Right, NpadButton.Y) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.A) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.B) ||
                            Input.GetJoyButtonDown(Controller.Handheld, NpadButton.X) || Input.GetJoyButtonDown(Controller.Handheld, NpadButton.Y)
                            || Input.touchCount > 0 || Input.GetMouseButtonUp(0)));
                    }
#endif
                }
                else if (prophecies[i].GetType() == typeof(MusicProphecy))
                {
                    Music.QueueTrack((prophecies[i] as MusicProphecy).musicID);
                }
            }
            if (removePlayerControlUntilTold)
            {
                ActiveProphecyProhibitsControl--;
            }
            // Release the player if the cat is no longer walking:
            if (catControls.targetMovementDirection == 0)
            {
                catControls.PlayerControlled = true;
            }
            active = false;
            prophecising = false;
        }
        #endregion

        #region Subcoroutines
        IEnumerator TalkPerformer(TalkProphecy talkProphecy, bool parallel)
        {
            if(string.IsNullOrEmpty(talkProphecy.dialogue))
            {
                yield break;
            }
            if(parallel)
            {
                parallelTalkProphecysRunning.Add(true);
            }
            List<Sprite> performerIconSprites = new List<Sprite>();

            foreach(int performerIndex in talkProphecy.performers)
            {
                performerIconSprites.Add(Configuration.GetPerformer(performerIndex).sprites[0]);
            }

            Writer.SpawnPerformerSprites(performerIconSprites);

            if (talkProphecy.performers.Length == 1 && talkProphecy.performers[0] == 0)
            {
                Writer.SetFontType(Writer.FontType.Default);
            }
            else
            {
                Writer.SetFontType(Writer.FontType.Character);
            }

            Writer.Show();
            Writer.WriteText(talkProphecy.dialogue);

            // Add to history
            try
            {
                string s = Language.GetTranslatedString(talkProphecy.dialogue.Remove(0, 1));
                if (string.IsNullOrEmpty(s))
                {
                    s = talkProphecy.dialogue;
                }
                TextHistory.AddToHistory(GetComponent<Item>().data.guid, prophecies.IndexOf(talkProphecy), s);
            }
            catch(System.Exception e)
            {
                Debug.LogError($"[Prophet] Couldn't add text to history: {e}");
            }

            bool skipped = false;

            CanSkipCurrentTalkProphecy = talkProphecy.playerSkippable && removePlayerControlUntilTold;

            // Wait for the Writer to finish:
            while (Writer.IsWriting)
            {
                bool shouldDoSkip = SkipHeldDownDuration >= SkipHeldDownMax;
                if (CanSkipCurrentTalkProphecy && shouldDoSkip)
                {
                    Writer.StopWriting();
                    skipped = true;
                }
                yield return new WaitForEndOfFrame();
            }
            if (!skipped)
            {
                // Pause to allow the player to read, if we didn't skip:
                float timer = 0;
                while (timer < talkProphecy.endWait / 10)
                {
                    // If the player has skipped, cut short the delay:
                    if (SkipHeldDownDuration >= SkipHeldDownMax)
                    {
                        break;
                    }
                    yield return new WaitForEndOfFrame();
                    timer += Time.unscaledDeltaTime * (PauseScreen.Paused ? 0 : 1); // Slow down if the game is paused
                }
            }
            CanSkipCurrentTalkProphecy = false;
            parallelTalkProphecysRunning.Remove(true);

            // Hide the TextBox if it's still visible after the end of the duration:
            if (!Writer.IsWriting)
            {
                if ((parallel && parallelTalkProphecysRunning.Count == 0 || !parallel) && talkProphecy.startNextAutomatically)
                {
                    yield return new WaitForEndOfFrame();
                    Writer.Hide();
                    yield return new WaitForEndOfFrame();
                }
            }
         }

        IEnumerator MovePerformer(MoveProphecy moveProphecy)
        {
            // Retreive the correct object:

            PlayerActor lumi = null;
            if(GameObject.Find("Cat"))
            {
                lumi = FindObjectOfType<PlayerActor>();
            }

            NPCPathfinder red = null;
            NPCPathfinder green = null;
            NPCPathfinder blue = null;
            NPCPathfinder purple = null;

            foreach (NPCPathfinder t in Object.FindObjectsOfType<NPCPathfinder>())
            {
                switch (t.GetComponent<NPCPathfinder>().npcColor)
                {
                    case NPCPathfinder.NPCColor.Red:
                        red = t;
                        break;
                    case NPCPathfinder.NPCColor.Green:
                        green = t;
                        break;
                    case NPCPathfinder.NPCColor.Blue:
                        blue = t;
                        break;
                    case NPCPathfinder.NPCColor.Purple:
                        purple = t;
                        break;
                }
            }

            for(int i = 0; i < moveProphecy.performers.Length; i++)
            {
                switch(moveProphecy.performers[i])
                {
                    case 1:
                        lumi?.PerformAction((CatAction)moveProphecy.moveType);
                        break;
                    case 2:
                        red?.PerformAction((CatAction)moveProphecy.moveType);
                        break;
                    case 3:
                        green?.PerformAction((CatAction)moveProphecy.moveType);
                        break;
                    case 4:
                        blue?.PerformAction((CatAction)moveProphecy.moveType);
                        break;
                    case 5:
                        purple?.PerformAction((CatAction)moveProphecy.moveType);
                        break;
                }
            }
            if (moveProphecy.duration > 0)
            {
                yield return new WaitForSeconds(moveProphecy.duration / 10);
                for(int i = 0; i < moveProphecy.performers.Length; i++)
                {
                    switch(moveProphecy.performers[i])
                    {
                        case 1:
                            lumi?.PerformAction(CatAction.StopMoving);
                            break;
                        case 2:
                            red?.PerformAction(CatAction.StopMoving);
                            break;
                        case 3:
                            green?.PerformAction(CatAction.StopMoving);
                            break;
                        case 4:
                            blue?.PerformAction(CatAction.StopMoving);
                            break;
                        case 5:
                            purple?.PerformAction(CatAction.StopMoving);
                            break;
                    }
                }
            }
        }

        IEnumerator EmotePerformer(EmoteProphecy emoteProphecy)
        {
            // Retreive the correct object:

            CatPartManager lumiCat = null;
            CatPartManager redCat = null;
            CatPartManager greenCat = null;
            CatPartManager blueCat = null;
            CatPartManager purpleCat = null;

            foreach(CatPartManager cat in FindObjectsOfType<CatPartManager>())
            {
                if(cat.GetComponent<NPCPathfinder>() == null)
                {
                    lumiCat = cat; // There's no NPC component attached to Lumi
                    continue;
                }
                switch(cat.GetComponent<NPCPathfinder>().npcColor)
                {
                    case NPCPathfinder.NPCColor.Red:
                        redCat = cat;
                        break;
                    case NPCPathfinder.NPCColor.Green:
                        greenCat = cat;
                        break;
                    case NPCPathfinder.NPCColor.Blue:
                        blueCat = cat;
                        break;
                    case NPCPathfinder.NPCColor.Purple:
                        purpleCat = cat;
                        break;
                }
            }

            GameObject lumiEmote = null;
            GameObject redEmote = null;
            GameObject greenEmote = null;
            GameObject blueEmote = null;
            GameObject purpleEmote = null;

            for(int i = 0; i < emoteProphecy.performers.Length; i++)
            {
                switch(emoteProphecy.performers[i])
                {
                    case 1:
                        lumiEmote = emoteProphecy.SpawnEmote(emoteProphecy.emoteType, lumiCat);
                        lumiEmote.GetComponent<SpeechBubble>().cat = lumiCat;
                        break;
                    case 2:
                        redEmote = emoteProphecy.SpawnEmote(emoteProphecy.emoteType, redCat);
                        redEmote.GetComponent<SpeechBubble>().cat = redCat;
                        break;
                    case 3:
                        greenEmote = emoteProphecy.SpawnEmote(emoteProphecy.emoteType, greenCat);
                        greenEmote.GetComponent<SpeechBubble>().cat = greenCat;
                        break;
                    case 4:
                        blueEmote = emoteProphecy.SpawnEmote(emoteProphecy.emoteType, blueCat);
                        blueEmote.GetComponent<SpeechBubble>().cat = blueCat;
                        break;
                    case 5:
                        purpleEmote = emoteProphecy.SpawnEmote(emoteProphecy.emoteType, purpleCat);
                        purpleEmote.GetComponent<SpeechBubble>().cat = purpleCat;
                        break;
                }
            }
            
            if(emoteProphecy.duration > 0)
            {
                yield return new WaitForSeconds(emoteProphecy.duration / 10);
                for(int i = 0; i < emoteProphecy.performers.Length; i++)
                {
                    switch(emoteProphecy.performers[i])
                    {
                        case 1:
                            lumiEmote.GetComponent<SpeechBubble>().DespawnAnimation();
                            break;
                        case 2:
                            redEmote.GetComponent<SpeechBubble>().DespawnAnimation();
                            break;
                        case 3:
                            greenEmote.GetComponent<SpeechBubble>().DespawnAnimation();
                            break;
                        case 4:
                            blueEmote.GetComponent<SpeechBubble>().DespawnAnimation();
                            break;
                        case 5:
                            purpleEmote.GetComponent<SpeechBubble>().DespawnAnimation();
                            break;
                    }
                }
            }
        }

        IEnumerator EffectPerformer(EffectProphecy effectProphecy)
        {
            effectProphecy.SpawnEffect();

            if(effectProphecy.duration > 0)
            {
                yield return new WaitForSeconds(effectProphecy.duration / 10);
                effectProphecy.DespawnEffect(false);
            }
        }

        IEnumerator FacePerformer(FaceProphecy faceProphecy)
        {
            if(faceProphecy.duration > 0)
            {
                // Find cats:
                CatHealth lumiCat = null;
                CatHealth redCat = null;
                CatHealth greenCat = null;
                CatHealth blueCat = null;
                CatHealth purpleCat = null;

                foreach(CatHealth cat in FindObjectsOfType<CatHealth>())
                {
                    if(cat.GetComponent<NPCPathfinder>() == null)
                    {
                        lumiCat = cat;
                    }
                    else
                    {
                        switch(cat.GetComponent<NPCPathfinder>().npcColor)
                        {
                            case NPCPathfinder.NPCColor.Red:
                                redCat = cat;
                                break;
                            case NPCPathfinder.NPCColor.Green:
                                greenCat = cat;
                                break;
                            case NPCPathfinder.NPCColor.Blue:
                                blueCat = cat;
                                break;
                            case NPCPathfinder.NPCColor.Purple:
                                purpleCat = cat;
                                break;
                        }
                    }
                }

                // Perform the desired action for each performer:
                faceProphecy.UpdateFaces(true);

                yield return new WaitForSeconds(faceProphecy.duration / 10);

                for (int i = 0; i < faceProphecy.performers.Length; i++)
                {
                    switch (faceProphecy.performers[i])
                    {
                        case 1:
                            lumiCat.UpdateHealthExpression(true);
                            break;
                        case 2:
                            if (redCat) redCat.UpdateHealthExpression(true);
                            break;
                        case 3:
                            if (greenCat) greenCat.UpdateHealthExpression(true);
                            break;
                        case 4:
                            if (blueCat) blueCat.UpdateHealthExpression(true);
                            break;
                        case 5:
                            if (purpleCat) purpleCat.UpdateHealthExpression(true);
                            break;
                    }
                }
                yield return new WaitForEndOfFrame();
                faceProphecy.UpdateFaces(FaceType.Default, true);
            }
            else
            {
                faceProphecy.UpdateFaces(true);
            }
        }

        IEnumerator ButtonPerformer(ButtonProphecy buttonProphecy, bool parallel)
        {
            buttonProphecy.Activate();
            yield break;
        }
        #endregion

        #region Misc. Prophecy Functions
        void AddAction(ActionType actionType)
        {
            switch (actionType)
            {
                case ActionType.Talk:
                    prophecies.Add(gameObject.AddComponent<TalkProphecy>());
                    (prophecies[prophecies.Count - 1] as TalkProphecy).playerSkippable = true;
                    break;
                case ActionType.Move:
                    prophecies.Add(gameObject.AddComponent<MoveProphecy>());
                    break;
                case ActionType.Wait:
                    prophecies.Add(gameObject.AddComponent<WaitProphecy>());
                    break;
                case ActionType.Theme:
                    prophecies.Add(gameObject.AddComponent<ThemeProphecy>());
                    break;
                case ActionType.Emote:
                    prophecies.Add(gameObject.AddComponent<EmoteProphecy>());
                    break;
                case ActionType.Effect:
                    prophecies.Add(gameObject.AddComponent<EffectProphecy>());
                    break;
                case ActionType.Music:
                    prophecies.Add(gameObject.AddComponent<MusicProphecy>());
                    break;
                case ActionType.Face:
                    prophecies.Add(gameObject.AddComponent<FaceProphecy>());
                    break;
                case ActionType.Button:
                    prophecies.Add(gameObject.AddComponent<ButtonProphecy>());
                    break;
            }
            DataEditor.EditItem(gameObject.GetComponent<Item>());
        }

        internal void MoveProphecyInList(int index, int movement)
        {
            if(index + movement < 0 || index + movement >= prophecies.Count)
            {
                return;
            }
            MonoBehaviour tempProphecy = prophecies[index]; // Store the prophecy
            prophecies.RemoveAt(index); // Temporarily delete it
            prophecies.Insert(index + movement, tempProphecy); // And paste it again to the desired location

            // In order for the changes to get saved, convert the Prophecies list into a List of strings, and revert and back again:
            ConvertPropheciesToStringList();

            while (prophecies.Count > 0)
            {
                DeleteProphecyFromList(0, false);
            }
            ConvertStringListToProphecies(true);

            StartCoroutine(UpdateEditorVisualization());
        }

        internal void DeleteProphecyFromList(int index, bool updateLists = false)
        {
            Destroy(prophecies[index]);
            prophecies.RemoveAt(index);
            if (updateLists)
            {
                ConvertPropheciesToStringList();
            }

            StartCoroutine(UpdateEditorVisualization());
        }

        IEnumerator UpdateEditorVisualization()
        {
            DataEditor.StopEditingItem(false);

            yield return new WaitForEndOfFrame();

            DataEditor.EditItem(GetComponent<Item>());
        }
        #endregion

        #region Data conversion functions
        void ConvertPropheciesToStringList()
        {
            prophecyStrings.Clear();
            prophecyTypeStrings.Clear();
            for(int i = 0; i < prophecies.Count; i++)
            {
                string s = prophecies[i].GetType().ToString();
                string jsonString = ItemManager.GetStringFromItemAdditionalData(new List<Component>() { prophecies[i] }).Split('\n')[2];
                prophecyStrings.Add(jsonString);
                prophecyTypeStrings.Add(s);
            }
        }

        void ConvertStringListToProphecies(bool overrideAlreadyAddedCheck = false)
        {
            if(propheciesAdded && !overrideAlreadyAddedCheck)
            {
                return;
            }
            prophecies.Clear();
            for(int i = 0; i < prophecyStrings.Count; i++)
            {
                System.Type type = System.Type.GetType(prophecyTypeStrings[i]); // Redundant for now, but will be useful if the format of dumping strings is changed again
                switch (prophecyTypeStrings[i])
                {
                    case "ProphecySystem.TalkProphecy":
                        prophecies.Add(gameObject.AddComponent<TalkProphecy>());
                        JsonUtility.FromJsonOverwrite(prophecyStrings[i], prophecies[i]);
                        break;
                    case "ProphecySystem.MoveProphecy":
                        prophecies.Add(gameObject.AddComponent<MoveProphecy>());
                        JsonUtility.FromJsonOverwrite(prophecyStrings[i], prophecies[i]);
                        break;
                    case "ProphecySystem.WaitProphecy":
                        prophecies.Add(gameObject.AddComponent<WaitProphecy>());
                        JsonUtility.FromJsonOverwrite(prophecyStrings[i], prophecies[i]);
                        break;
                    case "ProphecySystem.ThemeProphecy":
                        prophecies.Add(gameObject.AddComponent<ThemeProphecy>());
                        JsonUtility.FromJsonOverwrite(prophecyStrings[i], prophecies[i]);
                        break;
                    case "ProphecySystem.EmoteProphecy":
                        prophecies.Add(gameObject.AddComponent<EmoteProphecy>());
                        JsonUtility.FromJsonOverwrite(prophecyStrings[i], prophecies[i]);
                        break;
                    case "ProphecySystem.EffectProphecy":
                        prophecies.Add(gameObject.AddComponent<EffectProphecy>());
                        JsonUtility.FromJsonOverwrite(prophecyStrings[i], prophecies[i]);
                        break;
                    case "ProphecySystem.MusicProphecy":
                        prophecies.Add(gameObject.AddComponent<MusicProphecy>());
                        JsonUtility.FromJsonOverwrite(prophecyStrings[i], prophecies[i]);
                        break;
                    case "ProphecySystem.FaceProphecy":
                        prophecies.Add(gameObject.AddComponent<FaceProphecy>());
                        JsonUtility.FromJsonOverwrite(prophecyStrings[i], prophecies[i]);
                        break;
                    case "ProphecySystem.ButtonProphecy":
                        prophecies.Add(gameObject.AddComponent<ButtonProphecy>());
                        JsonUtility.FromJsonOverwrite(prophecyStrings[i], prophecies[i]);
                        break;
                }
            }
            propheciesAdded = true;
        }
        #endregion
    }
}
