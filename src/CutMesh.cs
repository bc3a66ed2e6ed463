using UnityEngine;

/// <summary>
/// Cuts a unit square picture (-0.5..0.5) into strips along slanted lines running from its left
/// edge to its right edge. Each strip is a child quad with its own mesh, so callers can slide the
/// pieces apart. cutlines holds the square's lower-left and upper-right corners, then the left and
/// right end of each cut from bottom to top.
/// </summary>
public class CutMesh : MonoBehaviour
{
	public Material mat;

	public Vector3[] cutlines;
	public GameObject[] quads;
	// Index of the top strip.
	public int lastIx;
	// True when the cuts rise to the right, so the lower strip slides off down to the left.
	public bool leftLower;

	public void Init(int nCuts)
	{
		if (quads != null) {
			for (int i = 0; i < quads.Length; i++) {
				if (quads[i] != null) {
					Destroy(quads[i]);
				}
			}
		}

		// All cuts share one slant, each within its own band of the picture so they never cross.
		leftLower = Random.Range(0, 2) == 0;
		float slant = Random.Range(0.15f, 0.35f) * (leftLower ? 1f : -1f);

		cutlines = new Vector3[2 + nCuts * 2];
		cutlines[0] = new Vector3(-0.5f, -0.5f, 0);
		cutlines[1] = new Vector3(0.5f, 0.5f, 0);
		float band = 1f / (nCuts + 1);
		for (int i = 0; i < nCuts; i++) {
			float mid = -0.5f + band * (i + 1);
			float half = Mathf.Min(Mathf.Abs(slant), band * 0.45f) * (slant < 0 ? -1f : 1f);
			cutlines[2 + i * 2] = new Vector3(-0.5f, mid - half, 0);
			cutlines[2 + i * 2 + 1] = new Vector3(0.5f, mid + half, 0);
		}

		quads = new GameObject[nCuts + 1];
		lastIx = nCuts;
		for (int i = 0; i <= nCuts; i++) {
			float lb = (i == 0) ? -0.5f : cutlines[2 + (i - 1) * 2].y;
			float rb = (i == 0) ? -0.5f : cutlines[2 + (i - 1) * 2 + 1].y;
			float lt = (i == nCuts) ? 0.5f : cutlines[2 + i * 2].y;
			float rt = (i == nCuts) ? 0.5f : cutlines[2 + i * 2 + 1].y;
			quads[i] = MakeQuad("quad" + i, lb, rb, lt, rt);
		}

		// The pieces draw the picture now, so the whole square is hidden.
		Renderer r = GetComponent<Renderer>();
		if (r != null) {
			r.enabled = false;
		}
	}

	GameObject MakeQuad(string qname, float lb, float rb, float lt, float rt)
	{
		Vector3[] v = new Vector3[] {
			new Vector3(-0.5f, lb, 0),
			new Vector3(0.5f, rb, 0),
			new Vector3(0.5f, rt, 0),
			new Vector3(-0.5f, lt, 0),
		};
		Vector2[] uv = new Vector2[4];
		for (int i = 0; i < 4; i++) {
			uv[i] = new Vector2(v[i].x + 0.5f, v[i].y + 0.5f);
		}

		Mesh mesh = new Mesh();
		mesh.vertices = v;
		mesh.uv = uv;
		mesh.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
		mesh.RecalculateBounds();

		GameObject q = new GameObject(qname);
		q.layer = gameObject.layer;
		q.transform.parent = transform;
		q.transform.localPosition = Vector3.zero;
		q.transform.localRotation = Quaternion.identity;
		q.transform.localScale = Vector3.one;
		q.AddComponent<MeshFilter>().mesh = mesh;
		q.AddComponent<MeshRenderer>().sharedMaterial = mat;
		return q;
	}
}
