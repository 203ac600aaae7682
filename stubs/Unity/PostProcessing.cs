// Stands in for Unity's Post Processing Stack v1 (UnityEngine.PostProcessing): the behaviour, its
// profile and the effect models, which keep whether they are enabled. No effect is drawn.
namespace UnityEngine.PostProcessing
{
    public abstract class PostProcessingModel
    {
        public bool enabled { get; set; }
    }

    public sealed class AntialiasingModel : PostProcessingModel { }
    public sealed class AmbientOcclusionModel : PostProcessingModel { }
    public sealed class MotionBlurModel : PostProcessingModel { }
    public sealed class BloomModel : PostProcessingModel { }
    public sealed class ColorGradingModel : PostProcessingModel { }
    public sealed class VignetteModel : PostProcessingModel { }

    public class PostProcessingProfile : ScriptableObject
    {
        public AntialiasingModel antialiasing = new AntialiasingModel();
        public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
        public MotionBlurModel motionBlur = new MotionBlurModel();
        public BloomModel bloom = new BloomModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public VignetteModel vignette = new VignetteModel();
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
