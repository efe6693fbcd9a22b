// Stand-in for the game's peds, their weapons and Euphoria behaviours, and the natives that src/
// calls: only the members that src/ uses, acting on the world in Game.cs.
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace GTA
{
    public class Ped
    {
        public readonly string Name;
        public int Health = 100;
        public bool isRagdoll, isGettingUp;
        public int Accuracy = 50;
        public bool CowerInsteadOfFleeing = true;
        public PedType PedType;
        public Vehicle CurrentVehicle;
        public Vector3 Position;
        /// <summary>The weapon of the last hit that the ped remembers, if any.</summary>
        public Weapon? LastDamage;
        public readonly WeaponCollection Weapons = new WeaponCollection();
        public readonly Euphoria Euphoria;
        public readonly dynamic Metadata = new Metadata();

        public Ped(string name)
        {
            Name = name;
            Euphoria = new Euphoria(this);
        }

        public bool isAlive { get { return Health > 0; } }

        public bool isAliveAndWell { get { return isAlive; } }

        public bool Exists() { return this == Script.Player.Character || World.Peds.Contains(this); }

        public bool HasBeenDamagedBy(Weapon weapon) { return LastDamage == weapon; }
    }

    public class Metadata : DynamicObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool Contains(string name) { return values.ContainsKey(name); }

        public override bool TryGetMember(GetMemberBinder binder, out object result) { return values.TryGetValue(binder.Name, out result); }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            values[binder.Name] = value;
            return true;
        }
    }

    public class WeaponSlot
    {
        public int Ammo;
    }

    public class WeaponCollection
    {
        public readonly WeaponSlot AssaultRifle_M4 = new WeaponSlot(), AssaultRifle_AK47 = new WeaponSlot();

        public void RemoveAll() { AssaultRifle_M4.Ammo = AssaultRifle_AK47.Ammo = 0; }
    }

    public class Euphoria
    {
        public readonly Behaviour BodyBalance, LeanToPosition;

        public Euphoria(Ped ped)
        {
            BodyBalance = new Behaviour(ped, "balances");
            LeanToPosition = new Behaviour(ped, "leans");
        }
    }

    /// <summary>A Euphoria behaviour: started, it ragdolls the ped.</summary>
    public class Behaviour
    {
        private readonly Ped ped;
        private readonly string action;
        public bool ApplyAsForce;
        public float Amount;
        public Vector3 Position;

        public Behaviour(Ped ped, string action)
        {
            this.ped = ped;
            this.action = action;
        }

        /// <summary>
        /// Here Start only sets isRagdoll and prints. Amount, Position and ApplyAsForce change
        /// nothing, unlike in the game, where they shape the Euphoria motion.
        /// </summary>
        public void Start()
        {
            ped.isRagdoll = true;
            Console.WriteLine(ped.Name + " " + action);
        }
    }
}

namespace GTA.Native
{
    public static class Function
    {
        public static void Call(string name, params object[] args) { Call<object>(name, args); }

        /// <summary>
        /// This knows four native names and throws for any other, while the game's Call passes any
        /// name on; the model checks here just compare the name with "heli" or "boat".
        /// </summary>
        public static T Call<T>(string name, params object[] args)
        {
            switch (name)
            {
                case "SET_DRUNK_CAM":
                    Console.WriteLine("drunk camera " + args[1] + " for " + args[2] + " ms");
                    return default(T);
                case "CLEAR_CHAR_LAST_WEAPON_DAMAGE":
                    ((Ped)args[0]).LastDamage = null;
                    return default(T);
                case "IS_THIS_MODEL_A_HELI":
                    return (T)(object)((string)args[0] == "heli");
                case "IS_THIS_MODEL_A_BOAT":
                    return (T)(object)((string)args[0] == "boat");
                default:
                    throw new NotSupportedException(name);
            }
        }
    }
}
