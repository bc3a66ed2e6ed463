/*
 * Fills the scroll canvas with 20 guild symbol icons in a grid and reports the tapped icon's index
 * through OnTapIcon.
 */
using UnityEngine;
using System;

public class UISymbolListScroll : xUIScroll
{
    public Action<int> OnTapIcon;

    protected override void InsertCanvasData()
    {
        int maxMakeIcon = 20;
        int len = maxMakeIcon;

        GameObject raceicon = Resources.Load("prefabs/util/guild_symbol_base") as GameObject;

        float xpos = (float)(-225);
        float ypos = (float)(-50);
        for (int i = 0; i < len; i++)
        {
            GameObject iref = GameObject.Instantiate(raceicon) as GameObject;
            iref.transform.parent = canvas.transform; // キャンバスに並べる
            iref.transform.localPosition = new Vector3(xpos, ypos, xUIOrigin + -5);

            // Each icon gets its own copy of the material, so setting its texture does not change
            // the shared one.
            Material texmat = new Material(iref.GetComponent<Renderer>().sharedMaterial);
            // Textures are loaded from images/guild/guild_0 through guild_19.
            Texture tex_ = DownloadManager.LoadTexture("images/guild/guild_" + i,1,false);
            texmat.mainTexture = tex_;
            iref.GetComponent<Renderer>().material = texmat;

            // A per-iteration copy, so each tap handler reports its own index rather than the
            // final value of the loop.
            int selix = i;
            xUIButton tch = iref.GetComponent<xUIButton>();
            tch.doOnTap += delegate(int x)
            {
                if (OnTapIcon != null)
                {
                    OnTapIcon(selix);
                }
            };

            xpos += 112.5f;

            // x runs -225, -112.5, 0, 112.5, 225; the next value, 337.5, is past 240 and wraps, so
            // each row holds five icons and each new row is 112.5 lower.
            if (xpos > 240)
            {
                xpos = (float)(-225);
                ypos -= 112.5f;
            }
        }
    }

}
