// The stand-in game program: starts the game with BepInEx and the mod, then takes one command a
// line from standard input (see README.md).
using System;
using BepInEx;

namespace Host
{
    internal static class Program
    {
        static void Main()
        {
            var world = new World();
            Console.WriteLine("Stand-in game running. BepInEx config folder: " + Paths.ConfigPath);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Piped commands are echoed, so the output reads as a transcript.
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                // A command missing its numbers is told off rather than ending the game.
                try
                {
                    string output = world.Run(line);
                    if (output.Length > 0) Console.WriteLine(output);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("can't read \"" + line + "\": see README.md for the commands");
                }
            }
        }
    }
}
