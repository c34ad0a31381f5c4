// The start: does Unity's part for the game's scripts. Until the game's scenes can be built (the
// runtime issue), it loads the game's assembly, runs the frames it is told to, and ends on quit.
using System;
using UnityEngine;

static class Program
{
    static int Main()
    {
        var game = typeof(SeltaNix.SeltaNixChunksHolder).Assembly;
        Console.WriteLine("Loaded " + game.GetName().Name + " (" + game.GetTypes().Length + " types)");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") { Application.Quit(); break; }
            if (words[0] == "frames" && words.Length == 2)
            {
                for (int i = int.Parse(words[1]); i > 0; i--) Runtime.Frame();
                Console.WriteLine("frame " + Time.frameCount);
            }
            else Console.WriteLine("unknown command: " + line);
        }
        return 0;
    }
}
