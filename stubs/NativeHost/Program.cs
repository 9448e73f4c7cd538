// Stand-in for the native host program: reads tasks from standard input, one per line, and prints
// each reply. "--alive <period ms>" puts alive arguments in the task buffer's header.
using System;
using System.Linq;

int alive = Array.IndexOf(args, "--alive");
var host = new NativeHost(alive >= 0 ? new[] { args[alive + 1] } : null);
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0 || line.TrimStart().StartsWith('#'))
        continue;
    if (line.Trim() == "alive")
    {
        Console.WriteLine("alive counter: " + host.AliveCounter);
        continue;
    }
    Console.WriteLine("> " + line.Trim());
    Console.WriteLine(host.Run(line));
}
