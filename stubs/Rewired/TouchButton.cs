// Stand-in for Rewired.ComponentControls (TouchButton): an on-screen button whose pressed value a script or a test sets.
namespace Rewired.ComponentControls
{
    public class TouchButton : UnityEngine.MonoBehaviour
    {
        public float value { get; private set; }
        public void SetRawValue(float value) => this.value = value;
    }
}
