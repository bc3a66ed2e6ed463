using UnityEngine;

/// <summary>
/// Scroll list of the build dialog; DLGBuildList fills its canvas itself.
/// </summary>
public class UIBuildListScroll : xUIScroll
{

}
