// Stand-in for the Standard Assets image effects (UnityStandardAssets.ImageEffects): nothing is rendered,
// so a bloom is a behaviour that can be enabled and disabled and does nothing else.
namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : UnityEngine.MonoBehaviour
	{
	}

	public class BloomOptimized : PostEffectsBase
	{
	}
}
