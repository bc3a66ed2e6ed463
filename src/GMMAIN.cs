/// <summary>
/// GameCurrentData.SceneID of the Menu scene (MenuMain) and of the battle scene (HomeMain).
/// </summary>
public static class GMMAIN
{
	public const int GMID_MENU = 0;
	public const int GMID_HOME = 1;
}
