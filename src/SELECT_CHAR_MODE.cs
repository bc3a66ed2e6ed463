/// <summary>
/// What the menu's character pick is for (MenuMain.selCharMode).
/// </summary>
public enum SELECT_CHAR_MODE
{
	ENHANCE,
}
