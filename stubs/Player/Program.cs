// The start: `dotnet run --project stubs/Player [scene] [--returning] [--data <folder>]`; input lines come on standard input.
using System;
using Player;

public static class Program
{
	public static int Main(string[] args)
	{
		string scene = "Boot";
		string data = null;
		bool newPlayer = true;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--returning") newPlayer = false;
			else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
			else if (args[i] == "--edit" && i + 1 < args.Length) Scenes.editorChoice = args[++i];
			else scene = args[i];
		}
		GamePlayer player = new GamePlayer(data, newPlayer);
		player.Start(scene);
		player.Settle();
		Console.WriteLine(player.Screen());
		string line;
		while ((line = Console.In.ReadLine()) != null)
		{
			player.Send(line);
			player.Settle();
			Console.WriteLine(player.Screen());
		}
		player.Stop();
		return 0;
	}
}
