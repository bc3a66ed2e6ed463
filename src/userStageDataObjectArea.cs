/*
 * Plain container for one area: its flags as ints, its stages in order, and event strings that
 * start empty so readers need no null check.
 */
using UnityEngine;
using System.Collections.Generic;

public class userStageDataObjectArea {
	public int id;
	public string name;
	public string label;
	public int isNew;
	public int isClear;
	public int isLocked;
	public int isVisible;
	public int startstamp;
	public int endstamp;
	public int dayofweek;
	public List<userStageDataObjectStage> stages = new List<userStageDataObjectStage>();

	public string event_text = string.Empty;
	public string event_result = string.Empty;
	
}
