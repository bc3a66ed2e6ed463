/// <summary>
/// charCardDataObject.element, the server's element id: the evolve screen draws ids 0 to 4 as
/// fire, water, earth, light and dark.
/// </summary>
public enum ELEMENT
{
	FIRE = 0,
	WATER = 1,
	EARTH = 2,
	LIGHT = 3,
	DARK = 4,
}
