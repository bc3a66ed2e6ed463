// Stand-in for UnityEngine.SkinnedMeshRenderer: keeps its mesh and culling bounds.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Bounds localBounds;
	}
}
