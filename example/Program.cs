// Plays the game from commands typed or piped in, one a line, until their end, `quit` or the game's Exit.
using System;

var host = new Host();
for (string line; !host.Quit && (line = Console.ReadLine()) != null && line.Trim() != "quit";)
    host.Run(line);
