// Stand-in for UnityEngine.MeshRenderer: a renderer of the mesh in the MeshFilter beside it.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
