/*
 * Shows the new and the previous league icons, each on its own copy of the sprite's material so
 * the shared material stays unchanged.
 */
using UnityEngine;

public class DLGChangeLeague : CommonPopup
{
	public exSprite leag_icn;
	public exSprite before_icn;

	public override void Init()
	{
		base.Init();
	}

	public void SetLeague(int lg, int bef)
	{
		Material tou3mat = new Material(leag_icn.GetComponent<Renderer>().sharedMaterial);
		// League ids are zero-padded to four digits, so 7 loads images/league/lea_0007.
		tou3mat.mainTexture = DownloadManager.LoadTexture("images/league/lea_" + (lg.ToString("D4")), 1, false);
		leag_icn.GetComponent<Renderer>().material = tou3mat;
		
		Material tou3mat2 = new Material(before_icn.GetComponent<Renderer>().sharedMaterial);
		tou3mat2.mainTexture = DownloadManager.LoadTexture("images/league/lea_" + (bef.ToString("D4")), 1, false);
		before_icn.GetComponent<Renderer>().material = tou3mat2;
	}
}
