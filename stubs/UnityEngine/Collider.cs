// Stand-ins for UnityEngine.Collider and BoxCollider: plain holders; Physics finds them under the player's finger.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		// The world box: the object's position and scale.
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Abs(transform.lossyScale)); }
		}

		internal static Vector3 Abs(Vector3 v)
		{
			return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
		}
	}

	public class BoxCollider : Collider
	{
		Vector3 boxCenter = Vector3.zero;
		Vector3 boxSize = Vector3.one;

		public Vector3 center
		{
			get { return boxCenter; }
			set { boxCenter = value; }
		}

		public Vector3 size
		{
			get { return boxSize; }
			set { boxSize = value; }
		}

		// The box in world space, its rotation left out.
		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(boxCenter), Abs(Vector3.Scale(boxSize, transform.lossyScale))); }
		}
	}
}
