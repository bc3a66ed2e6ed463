/*
 * Wraps one character in a replay. SpawnXtraChar creates its GameCharacter far above the stage,
 * and TweenToPos then moves it from recorded frames. The first TweenToPos call snaps the character
 * to the recorded position, and later calls ease toward it while setting facing and the recorded
 * animation.
 */
using UnityEngine;

public class ReplayChar
{
    public int idx;
    public Vector3 pos;
    public GameCharacter gchar;
    public bool posSet;

    public ReplayChar() {}

    /// <summary>
    /// pos and lookat are read as three-element x, y, z arrays.
    /// </summary>
    public void TweenToPos(float[] pos, float[] lookat, int anim) {

        if (gchar == null) {
            Debug.Log("gchar null");
            return;
        }

        if (!posSet) {
            posSet = true;
            gchar._transform.position = new Vector3(pos[0], pos[1], pos[2]);
        } else {
            // Each call covers 30% of the remaining gap. With x at 0 and a target of 10, x becomes
            // 3, then 5.1, then 6.57.
            gchar._transform.position = Vector3.Lerp(gchar._transform.position, new Vector3(pos[0], pos[1], pos[2]), 0.3f);
        }
        gchar.FacePostion(new Vector3(lookat[0], lookat[1], lookat[2]), true);
        gchar.PlayRecordedAnim(anim);
    }

    public GameCharacter SpawnXtraChar(int char_id, int level, CHAR_SIDE side) {
        int cindex = DataMaster.instance.charData.GetCharIndex(char_id);
        GameObject gprefab = CharManager.instance.PrepareChar(cindex, side);

        gchar = null;

        charCardDataObject cobj = DataMaster.instance.charData.GetCardDataByID(char_id);

        // Spawned at height 99999, out of view, until the first TweenToPos snaps it into place.
        gchar = CharManager.instance.SpawnAttacker(cobj, side, Vector3.up * 99999, ReplayMain.replay.stage_root.transform, CHAR_THINK.SPAWN, level + 1);

        gchar.isXtraSpawn = true;

        // Character id 20 is flagged noBones.
        if (char_id == 20) {
            gchar.noBones = true;
        }

        return gchar;
    }
}
