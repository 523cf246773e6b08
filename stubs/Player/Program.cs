// The Player, the game's start: does the Unity player's part on the engine stand-in. It loads
// Splash, then reads commands from standard input (see README).
using System;
using System.IO;

public static class Program
{
    /// <summary>The nearest folder above the program that holds Assets/Resources, or null.</summary>
    public static string RepoRoot()
    {
        for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
            if (Directory.Exists(Path.Combine(dir, "Assets", "Resources"))) return dir;
        return null;
    }

    public static void Main()
    {
        string root = RepoRoot();
        if (root != null) Environment.CurrentDirectory = root;
        Commands.Start();
        Commands commands = new Commands(Console.Out, true);
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try { commands.Execute(line); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) { Console.WriteLine("| cannot read: " + line); }
        }
    }
}
