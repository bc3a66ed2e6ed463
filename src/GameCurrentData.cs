/// <summary>
/// What the scenes hand each other: the scene now running, the battle picked in the menu, where
/// the menu should open after a battle, and the camera and settings values the battle reads.
/// </summary>
public static class GameCurrentData
{
	// Battle camera heights (RTSCam3): the lowest and highest, for mode 0 (the overview the
	// battle starts in) and mode 1 (the close view). DEF_0 is the defense scene, in mode 0.
	public const float CAM_MODE_0_LOW = 1037.617f;
	public const float CAM_MODE_0_HIGH = 6759.304f;
	public const float CAM_MODE_1_LOW = 412.7f;
	public const float CAM_MODE_1_HIGH = 1515.804f;
	public const float DEF_0_LOW = CAM_MODE_0_LOW;
	public const float DEF_0_HIGH = CAM_MODE_0_HIGH;

	// 1 hides a squad's drawn path once the battle starts.
	public static int SETTING_HIDEPATHS = 0;
	public static float charScaling = 1f;

	// -1 Boot, 0 Menu, 1 Game, 2 SetDefense, 3 Visit, 4 replay: each main class sets its own.
	public static int SceneID = -1;

	// The battle to load: set by the menu before it loads the Game scene.
	public static BATTLE_TYPE battle = BATTLE_TYPE.STAGE;
	public static int AreaIndex;
	public static int StageIndex;
	public static int EventID;
	public static int EventArIndex;
	public static int WarStageID;
	// Party tick, or -1 for none.
	public static int partyID;
	public static int friendID;
	public static int friendCharID;
	public static int friendCharLvl;
	public static bool autoBattle;
	public static bool IsEditMode;

	// The stage background prefab (area * 100 + background) and its area.
	public static int stage_bg_index;
	public static int stage_bg_area;

	// From the battle result: where the menu opens next (ids, 0 none; NextArena 1 multiplayer,
	// 2 guild war) and what to announce.
	public static int NextArea;
	public static int NextStage;
	public static int NextEvent;
	public static int NextEventAr;
	public static int NextArena;
	public static bool AreaCleared;
	public static int RankUp;
	public static int LeagueUp;
	public static int LeagueBefore;

	// The menu gets the player's data again when it starts.
	public static bool ReloadUserData;

	/// <summary>
	/// The stage the battle is fought on, found from the battle type and the indexes above.
	/// </summary>
	public static userStageDataObjectStage GetCurrentStage()
	{
		switch (battle)
		{
		case BATTLE_TYPE.EVENT:
			return DataMaster.instance.userData.eventData.GetEventByID(EventID);
		case BATTLE_TYPE.MULTIP:
			return DataMaster.instance.multipData.stageDat;
		case BATTLE_TYPE.WAR:
			return DataMaster.instance.warDetail.GetStageByID(WarStageID);
		default:
			return DataMaster.instance.userData.stageData.areas[AreaIndex].stages[StageIndex];
		}
	}

	/// <summary>
	/// Clears where the menu should open, once it has opened there.
	/// </summary>
	public static void ResetMenuParams()
	{
		NextArea = 0;
		NextStage = 0;
		NextEvent = 0;
		NextEventAr = 0;
		NextArena = 0;
	}
}
