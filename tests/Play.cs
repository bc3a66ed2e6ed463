using Player;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game in-process as the player does, against its own server stand-in and data folder.
public static class Play
{
	// Boots and answers the download popup: a returning player lands in the Menu scene, a new one in the tutorial battle.
	public static GamePlayer Boot(bool newPlayer = false, string dataFolder = null)
	{
		GamePlayer p = new GamePlayer(dataFolder, newPlayer);
		p.Start();
		p.Settle();
		if (p.Find("DLGConfirm") != null) p.Send("DLGConfirm Close 1");
		p.Settle();
		return p;
	}

	// Sends the input lines a player's taps would, each after the game settles.
	public static void Input(GamePlayer p, params string[] lines)
	{
		foreach (string line in lines)
		{
			p.Send(line);
			p.Settle();
		}
	}

	public static T Get<T>(GamePlayer p) where T : Component
	{
		T[] all = Object.FindObjectsOfType<T>();
		return all.Length > 0 ? all[0] : null;
	}
}
