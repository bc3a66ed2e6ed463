/*
 * Parses the result of a game or stage request. Progress values such as the next area, stage,
 * event, arena, rank-up and league changes go into static GameCurrentData fields. Crystal rewards
 * and the cleared area stay on this object, and a nested user record is forwarded to the shared
 * user data. Fields whose keys are missing keep their previous values.
 */
using System.Collections.Generic;

public class gameDataObject : DataObject
{
	/// <summary>
	/// Stays -1 until a response carries AreaCleared.
	/// </summary>
	public int AreaCleared = -1;
	public int BonusCrystal;
	public int StageGetCrystal;
	public int StageNextCrystal;

	public gameDataObject()
	{
	}

	public override void Process(DataResponse response){

		ProcessObject(response.data);
	}
	
	override public void ProcessObject(object obj){

		Dictionary< string, object > d = (Dictionary< string, object>)obj;
		
		// A null input returns before error is reset, so all state stays as it was; a
		// non-dictionary input already fails the cast above.
		if(d == null)
			return;
		
		// Reset on each parsed response so an earlier error is not reported again.
		error = string.Empty;
		
		if(d.ContainsKey("error")){
			error = ToString(d["error"]);
		}

		if(d.ContainsKey("NextArea")){
			GameCurrentData.NextArea = ToInt (d["NextArea"]);
		}

		if(d.ContainsKey("NextStage")){
			GameCurrentData.NextStage = ToInt (d["NextStage"]);
		}

		if(d.ContainsKey("NextEvent")){
			GameCurrentData.NextEvent = ToInt (d["NextEvent"]);
		}

		if(d.ContainsKey("NextEventAr")){
			GameCurrentData.NextEventAr = ToInt (d["NextEventAr"]);
		}

		if(d.ContainsKey("NextArena")){
			GameCurrentData.NextArena = ToInt (d["NextArena"]);
		}

		if(d.ContainsKey("RankUp")){
			GameCurrentData.RankUp = ToInt (d["RankUp"]);
		}

		if(d.ContainsKey("LeagueUp")){
			GameCurrentData.LeagueUp = ToInt (d["LeagueUp"]);
		}

		if(d.ContainsKey("LeagueBefore")){
			GameCurrentData.LeagueBefore = ToInt (d["LeagueBefore"]);
		}

		if(d.ContainsKey("BonusCrystal")){
			BonusCrystal = ToInt (d["BonusCrystal"]);
		}
		if(d.ContainsKey("AreaCleared")){
			AreaCleared = ToInt (d["AreaCleared"]);
			// The key's presence alone sets the flag; nothing in this method sets it back to
			// false.
			GameCurrentData.AreaCleared = true;
		}
		
		if(d.ContainsKey("user")){			
			DataMaster.instance.userData.ProcessObject(d["user"]);
		}

		if(d.ContainsKey("nextstagereward")){
			StageNextCrystal = ToInt (d["nextstagereward"]);
		}
		
		if(d.ContainsKey("getstagereward")){			
			StageGetCrystal = ToInt (d["getstagereward"]);
		}
	}
}
