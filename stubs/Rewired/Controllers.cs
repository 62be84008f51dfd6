// Stand-in for the Rewired input library (controllers, maps): the keyboard reads UnityEngine.Input's keys, joysticks and the touch controller keep values that tests set, maps bind their elements to actions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired
{
    public abstract class Controller
    {
        internal Dictionary<int, float> values = new Dictionary<int, float>(), current = new Dictionary<int, float>(), previous = new Dictionary<int, float>();

        protected Controller(int id, string name, ControllerType type, Guid hardwareTypeGuid) { this.id = id; this.name = name; this.type = type; this.hardwareTypeGuid = hardwareTypeGuid; }
        public int id { get; }
        public string name { get; }
        public ControllerType type { get; }
        public Guid hardwareTypeGuid { get; }

        internal virtual ControllerElementType ElementType(int elementId) => ControllerElementType.Button;
        internal virtual string ElementName(int elementId) => "Element " + elementId;
        internal virtual Dictionary<int, float> Read() => new Dictionary<int, float>(values);
        internal float Value(int elementId) => current.TryGetValue(elementId, out var v) ? v : 0f;
        internal static bool On(Dictionary<int, float> d, int k) => d.TryGetValue(k, out var v) && Math.Abs(v) >= 0.5f;

        internal bool Sample()
        {
            previous = current;
            current = Read();
            return current.Keys.Any(k => On(current, k) && !On(previous, k));
        }

        internal int JustActivated() => current.Keys.Where(k => On(current, k) && !On(previous, k)).DefaultIfEmpty(-1).First();
    }

    public sealed class Keyboard : Controller
    {
        static readonly KeyCode[] keys = ((KeyCode[])Enum.GetValues(typeof(KeyCode))).Where(k => k > KeyCode.None && k < KeyCode.Mouse0).Distinct().ToArray();

        internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard, Guid.Empty) { }
        internal override string ElementName(int elementId) => ((KeyCode)elementId).ToString();
        internal override Dictionary<int, float> Read() => keys.Where(Input.GetKey).ToDictionary(k => (int)k, k => 1f);
    }

    public sealed class Joystick : Controller
    {
        /// <summary>
        /// Every joystick shares this one fixed name list, and ids 0 to 5 are always axes. In
        /// Rewired, element names and types come from each controller's hardware definition.
        /// </summary>
        static readonly string[] names = { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Trigger", "Right Trigger", "A", "B", "X", "Y",
            "Left Shoulder", "Right Shoulder", "Back", "Start", "Left Stick Button", "Right Stick Button", "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left" };

        internal Joystick(int id, string name, Guid guid) : base(id, name, ControllerType.Joystick, guid) { }
        internal override ControllerElementType ElementType(int elementId) => elementId < 6 ? ControllerElementType.Axis : ControllerElementType.Button;
        internal override string ElementName(int elementId) => elementId >= 0 && elementId < names.Length ? names[elementId] : base.ElementName(elementId);
    }

    public sealed class CustomController : Controller
    {
        /// <summary>
        /// Always two axes, with buttons numbered after them. A Rewired custom controller takes its
        /// axis and button counts from its definition.
        /// </summary>
        public const int AxisCount = 2;
        internal CustomController() : base(0, "Touch Controller", ControllerType.Custom, Guid.Empty) { }
        public void SetAxisValue(int index, float value) => values[index] = value;
        public void SetButtonValue(int index, bool value) => values[AxisCount + index] = value ? 1f : 0f;
        internal override ControllerElementType ElementType(int elementId) => elementId < AxisCount ? ControllerElementType.Axis : ControllerElementType.Button;
    }

    public class ActionElementMap
    {
        static int nextId;
        public int id { get; } = ++nextId;
        public int actionId { get; internal set; } = -1;
        public ControllerElementType elementType { get; internal set; }
        public int elementIdentifierId { get; internal set; } = -1;
        public string elementIdentifierName { get; internal set; } = "";
        public AxisRange axisRange { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public KeyCode keyboardKeyCode { get; internal set; }
        public bool enabled { get; set; } = true;
        public ControllerMap controllerMap { get; internal set; }

        public bool ShowInField(AxisRange fieldRange)
        {
            if (elementType == ControllerElementType.Axis && axisRange == AxisRange.Full) return fieldRange == AxisRange.Full;
            return fieldRange == (axisContribution == Pole.Positive ? AxisRange.Positive : AxisRange.Negative);
        }

        internal void Bind(Controller c, int elementId, AxisRange range, Pole contribution)
        {
            elementIdentifierId = elementId;
            elementType = c.ElementType(elementId);
            elementIdentifierName = c.ElementName(elementId);
            keyboardKeyCode = c.type == ControllerType.Keyboard ? (KeyCode)elementId : KeyCode.None;
            axisRange = elementType == ControllerElementType.Axis ? range : AxisRange.Full;
            axisContribution = contribution;
        }

        internal float Value(Controller c)
        {
            float v = c.Value(elementIdentifierId);
            if (elementType == ControllerElementType.Axis && axisRange == AxisRange.Full) return v;
            float mag = axisRange == AxisRange.Negative ? Math.Max(-v, 0f) : Math.Max(v, 0f);
            return axisContribution == Pole.Positive ? mag : -mag;
        }
    }

    public class ControllerMap
    {
        readonly List<ActionElementMap> maps = new List<ActionElementMap>();
        internal Controller controller;

        public ControllerType controllerType => controller.type;
        public int controllerId => controller.id;
        public string categoryName { get; private set; }
        /// <summary>
        /// Never changes from Default here, because neither CreateDefault nor LoadXml sets it.
        /// Rewired maps carry the layout they were created for.
        /// </summary>
        public string layoutName { get; private set; } = "Default";
        public bool enabled { get; set; } = true;
        public IList<ActionElementMap> AllMaps => maps;

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId) => maps.Where(m => m.actionId == actionId).ToList();
        public IEnumerable<ActionElementMap> ButtonMapsWithAction(string actionName)
        {
            var a = ReInput.mapping.GetAction(actionName);
            return maps.Where(m => a != null && m.actionId == a.id && m.elementType == ControllerElementType.Button).ToList();
        }
        public ActionElementMap GetElementMap(int actionElementMapId) => maps.FirstOrDefault(m => m.id == actionElementMapId);

        internal ActionElementMap Add(int actionId, int elementId, AxisRange range = AxisRange.Full, Pole contribution = Pole.Positive)
        {
            var m = new ActionElementMap { actionId = actionId, controllerMap = this };
            m.Bind(controller, elementId, range, contribution);
            maps.Add(m);
            return m;
        }

        internal void Remove(ActionElementMap m) { maps.Remove(m); m.controllerMap = null; }

        /// <summary>
        /// Writes a short XML form: category, layout, and each element's action name, element id,
        /// axis range, contribution and enabled flag. Rewired's own map XML holds more fields than
        /// this.
        /// </summary>
        public string ToXmlString() =>
            new XElement(controller.type + "Map", new XAttribute("categoryName", categoryName), new XAttribute("layoutName", layoutName),
                maps.Select(m => new XElement("ActionElementMap", new XAttribute("actionName", ReInput.mapping.GetAction(m.actionId)?.name ?? ""),
                    new XAttribute("elementIdentifierId", m.elementIdentifierId), new XAttribute("axisRange", m.axisRange),
                    new XAttribute("axisContribution", m.axisContribution), new XAttribute("enabled", m.enabled))))
            .ToString(SaveOptions.DisableFormatting);

        internal static void LoadXml(Player.ControllerHelper.MapHelper helper, ControllerType type, int controllerId, string xml)
        {
            var root = XElement.Parse(xml);
            var map = helper.GetMap(type, controllerId, (string)root.Attribute("categoryName"), (string)root.Attribute("layoutName"));
            if (map == null) return;
            foreach (var m in map.maps.ToList()) map.Remove(m);
            foreach (var e in root.Elements("ActionElementMap"))
            {
                var action = ReInput.mapping.GetAction((string)e.Attribute("actionName"));
                if (action == null) continue;
                map.Add(action.id, (int)e.Attribute("elementIdentifierId"), Enum.Parse<AxisRange>((string)e.Attribute("axisRange")),
                    Enum.Parse<Pole>((string)e.Attribute("axisContribution"))).enabled = (bool)e.Attribute("enabled");
            }
        }

        internal static ControllerMap CreateDefault(Controller c, string category)
        {
            var map = new ControllerMap { controller = c, categoryName = category };
            foreach (var e in ReInput.manager.defaultMaps.Where(e => e.controllerType == c.type && e.category == category))
                map.Add(ReInput.mapping.GetAction(e.action).id, e.elementId, e.range, e.contribution);
            return map;
        }
    }
}
