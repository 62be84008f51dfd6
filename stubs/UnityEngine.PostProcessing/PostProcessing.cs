// Stand-in for Unity's Post Processing Stack v1 (PostProcessingBehaviour, PostProcessingProfile): plain settings that keep what is set; nothing is drawn.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public AntialiasingModel antialiasing = new AntialiasingModel();
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
        public MotionBlurModel motionBlur = new MotionBlurModel();
    }

    public abstract class PostProcessingModel
    {
        public bool enabled;
    }

    public class AntialiasingModel : PostProcessingModel { }
    public class DepthOfFieldModel : PostProcessingModel { }
    public class MotionBlurModel : PostProcessingModel { }
}
