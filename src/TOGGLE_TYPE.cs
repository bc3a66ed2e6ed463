/// <summary>
/// An on/off setting as it is kept in PlayerPrefs (0 off, 1 on).
/// </summary>
public enum TOGGLE_TYPE
{
	OFF,
	ON,
}
