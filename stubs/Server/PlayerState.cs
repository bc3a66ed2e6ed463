// Part of the game server stand-in: the one player's state, kept in memory for the run (public so that tests can read and set it).
using System;
using System.Collections.Generic;

namespace Server
{
	public class OwnedChar
	{
		public uint uniqueID;
		public int cardID;
		public int level = 1;
		public int exp;
		public int stamina;
		// stamina grows by one a second from this time, up to the maximum
		public DateTime stamAt;
	}

	public class OwnedBuilding
	{
		public int member_build_id;
		public int build_id;
		public int kuni_slot;
		public int level;
		// 0 idle, 1 building (also once its time is up, until build_kansei completes it)
		public int state;
		public int buildtime;
		public DateTime finishAt;
		// when the stock of a resource building was last emptied
		public DateTime collectedAt;
	}

	public class StageProgress
	{
		public bool clear;
		public int stars;
	}

	public class Present
	{
		public int member_present_id;
		public int present_id;
		public int ptype;
		public int pkey;
		public string pkey2 = "";
		public int pamount;
		public string title = "";
		public string desc = "";
		public DateTime sent;
		// 0 waiting in the box, 1 taken
		public int status;
	}

	public class InboxMessage
	{
		public int inbox_id;
		public string message = "";
		public int sender_id;
		public int mtype;
		public int guild_invite_id;
		// the guild rank that an invitation offers (0: member)
		public int grank;
		public DateTime sent;
	}

	public class Defender
	{
		public uint member_char_id;
		public int slot;
		public float start_x;
		public float start_y;
		public string mpath = "";
		public int delay;
		public int speed;
		public int rotation;
	}

	public class TowerPlace
	{
		public int member_build_id;
		public float x = -9999;
		public float z = -9999;
	}

	public class Guild
	{
		public int guild_id;
		public string gname = "";
		public string gtag = "";
		public int gsymbol;
		public int ginvtype = 2;
		public int ginvmin;
		public DateTime created;
		public List<int> members = new List<int>();
		// member id -> rank (4 leader, 3 sub-leader, 2 elder, 1 member)
		public Dictionary<int, int> ranks = new Dictionary<int, int>();
	}

	public class BoardMessage
	{
		public int sentstamp;
		public int guild_id;
		public int member_id;
		public int mtype;
		public string msg = "";
		public int engunMaxCost;
		public int game_id;
		public DateTime sent;
	}

	// A character a guild member sent to the player (or the player to a member)
	public class SentChar
	{
		public int member_id;
		public int sender_id;
		public int char_id;
		public int level;
		// the troop request (board message) it answers; 0 for a unit sent to the player or in the seed
		public int stamp;
	}

	public class MpGame
	{
		public int game_id;
		public int gametype;
		public int attack_member_id;
		public int defend_member_id;
		public int result;
		public int stars;
		public int gold;
		public int lumber;
		public int rings;
		public int exp;
		public int loserings;
		public bool finished;
		public bool revenge;
		public DateTime created;
	}

	public class War
	{
		public int guild_war_id;
		public int guild_id_a;
		public int guild_id_b;
		// 0 challenged (not a war until answered), 1 active, 2 ended
		public int status;
		public int result;
		public int stars_a;
		public int stars_b;
		public DateTime start;
		public DateTime end;
		// the members whose castles the war has, each side's taken at its start
		public List<int> castles_a = new List<int>(), castles_b = new List<int>();
		public List<WarGame> games = new List<WarGame>();
	}

	public class WarGame
	{
		public int warstage_game_id;
		public int warstage_id;
		public int attack_member_id;
		public int defend_member_id;
		public int result;
		public int stars;
		public bool finished;
		public DateTime at;
	}

	public class PlayerState
	{
		public int member_id;
		public string access_token = "";
		public string uuid = "";
		public string nickname = "";
		public string invitecode = "";
		public int tutorial_step;

		public int coins;
		public int lumber;
		public int crystals;
		public int crystal_purchased;
		public int guild_point;
		public int rings;
		public int exp;
		public int userRank = 1;
		public int starterPurchased;
		public int stage_reward_clear;
		public int mp_win;
		public int mp_loss;
		public int mp_league = 1;
		public int mp_defend_win;
		public int mp_defend_loss;
		public int ticket5star;
		public int ticket6star;
		public int ticketdecide;
		public DateTime shieldUntil;
		public string transfer_code = "";
		public string transfer_until = "";
		public Dictionary<string, string> outcome = new Dictionary<string, string>();
		// rings won the week before the server's first week and in the first week before it started (seeded)
		public List<int> weekRings = new List<int>();
		// the Monday of the server's first week, and of the week the weekly ranking popup was last asked for
		public DateTime firstWeek;
		public DateTime rankingWeek;

		public uint nextUid = 1;
		public List<OwnedChar> chars = new List<OwnedChar>();
		public OwnedChar worker;
		public List<List<uint>> parties = new List<List<uint>>();
		public int defaultParty;
		public List<int> dicList = new List<int>();
		// evolution material id -> count
		public Dictionary<int, int> evosozai = new Dictionary<int, int>();

		public int nextBuildId = 1;
		public List<OwnedBuilding> buildings = new List<OwnedBuilding>();

		// stage or event stage id -> progress
		public Dictionary<int, StageProgress> stages = new Dictionary<int, StageProgress>();
		// the stage or game the player has opened and not yet sent the result of
		public int openStage;
		public int openEvent;

		public int nextPresentId = 1;
		public List<Present> presents = new List<Present>();
		public int nextInboxId = 1;
		public List<InboxMessage> inbox = new List<InboxMessage>();
		public List<int> dailyTaken = new List<int>();

		public List<Defender> defenders = new List<Defender>();
		public List<TowerPlace> towerPlaces = new List<TowerPlace>();

		public int guild_id;
		public int grank;
		public DateTime guildEnter;
		// when the player last asked the guild for troops
		public DateTime lastEngunRequest;
		public List<int> joinRequests = new List<int>();
		public int nextGuildId = 1;
		public List<Guild> guilds = new List<Guild>();
		public int nextStamp = 1;
		public List<BoardMessage> board = new List<BoardMessage>();
		public List<SentChar> sentChars = new List<SentChar>();

		public int nextGameId = 1;
		public List<MpGame> mpGames = new List<MpGame>();
		// "rp_<type>_<id>" -> replay bytes as sent
		public Dictionary<string, byte[]> replays = new Dictionary<string, byte[]>();

		public int nextWarId = 1;
		public List<War> wars = new List<War>();
	}
}
