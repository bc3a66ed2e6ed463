// Part of the game server stand-in: the home village (buildings, their costs and timers, collecting) and the home defense.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
	public partial class GameServer
	{
		OwnedBuilding FindBuilding(Req r)
		{
			int id = r.I("member_build_id");
			return State.buildings.FirstOrDefault(b => b.member_build_id == id);
		}

		// Pays payment[index] in the building's currency (0 gold, 1 lumber, 2 crystals). With crystalUse a
		// gold or lumber shortfall is paid in crystals, one per started 1000 plus one, as the client shows.
		string Pay(Dictionary<string, object> b, int index, bool crystalUse)
		{
			int cost = (int)BuildAt(b, "payment", index);
			int payType = Json.Int(b["pay_type"]);
			if (payType == 2)
			{
				if (State.crystals < cost) return Text("no_crystals");
				State.crystals -= cost;
				return "";
			}
			int have = payType == 0 ? State.coins : State.lumber;
			int crystals = 0;
			if (have < cost)
			{
				if (!crystalUse) return Text(payType == 0 ? "no_gold" : "no_lumber");
				crystals = (cost - have) / 1000 + 1;
				if (State.crystals < crystals) return Text("no_crystals");
			}
			State.crystals -= crystals;
			if (payType == 0) State.coins = Math.Max(0, have - cost);
			else State.lumber = Math.Max(0, have - cost);
			return "";
		}

		void Refund(Dictionary<string, object> b, int amount)
		{
			int payType = Json.Int(b["pay_type"]);
			if (payType == 0) AddCoins(amount);
			else if (payType == 1) AddLumber(amount);
			else State.crystals += amount;
		}

		void StartTimer(OwnedBuilding ob, Dictionary<string, object> b)
		{
			ob.buildtime = (int)BuildAt(b, "buildtime", ob.level);
			ob.finishAt = Now.AddSeconds(ob.buildtime);
			ob.state = 1;
		}

		// A finished build or upgrade raises the level; a new resource building starts its stock empty.
		void Finish(OwnedBuilding ob)
		{
			ob.level++;
			ob.state = 0;
			ob.buildtime = 0;
			if (ob.level == 1) ob.collectedAt = Now;
		}

		Dictionary<string, object> BuildAdd(Req r)
		{
			Dictionary<string, object> b = Build(r.I("build_id"));
			if (b == null) return AE(Text("build_unknown"));
			if (State.buildings.Count(x => x.build_id == r.I("build_id")) >= BuildLimit(b)) return AE(Text("build_limit"));
			if (State.userRank < Json.Int(b["rankreq"])) return AE(Text("rank_low"));
			if (State.buildings.Any(x => x.kuni_slot == r.I("slot"))) return AE(Text("slot_used"));
			if (r.I("build_id") != 40 && BuildAt(b, "buildtime", 0) > 0 && BuildersBusy() >= Builders()) return AE(Text("no_builder"));
			string err = Pay(b, 0, r.I("crystalUse") == 1);
			if (err.Length > 0) return AE(err);
			OwnedBuilding ob = new OwnedBuilding { member_build_id = State.nextBuildId++, build_id = r.I("build_id"), kuni_slot = r.I("slot"), level = 0, collectedAt = Now };
			StartTimer(ob, b);
			State.buildings.Add(ob);
			return AE();
		}

		Dictionary<string, object> BuildLv(Req r)
		{
			OwnedBuilding ob = FindBuilding(r);
			if (ob == null) return AE(Text("build_unknown"));
			Dictionary<string, object> b = Build(ob.build_id);
			if (ob.state != 0) return AE(Text("build_busy"));
			if (ob.level >= Json.Int(b["maxlevel"])) return AE(Text("build_max"));
			if (Json.Int(b["att_type4"]) != 81 && ob.level >= CastleLevel()) return AE(Text("castle_low"));
			if (ob.build_id != 40 && BuildersBusy() >= Builders()) return AE(Text("no_builder"));
			string err = Pay(b, ob.level, r.I("crystalUse") == 1);
			if (err.Length > 0) return AE(err);
			StartTimer(ob, b);
			return AE();
		}

		// Stops a build: half the cost comes back, and a building that was never finished goes.
		Dictionary<string, object> BuildCancel(Req r)
		{
			OwnedBuilding ob = FindBuilding(r);
			if (ob == null || ob.state != 1) return AE(Text("build_unknown"));
			Dictionary<string, object> b = Build(ob.build_id);
			Refund(b, (int)BuildAt(b, "payment", ob.level) / 2);
			if (ob.level == 0) State.buildings.Remove(ob);
			else { ob.state = 0; ob.buildtime = 0; }
			return AE();
		}

		// Finishes a build at once for one crystal per whole hour left, plus one.
		Dictionary<string, object> BuildNow(Req r)
		{
			OwnedBuilding ob = FindBuilding(r);
			if (ob == null || ob.state != 1) return AE(Text("build_unknown"));
			int cost = SecondsLeft(ob.finishAt) / 3600 + 1;
			if (State.crystals < cost) return AE(Text("no_crystals"));
			State.crystals -= cost;
			Finish(ob);
			return AE();
		}

		Dictionary<string, object> BuildKansei(Req r)
		{
			OwnedBuilding ob = FindBuilding(r);
			if (ob == null || ob.state != 1) return AE(Text("build_unknown"));
			if (ob.finishAt > Now) return AE(Text("build_not_done"));
			Finish(ob);
			return AE();
		}

		Dictionary<string, object> BuildMove(Req r)
		{
			OwnedBuilding ob = FindBuilding(r);
			if (ob == null) return AE(Text("build_unknown"));
			int slot = r.I("move_slot");
			if (State.buildings.Any(x => x != ob && x.kuni_slot == slot)) return AE(Text("slot_used"));
			ob.kuni_slot = slot;
			return AE();
		}

		// Pulls a building down for a tenth of its level's cost, in gold whatever it was paid in (as the game's message
		// says); the castle stays.
		Dictionary<string, object> BuildSalvage(Req r)
		{
			OwnedBuilding ob = FindBuilding(r);
			if (ob == null) return AE(Text("build_unknown"));
			Dictionary<string, object> b = Build(ob.build_id);
			if (Json.Int(b["att_type4"]) == 81) return AE(Text("castle_stays"));
			AddCoins((int)BuildAt(b, "payment", ob.level) / 10);
			State.buildings.Remove(ob);
			State.towerPlaces.RemoveAll(t => t.member_build_id == ob.member_build_id);
			return AE();
		}

		// A resource building (build_type 1) makes att_val1 an hour up to att_val2; att_val3 1 means lumber, else gold.
		// What does not fit in the storage stays in the building.
		int Collect(OwnedBuilding ob, out bool lumber)
		{
			Dictionary<string, object> b = Build(ob.build_id);
			lumber = false;
			if (b == null || Json.Int(b["build_type"]) != 1 || ob.level < 1 || ob.state != 0) return 0;
			double perHour = BuildAt(b, "att_val1", ob.level - 1);
			double max = BuildAt(b, "att_val2", ob.level - 1);
			lumber = BuildAt(b, "att_val3", 0) == 1;
			if (perHour <= 0) return 0;
			int stock = (int)Math.Min(max, (Now - ob.collectedAt).TotalHours * perHour);
			int room = lumber ? MaxLumber() - State.lumber : MaxCoins() - State.coins;
			int taken = Math.Max(0, Math.Min(stock, room));
			if (lumber) State.lumber += taken; else State.coins += taken;
			ob.collectedAt = Now.AddHours(-(stock - taken) / perHour);
			return taken;
		}

		Dictionary<string, object> BuildCollect(Req r)
		{
			OwnedBuilding ob = FindBuilding(r);
			if (ob == null) return AE(Text("build_unknown"));
			bool lumber;
			Dictionary<string, object> ans = AE();
			ans["collected"] = Collect(ob, out lumber);
			ans["user"] = U();
			return ans;
		}

		Dictionary<string, object> BuildCollectAll(Req r)
		{
			int gold = 0, ore = 0;
			foreach (OwnedBuilding ob in State.buildings)
			{
				bool lumber;
				int got = Collect(ob, out lumber);
				if (lumber) ore += got; else gold += got;
			}
			Dictionary<string, object> ans = AE();
			ans["collectgold"] = gold;
			ans["collectore"] = ore;
			return ans;
		}

		// The defense as DefenseMain saves it: up to nUnits units (member_char_id 0 is an empty slot) and the towers' places.
		Dictionary<string, object> SaveDefense(Req r)
		{
			List<Defender> defenders = new List<Defender>();
			int n = r.I("nUnits");
			for (int i = 0; i < n; i++)
			{
				uint uid = (uint)r.I("member_char_id_" + i);
				if (uid == 0) continue;
				if (FindChar(uid) == null) return AE(Text("char_unknown"));
				defenders.Add(new Defender {
					member_char_id = uid, slot = i + 1, start_x = r.F("pos_x_" + i), start_y = r.F("pos_z_" + i), rotation = r.I("rot_" + i),
					delay = r.I("delay_" + i), speed = r.I("speed_" + i), mpath = r.S("path_" + i),
				});
			}
			State.defenders = defenders;
			int t = r.I("nTowers");
			for (int j = 0; j < t; j++)
			{
				int id = r.I("twr_id_" + j);
				if (!State.buildings.Any(b => b.member_build_id == id)) continue;
				TowerPlace tp = State.towerPlaces.FirstOrDefault(x => x.member_build_id == id);
				if (tp == null) { tp = new TowerPlace { member_build_id = id }; State.towerPlaces.Add(tp); }
				tp.x = r.F("twr_x_" + j);
				tp.z = r.F("twr_z_" + j);
			}
			return AE();
		}
	}
}
