// A stand-in for Unity's player (the engine can't run here): starts the game and takes one
// command a line on standard input. End of input quits, as Application.Quit.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nanobot");
string resources = Path.Combine("001_NanobotUI", "Assets", "Resources");
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data") data = args[i + 1];
    else if (args[i] == "--resources") resources = args[i + 1];
    else { Console.Error.WriteLine("Usage: UnityPlayer [--data DIR] [--resources DIR]"); return 2; }
}

var player = new Player(Path.GetFullPath(data), Path.GetFullPath(resources));
player.Start(Assembly.Load("Nanobot.UI"));
string line;
while (!player.Quit && (line = Console.ReadLine()) != null)
{
    string output = player.Do(line);
    if (output.Length > 0) Console.WriteLine(output);
}
if (!player.Quit) Application.Quit();
return 0;
