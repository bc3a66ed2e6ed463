// Stand-in for UnityEngine.Mesh: keeps the geometry set on it.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];

		// Normals, bounds and vertex order only matter to drawing, which does not happen.
		public void RecalculateNormals()
		{
		}

		public void RecalculateBounds()
		{
		}

		public void Optimize()
		{
		}
	}
}
