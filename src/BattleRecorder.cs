/*
 * Records a battle as fixed-interval snapshots, packs the snapshots into a compressed binary
 * stream, and reads such a stream back for playback. Init takes the unit, character and building
 * lists from the managers and sizes one array slot per slice for each object. Record is then
 * called with the elapsed time and fills one slice each time a new interval starts. The Set and
 * Add methods stamp deaths and events with the time of the latest Record call. Send writes
 * everything in a fixed order and compresses it into dat. Open downloads, decompresses and reads
 * the same layout in the same order into the same arrays, so the write order in Send and the read
 * order in Open must change together.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Pathfinding.JsonFx.Json;

/// <summary>
/// Recording and playback share the A*, E* and MapObj* arrays. Init or Open replaces them
/// wholesale, so a single instance holds either a live recording or a loaded replay at any one
/// time.
/// </summary>
public class BattleRecorder : MonoBehaviour {

	public float ctime;
	public float TotalTime = 120f;
	public float interval = 0.5f;
	/// <summary>
	/// Capacity of every per-object slice array during recording, set by Init. Open sizes its
	/// arrays from nSlices instead and leaves this value alone.
	/// </summary>
	public int slices = 1;
	
	
	/// <summary>
	/// Live list reference taken from UnitManager. Index i here lines up with index i in every
	/// Aunit* array, and Send writes units in this same order.
	/// </summary>
	List<UnitObject> Aunits;
	public int AunitCount;
	/// <summary>
	/// Indexed as [unit][slice][x,y,z], holding the unit's center object position at each slice.
	/// </summary>
	public float[][][] AunitP;
	public int[][] AunitHP;
	/// <summary>
	/// Holds the curRecTime at which SetUnitDie matched the unit. It stays 0 for units that were
	/// never reported.
	/// </summary>
	public float[] AunitDie;
	public int[][] AunitState;
	public float[][] AunitRot;
	
	/// <summary>
	/// Live list reference from CharManager. Its indexes line up with the Achar* arrays, which were
	/// sized from its count at Init.
	/// </summary>
	List<GameCharacter> attackers;
	public int AcharCount;
	public float[][][] AcharP;
	public float[][][] AcharLook;
	public int[][] AcharAnim;
	public float[] AcharDie;
	
	/// <summary>
	/// Event lists filled by the Add/Set methods while recording and rebuilt by Open. Each entry
	/// carries its own startTime instead of a slice index.
	/// </summary>
	public List<RecoderEventSkill> AskillEvents;
	public List<RecoderEventTech> AtechEvents;
	public List<RecoderEventCatapult> AcatapultEvents;
	public List<RecoderEventCatapult> AslingerEvents;
	
	/// <summary>
	/// Characters added after Init. Each one keeps its own arrays, whose index 0 stands for its
	/// start_slice.
	/// </summary>
	public List<RecoderXtraChar> XtraCharacters;
	
	/// <summary>
	/// Enemy-side units, mirroring the attacker-side Aunit* fields index for index.
	/// </summary>
	List<UnitObject> Eunits;
	int EunitCount;
	public float[][][] EunitP;
	public int[][] EunitHP;
	public float[] EunitDie;
	public int[][] EunitState;
	public float[][] EunitRot;
	
	List<GameCharacter> enemies;
	public int EcharCount;
	public float[][][] EcharP;
	public float[][][] EcharLook;
	public int[][] EcharAnim;
	public float[] EcharDie;
	
	public int MapObjCount;
	/// <summary>
	/// Attacker-side targets followed by enemy-side targets, with nulls dropped. The position of a
	/// building in this list is its index in MapObjHP, MapObjDestroyed and the tower block of the
	/// file.
	/// </summary>
	public List<MapBuilding> combined;
	/// <summary>
	/// Indexed as [object][slice]. During recording only slice 0 and the slices that Record reaches
	/// are written.
	/// </summary>
	public float[][] MapObjHP;
	public float[] MapObjDestroyed;
	
	/// <summary>
	/// Holds the compressed output of Send. Open overwrites it with the decompressed bytes of the
	/// downloaded replay.
	/// </summary>
	public byte[] dat;
	
	/// <summary>
	/// Last slice that was filled. It starts at 0 because Init writes slice 0 directly, so Record
	/// begins its work at slice 1.
	/// </summary>
	int curSlice = 0;
	/// <summary>
	/// Elapsed time passed to the latest Record call, and the timestamp for every death and event.
	/// Open restores it from the file.
	/// </summary>
	float curRecTime = 0f;
	
	//playback data
	public int Pattacker_member_id;
	public int Pattacker_guild_id;
	public int Penemy_member_id;
	public int Penemy_guild_id;
	/// <summary>
	/// Number of slices read by Open; this is the second dimension of every playback array.
	/// </summary>
	public int nSlices;
	public BATTLE_TYPE Pbattle_type;
	public GAME_MODE Pgmode;
	public int Pbgprefab;
	/// <summary>
	/// Unit descriptors read by Open. Their chars lists collect the ReplayChar entries whose unit
	/// index points at them.
	/// </summary>
	public ReplayUnit[] PAunits;
	public ReplayUnit[] PEunits;
	public int PAnunits;
	public int PEnunits;
	public ReplayTower[] Ptowers;
	
	/// <summary>
	/// Entries are null where the stored unit index fell outside PAunits or PEunits.
	/// </summary>
	public ReplayChar[] Pattackers;
	public ReplayChar[] Penemies;
	public int Pntower;
	
	/// <summary>
	/// Must be called before Record, Send or any Set/Add method, since all of them index into the
	/// arrays and lists created here. The unit, character and building counts are fixed at this
	/// moment.
	/// </summary>
	public void Init(float total_time, float intv){
		ctime = 0f;
		TotalTime = total_time;
		interval = intv;
		// Adds ten spare slices past the nominal length. For example, a TotalTime of 120 and an
		// interval of 0.5 give 240 + 10 = 250 slices, so Record can keep writing for a little
		// while after TotalTime.
		slices = (int) (TotalTime / interval) + 10;
		
		Aunits = UnitManager.instance.playerUnits;
		AunitCount = Aunits.Count;
		
		AunitP = new float[AunitCount][][];
		AunitHP = new int[AunitCount][];
		AunitDie = new float[AunitCount];
		AunitState = new int[AunitCount][];
		AunitRot = new float[AunitCount][];
		
		for (int i = 0; i < AunitCount; i++){
			AunitP[i] = new float[slices][];
			// HP is prefilled with the unit's starting hp for every slice. Any slice that Record
			// does not reach therefore reads as starting HP rather than 0.
			AunitHP[i] = new int[slices];
			AunitState[i] = new int[slices];
			AunitRot[i] = new float[slices];
			for (int j = 0; j < slices; j++){
				AunitP[i][j] = new float[3];
				AunitState[i][j] = 0;
				AunitRot[i][j] = 0f;
				AunitHP[i][j] = (int) Aunits[i].hp;
			}
			// Only slice 0 gets a real position here. Later slices stay at the origin until Record
			// writes them.
			AunitP[i][0][0] = Aunits[i].centerObj.transform.position.x;
			AunitP[i][0][1] = Aunits[i].centerObj.transform.position.y;
			AunitP[i][0][2] = Aunits[i].centerObj.transform.position.z;
			AunitDie[i] = 0;
		}
		
		AskillEvents = new List<RecoderEventSkill>();
		AtechEvents = new List<RecoderEventTech>();
		AcatapultEvents = new List<RecoderEventCatapult>();
		AslingerEvents = new List<RecoderEventCatapult>();
		
		XtraCharacters = new List<RecoderXtraChar>();
		
		attackers = CharManager.instance.Attackers;
		AcharCount = attackers.Count;
		AcharP = new float[AcharCount][][];
		AcharLook = new float[AcharCount][][];
		AcharAnim = new int[AcharCount][];
		AcharDie = new float[AcharCount];
		
		for (int i = 0; i < AcharCount; i++){
			AcharP[i] = new float[slices][];
			AcharLook[i] = new float[slices][];
			for (int j = 0; j < slices; j++){
				AcharP[i][j] = new float[3];
				AcharLook[i][j] = new float[3];
			}
			// As with units, slice 0 is taken now; animation ids for every slice start at 0.
			AcharP[i][0][0] = attackers[i]._transform.position.x;
			AcharP[i][0][1] = attackers[i]._transform.position.y;
			AcharP[i][0][2] = attackers[i]._transform.position.z;

			AcharLook[i][0][0] = attackers[i].faceToVec.x;
			AcharLook[i][0][1] = attackers[i].faceToVec.y;
			AcharLook[i][0][2] = attackers[i].faceToVec.z;
			
			AcharAnim[i] = new int[slices];
			AcharDie[i] = 0f;
		}
		
		Eunits = UnitManager.instance.enemyUnits;
		EunitCount = Eunits.Count;
		
		EunitP = new float[EunitCount][][];
		EunitHP = new int[EunitCount][];
		EunitDie = new float[EunitCount];
		EunitState = new int[EunitCount][];
		EunitRot = new float[EunitCount][];
		for (int i = 0; i < EunitCount; i++){
			EunitP[i] = new float[slices][];
			EunitHP[i] = new int[slices];
			EunitState[i] = new int[slices];
			EunitRot[i] = new float[slices];
			for (int j = 0; j < slices; j++){
				EunitP[i][j] = new float[3];
				EunitState[i][j] = 0;
				EunitRot[i][j] = 0f;
				EunitHP[i][j] = (int) Eunits[i].hp;
			}
			EunitP[i][0][0] = Eunits[i].centerObj.transform.position.x;
			EunitP[i][0][1] = Eunits[i].centerObj.transform.position.y;
			EunitP[i][0][2] = Eunits[i].centerObj.transform.position.z;
			EunitDie[i] = 0;
		}
		
		enemies = CharManager.instance.Enemies;
		EcharCount = enemies.Count;
		EcharP = new float[EcharCount][][];
		EcharLook = new float[EcharCount][][];
		EcharAnim = new int[EcharCount][];
		EcharDie = new float[EcharCount];
		for (int i = 0; i < EcharCount; i++){
			EcharP[i] = new float[slices][];
			EcharLook[i] = new float[slices][];
			for (int j = 0; j < slices; j++){
				EcharP[i][j] = new float[3];
				EcharLook[i][j] = new float[3];
			}
			EcharP[i][0][0] = enemies[i]._transform.position.x;
			EcharP[i][0][1] = enemies[i]._transform.position.y;
			EcharP[i][0][2] = enemies[i]._transform.position.z;
			
			EcharLook[i][0][0] = enemies[i].faceToVec.x;
			EcharLook[i][0][1] = enemies[i].faceToVec.y;
			EcharLook[i][0][2] = enemies[i].faceToVec.z;
			
			EcharAnim[i] = new int[slices];
			EcharDie[i] = 0f;
		}
		
		// Attacker-side targets are added before enemy-side ones, and this order defines the tower
		// index used everywhere else.
		List<MapBuilding> arr = BuildingManager.instance.GetAllTargets(CHAR_SIDE.ATTACKER);
		List<MapBuilding> arr2 = BuildingManager.instance.GetAllTargets(CHAR_SIDE.ENEMY);
		combined = new List<MapBuilding>();
		for (int i = 0; i < arr.Count; i++){
			if (arr[i] != null){
				combined.Add(arr[i]);
			}
		}
		for (int i = 0; i < arr2.Count; i++){
			if (arr2[i] != null){
				combined.Add(arr2[i]);
			}
			
		}
		MapObjCount = combined.Count;		
		MapObjHP = new float[MapObjCount][];
		MapObjDestroyed = new float[MapObjCount];
		
		for (int i = 0; i < MapObjCount; i++){
			MapObjHP[i] = new float[slices];
			// Slice 0 HP comes from the building's current hp. Other slices stay 0 until recorded.
			MapObjHP[i][0] = combined[i].hp;
			MapObjDestroyed[i]= 0;
		}
	}
	
	/// <summary>
	/// Maps elapsed time to a slice index by truncation, the same way Record does. For example, 1.2
	/// seconds at a 0.5 interval gives slice 2.
	/// </summary>
	public int getSlice(float elapsed){
		return (int)((float)elapsed / interval);
	}

	/// <summary>
	/// Meant to be called repeatedly with increasing elapsed time. It writes at most one slice per
	/// call, namely the slice that the elapsed time falls in.
	/// </summary>
	public void Record(float elapsed){
		
		curRecTime = elapsed;
		// For example, with elapsed 1.7 and interval 0.5, newSlice is 3. If curSlice was 1, slice
		// 3 is written and slice 2 keeps the values Init gave it.
		int newSlice = (int) (elapsed / interval);
		// Calls within the same interval, or with an earlier time, only update curRecTime and
		// write no snapshot.
		if (newSlice > curSlice){
			//record
			curSlice = newSlice;
			// curSlice still advances past the end, but nothing is written once it reaches slices,
			// so the arrays are never indexed out of range.
			if (curSlice < slices){
				for (int i = 0; i < AunitCount; i++){
					AunitState[i][curSlice] = (int)Aunits[i].status;
					AunitHP[i][curSlice] = (int)Aunits[i].remaining_HP;		
					AunitRot[i][curSlice] = Aunits[i].flag.ringRot;
					AunitP[i][curSlice][0] = Aunits[i].centerObj.transform.position.x;
					AunitP[i][curSlice][1] = Aunits[i].centerObj.transform.position.y;
					AunitP[i][curSlice][2] = Aunits[i].centerObj.transform.position.z;
				}
				
				for (int i = 0; i < AcharCount; i++){
					AcharP[i][curSlice][0] = attackers[i]._transform.position.x;
					AcharP[i][curSlice][1] = attackers[i]._transform.position.y;
					AcharP[i][curSlice][2] = attackers[i]._transform.position.z;
					
					AcharLook[i][curSlice][0] = attackers[i].faceToVec.x;
					AcharLook[i][curSlice][1] = attackers[i].faceToVec.y;
					AcharLook[i][curSlice][2] = attackers[i].faceToVec.z;
					
					AcharAnim[i][curSlice] = (attackers[i] as RiggedCharacter).curAnimPlaying;
				}
				
				for (int i = 0; i < EunitCount; i++){
					EunitState[i][curSlice] = (int)Eunits[i].status;
					EunitHP[i][curSlice] = (int)Eunits[i].remaining_HP;
					EunitRot[i][curSlice] = Eunits[i].flag.ringRot;
					EunitP[i][curSlice][0] = Eunits[i].centerObj.transform.position.x;
					EunitP[i][curSlice][1] = Eunits[i].centerObj.transform.position.y;
					EunitP[i][curSlice][2] = Eunits[i].centerObj.transform.position.z;
				}
				
				for (int i = 0; i < EcharCount; i++){
					EcharP[i][curSlice][0] = enemies[i]._transform.position.x;
					EcharP[i][curSlice][1] = enemies[i]._transform.position.y;
					EcharP[i][curSlice][2] = enemies[i]._transform.position.z;
					EcharLook[i][curSlice][0] = enemies[i].faceToVec.x;
					EcharLook[i][curSlice][1] = enemies[i].faceToVec.y;
					EcharLook[i][curSlice][2] = enemies[i].faceToVec.z;
					EcharAnim[i][curSlice] = (enemies[i] as RiggedCharacter).curAnimPlaying;
				}
				
				for (int i = 0; i < MapObjCount; i++){
					MapObjHP[i][curSlice] = combined[i].hp;
				}
				
				// Extra characters are stored relative to their spawn slice. For example, one
				// added at slice 40 and recorded at slice 43 writes index 3.
				for (int i = 0; i < XtraCharacters.Count; i ++){
					RecoderXtraChar xtra = XtraCharacters[i];
					xtra.charP[curSlice - xtra.start_slice][0] = xtra.gc._transform.position.x;
					xtra.charP[curSlice - xtra.start_slice][1] = xtra.gc._transform.position.y;
					xtra.charP[curSlice - xtra.start_slice][2] = xtra.gc._transform.position.z;
					xtra.charLook[curSlice - xtra.start_slice][0] = xtra.gc.faceToVec.x;
					xtra.charLook[curSlice - xtra.start_slice][1] = xtra.gc.faceToVec.y;
					xtra.charLook[curSlice - xtra.start_slice][2] = xtra.gc.faceToVec.z;
					
					xtra.charAnim[curSlice - xtra.start_slice] = (xtra.gc as RiggedCharacter).curAnimPlaying;
					
					// The time is stamped only the first time the character is seen dead. After
					// that, charDie is no longer 0 and is left alone.
					if (xtra.charDie == 0f && xtra.gc.state == CHAR_STATE.DEAD){
						
						xtra.charDie = curRecTime;	
						
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// Finds the first unit on the given side whose UnitId matches and stamps it with the latest
	/// recorded time. An id that matches nothing changes nothing.
	/// </summary>
	public void SetUnitDie(CHAR_SIDE side, int unitID){
		if (side == CHAR_SIDE.ATTACKER){
			for (int i = 0; i < AunitCount; i ++){
				if (Aunits[i].UnitId == unitID){
					AunitDie[i] = curRecTime;
					break;
				}
			}
		}
		else {
			for (int i = 0; i < EunitCount; i ++){
				if (Eunits[i].UnitId == unitID){
					EunitDie[i] = curRecTime;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Works the same way as SetUnitDie, but matches characters by objID within the attacker or
	/// enemy list.
	/// </summary>
	public void SetCharDie(CHAR_SIDE side, int objID){
		if (side == CHAR_SIDE.ATTACKER){
			for (int i = 0; i < AcharCount; i ++){
				if (attackers[i].objID == objID){
					AcharDie[i] = curRecTime;
					break;
				}
			}
		}
		else {
			for (int i = 0; i < EcharCount; i ++){
				if (enemies[i].objID == objID){
					EcharDie[i] = curRecTime;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Searches both sides' buildings together, since combined holds them all, and stamps the first
	/// one whose objID matches.
	/// </summary>
	public void SetMapObjDestroy(int mobjid){
		for (int i = 0; i < MapObjCount; i ++){
			if (combined[i].objID == mobjid){
				MapObjDestroyed[i] = curRecTime;
				break;			
			}
		}
	}
	
	/// <summary>
	/// Stores the skill cast with the time of the last Record call. Send writes its fields in this
	/// same order.
	/// </summary>
	public void AddSkillEvent(int char_id, int skillID, int grade, int level, int elem, CHAR_SIDE side, Vector3 dropp, Vector3 mtarg){
		RecoderEventSkill evt = new RecoderEventSkill();
		evt.startTime = curRecTime;
		evt.skillID = skillID;
		evt.char_id = char_id;
		evt.grade = grade;
		evt.level = level;
		evt.elem = elem;
		evt.side = side;
		evt.dropp = dropp;
		evt.mtarg = mtarg;
		AskillEvents.Add(evt);
	}
	
	/// <summary>
	/// Catapult and slinger shots use the same event type. They are kept in separate lists and
	/// written as separate blocks.
	/// </summary>
	public void AddCatapultFire(Vector3 targ, float pullSt){
		
		RecoderEventCatapult evt = new RecoderEventCatapult();
		evt.startTime = curRecTime;
		evt.t = targ;
		evt.s = pullSt;
		
		AcatapultEvents.Add(evt);
	}
	
	public void AddSlingerFire(Vector3 targ, float pullSt){
		RecoderEventCatapult evt = new RecoderEventCatapult();
		evt.startTime = curRecTime;
		evt.t = targ;
		evt.s = pullSt;
		
		AslingerEvents.Add(evt);
	}
	
	/// <summary>
	/// Appends a tech event stamped with curRecTime. Its fields are serialized in the order Open
	/// reads them.
	/// </summary>
	public void SetTechEvent(int type, float rot, float dist, Vector3 gop, Vector3 mp, CHAR_SIDE side){
		
		RecoderEventTech evt = new RecoderEventTech();
		evt.startTime = curRecTime;
		
		evt.tech_type = type;
		evt.effect_rot = rot;
		evt.moveStrikeDist = dist;
		evt.GoToPosition = gop;
		evt.midpoint = mp;
		evt.side = side;
		
		AtechEvents.Add(evt);		
	}
	
	/// <summary>
	/// Registers a character that was created after Init. Its arrays cover only the slices
	/// remaining from the current slice to the end.
	/// </summary>
	public void AddXtraChars(GameCharacter gc){
		RecoderXtraChar rec = new RecoderXtraChar();
		rec.start_slice = curSlice;
		rec.sliceCount = 0;
		// For example, with 250 slices and curSlice 40, the arrays hold 210 entries. Index 0
		// stands for slice 40 and index 209 for slice 249.
		rec.totalSlices = slices - curSlice;
		rec.charDie = 0f;
		rec.charAnim = new int[rec.totalSlices];
		rec.charLook = new float[rec.totalSlices][];
		rec.charP = new float[rec.totalSlices][];
		for (int i = 0; i < rec.totalSlices; i++){
			rec.charLook[i]= new float[3];
			rec.charP[i]= new float[3];
		}
		// Index 0 keeps this spawn snapshot. Record writes only after curSlice has moved past
		// start_slice, so its first write lands at index 1 or later.
		rec.charP[0][0] = gc.transform.position.x;
		rec.charP[0][1] = gc.transform.position.y;
		rec.charP[0][2] = gc.transform.position.z;
		rec.charLook[0][0] = gc.faceToVec.x;
		rec.charLook[0][1] = gc.faceToVec.y;
		rec.charLook[0][2] = gc.faceToVec.z;
		
		rec.gc = gc;
		
		XtraCharacters.Add(rec);
		
	}
	
	
	public void SetCatapultFire(){
		
	}
	
	/// <summary>
	/// Serializes the recording into an in-memory buffer and compresses it into dat. Nothing inside
	/// this method writes to disk or to the network. It needs Init to have run and reads whatever
	/// slices have been recorded so far.
	/// </summary>
	public void Send (string filename, BATTLE_TYPE battle_type, GAME_MODE gmode, int bgprefab, int attacker, int defender, int attacker_guild, int defender_guild){
		MemoryStream mstream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(mstream);
		
		// Header order must match the first seven reads in Open: four ids, then battle type, game
		// mode and background prefab.
		writer.Write(attacker);
		writer.Write(attacker_guild);
		writer.Write(defender);
		writer.Write(defender_guild);
		
		writer.Write((int)battle_type);
		writer.Write((int)gmode);
		writer.Write(bgprefab);
				
		// Three floats follow: TotalTime, the last elapsed time, and the interval.
		writer.Write(TotalTime);
		writer.Write(curRecTime);
		writer.Write(interval);
	    // Each unit record is five 4-byte values, 20 bytes in all, which matches the 20 passed to
	    // ReadCount for units in Open.
	    writer.Write(AunitCount);
		for (int i = 0; i < AunitCount; i++){
			writer.Write((int)Aunits[i].units[0].gchar.card.id);
			writer.Write((int)Aunits[i].units[0].gchar.Level);
			// The grid values come from the card's per-level arrays, indexed by the unit's first
			// character's Level.
			writer.Write((int)Aunits[i].units[0].gchar.card.gridn[Aunits[i].units[0].gchar.Level]);
			writer.Write((int)Aunits[i].units[0].gchar.card.gridx[Aunits[i].units[0].gchar.Level]);
			writer.Write((int)Aunits[i].units[0].gchar.card.gridy[Aunits[i].units[0].gchar.Level]);
		}	
		writer.Write(EunitCount);
		for (int i = 0; i < EunitCount; i++){
			writer.Write((int)Eunits[i].units[0].gchar.card.id);
			writer.Write((int)Eunits[i].units[0].gchar.Level);
			writer.Write((int)Eunits[i].units[0].gchar.card.gridn[Eunits[i].units[0].gchar.Level]);
			writer.Write((int)Eunits[i].units[0].gchar.card.gridx[Eunits[i].units[0].gchar.Level]);
			writer.Write((int)Eunits[i].units[0].gchar.card.gridy[Eunits[i].units[0].gchar.Level]);
		}
		
		// Each tower record is an id, a level and a center position, again 20 bytes, which Open
		// checks with the same figure.
		writer.Write(combined.Count);
		for (int i = 0; i < combined.Count; i++){
			writer.Write((int)combined[i].Tower_id);
			writer.Write((int)combined[i].Level);
			writer.Write(combined[i].center.x);
			writer.Write(combined[i].center.y); 
			writer.Write(combined[i].center.z);
		}
		
		// For each attacker this block stores only the index of its unit within Aunits. Extra
		// spawns are skipped here because their data goes in the trailing block.
		writer.Write(AcharCount);
		bool f;
		for (int i = 0; i < attackers.Count; i++){
			if (attackers[i].isXtraSpawn){
				continue;
			}
			f = false;
			for (int j = 0; j < Aunits.Count; j++){
				if (Aunits[j].objID == attackers[i].myUnit.objID){
					writer.Write(j);	
					f = true;
					break;
				}
			}
			if (!f){
				// 9999 marks a character with no matching unit. Open treats any index outside its
				// unit array as no unit and leaves that entry null.
				writer.Write(9999);
			}
		}
		writer.Write(EcharCount);
		
		for (int i = 0; i < enemies.Count; i++){
			if (enemies[i].isXtraSpawn){
				continue;
			}
			f = false;
			for (int j = 0; j < Eunits.Count; j++){
				if (Eunits[j].objID == enemies[i].myUnit.objID){
					writer.Write(j);	
					f = true;
					break;
				}
			}
			if (!f){
				writer.Write(9999);
			}
		}
		
		// The slice count is written first, then slices 0 through curSlice - 1 in order, each one
		// holding every object's values.
		writer.Write(curSlice);
		
		// Per slice, the layout is 24 bytes per unit (state, HP, x, y, z, rotation), 28 per
		// character (position, look, animation) and 4 per building. Open's bytesPerSlice uses
		// these same sizes.
		for (int i = 0; i < curSlice; i++){
			for (int j = 0; j < AunitCount; j++){
				writer.Write(AunitState[j][i]);
				writer.Write(AunitHP[j][i]);
				writer.Write(AunitP[j][i][0]);
				writer.Write(AunitP[j][i][1]);
				writer.Write(AunitP[j][i][2]);
				writer.Write(AunitRot[j][i]);
			}
			for (int j = 0; j < AcharCount; j++){
				writer.Write(AcharP[j][i][0]);
				writer.Write(AcharP[j][i][1]);
				writer.Write(AcharP[j][i][2]);
				writer.Write(AcharLook[j][i][0]);
				writer.Write(AcharLook[j][i][1]);
				writer.Write(AcharLook[j][i][2]);
				writer.Write(AcharAnim[j][i]);
			}
			
			for (int j = 0; j < EunitCount; j++){
				writer.Write(EunitState[j][i]);
				writer.Write(EunitHP[j][i]);
				writer.Write(EunitP[j][i][0]);
				writer.Write(EunitP[j][i][1]);
				writer.Write(EunitP[j][i][2]);
				writer.Write(EunitRot[j][i]);
			}
			for (int j = 0; j < EcharCount; j++){
				writer.Write(EcharP[j][i][0]);
				writer.Write(EcharP[j][i][1]);
				writer.Write(EcharP[j][i][2]);
				writer.Write(EcharLook[j][i][0]);
				writer.Write(EcharLook[j][i][1]);
				writer.Write(EcharLook[j][i][2]);
				writer.Write(EcharAnim[j][i]);
			}
			for (int j = 0; j < MapObjCount; j++){
				writer.Write(MapObjHP[j][i]);
			}
		}
		
		// Death and destruction times follow in a fixed group order: attacker units, attacker
		// characters, enemy units, enemy characters, buildings.
		for (int i = 0; i < AunitCount; i ++){
			writer.Write(AunitDie[i]);
		}
		
		for (int i = 0; i < AcharCount; i ++){
			writer.Write(AcharDie[i]);
		}
		for (int i = 0; i < EunitCount; i ++){
			writer.Write(EunitDie[i]);
		}
		
		for (int i = 0; i < EcharCount; i ++){
			writer.Write(EcharDie[i]);
		}
		
		for (int i = 0; i < MapObjCount; i ++){
			writer.Write(MapObjDestroyed[i]);
		}
		
		
		// Each event block is a count followed by fixed-size records. The block order is skill,
		// catapult, tech, slinger, and Open reads them in that order.
		writer.Write(AskillEvents.Count);
		
		for (int i = 0; i < AskillEvents.Count; i++){
			RecoderEventSkill evt = AskillEvents[i];
			writer.Write(evt.startTime);
			writer.Write(evt.skillID);
			writer.Write(evt.char_id);
			writer.Write(evt.grade);
			writer.Write(evt.level);
			writer.Write(evt.elem);
			writer.Write((int)evt.side);
			writer.Write(evt.dropp.x);
			writer.Write(evt.dropp.y);
			writer.Write(evt.dropp.z);
			writer.Write(evt.mtarg.x);
			writer.Write(evt.mtarg.y);
			writer.Write(evt.mtarg.z);
		}
		
		writer.Write(AcatapultEvents.Count);
		
		for (int i = 0; i < AcatapultEvents.Count; i ++){
			RecoderEventCatapult evt = AcatapultEvents[i];
			writer.Write(evt.startTime);
			writer.Write(evt.t.x);
			writer.Write(evt.t.y);
			writer.Write(evt.t.z);
			writer.Write(evt.s);
		}
		
		writer.Write(AtechEvents.Count);
		
		for (int i = 0; i < AtechEvents.Count; i++){
			RecoderEventTech evt = AtechEvents[i];
			writer.Write(evt.startTime);
			writer.Write(evt.tech_type);
			writer.Write(evt.effect_rot);
			writer.Write(evt.moveStrikeDist);
			writer.Write(evt.GoToPosition.x);
			writer.Write(evt.GoToPosition.y);
			writer.Write(evt.GoToPosition.z);
			writer.Write(evt.midpoint.x);
			writer.Write(evt.midpoint.y);
			writer.Write(evt.midpoint.z);
			writer.Write((int)evt.side);
		}
		
		writer.Write(AslingerEvents.Count);
		for (int i = 0; i < AslingerEvents.Count; i ++){
			RecoderEventCatapult evt = AslingerEvents[i];
			writer.Write(evt.startTime);
			writer.Write(evt.t.x);
			writer.Write(evt.t.y);
			writer.Write(evt.t.z);
			writer.Write(evt.s);
		}
		
		// Each extra character writes its spawn slice, identity, side and death time, then its
		// slice count and 28 bytes per slice.
		writer.Write(XtraCharacters.Count);
		for (int i = 0; i < XtraCharacters.Count; i ++){
			RecoderXtraChar xtra = XtraCharacters[i];
			writer.Write(xtra.start_slice);
			writer.Write(xtra.gc.card.id);
			writer.Write(xtra.gc.Level);
			writer.Write((int)xtra.gc.side);
			
			writer.Write(xtra.charDie);
			writer.Write(xtra.totalSlices);
			for (int j = 0; j < xtra.totalSlices; j ++){
				
				writer.Write(xtra.charP[j][0]);
				writer.Write(xtra.charP[j][1]);
				writer.Write(xtra.charP[j][2]);
				writer.Write(xtra.charLook[j][0]);
				writer.Write(xtra.charLook[j][1]);
				writer.Write(xtra.charLook[j][2]);
				writer.Write(xtra.charAnim[j]);
			}
			
		}
		
		// Flushing before ToArray makes sure every buffered value is in the stream.
		writer.Flush();
		writer.Close();
		byte[] data = mstream.ToArray();
		mstream.Dispose();
		// CLZF2 compresses the raw bytes. Open reverses this with CLZF2.Decompress before reading
		// anything.
		dat = CLZF2.Compress(data);
		
	}
	
	//PLAYBACK
	
	public IEnumerator Open(string filename){
		// The request URL is the server base plus "/replay/" plus the given file name. The
		// coroutine waits here until the download finishes.
		WWW www = new WWW(DataControl.server_base + "/replay/" + filename);
		yield return www;
		
		byte[] bytes = www.bytes;
		
		// dat now holds the uncompressed stream, replacing any earlier recording output.
		dat = CLZF2.Decompress(bytes);
		MemoryStream mstream = new MemoryStream(dat, false);
		BinaryReader reader = new BinaryReader(mstream);
		
		
		// These four ints are read in the order Send wrote attacker, attacker guild, defender and
		// defender guild.
		Pattacker_member_id = reader.ReadInt32();
		Pattacker_guild_id = reader.ReadInt32();
		Penemy_member_id = reader.ReadInt32();
		Penemy_guild_id = reader.ReadInt32();
		
		Pbattle_type = (BATTLE_TYPE) reader.ReadInt32();
		Pgmode = (GAME_MODE) reader.ReadInt32();
		Pbgprefab = reader.ReadInt32();
		
		TotalTime = reader.ReadSingle();
		curRecTime = reader.ReadSingle();
		interval = reader.ReadSingle();
		
		// ReadCount rejects a negative count, or one whose 20-byte records would run past the end
		// of the data, before the array is allocated.
		PAnunits = ReadCount(reader, 20);
		PAunits = new ReplayUnit[PAnunits];
		for (int i = 0; i < PAnunits; i++){
			PAunits[i] = new ReplayUnit();
			PAunits[i].chars = new List<ReplayChar>();
			PAunits[i].char_id = reader.ReadInt32();
			PAunits[i].level = reader.ReadInt32();
			PAunits[i].side = CHAR_SIDE.ATTACKER;
			PAunits[i].pos = new Vector3();
			PAunits[i].gridn =  reader.ReadInt32();
			PAunits[i].gridx =  reader.ReadInt32();
			PAunits[i].gridy =  reader.ReadInt32();
		}
		
		PEnunits = ReadCount(reader, 20);
		PEunits = new ReplayUnit[PEnunits];
		for (int i = 0; i < PEnunits; i++){
			PEunits[i] = new ReplayUnit();
			PEunits[i].chars = new List<ReplayChar>();
			PEunits[i].char_id = reader.ReadInt32();
			PEunits[i].level = reader.ReadInt32();
			PEunits[i].side = CHAR_SIDE.ENEMY;
			PEunits[i].pos = new Vector3();
			PEunits[i].gridn =  reader.ReadInt32();
			PEunits[i].gridx =  reader.ReadInt32();
			PEunits[i].gridy =  reader.ReadInt32();
		}

		// MapObjHP gets one row per tower here; its slice rows are created once nSlices is known.
		Pntower = ReadCount(reader, 20);
		Ptowers = new ReplayTower[Pntower];
		MapObjHP = new float[Pntower][];
		for (int i = 0; i < Pntower; i++){
			Ptowers[i] = new ReplayTower();
			Ptowers[i].tower_id = reader.ReadInt32();
			Ptowers[i].level = reader.ReadInt32();
			Ptowers[i].pos = new Vector3();
			Ptowers[i].pos.x = reader.ReadSingle();
			Ptowers[i].pos.y = reader.ReadSingle();
			Ptowers[i].pos.z = reader.ReadSingle();
		}
		
		// Each character entry is a single 4-byte unit index, so the count is checked against 4
		// bytes per item.
		int nAttackers = ReadCount(reader, 4);
		Pattackers = new ReplayChar[nAttackers];
		for (int i = 0; i < nAttackers; i++){
			int unitIdx = reader.ReadInt32();
			// A valid index links the new ReplayChar into that unit's chars list and also stores
			// it in Pattackers. The same object is reachable from both places.
			if (unitIdx >= 0 && unitIdx < PAunits.Length){
				ReplayChar rchar = new ReplayChar();
				rchar.idx = unitIdx;
				PAunits[unitIdx].chars.Add(rchar);
				Pattackers[i] = rchar;
			}
			else {
				Pattackers[i] = null;
				continue;
			}
		}
		
		int nEnemies = ReadCount(reader, 4);
		Penemies = new ReplayChar[nEnemies];
		for (int i = 0; i < nEnemies; i++){
			int unitIdx = reader.ReadInt32();
			if (unitIdx >= 0 && unitIdx < PEunits.Length){
				ReplayChar rchar = new ReplayChar();
				rchar.idx = unitIdx;
				PEunits[unitIdx].chars.Add(rchar);
				Penemies[i] = rchar;
			}
			else {
				Penemies[i] = null;
				continue;
			}
		}
		
		// Computed in long so that large counts cannot overflow int. For example, 2 units, 6
		// attackers, 3 enemy units, 9 enemies and 5 towers give 48 + 168 + 72 + 252 + 20 = 560
		// bytes per slice. If every count is 0, this is 0 and any non-negative slice count passes,
		// but each slice then reads nothing.
		long bytesPerSlice = (long)PAnunits * 24 + (long)nAttackers * 28 + (long)PEnunits * 24 + (long)nEnemies * 28 + (long)Pntower * 4;
		nSlices = ReadCount(reader, bytesPerSlice);
		
		// All playback arrays are sized from the counts that were just validated, so the slice
		// loop below can fill them without bounds checks.
		AunitP = new float[PAnunits][][];
		AunitRot = new float[PAnunits][];
		AunitHP = new int[PAnunits][];
		AunitDie = new float[PAnunits];
		AunitState = new int[PAnunits][];
		for (int i = 0; i < PAnunits; i++){
			AunitP[i] = new float[nSlices][];
			AunitHP[i] = new int[nSlices];
			AunitState[i] = new int[nSlices];
			AunitRot[i] = new float[nSlices];
			for (int j = 0; j < nSlices; j++){
				AunitP[i][j] = new float[3];
			}
		}
		
		AcharP = new float[nAttackers][][];
		AcharAnim = new int[nAttackers][];
		AcharDie = new float[nAttackers];
		AcharLook = new float[nAttackers][][];
		for (int i = 0; i < nAttackers; i++){
			AcharP[i] = new float[nSlices][];
			AcharLook[i] = new float[nSlices][];
			for (int j = 0; j < nSlices; j++){
				AcharP[i][j] = new float[3];
				AcharLook[i][j] = new float[3];
			}
			AcharAnim[i] = new int[nSlices];
		}
		
		for (int j = 0; j < Pntower; j++){
			MapObjHP[j] = new float[nSlices];
		}
		
		EunitP = new float[PEnunits][][];
		EunitHP = new int[PEnunits][];
		EunitRot = new float[PEnunits][];
		EunitDie = new float[PEnunits];
		EunitState = new int[PEnunits][];
		for (int i = 0; i < PEnunits; i++){
			EunitP[i] = new float[nSlices][];
			EunitHP[i] = new int[nSlices];
			EunitState[i] = new int[nSlices];
			EunitRot[i] = new float[nSlices];
			for (int j = 0; j < nSlices; j++){
				EunitP[i][j] = new float[3];
			}
		}
		
		EcharP = new float[nEnemies][][];
		EcharLook = new float[nEnemies][][];
		EcharAnim = new int[nEnemies][];
		EcharDie = new float[nEnemies];
		for (int i = 0; i < nEnemies; i++){
			EcharP[i] = new float[nSlices][];
			EcharLook[i] = new float[nSlices][];
			for (int j = 0; j < nSlices; j++){
				EcharP[i][j] = new float[3];
				EcharLook[i][j] = new float[3];
			}
			EcharAnim[i] = new int[nSlices];
		}	
		
		// The read order inside each slice mirrors Send: attacker units, attacker characters,
		// enemy units, enemy characters, then tower HP.
		for (int i = 0; i < nSlices; i ++){
			
			for (int j = 0; j < PAnunits; j++){
				AunitState[j][i] = reader.ReadInt32();
				AunitHP[j][i] = reader.ReadInt32();
				AunitP[j][i][0] = reader.ReadSingle();
				AunitP[j][i][1] = reader.ReadSingle();
				AunitP[j][i][2] = reader.ReadSingle();
				AunitRot[j][i] = reader.ReadSingle();
			}
			
			for (int j = 0; j < nAttackers; j++){
				AcharP[j][i][0] = reader.ReadSingle();
				AcharP[j][i][1] = reader.ReadSingle();
				AcharP[j][i][2] = reader.ReadSingle();
				AcharLook[j][i][0] = reader.ReadSingle();
				AcharLook[j][i][1] = reader.ReadSingle();
				AcharLook[j][i][2] = reader.ReadSingle();
				AcharAnim[j][i] = reader.ReadInt32();
			}
			
			for (int j = 0; j < PEnunits; j++){
				EunitState[j][i] = reader.ReadInt32();
				EunitHP[j][i] = reader.ReadInt32();
				EunitP[j][i][0] = reader.ReadSingle();
				EunitP[j][i][1] = reader.ReadSingle();
				EunitP[j][i][2] = reader.ReadSingle();
				EunitRot[j][i] = reader.ReadSingle();
			}
			
			for (int j = 0; j < nEnemies; j++){
				EcharP[j][i][0] = reader.ReadSingle();
				EcharP[j][i][1] = reader.ReadSingle();
				EcharP[j][i][2] = reader.ReadSingle();
				EcharLook[j][i][0] = reader.ReadSingle();
				EcharLook[j][i][1] = reader.ReadSingle();
				EcharLook[j][i][2] = reader.ReadSingle();
				EcharAnim[j][i] = reader.ReadInt32();
				
			}	
			
			for (int j = 0; j < Pntower; j++){
				MapObjHP[j][i] = reader.ReadSingle();
			}
			
		}

		// The death-time arrays are created anew here and filled from the block that follows the
		// slices.
		AunitDie = new float[PAnunits];
		AcharDie = new float[nAttackers];
		EunitDie = new float[PEnunits];
		EcharDie = new float[nEnemies];
		MapObjDestroyed = new float[Pntower];
		
		for (int i = 0; i < PAnunits; i ++){
			AunitDie[i] = reader.ReadSingle();
		}
		
		for (int i = 0; i < nAttackers; i ++){
			AcharDie[i] = reader.ReadSingle();
		}
		
		for (int i = 0; i < PEnunits; i ++){
			EunitDie[i] = reader.ReadSingle();
		}
		
		for (int i = 0; i < nEnemies; i ++){
			EcharDie[i] = reader.ReadSingle();
		}

		for (int i = 0; i < Pntower; i ++){
			MapObjDestroyed[i] = reader.ReadSingle();
		}
		
		AskillEvents = new List<RecoderEventSkill>();
		
		// These event counts are read directly rather than through ReadCount. A negative count
		// reads nothing, and running past the end makes BinaryReader throw EndOfStreamException.
		int skillEventCount = reader.ReadInt32();
		for (int i = 0; i < skillEventCount; i++){
			RecoderEventSkill sev = new RecoderEventSkill();
			sev.startTime = reader.ReadSingle();
			sev.skillID = reader.ReadInt32();
			sev.char_id = reader.ReadInt32();
			sev.grade = reader.ReadInt32();
			sev.level = reader.ReadInt32();
			sev.elem = reader.ReadInt32();
			
			sev.side = (CHAR_SIDE)reader.ReadInt32();
			sev.dropp = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			sev.mtarg = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			
			AskillEvents.Add(sev);
		}
		
		
		AcatapultEvents = new List<RecoderEventCatapult>();
		int cpultEventCount = reader.ReadInt32();
		for (int i = 0; i < cpultEventCount; i ++){
			RecoderEventCatapult cev = new RecoderEventCatapult();
			cev.t = new Vector3();
			
			cev.startTime = reader.ReadSingle();
			cev.t.x = reader.ReadSingle();
			cev.t.y = reader.ReadSingle();
			cev.t.z = reader.ReadSingle();
			cev.s = reader.ReadSingle();
			
			AcatapultEvents.Add(cev);
		}
		
		AtechEvents = new List<RecoderEventTech>();
		int techEventCount = reader.ReadInt32();
		for (int i = 0; i < techEventCount; i ++){
			RecoderEventTech tev = new RecoderEventTech();
			tev.startTime = reader.ReadSingle();
			tev.tech_type = reader.ReadInt32();
			tev.effect_rot = reader.ReadSingle();
			tev.moveStrikeDist = reader.ReadSingle();
			tev.GoToPosition = new Vector3();
			tev.midpoint = new Vector3();
			tev.GoToPosition.x = reader.ReadSingle();
			tev.GoToPosition.y = reader.ReadSingle();
			tev.GoToPosition.z = reader.ReadSingle();
			tev.midpoint.x = reader.ReadSingle();
			tev.midpoint.y = reader.ReadSingle();
			tev.midpoint.z = reader.ReadSingle();
			
			tev.side = (CHAR_SIDE)reader.ReadInt32();
			
			AtechEvents.Add(tev);
		}
		
		AslingerEvents = new List<RecoderEventCatapult>();
		// The slinger block is read only if bytes remain. A stream that ends after the tech events
		// still loads, with an empty slinger list.
		if (reader.BaseStream.Position < reader.BaseStream.Length){
			int slingerEventCount = reader.ReadInt32();
			for (int i = 0; i < slingerEventCount; i ++){
				RecoderEventCatapult cev = new RecoderEventCatapult();
				cev.t = new Vector3();
				
				cev.startTime = reader.ReadSingle();
				cev.t.x = reader.ReadSingle();
				cev.t.y = reader.ReadSingle();
				cev.t.z = reader.ReadSingle();
				cev.s = reader.ReadSingle();
				
				AslingerEvents.Add(cev);
			}
			
		}
		
		
		XtraCharacters = new List<RecoderXtraChar>();
		
		// The extra-character block is optional in the same way, and the list stays empty when the
		// stream ends first.
		if (reader.BaseStream.Position < reader.BaseStream.Length){
			int numChars = reader.ReadInt32();
			
			for (int i = 0; i < numChars; i ++){
				RecoderXtraChar xtra = new RecoderXtraChar();
				
				xtra.start_slice = reader.ReadInt32();
				// Playback fills char_id, level and side from the file instead of keeping a live
				// character reference, so gc stays unset on loaded entries.
				xtra.char_id = reader.ReadInt32();
				xtra.level = reader.ReadInt32();
				xtra.side = (CHAR_SIDE) reader.ReadInt32();
				xtra.charDie = reader.ReadSingle();
				// Each extra slice is 28 bytes (position, look, animation), so a slice count too
				// large for the remaining data is rejected before allocation.
				xtra.totalSlices = ReadCount(reader, 28);
				xtra.charP = new float[xtra.totalSlices][];
				xtra.charLook = new float[xtra.totalSlices][];
				xtra.charAnim = new int[xtra.totalSlices];
				for (int j = 0; j < xtra.totalSlices; j ++){
					
					xtra.charP[j] = new float[3];
					xtra.charLook[j] = new float[3];
					
					xtra.charP[j][0] = reader.ReadSingle();
					xtra.charP[j][1] = reader.ReadSingle();
					xtra.charP[j][2] = reader.ReadSingle();
					xtra.charLook[j][0] = reader.ReadSingle();
					xtra.charLook[j][1] = reader.ReadSingle();
					xtra.charLook[j][2] = reader.ReadSingle();
					xtra.charAnim[j] = reader.ReadInt32();
					
					
				}
				XtraCharacters.Add(xtra);
			}
			
		}
		
		// The download, reader and stream are released only after the whole file has been parsed.
		www.Dispose();
		reader.Close();
		mstream.Dispose();
		
	}
	
	/// <summary>
	/// Reads an item count and checks it against the bytes left in the stream. It throws
	/// EndOfStreamException if the count is negative or if count times bytesPerItem exceeds what
	/// remains.
	/// </summary>
	private static int ReadCount(BinaryReader reader, long bytesPerItem){
		int count = reader.ReadInt32();
		long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
		// The product is taken in long, so a huge count cannot wrap around. For example,
		// 100,000,000 items of 24 bytes need 2.4 billion bytes, which is above the int limit, yet
		// it still compares correctly against remaining.
		if (count < 0 || (long)count * bytesPerItem > remaining){
			throw new EndOfStreamException();
		}
		return count;
	}
	
	
	
}
