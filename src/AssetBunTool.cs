using UnityEngine;

/// <summary>
/// Asset bundle helper: where downloaded bundles and cached files are kept.
/// </summary>
public class AssetBunTool
{
	public static string GetDocumentsPath()
	{
		return Application.persistentDataPath;
	}
}
