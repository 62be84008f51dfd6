// Stand-in for UnityEngine.EventSystems (EventSystem, event data, handler interfaces): plain engine replacement so the game's scripts run on .NET.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }

    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId { get; set; } = -1;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        public static bool PointerOverGameObject;
        public static EventSystem current
        {
            get { systems.RemoveAll(s => s == null); return systems.Count > 0 ? systems[0] : null; }
            set { systems.Remove(value); if (value != null) systems.Insert(0, value); }
        }
        private GameObject m_Selected;
        private bool m_Selecting;
        public GameObject currentSelectedGameObject => m_Selected != null ? m_Selected : null;
        /// <summary>
        /// Unlike Unity, which asks the event system whether the pointer is over a UI object, this
        /// stub returns the static PointerOverGameObject flag for any pointer id.
        /// </summary>
        public bool IsPointerOverGameObject() => PointerOverGameObject;
        public bool IsPointerOverGameObject(int pointerId) => PointerOverGameObject;
        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_Selecting || (selected == m_Selected && (selected != null || ReferenceEquals(m_Selected, null)))) return;
            m_Selecting = true;
            try
            {
                m_Selected = selected;
                if (selected != null) foreach (var h in selected.GetComponents<ISelectHandler>()) if (!(h is Behaviour b) || b.isActiveAndEnabled) h.OnSelect(new BaseEventData(this));
            }
            finally { m_Selecting = false; }
        }
        private void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        private void OnDisable() { systems.Remove(this); }
    }
}
