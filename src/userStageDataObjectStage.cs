/*
 * Holds one stage: its settings, rewards, enemy and tower lists, plus war fields such as history,
 * warstatus and prating that warDetailDataObject fills. ParsePathData converts each enemy's
 * pathstr text into its path list of Vector3 points, and it must run before path is read.
 */
using UnityEngine;
using System.Collections.Generic;

public class userStageDataObjectStage {
	public int id;
	public string name;
	public string label;
	public string bgm;
	public int timelimit;
	public int isNew;
	public int isClear;
	public int isLocked;
	public int isVisible;
	public int general;
	public int prefabid = 1;
	public int gamemode;
	public int getexp;
	public int getcoin;
	public int getlumber;
	public int getcrystal;
	public int getchar1;
	public int getchar2;
	public int getchar3;
	public int getchar4;
	public int getchar5;
	public int getrings;
	public int loserings;
	public int getsozai1;
	public int getsozai2;
	public int getsozai3;
	public int getsozai4;
	public int getsozai5;
	public int usestamina;
	public int engunCharId;
	public int engunLevel;
	public int eventtype;
	public int stars;
	public int enemycplvl;
	public int enemyslinglvl;
	public List<WarHistoryDataObject> history;
	public int warstatus;
	public float prating;

	public List<userStageDataObjectEnemy> enemy = new List<userStageDataObjectEnemy>();
	public List<userStageDataObjectTower> tower = new List<userStageDataObjectTower>();
	public int member_id;

	/// <summary>
	/// userStageDataObjectEnemy クラスの path(List<Vector3>) に値を代入する
	/// </summary>
	public void ParsePathData(){

		if (enemy == null) {
			return;
		}

		for (int i = 0; i < enemy.Count; ++i) {
			// Each call replaces path with a new list, so repeated calls do not duplicate points;
			// an enemy with no usable text ends with an empty list, not null.
			enemy[i].path = new List<Vector3>();
			string str = enemy[i].pathstr;

			// Strings of three characters or fewer are skipped; the shortest valid point, e.g.
			// "1:2:3", has five.
			if(str != null && str.Length > 3)
			{
				// Points are separated by commas and coordinates by colons, e.g. "1:2:3,4.5:0:6"
				// gives (1,2,3) and (4.5,0,6).
				string[] pointSet = str.Split(",".ToCharArray (), System.StringSplitOptions.RemoveEmptyEntries);
				
				for( int j = 0 ; j < pointSet.Length ; ++j ){
					
					string[] points = pointSet[j].Split(":".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
					
					// A point without exactly three parts, or with any part that fails
					// float.TryParse, is dropped and parsing goes on with the next point.
					if( points.Length == 3 ){
						
						float x = 0.0f;
						float y = 0.0f;
						float z = 0.0f;
						
						if( float.TryParse(points[0],out x) && float.TryParse(points[1],out y) && float.TryParse(points[2],out z) ){
							
							Vector3 p = new Vector3(x,y,z);
							
							enemy[i].path.Add(p);
						}
					}
				}
			}
		}
	}
}
