/// <summary>
/// Sound effect numbers (clip SE_n of the sound bank) of the home village screen.
/// </summary>
public enum sfx
{
	button_cancel = 3,
	hud_menu_open = 4,
	hud_menu_close = 5,
	hud_gold_recieve = 6,
	hud_resource_recieve = 7,
	hud_build_lvup = 8,
}
