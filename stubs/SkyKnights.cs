// Stand-in for the game SkyKnights: it only says that it started, and from which folder.
using System;
using System.IO;

static class SkyKnights
{
	static void Main() {
		string message = "SkyKnights started from " + AppDomain.CurrentDomain.BaseDirectory;
		Console.WriteLine(message);
		File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "started.txt"), message);
	}
}
