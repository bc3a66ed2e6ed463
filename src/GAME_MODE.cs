/// <summary>
/// userStageDataObjectStage.gamemode, the server's number for a stage's goal; saved in replays.
/// DLGGameResult reads 0 as the castle goal, 1 wipe out, 2 the chieftain, 3 defend the fort, and
/// the event list opens the catapult (gold) and slinger (ore) bonus stages for 9 and 10.
/// CONQUER and STANDARD are the other names the code gives the castle mode (multiplayer sets
/// gamemode 0 and HomeMain plays it as BASE).
/// </summary>
public enum GAME_MODE
{
	BASE = 0,
	ANNIHILATE = 1,
	ASSASINATE = 2,
	DEFEND = 3,
	GOLDSHOOT = 9,
	ORESHOOT = 10,

	CONQUER = BASE,
	STANDARD = BASE,
}
