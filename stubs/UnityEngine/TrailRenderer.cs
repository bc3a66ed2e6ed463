// Stand-in for UnityEngine.TrailRenderer: keeps the trail's settings.
namespace UnityEngine
{
	public sealed class TrailRenderer : Renderer
	{
		public float time = 5f;
	}
}
