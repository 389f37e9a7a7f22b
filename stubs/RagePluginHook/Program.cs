// Stand-in for the RAGE Plugin Hook program, the game and its player: loads a plugin, runs its entry point
// in a GameFiber, then reads one command a line from standard input and ticks the game as it says.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Rage;
using Rage.Attributes;

namespace RagePluginHook
{
    public static class Program
    {
        private static readonly Dictionary<string, int> Words = new Dictionary<string, int>
        {
            ["vehicle"] = 7, ["delete"] = 2, ["player"] = 6, ["key"] = 2, ["hold"] = 3, ["wait"] = 2, ["frame"] = 1, ["world"] = 1,
        };

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: RagePluginHook.exe PLUGIN.dll");
                return 2;
            }
            // Here the plugin's path comes from the command line; RAGE Plugin Hook loads plugins
            // from its Plugins folder.
            Assembly assembly = Assembly.LoadFrom(args[0]);
            PluginAttribute plugin = assembly.GetCustomAttribute<PluginAttribute>();
            if (plugin == null)
            {
                Console.WriteLine(args[0] + " has no Rage.Attributes.Plugin attribute");
                return 2;
            }
            int dot = plugin.EntryPoint.LastIndexOf('.');
            MethodInfo entryPoint = assembly.GetType(plugin.EntryPoint.Substring(0, dot), true).GetMethod(plugin.EntryPoint.Substring(dot + 1));
            GameFiber.StartNew(() => entryPoint.Invoke(null, null));
            Game.Tick();
            Game.Tick(); // the fibers that the entry point started reach their loops

            string line;
            // Here the world, the player and the keys are set by lines of standard input, where
            // RAGE Plugin Hook takes them from the running game.
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length > 0) Run(words);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    Console.WriteLine("Skipped \"" + line + "\": " + e.Message);
                }
            }
            return 0;
        }

        private static void Run(string[] words)
        {
            if (!Words.TryGetValue(words[0], out int count)) throw new ArgumentException("unknown command " + words[0]);
            if (words.Length != count) throw new ArgumentException(words[0] + " takes " + (count - 1) + " values");
            Ped player = Game.LocalPlayer.Character;
            switch (words[0])
            {
                case "vehicle":
                    Vehicle spawned = Plate(words[2]);
                    if (spawned == null) World.Vehicles.Add(spawned = new Vehicle(words[1], words[2]));
                    spawned.Position = Position(words, 3);
                    spawned.Speed = Number(words[6]);
                    break;
                case "delete":
                    (Plate(words[1]) ?? throw new ArgumentException("no vehicle " + words[1])).Delete();
                    break;
                case "player":
                    if (words[5] != "in" && words[5] != "out") throw new ArgumentException("in or out, not " + words[5]);
                    player.Position = Position(words, 1);
                    player.Heading = Number(words[4]);
                    player.InVehicle = words[5] == "in";
                    break;
                case "key":
                    Game.Tick(Key(words[1]), true);
                    break;
                case "hold":
                    Keys key = Key(words[1]);
                    int ticks = int.Parse(words[2]);
                    for (int i = 0; i < ticks; i++) Game.Tick(key, i == 0);
                    break;
                case "wait":
                    for (float time = Number(words[1]) * 1000; time > 0; time -= Game.TickMilliseconds) Game.Tick();
                    break;
                case "frame":
                    Game.Tick();
                    Game.Drawn.ForEach(Console.WriteLine);
                    break;
                default:
                    Console.WriteLine($"player at {player.Position} heading {Game.Number(player.Heading)} " + (player.InVehicle ? "in a vehicle" : "on foot"));
                    World.Vehicles.ForEach(v => Console.WriteLine($"vehicle {v.LicensePlate} {v.Model.Name} at {v.Position} speed {Game.Number(v.Speed)}" + (v.IsPersistent ? " persistent" : "")));
                    World.Blips.ForEach(b => Console.WriteLine($"blip \"{b.Name}\" {b.Color.Name} on " + ((b.Entity as Vehicle)?.LicensePlate ?? "the player")));
                    break;
            }
        }

        private static Vehicle Plate(string plate) => World.Vehicles.Find(vehicle => vehicle.LicensePlate == plate);

        private static Keys Key(string name) => (Keys)Enum.Parse(typeof(Keys), name, true);

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static Vector3 Position(string[] words, int first) => new Vector3(Number(words[first]), Number(words[first + 1]), Number(words[first + 2]));
    }
}
