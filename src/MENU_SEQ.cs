/// <summary>
/// Steps of a menu page change in MenuMain and VisitMain.
/// </summary>
public enum MENU_SEQ
{
	START,
	LOAD_PAGE,
	FADE_IN_PAGE,
	SHOWING_PAGE,
	FADE_OUT_PAGE,
	DESTROY_PAGE,
	QUIT,
}
