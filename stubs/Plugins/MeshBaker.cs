// Stand-in for the Mesh Baker plug-in: keeps the set of objects combined into one mesh and hides their own renderers, as baking does; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalOpus.MB.Core
{
}

public class MB3_MeshBaker : MonoBehaviour
{
	List<GameObject> combined = new List<GameObject>();

	public bool AddDeleteGameObjects(GameObject[] gos, GameObject[] deleteGOs, bool disableRendererInSource)
	{
		if (deleteGOs != null)
		{
			foreach (GameObject go in deleteGOs)
			{
				combined.Remove(go);
			}
		}
		if (gos != null)
		{
			foreach (GameObject go in gos)
			{
				if (go == null || combined.Contains(go))
				{
					continue;
				}
				combined.Add(go);
				if (disableRendererInSource)
				{
					HideRenderers(go.transform);
				}
			}
		}
		return true;
	}

	// GetComponents, so that a placeholder is not given a renderer only to hide it.
	static void HideRenderers(Transform t)
	{
		foreach (Renderer r in t.GetComponents<Renderer>())
		{
			r.enabled = false;
		}
		for (int i = 0; i < t.childCount; i++)
		{
			HideRenderers(t.GetChild(i));
		}
	}

	// Builds the combined mesh; headless, there is no mesh to build.
	public void Apply(Action<Mesh> uv2GenerationMethod = null)
	{
	}

	public void ClearMesh()
	{
		combined.Clear();
	}

	public void DestroyMesh()
	{
		combined.Clear();
	}
}

public class MB3_MultiMeshBaker : MB3_MeshBaker
{
}
