// Stand-in for the Rewired input library (ReInput, Player, actions): players keep button and axis states that the host or a test sets; the actions and default maps come from the scene's InputManager; the host calls ReInput.NextFrame() at the start of each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Lacks Rewired's Mouse type (1), so no mouse controller or mouse maps exist here.
    /// </summary>
    public enum ControllerType { Keyboard = 0, Joystick = 2, Custom = 20 }
    public enum ControllerElementType { Axis = 0, Button = 1 }
    public enum InputActionType { Axis = 0, Button = 1 }
    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
    public enum Pole { Positive = 0, Negative = 1 }

    public class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public string categoryName { get; internal set; }
        public InputActionType type { get; internal set; }
        public string descriptiveName { get; internal set; }
        public string positiveDescriptiveName { get; internal set; }
        public string negativeDescriptiveName { get; internal set; }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType) { this.name = name; this.controllerId = controllerId; this.controllerType = controllerType; }
        public string name { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }
    }

    public static class ReInput
    {
        public static bool isReady => manager != null;
        public static PlayerHelper players { get; private set; }
        public static ControllerHelper controllers { get; private set; }
        public static MappingHelper mapping { get; private set; }
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
        public static event Action InputSourceUpdateEvent;
        internal static readonly List<InputMapper> listening = new List<InputMapper>();
        internal static Controller lastActive;
        internal static InputManager manager;

        static ReInput() => Reset();

        public static void Reset()
        {
            ControllerConnectedEvent = null; ControllerDisconnectedEvent = null; InputSourceUpdateEvent = null;
            listening.Clear();
            Initialize(null);
        }

        internal static void Initialize(InputManager inputManager)
        {
            manager = inputManager;
            mapping = new MappingHelper(inputManager?.actions ?? new List<InputAction>());
            controllers = new ControllerHelper();
            players = new PlayerHelper();
            lastActive = controllers.Keyboard;
        }

        /// <summary>
        /// Rewired updates input by itself every frame, but here nothing changes until this is
        /// called. Custom controller values are cleared before InputSourceUpdateEvent lets handlers
        /// refill them, then controllers are sampled, listening mappers are polled, and players
        /// commit last.
        /// </summary>
        public static void NextFrame()
        {
            foreach (var c in controllers.all.OfType<CustomController>()) c.values.Clear();
            InputSourceUpdateEvent?.Invoke();
            foreach (var c in controllers.all) if (c.Sample()) lastActive = c;
            foreach (var m in listening.ToArray()) m.Poll();
            foreach (var p in players.Players) p.Commit();
        }

        public class PlayerHelper
        {
            /// <summary>
            /// Holds a single player with id 0 and never reads the InputManager's player list;
            /// Rewired creates the players set up in the InputManager, plus a System player.
            /// </summary>
            public IList<Player> Players { get; } = new List<Player> { new Player(0, "Player0") };
            public Player GetPlayer(int playerId) => Players.FirstOrDefault(p => p.id == playerId);
        }

        public class ControllerHelper
        {
            internal readonly List<Controller> all = new List<Controller>();
            public Keyboard Keyboard { get; }
            public IList<Joystick> Joysticks => all.OfType<Joystick>().ToList();
            public int joystickCount => Joysticks.Count;

            internal ControllerHelper()
            {
                Keyboard = new Keyboard();
                all.Add(Keyboard);
                all.Add(new CustomController());
            }

            public Joystick AddJoystick(string name = "Xbox One Controller", Guid hardwareTypeGuid = default)
            {
                var j = new Joystick(Enumerable.Range(0, 64).First(i => Joysticks.All(o => o.id != i)), name, hardwareTypeGuid);
                all.Add(j);
                // Attaches the new joystick to every player; Rewired's auto-assignment gives a
                // joystick to one player.
                foreach (var p in players.Players) p.controllers.Attach(j);
                ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j.name, j.id, j.type));
                return j;
            }
        }

        public class MappingHelper
        {
            readonly List<InputAction> actions;

            internal MappingHelper(List<InputAction> actions) => this.actions = actions;

            public IEnumerable<InputAction> Actions => actions;
            public InputAction GetAction(int actionId) => actionId >= 0 && actionId < actions.Count ? actions[actionId] : null;
            public InputAction GetAction(string actionName) => actions.FirstOrDefault(a => a.name == actionName);
            public IEnumerable<InputAction> ActionsInCategory(string categoryName) => actions.Where(a => a.categoryName == categoryName);
        }
    }

    public class Player
    {
        readonly Dictionary<int, float> set = new Dictionary<int, float>();
        float[] cur = new float[0], prev = new float[0];
        bool anyCur, anyPrev;

        internal Player(int id, string name)
        {
            this.id = id; this.name = name;
            controllers = new ControllerHelper();
            foreach (var c in ReInput.controllers.all) controllers.Attach(c);
        }

        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        public void SetButton(string actionName, bool pressed) => SetAxis(actionName, pressed ? 1f : 0f);
        public void SetAxis(string actionName, float value)
        {
            var a = ReInput.mapping.GetAction(actionName) ?? throw new ArgumentException("No Rewired action " + actionName);
            if (value == 0f) set.Remove(a.id); else set[a.id] = value;
        }

        public float GetAxis(string actionName) => Value(cur, actionName);
        public bool GetButton(string actionName) => Value(cur, actionName) > 0.5f;
        public bool GetButtonDown(string actionName) => Value(cur, actionName) > 0.5f && !(Value(prev, actionName) > 0.5f);
        public bool GetButtonUp(string actionName) => !(Value(cur, actionName) > 0.5f) && Value(prev, actionName) > 0.5f;
        public bool GetAnyButton() => anyCur;
        public bool GetAnyButtonUp() => !anyCur && anyPrev;

        public PlayerSaveData GetSaveData(bool userAssignableMapsOnly) =>
            new PlayerSaveData(controllers.maps.GetAllMaps().Where(m => !userAssignableMapsOnly || (ReInput.manager.mapCategories.Contains((m.categoryName, true)) && m.controllerType != ControllerType.Custom)).Select(m => new ControllerMapSaveData(m)).ToList());

        static float Value(float[] values, string actionName)
        {
            var a = ReInput.mapping.GetAction(actionName);
            return a != null && a.id < values.Length ? values[a.id] : 0f;
        }

        internal void Commit()
        {
            prev = cur; anyPrev = anyCur;
            var actions = ReInput.mapping.Actions.ToList();
            cur = new float[actions.Count];
            foreach (var kv in set) cur[kv.Key] = kv.Value;
            anyCur = set.Values.Any(v => v > 0.5f);
            foreach (var c in controllers.list)
            {
                anyCur |= c.current.Any(kv => Math.Abs(kv.Value) >= 0.5f && c.ElementType(kv.Key) == ControllerElementType.Button);
                foreach (var map in controllers.maps.all.Where(m => m.enabled && m.controller == c))
                    foreach (var e in map.AllMaps.Where(e => e.enabled && e.actionId >= 0 && e.actionId < cur.Length))
                    {
                        float v = e.Value(c);
                        if (Math.Abs(v) > Math.Abs(cur[e.actionId])) cur[e.actionId] = v;
                    }
            }
        }

        public class ControllerHelper
        {
            internal readonly List<Controller> list = new List<Controller>();
            public MapHelper maps { get; } = new MapHelper();
            public int joystickCount => Joysticks.Count;
            public IList<Joystick> Joysticks => list.OfType<Joystick>().ToList();
            public IList<CustomController> CustomControllers => list.OfType<CustomController>().ToList();
            public Controller GetController(ControllerType controllerType, int controllerId) => list.FirstOrDefault(c => c.type == controllerType && c.id == controllerId);
            /// <summary>
            /// Returns the global last active controller only when this player holds it, and null
            /// otherwise; Rewired's Player version returns the most recently used of the player's
            /// own controllers.
            /// </summary>
            public Controller GetLastActiveController() => list.Contains(ReInput.lastActive) ? ReInput.lastActive : null;

            internal void Attach(Controller c)
            {
                list.Add(c);
                if (ReInput.manager != null) foreach (var (category, _) in ReInput.manager.mapCategories) maps.all.Add(ControllerMap.CreateDefault(c, category));
            }

            public class MapHelper
            {
                internal readonly List<ControllerMap> all = new List<ControllerMap>();

                public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName) =>
                    all.FirstOrDefault(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryName == categoryName && m.layoutName == layoutName);
                public IEnumerable<ControllerMap> GetAllMaps() => all;
                public void SetMapsEnabled(bool state, string categoryName) { foreach (var m in all.Where(m => m.categoryName == categoryName)) m.enabled = state; }

                public void AddMapsFromXml(ControllerType controllerType, int controllerId, List<string> xmlData)
                {
                    foreach (var xml in xmlData) ControllerMap.LoadXml(this, controllerType, controllerId, xml);
                }

                public int GetAxisMapsWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps, List<ActionElementMap> results) =>
                    Find(controllerType, actionName, skipDisabledMaps, ControllerElementType.Axis, results);
                public int GetButtonMapsWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps, List<ActionElementMap> results) =>
                    Find(controllerType, actionName, skipDisabledMaps, ControllerElementType.Button, results);
                public ActionElementMap GetFirstAxisMapWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps)
                {
                    var r = new List<ActionElementMap>();
                    return Find(controllerType, actionName, skipDisabledMaps, ControllerElementType.Axis, r) > 0 ? r[0] : null;
                }
                public ActionElementMap GetFirstButtonMapWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps)
                {
                    var r = new List<ActionElementMap>();
                    return Find(controllerType, actionName, skipDisabledMaps, ControllerElementType.Button, r) > 0 ? r[0] : null;
                }

                int Find(ControllerType type, string actionName, bool skipDisabled, ControllerElementType elementType, List<ActionElementMap> results)
                {
                    results.Clear();
                    var a = ReInput.mapping.GetAction(actionName);
                    if (a == null) return 0;
                    foreach (var m in all.Where(m => m.controllerType == type && (m.enabled || !skipDisabled)))
                        results.AddRange(m.AllMaps.Where(e => e.actionId == a.id && e.elementType == elementType && (e.enabled || !skipDisabled)));
                    return results.Count;
                }
            }
        }
    }

    public class PlayerSaveData
    {
        internal PlayerSaveData(List<ControllerMapSaveData> maps) => AllControllerMapSaveData = maps;
        public IEnumerable<ControllerMapSaveData> AllControllerMapSaveData { get; }
    }

    public class ControllerMapSaveData
    {
        internal ControllerMapSaveData(ControllerMap map) => this.map = map;
        public ControllerMap map { get; }
    }
}
