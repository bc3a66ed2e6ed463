/// <summary>
/// The kind of battle the Game scene runs. The number is sent to the server (gametype, the
/// replay field rp_TYPE_ID) and saved in replays: the replay screens ask for 2 (multiplayer) and
/// 3 (guild war). NORMAL is the menu's start value, a stage battle.
/// </summary>
public enum BATTLE_TYPE
{
	STAGE = 0,
	EVENT = 1,
	MULTIP = 2,
	WAR = 3,

	NORMAL = STAGE,
}
