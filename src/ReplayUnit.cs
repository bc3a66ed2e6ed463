/*
 * Shows one replayed unit as a flag marker, with one GameCharacter per entry in chars. Init must
 * run first because it creates the flag that every other method uses. TweenToPos then eases the
 * flag's position each call and keeps its health display current. DoDestroy hides the flag, plays
 * a sound and spawns a death effect that carries the unit's picture.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReplayUnit
{
    public int char_id;
    public int level;
    public Vector3 pos;
    public CHAR_SIDE side;
    public UnitFlag flag;
    public int gridn;
    public int gridx;
    public int gridy;
    public float curdeg;

    public List<ReplayChar> chars = new List<ReplayChar>();

    /// <summary>
    /// The fraction of the remaining gap covered on each TweenToPos call.
    /// </summary>
    float tweenspd = 0.3f;

    private Texture cpicture;
    /// <summary>
    /// The health display is set up on the first call with positive hp. Until then, hp of 0 or less
    /// is ignored.
    /// </summary>
    private bool healthSet;

    public void DoDestroy() {
        flag.gameObject.SetActive(false);
        csound.SeReq(43);
        GameObject de = GameObject.Instantiate(side == CHAR_SIDE.ATTACKER ? GamePreloaded.instance.unitDieEffect : GamePreloaded.instance.enemyDieEffect) as GameObject;
        UnitDie d = de.GetComponent<UnitDie>();
        if (d != null) {
            d.Init(char_id, side, flag.transform.position, cpicture);
        }
    }

    public void UpdateScale(float camht) {
        flag.ScaleRing(camht, false);
    }

    public void TweenToPos(float[] pos, float deg, int hp) {
        //update pos, and facing deg value
        flag.transform.position = Vector3.Lerp(flag.transform.position, new Vector3(pos[0], pos[1], pos[2]), tweenspd);
        // curdeg is eased, but the ring is given the raw target angle.
        curdeg = TweenFunc.linear(curdeg, deg, tweenspd);
        flag.SetRingDirection(side, deg);

        if (!healthSet) {
            if (hp > 0) {
                healthSet = true;
                flag.InitHealth(hp);
            }
        } else {
            flag.healthUpdate(hp);
        }
    }

    /// <summary>
    /// side picks which flag prefab is loaded, and the flag is turned 180° about y.
    /// </summary>
    public void Init(Vector3 p, float deg, int hp) {
        GameObject o = null;
        if (side == CHAR_SIDE.ATTACKER) {
            o = GameObject.Instantiate(Resources.Load("prefabs/util/unitflag")) as GameObject;
        } else {
            o = GameObject.Instantiate(Resources.Load("prefabs/util/unitflag2")) as GameObject;
        }

        pos = p;

        o.transform.position = pos;
        o.transform.localEulerAngles = new Vector3(0, 180, 0);
        flag = o.GetComponent<UnitFlag>();
        flag.side = side;
        curdeg = deg;
        flag.SetRingDirection(side, deg);

        // Copying sharedMaterial into a new Material keeps the texture change on this flag only.
        Material m = new Material(flag.icon.GetComponent<Renderer>().sharedMaterial);
        // "D7" pads char_id to seven digits, so 42 becomes "0000042".
        Texture te = DownloadManager.LoadTexture("images/monster/icon/ico_" + char_id.ToString("D7"), 1);
        m.mainTexture = te;
        flag.icon.GetComponent<Renderer>().material = m;
        
        Material mm = new Material(flag.offscreen.GetComponent<Renderer>().sharedMaterial);
        mm.mainTexture = te;
        flag.offscreen.GetComponent<Renderer>().material = mm;

        flag.ScaleRing(RTSCam3.instance.cam_height);

        int cindex = DataMaster.instance.charData.GetCharIndex(char_id);
        GameObject gprefab = CharManager.instance.PrepareChar(cindex, side);

        GameCharacter gchar = null;

        charCardDataObject cobj = DataMaster.instance.charData.GetCardDataByID(char_id);

        // Spawns one GameCharacter per existing chars entry, so chars must be filled before Init
        // is called.
        for (int i = 0; i < chars.Count; i++) {
            gchar = CharManager.instance.SpawnAttacker(cobj, side, Vector3.up * 99999, ReplayMain.replay.stage_root.transform, CHAR_THINK.SPAWN, level + 1);
            chars[i].gchar = gchar;
        }

        // Kept for DoDestroy to pass to the death effect.
        cpicture = DownloadManager.LoadTexture(
                        "images/monster/detail/pic_" + char_id.ToString("D7"),
                        1);
	}
}
