/// <summary>
/// Game-wide definitions.
/// </summary>
public static class Global
{
	/// <summary>
	/// LocalStrings.LANG: 0 is Japanese, the language the scenes are authored in.
	/// </summary>
	public enum LANGUAGES
	{
		JAPANESE = 0,
		ENGLISH = 1,
	}
}
