// The start: stand-in for the Unity player. Loads NameEntry (or the scene named as the argument)
// and reads one command a line from standard input. --server URL points AppInfoManager at the
// version server (default http://127.0.0.1:5080).
using System;
using Player;

string scene = "NameEntry";
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--server" && i + 1 < args.Length) Host.ServerUrl = args[++i].TrimEnd('/');
    else scene = args[i];
}

Host.Start(scene);
string line;
while ((line = Console.ReadLine()) != null)
{
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    if (!Host.Execute(line)) break;
}
