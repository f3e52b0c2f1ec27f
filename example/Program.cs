// The host example: starts the game, loads the plug-in as the loader would, enters the world, then
// reads lines from standard input until it ends and turns each into a call on the World.
using System.Globalization;
using System.Linq;

World.Start();
// With the argument "scythes" the example caller of ActiveCombatApi is loaded after the plug-in.
BepInEx.Bootstrap.Chainloader.LoadPlugins(args.Contains("scythes")
    ? [typeof(ActiveCombat.ActiveCombatPlugin), typeof(ScythesPlugin)] : [typeof(ActiveCombat.ActiveCombatPlugin)]);
World.Enter();

string line;
while ((line = System.Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith('#')) continue;
    string[] w = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
    string Arg(int i) => i < w.Length ? w[i].ToLowerInvariant() : null;
    float Num(int i, float fallback = 0f) => i < w.Length && float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : fallback;
    switch (w[0].ToLowerInvariant())
    {
        case "wait": World.Wait(Num(1)); break;
        case "attack": World.Attack(false); break;
        case "secondary": World.Attack(true); break;
        case "dodge": World.Dodge(); break;
        case "jump": World.Jump(); break;
        case "run": World.Run(Arg(1) == "on"); break;
        case "block": World.Block(Arg(1) == "on"); break;
        case "move": World.Move(Num(1), Num(2)); break;
        case "hit": World.Hit(Num(1), Arg(2)); break;
        case "fall": World.Fall(Num(1), Arg(2) == "jump"); break;
        case "equip": World.Equip(w.Length > 1 ? w[1] : "", Arg(2)); break;
        case "eat": World.Eat(w.Length > 1 ? w[1] : ""); break;
        case "sheathe": World.Sheathe(); break;
        case "tooltip": World.Tooltip(w.Length > 1 ? w[1] : "", (int)Num(2, 1f)); break;
        case "spawn":
            int level = System.Array.IndexOf(w, "level") is int at && at > 0 ? (int)Num(at + 1, 1f) : 1;
            World.Spawn(w.Length > 1 ? w[1] : "", Num(2), level, System.Array.IndexOf(w, "boss") > 0, System.Array.IndexOf(w, "alerted") > 0);
            break;
        case "skill": World.Skill(w.Length > 1 ? w[1] : "", Num(2)); break;
        case "die": World.Die(Arg(1) ?? "normal"); break;
        case "stats": World.Stats(); break;
        default: World.Command(line); break;
    }
}
