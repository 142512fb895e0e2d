// The start: loads FeteTimer as Dalamud would, then reads typed lines until `quit` (see README.md).
using System;
using Dalamud;

var host = new PluginHost(args.Length > 0 ? args[0] : "config", Console.Out);
host.Load<FeteTimer.Plugin>();
while (host.Run(Console.ReadLine() ?? "quit"))
{
}
