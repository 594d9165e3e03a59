// The engine's part: sets the screen, registers the scenes, loads the first one and then plays
// the commands read from standard input (see README.md).
using System;
using StandIn;

public static class Program
{
	public static void Main(string[] args)
	{
		Player player = Player.Boot(args.Length > 0 ? args[0] : "Main");
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			if (line.Trim() == "") continue;
			try { player.Command(line); }
			catch (Exception e) { Console.Error.WriteLine(e.Message); }
		}
	}
}
