// Stand-in for UnityEngine.ParticleRenderer, the legacy particle renderer: on/off only.
namespace UnityEngine
{
	public sealed class ParticleRenderer : Renderer
	{
	}
}
