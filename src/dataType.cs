/// <summary>
/// downloadItemObject.type: what a downloaded file is.
/// </summary>
public class dataType
{
	// An asset bundle, kept in a folder per platform ("/a" Android, "/i" iOS).
	public const int DL_BUNDLE = 1;
}
