// Stand-in for Rewired's InputMapper: while listening, the next element pressed on the map's controller (polled by ReInput.NextFrame) replaces the binding; it times out after options.timeout seconds of unscaled time.
using System;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class InputMapper
    {
        public enum Status { Idle, Listening }

        public class Options
        {
            public float timeout = 5f;
            /// <summary>
            /// Neither ignore flag is ever read here; Rewired skips mouse axis movement while
            /// listening when they are set.
            /// </summary>
            public bool ignoreMouseXAxis;
            public bool ignoreMouseYAxis;
        }

        public class Context
        {
            public int actionId;
            public ControllerMap controllerMap;
            public AxisRange actionRange;
            public ActionElementMap actionElementMapToReplace;
        }

        public class InputMappedEventData
        {
            public InputMapper inputMapper;
            public ActionElementMap actionElementMap;
        }

        public class StoppedEventData
        {
            public InputMapper inputMapper;
        }

        Context context;
        float startTime;

        public Options options { get; set; } = new Options();
        public Status status { get; private set; }
        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<StoppedEventData> StoppedEvent;

        public bool Start(Context mappingContext)
        {
            if (mappingContext?.controllerMap?.controller == null) return false;
            Stop();
            context = mappingContext;
            startTime = Time.unscaledTime;
            status = Status.Listening;
            ReInput.listening.Add(this);
            return true;
        }

        public void Stop()
        {
            if (status != Status.Listening) return;
            status = Status.Idle;
            context = null;
            ReInput.listening.Remove(this);
            StoppedEvent?.Invoke(new StoppedEventData { inputMapper = this });
        }

        public void RemoveAllEventListeners() { InputMappedEvent = null; StoppedEvent = null; }

        internal void Poll()
        {
            if (options.timeout > 0f && Time.unscaledTime - startTime >= options.timeout) { Stop(); return; }
            var map = context.controllerMap;
            var c = map.controller;
            int element = c.JustActivated();
            if (element < 0) return;
            var aem = context.actionElementMapToReplace;
            if (aem == null || aem.controllerMap != map) aem = map.Add(context.actionId, element);
            var range = context.actionRange == AxisRange.Full ? AxisRange.Full : c.Value(element) < 0 ? AxisRange.Negative : AxisRange.Positive;
            aem.actionId = context.actionId;
            aem.Bind(c, element, range, context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive);
            // Other bindings in this map on the same element with an overlapping range are removed
            // silently; Rewired's InputMapper reports conflicts through its conflict event
            // instead.
            foreach (var other in map.AllMaps.Where(m => m != aem && m.elementIdentifierId == element && m.elementType == aem.elementType
                && (m.axisRange == AxisRange.Full || aem.axisRange == AxisRange.Full || m.axisRange == aem.axisRange)).ToList())
                map.Remove(other);
            InputMappedEvent?.Invoke(new InputMappedEventData { inputMapper = this, actionElementMap = aem });
            Stop();
        }
    }
}
