/*
 * Builds a defense edit request: after the member fields, it sends the unit and tower counts and
 * then one set of indexed keys for each unit and each tower. Only the x and z of each Vector3 are
 * sent, and y is dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class defenseEditRequestParam : memberRequestParam {

	//defense edit
	public int nUnits = 0;
	public int nTowers = 0;
	public List<Vector3> pos = new List<Vector3>();
	public List<int> rot = new List<int>();
	public List<int> member_char_id = new List<int>();
	public List<string> path = new List<string>();
	public List<int> delay = new List<int>(); //0.1秒単位
	public List<int> speed = new List<int>(); // 10%単位
	public List<Vector3> twr_pos = new List<Vector3>();
	public List<int> twr_id = new List<int>();

	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("nUnits", nUnits);
		// Keys get the loop index as a suffix, so nUnits = 2 gives pos_x_0 and pos_x_1. Each unit
		// list must hold at least nUnits entries, or the List indexer throws.
		for(int i=0; i<nUnits; ++i)
		{
			this.param.Add("pos_x_" + i, pos[i].x);
			this.param.Add("pos_z_" + i, pos[i].z);
			this.param.Add("rot_" + i, rot[i]);
			this.param.Add("delay_" + i, delay[i]);
			this.param.Add("speed_" + i, speed[i]);
			this.param.Add("member_char_id_" + i, member_char_id[i]);
			this.param.Add("path_" + i, path[i]);
		}

		param.Add("nTowers", nTowers);
		// Towers use the same indexed scheme, so twr_pos and twr_id must each hold at least
		// nTowers entries.
		for(int i=0; i<nTowers; ++i)
		{
			this.param.Add("twr_x_" + i, twr_pos[i].x);
			this.param.Add("twr_z_" + i, twr_pos[i].z);
			this.param.Add("twr_id_" + i, twr_id[i]);
		}
	}
}
