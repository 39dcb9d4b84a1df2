using System;
using UnityEngine;

/// <summary>
/// Starts the game in the menu and reads the player's commands, one a line, until the input ends
/// or the game quits. The first argument names the save file, written when the game ends.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var game = new Game(args.Length > 0 ? args[0] : "playerprefs.txt");
        Console.WriteLine("scene " + Application.loadedLevelName);
        string line;
        while (!Application.is_quit && (line = Console.ReadLine()) != null)
        {
            string output = game.Run(line).TrimEnd();
            if (output.Length > 0)
            {
                Console.WriteLine(output);
            }
        }
        if (Application.is_quit)
        {
            Console.WriteLine("quit");
        }
        // The engine writes the preferences to disk when the game ends.
        PlayerPrefs.Save();
    }
}
