/*
 * Holds one enemy placement, filled either from stage JSON or by SetMP from a house-defense
 * character.
 */
using UnityEngine;
using System.Collections.Generic;

public class userStageDataObjectEnemy {
	public int id;
	public int level;
	public int start_x;
	public int start_y;
	public int grid_x;
	public int grid_y;
	public int aiStrategy;
	public float aiDelay;
	public int appear_time;
	public int rotation;
	public string pathstr;
	public List<Vector3> path;
	public int pathDelay;
	public int pathSpeed;
	public int wave;

	/// <summary>
	/// ハウス防衛から取得したキャラクターデータを解析して自身に格納する
	/// </summary>
	public void SetMP(defenseCharDataObject dc){
		charCardDataObject c = DataMaster.instance.charData.GetCardDataByID (dc.char_id);
		id = dc.char_id;
		level = dc.level;
		// Grid size comes from the card's per-level arrays at index level - 1, so level must be at
		// least 1; level 3 reads gridx[2] and gridy[2].
		grid_x = c.gridx [level - 1];
		grid_y = c.gridy [level - 1];
		start_x = dc.start_x;
		start_y = dc.start_y;
		// The path must be parsed on the defense character before it is copied; the list itself is
		// shared with dc, not copied.
		dc.ParsePathData ();
		this.path = dc.path;
		aiDelay = 0.0f;
		// aiStrategy is 1 when the parsed path has at least one point and 0 otherwise.
		aiStrategy = (this.path != null && this.path.Count > 0) ? 1 : 0;
		pathDelay = dc.delay;
		pathSpeed = dc.speed;
		appear_time = 0;
		rotation = dc.rotation;
	}
}
