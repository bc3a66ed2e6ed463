using System;

/// <summary>
/// One character the player owns (userCharDataObject.charList, and the worker).
/// </summary>
public class userCharData
{
	public int cardID;
	public UInt32 uniqueID;
	public int level;
	public int exp;
	public int stamina;
}
