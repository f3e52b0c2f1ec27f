// Stand-in for Jotunn's console commands: a command registered with CommandManager goes into the
// game console's table of commands.
using System.Collections.Generic;

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;
        public abstract void Run(string[] args);
        public virtual List<string> CommandOptionList() => null;
    }
}

namespace Jotunn.Managers
{
    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        public void AddConsoleCommand(Entities.ConsoleCommand command) =>
            Terminal.commands[command.Name] = new Terminal.ConsoleCommand(command.Name, command.Help, command.Run);
    }
}
