// Stand-in for the game and its .NET script host: only the members that src/ calls, acting on a
// small world held in memory. What a player would see happen prints one line to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace GTA
{
    public enum Weapon { Rifle_M4 }

    public enum PedType { Civilian, Cop }

    public class Script
    {
        public static Player Player = new Player();
        public event EventHandler Tick;
        public readonly SettingsFile Settings;

        public Script()
        {
            Settings = new SettingsFile(Path.Combine(Game.InstallFolder, "scripts", GetType().Name + ".ini"));
        }

        public void RaiseTick() { Tick?.Invoke(this, EventArgs.Empty); }

        /// <summary>
        /// This sleeps the calling thread. In the game, Wait lets frames keep running, but here
        /// nothing else happens until it returns.
        /// </summary>
        public void Wait(int ms) { Thread.Sleep(ms); }

        public static bool Exists(Vehicle vehicle) { return vehicle != null; }
    }

    /// <summary>Reads name=value lines under [section] lines; the default where any is missing.</summary>
    public class SettingsFile
    {
        private readonly string path;

        public SettingsFile(string path) { this.path = path; }

        private string Value(string name, string section)
        {
            string current = null;
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                var pair = line.Split('=');
                if (line.StartsWith("[")) { current = line.Trim().Trim('[', ']'); }
                else if (current == section && pair.Length == 2 && pair[0].Trim() == name) { return pair[1].Trim(); }
            }
            return null;
        }

        public int GetValueInteger(string name, string section, int defaultValue)
        {
            int value;
            return int.TryParse(Value(name, section), out value) ? value : defaultValue;
        }

        public float GetValueFloat(string name, string section, float defaultValue)
        {
            float value;
            return float.TryParse(Value(name, section), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public bool GetValueBool(string name, string section, bool defaultValue)
        {
            bool value;
            return bool.TryParse(Value(name, section), out value) ? value : defaultValue;
        }
    }

    public class Camera
    {
        public bool Exists() { return true; }
    }

    public static class Game
    {
        public static readonly string InstallFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        public static readonly Camera CurrentCamera = new Camera();
        /// <summary>The text that DisplayText left on the screen.</summary>
        public static string Text = "";

        /// <summary>
        /// This only stores the text, which Host prints for "show"; the game's DisplayText draws it
        /// on the screen.
        /// </summary>
        public static void DisplayText(string text) { Text = text; }

        /// <summary>
        /// This prints and returns at once whatever wait is. In the game, with wait set, the call
        /// returns only after the fade has finished.
        /// </summary>
        public static void FadeScreenOut(int ms, bool wait) { Console.WriteLine("screen fades out over " + ms + " ms"); }

        public static void FadeScreenIn(int ms, bool wait) { Console.WriteLine("screen fades in over " + ms + " ms"); }
    }

    public static class World
    {
        /// <summary>Every ped in the world but the player's own.</summary>
        public static readonly List<Ped> Peds = new List<Ped>();

        public static Ped[] GetPeds(Vector3 position, float radius)
        {
            return Peds.Prepend(Script.Player.Character).Where(p => p.Position.DistanceTo(position) <= radius).ToArray();
        }
    }

    public class Player
    {
        public readonly Ped Character = new Ped("player");
    }

    public class Vehicle
    {
        public string Model;
    }

    public struct Vector3
    {
        private static readonly Random random = new Random();
        public float X, Y, Z;

        public Vector3 Around(float distance)
        {
            double angle = random.NextDouble() * 2 * Math.PI;
            return new Vector3 { X = X + distance * (float)Math.Cos(angle), Y = Y + distance * (float)Math.Sin(angle), Z = Z };
        }

        public float DistanceTo(Vector3 other)
        {
            float x = X - other.X, y = Y - other.Y, z = Z - other.Z;
            return (float)Math.Sqrt(x * x + y * y + z * z);
        }
    }
}
