/*
 * Shows a received present: the icon gets the given texture on its own copy of the material, and
 * the count reads "+num" only when num is above one, otherwise it is hidden.
 */
using UnityEngine;

public class DLGGetPresent : CommonPopup
{
	public exSprite icon;
	public shadowText getnum;

	public void SetPresent(Texture tex, int num)
	{
        Material m = new Material(icon.GetComponent<Renderer>().sharedMaterial);
        m.mainTexture = tex;
        icon.GetComponent<Renderer>().material = m;
		
		if(num > 1) 
        {
			getnum.SetText("+"+num.ToString());
		}
		else 
		{
			getnum.gameObject.SetActive(false);
		}
	}
}
