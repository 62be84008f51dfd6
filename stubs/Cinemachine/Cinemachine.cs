// Stand-in for Cinemachine (CinemachineBrain, CinemachineVirtualCamera): plain components whose enabled state and transform keep what is set; they move no camera.
namespace Cinemachine
{
    /// <summary>
    /// Empty; Cinemachine's brain would move the camera, this one never does.
    /// </summary>
    public class CinemachineBrain : UnityEngine.MonoBehaviour { }

    public class CinemachineVirtualCamera : UnityEngine.MonoBehaviour { }
}
