// Stand-in for Rewired's InputManager: the scene object that holds the game's input setup (map categories, actions, each controller type's default maps) and hands it to ReInput when it wakes; a second one destroys itself.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class InputManager : MonoBehaviour
    {
        internal readonly List<(string name, bool userAssignable)> mapCategories = new List<(string, bool)>();
        internal readonly List<InputAction> actions = new List<InputAction>();
        internal readonly List<(ControllerType controllerType, string category, string action, int elementId, Pole contribution, AxisRange range)> defaultMaps =
            new List<(ControllerType, string, string, int, Pole, AxisRange)>();

        public void AddMapCategory(string name, bool userAssignable) => mapCategories.Add((name, userAssignable));

        public void AddAction(string category, string name, InputActionType type, string positiveName = "", string negativeName = "") =>
            actions.Add(new InputAction { id = actions.Count, name = name, categoryName = category, type = type, descriptiveName = name, positiveDescriptiveName = positiveName, negativeDescriptiveName = negativeName });

        public void AddElementMap(ControllerType controllerType, string category, string action, int elementId, Pole contribution = Pole.Positive, AxisRange range = AxisRange.Full) =>
            defaultMaps.Add((controllerType, category, action, elementId, contribution, range));

        void Awake()
        {
            if (ReInput.isReady) { Destroy(gameObject); return; }
            DontDestroyOnLoad(gameObject);
            ReInput.Initialize(this);
        }
    }
}
