/*
 * Holds the state of a war between two guilds: both guilds, the time left and each side's war
 * stages. ProcessObject reads guild_a and guild_b through guildDataObject, clamps timeremain at
 * zero, and for warstages_a and warstages_b builds a synthetic area whose stages ImportStageData
 * fills from the stage list. GetStageByID then looks a stage up by warstage id, checking side b
 * before side a. The star and attack counts are not set by this parse, and warResults is only
 * cleared.
 */
using UnityEngine;
using System.Collections.Generic;

public class warDetailDataObject : DataObject {

	public guildDataObject guild_a;
	public guildDataObject guild_b;

	public float timeremain;	// 0以下 なら戦争終了

	public int guild_a_stars;
	public int guild_b_stars;
	
	public int guild_a_attacks;
	public int guild_b_attacks;

	public userStageDataObjectArea guild_stages_a;
	public userStageDataObjectArea guild_stages_b;

	public List<warResultData> warResults = new List<warResultData>();

	public override void Init(){
	}

	/// <summary>
	/// Process webrequest response
	/// </summary>
	public override void Process (DataResponse response)
	{
		this.ProcessObject (response.data);
	}

	/// <summary>
	/// Process DataObject instance
	/// </summary>
	public override void ProcessObject (object obj)
	{
		// A non-dictionary input makes this cast throw, so the null check below only catches a
		// null input.
		Dictionary<string,object> dict = (Dictionary<string,object>) obj;
		if (dict == null) {
			Debug.Log ("no data");
			return;
		}

		// warResults is emptied on every parse.
		this.warResults.Clear ();

		// An absent guild key leaves the previously held guild object in place.
		if (dict.ContainsKey ("guild_a")) {
			guild_a = new guildDataObject ();
			guild_a.ProcessObject (dict ["guild_a"]);
		}

		if (dict.ContainsKey ("guild_b")) {
			guild_b = new guildDataObject ();
			guild_b.ProcessObject (dict ["guild_b"]);
		}

		if( dict.ContainsKey ("timeremain")){
			this.timeremain = DataObject.ToFloat(dict["timeremain"]);
			// Negative time is clamped, e.g. -12.5 is stored as 0.
			if( this.timeremain < 0.0f ) this.timeremain = 0.0f;
		}

		if (dict.ContainsKey ("warstages_a")) {
			// The area is synthetic, with a fixed id of 1, a fixed name, and unlocked and visible
			// flags; only its stages come from the response. A new area per parse keeps stages
			// from piling up across parses.
			this.guild_stages_a = new userStageDataObjectArea();
			this.guild_stages_a.id = 1;
			this.guild_stages_a.name = "war stages a";
			this.guild_stages_a.label = string.Empty;
			this.guild_stages_a.isNew = 0;
			this.guild_stages_a.isClear = 0;
			this.guild_stages_a.isLocked = 0;
			this.guild_stages_a.isVisible = 1;

			// ImportStageData only adds to the area's stages list and never reassigns the area
			// passed by ref.
			this.ImportStageData( ref this.guild_stages_a, dict["warstages_a"] ); 
		}
		
		if (dict.ContainsKey ("warstages_b")) {
			
			this.guild_stages_b = new userStageDataObjectArea();
			this.guild_stages_b.id = 1;
			this.guild_stages_b.name = "war stages b";
			this.guild_stages_b.label = string.Empty;
			this.guild_stages_b.isNew = 0;
			this.guild_stages_b.isClear = 0;
			this.guild_stages_b.isLocked = 0;
			this.guild_stages_b.isVisible = 1;
			
			this.ImportStageData( ref this.guild_stages_b, dict["warstages_b"] );
		}
	}

	/// <summary>
	/// 対戦ステージデータを返す
	/// </summary>
	/// <returns>The stage by id.</returns>
	/// <param name="warstageid">Warstageid.</param>
	public userStageDataObjectStage GetStageByID( int warstageid  ){

		// Side b is searched first, so an id present on both sides returns b's stage. Both
		// guild_stages_a and guild_stages_b must have been set by a parse before this is called.
		for (int i = 0; i < this.guild_stages_b.stages.Count; ++i) {

			if( warstageid == this.guild_stages_b.stages[i].id ){
				return this.guild_stages_b.stages[i];
			}
		}

		for (int i = 0; i < this.guild_stages_a.stages.Count; ++i) {
			
			if( warstageid == this.guild_stages_a.stages[i].id ){
				return this.guild_stages_a.stages[i];
			}
		}

		// null means no stage on either side has that id.
		return null;
	}

	/// <summary>
	/// 戦争バトルステージをインポートする
	/// dat は stageリストのオブジェクト
	/// </summary>
	private void ImportStageData( ref userStageDataObjectArea guild_stages , object dat  ){
		
		// dat must be a list of stage dictionaries; the keys read unconditionally below are
		// required and a missing one throws KeyNotFoundException.
		List<object> stagearr = dat as List<object>;
		for(int i=0;i<stagearr.Count;++i){
			
			Dictionary<string, object> stage = stagearr[i] as Dictionary<string, object>;
			
			userStageDataObjectStage sobj = new userStageDataObjectStage();
			
			// id is taken from warstage_id, the value GetStageByID matches on.
			sobj.id = DataObject.ToInt(stage["warstage_id"]);
			sobj.name = DataObject.ToString(stage["name"]);
			sobj.member_id = DataObject.ToInt(stage["member_id"]);
			sobj.label = DataObject.ToString(stage["label"]);
			sobj.timelimit = DataObject.ToInt(stage["timelimit"]);
			sobj.prefabid = DataObject.ToInt(stage["prefabid"]);
			sobj.gamemode = DataObject.ToInt(stage["gamemode"]);
			sobj.usestamina = DataObject.ToInt (stage["usestamina"]);
			sobj.getexp = DataObject.ToInt(stage["getexp"]);
			sobj.getcoin = DataObject.ToInt(stage["getcoin"]);
			sobj.getlumber = DataObject.ToInt(stage["getlumber"]);
			sobj.getcrystal = DataObject.ToInt(stage["getcrystal"]);
			sobj.prating = DataObject.ToFloat(stage["prating"]);
			
			// War stages carry no character or material rewards and always use the battle bgm, so
			// these are set to fixed values rather than read.
			sobj.getchar1 = 0;sobj.getchar2 = 0;sobj.getchar3 = 0;sobj.getchar4 = 0;sobj.getchar5 = 0;
			sobj.getsozai1 = 0;sobj.getsozai2 = 0;sobj.getsozai3 = 0;sobj.getsozai4 = 0;sobj.getsozai5 = 0;
			sobj.bgm = "battle";
			
			sobj.stars = DataObject.ToInt(stage["stars"]);
			sobj.warstatus = DataObject.ToInt(stage["warstatus"]);
			
			
			// Unlike userStageDataObject, enemy, tower and history are optional here; an absent
			// key leaves the list empty.
			if( stage.ContainsKey("enemy") ){
				List<object> enemy = stage["enemy"] as List<object>;
				for(int n=0;n<enemy.Count;++n){
					Dictionary<string, object> monst = enemy[n] as Dictionary<string, object>;
					
					userStageDataObjectEnemy ment = new userStageDataObjectEnemy();
					
					ment.id = DataObject.ToInt(monst["id"]);
					ment.level = DataObject.ToInt(monst["level"]);
					ment.start_x = DataObject.ToInt(monst["start_x"]);
					ment.start_y = DataObject.ToInt(monst["start_y"]);
					ment.grid_x = DataObject.ToInt(monst["grid_x"]);
					ment.grid_y = DataObject.ToInt(monst["grid_y"]);
					ment.aiStrategy = DataObject.ToInt(monst["aiStrategy"]);
					ment.aiDelay = DataObject.ToFloat(monst["aiDelay"]);
					ment.appear_time = DataObject.ToInt(monst["appear_time"]);
					ment.rotation = DataObject.ToInt(monst["rotation"]);
					ment.pathstr = DataObject.ToString (monst["mpath"]);
					ment.wave = 1;
					if( monst.ContainsKey("wave") ){
						ment.wave = DataObject.ToInt (monst["wave"]);
					}
					sobj.enemy.Add(ment);
				}
			}
			
			if( stage.ContainsKey("tower") ){
				List<object> tower = stage["tower"] as List<object>;
				for(int n=0;n<tower.Count;++n){
					Dictionary<string, object> tows = tower[n] as Dictionary<string, object>;
					userStageDataObjectTower town = new userStageDataObjectTower();
					
					// Tower ids come from warstage_tower_id rather than stage_tower_id.
					town.stage_tower_id = DataObject.ToInt(tows["warstage_tower_id"]);
					town.tower_id = DataObject.ToInt(tows["tower_id"]);
					town.build_id = DataObject.ToInt(tows["build_id"]);
					town.level = DataObject.ToInt(tows["level"]);
					town.start_x = DataObject.ToInt(tows["start_x"]);
					town.start_y = DataObject.ToInt(tows["start_y"]);
					
					sobj.tower.Add(town);
				}
			}

			// history is always a list, empty when the key is absent, so readers need no null
			// check.
			sobj.history = new List<WarHistoryDataObject>();
			if( stage.ContainsKey("history") ){
				List<object> history = stage["history"] as List<object>;
				for(int n=0;n<history.Count;++n){
					Dictionary<string, object> historyDt = history[n] as Dictionary<string, object>;
					// Each entry goes through WarHistoryDataObject.ProcessObject, which skips
					// missing keys.
					WarHistoryDataObject town = new WarHistoryDataObject();
					town.ProcessObject( historyDt );
					sobj.history.Add(town);
				}
			}
			
			guild_stages.stages.Add(sobj);
		}

	}
}
