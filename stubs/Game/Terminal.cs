// Stand-in for the game's Terminal: the console's table of commands, by name, and the typed line
// that runs one (the first word names it, the rest are its arguments; help lists them).
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Terminal : UnityEngine.MonoBehaviour
{
    public void Print(string text) => System.Console.WriteLine(text);

    public void TryRunCommand(string text)
    {
        string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        if (commands.TryGetValue(words[0], out ConsoleCommand command)) command.Action(words.Skip(1).ToArray());
        else if (words[0] == "help") Print(string.Join("\n", commands.Values.Select(c => c.Command + " - " + c.Description)));
        else Print("Unknown command: " + words[0]);
    }

    public static readonly Dictionary<string, Terminal.ConsoleCommand> commands = new Dictionary<string, Terminal.ConsoleCommand>();

    public class ConsoleCommand
    {
        public ConsoleCommand(string command, string description, Action<string[]> action)
        {
            Command = command;
            Description = description;
            Action = action;
        }

        public string Command;
        public string Description;
        public Action<string[]> Action;
    }
}
