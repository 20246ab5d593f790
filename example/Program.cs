using System;
using SearchModExample;

// The host: SearchMod loaded as MelonLoader loads it, a game with the areas of the file named by
// the first argument, and the player's steps from standard input, one a line.
Console.OutputEncoding = System.Text.Encoding.UTF8;
var host = new Host();
host.LoadAreas(args[0]);
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0) continue;
    Console.WriteLine("> " + line);
    Console.Write(host.Step(line) ?? "");
}
