// Stand-in for the game's script host, and the start: builds the scripts as the host does, then
// plays the game from commands read on standard input, one a line (README.md lists them).
using System;
using System.Linq;

namespace GTA
{
    public class Host
    {
        public readonly Script[] Scripts = { new M4Tranq(), new TranqStep() };

        private static void Main()
        {
            var host = new Host();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try { host.Run(line); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
        }

        private static Ped Find(string name)
        {
            return name == "player" ? Script.Player.Character : World.Peds.First(p => p.Name == name);
        }

        public void Run(string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case "ped":
                    var ped = new Ped(words[1]) { PedType = words[2] == "cop" ? PedType.Cop : PedType.Civilian, Position = new Vector3().Around(5) };
                    var model = words.Skip(3).FirstOrDefault(w => w != "foot" && w != "m4");
                    ped.CurrentVehicle = model == null ? null : new Vehicle { Model = model };
                    ped.Weapons.AssaultRifle_M4.Ammo = words.Contains("m4") ? 100 : 0;
                    World.Peds.Add(ped);
                    break;
                case "hit":
                    Find(words[1]).LastDamage = Weapon.Rifle_M4;
                    break;
                case "kill":
                    Find(words[1]).Health = 0;
                    break;
                case "tick":
                    for (int i = int.Parse(words[1]); i > 0; i--)
                    {
                        foreach (var script in Scripts) { script.RaiseTick(); }
                    }
                    break;
                case "show":
                    Console.WriteLine(Game.Text);
                    foreach (var p in World.Peds.Prepend(Script.Player.Character))
                    {
                        string dose = p.Metadata.Contains("PedTranqTime") ? ", PedTranqTime " + ((double)p.Metadata.PedTranqTime).ToString("0.00") : "";
                        Console.WriteLine(p.Name + ": health " + p.Health + ", ragdoll " + p.isRagdoll + ", accuracy " + p.Accuracy
                            + ", M4 " + p.Weapons.AssaultRifle_M4.Ammo + ", AK47 " + p.Weapons.AssaultRifle_AK47.Ammo + dose);
                    }
                    break;
                default:
                    throw new ArgumentException("unknown command: " + line);
            }
        }
    }
}
