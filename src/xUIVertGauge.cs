using UnityEngine;

/// <summary>
/// An xUIGauge whose bar grows upwards.
/// </summary>
public class xUIVertGauge : xUIGauge
{
	protected override void ShowBar(GameObject b, float r)
	{
		if (b == null) {
			return;
		}
		Vector3 s = b.transform.localScale;
		s.y = r;
		b.transform.localScale = s;
	}
}
