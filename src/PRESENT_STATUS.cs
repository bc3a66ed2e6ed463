/// <summary>
/// userPresentData.status, the server's number for a present's state; no code names a value.
/// </summary>
public enum PRESENT_STATUS
{
}
