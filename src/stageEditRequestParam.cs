/*
 * Builds a stage edit request: it sends the event and stage ids and the unit and tower counts
 * first, then one indexed key set for each unit and each tower.
 */
using UnityEngine;
using System.Collections.Generic;

public class stageEditRequestParam : memberRequestParam {
	
	//stage edit
	public int nUnits = 0;
	public int	nTowers = 0; 
	public int	stageID;
	public int	eventID;
	public List<Vector3> pos = new List<Vector3>();
	public List<int> rot = new List<int>();
	public List<string> path = new List<string>();
	public List<int> twr_uid = new List<int>();
	public List<Vector3> twr_start = new List<Vector3>();
	
	public override void SetParams()
	{
		base.SetParams();
		
		this.param.Add("eventID", eventID);
		this.param.Add("stageID", stageID);
		this.param.Add("nUnits", nUnits);
		this.param.Add("nTowers", nTowers);
		
		// pos, rot and path must each hold at least nUnits entries, or the List indexer throws.
		// Only x and z of each position are sent.
		for(int i=0; i<nUnits; ++i)
		{
			this.param.Add("pos_x_" + i, pos[i].x);
			this.param.Add("pos_z_" + i, pos[i].z);
			this.param.Add("rot_" + i, rot[i]);
			this.param.Add("path_" + i, path[i]);
		}
		for(int j=0; j<nTowers; ++j)
		{
			// twr_sy_ carries the z component of twr_start, and y is not sent. twr_uid and
			// twr_start need at least nTowers entries.
			this.param.Add("twr_uid_" + j, twr_uid[j]);
			this.param.Add("twr_sx_" + j, twr_start[j].x);
			this.param.Add("twr_sy_" + j, twr_start[j].z);
		}
	}
}
