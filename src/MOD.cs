/// <summary>
/// The menu header's modes, as UIHeader.SetHeaderMode takes them: NORMAL over the village (the
/// profile and the left menu), HOME over the pages with their own background (the tab bar),
/// CLOSE over the map (nothing).
/// </summary>
public class MOD
{
	public const int NORMAL = 0;
	public const int HOME = 1;
	public const int CLOSE = 2;
}
