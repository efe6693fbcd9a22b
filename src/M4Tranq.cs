/*
 * Turns M4 rifle hits into a tranquilizer effect and controls which characters may carry the M4.
 * On every tick, Tranq_Tick first advances the stumbles queued on the last tick. It then runs
 * Tranquilizer to drain each victim's dose and start random stumbles. Last, it scans peds within
 * 80 units of the player, adding Dosage to any ped the M4 has damaged and swapping M4s for AK-47s
 * on peds the settings exclude. The static lists and each ped's Metadata carry state between
 * ticks: PedTranqTime holds a ped's remaining dose and waitone drives the stumble steps.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Native;
using System.Media;
public class M4Tranq : Script {
	/// <summary>
	/// Peds with a dose still running; an entry leaves once its dose reaches zero or the ped dies
	/// or no longer exists.
	/// </summary>
	public static List<Ped> TranqVictims = new List<Ped>();
	/// <summary>
	/// While set, Tranquilizer makes the player stumble at random; it and TranqTime are cleared
	/// when the player dies.
	/// </summary>
	public static bool Tranq = false;
	public static double TranqTime = 0;
	
	public static int Potency = 25;
	public static double Dosage = 30;
	
	public static int AIPotency = 25;
	public static double AIDosage = 30;
	
	public static bool ShowInfo = false;
	public static bool BlackOut = false;
	
	public static bool HeliCanHave = false;
	public static bool BoatCanHave = false;
	public static bool FootCopCanHave = false;
	public static bool PedCanHave = false;
	
	/// <summary>
	/// Peds due for their next stumble step on the following tick; PedStumble appends to it.
	/// </summary>
	public static List<Ped> NextStumble = new List<Ped>();
	
	String SoundFolder = Game.InstallFolder + "\\scripts\\sounds\\";
	public static SoundPlayer BeatSound = new SoundPlayer();
	Random Rand = new Random();
	
	public M4Tranq ()
	{
		BeatSound.SoundLocation = SoundFolder + "Heartbeat.wav";
		BeatSound.Load();
		
		// Clamping keeps 102 - Potency between 2 and 102 and 125 - AIPotency between 25 and 125,
		// so the chance ranges below are never empty.
		Potency = Settings.GetValueInteger("Player Dart Potency", "variables", 25);
		if(Potency > 100) { Potency = 100; }
		if(Potency < 0) { Potency = 0; }
		
		Dosage = Settings.GetValueFloat("Player Tranquilizer Dosage", "variables", 30);
		if(Dosage < 0) { Dosage = 0; }
		
		AIPotency = Settings.GetValueInteger("AI Dart Potency", "variables", 25);
		if(AIPotency > 100) { AIPotency = 100; }
		if(AIPotency < 0) { AIPotency = 0; }
		
		AIDosage = Settings.GetValueFloat("AI Tranquilizer Dosage", "variables", 30);
		if(AIDosage < 0) { AIDosage = 0; }
		
		BlackOut = Settings.GetValueBool("Black Out", "variables", true);
		
		HeliCanHave = Settings.GetValueBool("Heli Cops Have", "variables", true);
		BoatCanHave = Settings.GetValueBool("Boat Cops Have", "variables", true);
		FootCopCanHave = Settings.GetValueBool("Other Cops Have", "variables", true);
		PedCanHave = Settings.GetValueBool("Pedestrians Have", "variables", true);
		
		ShowInfo = Settings.GetValueBool("ShowInfo", "advanced", false);
		
		Tick += Tranq_Tick;
	}
	
	public void Tranquilizer()
	{
		if(Tranq)
		{
			if(Player.Character.isAlive) {
				// Rand.Next(0, n) returns 0..n-1, so this fires about once in n ticks; with
				// AIPotency 25, n is 100. The Wait calls below hold this script for about a second
				// while the player staggers.
				if(Rand.Next(0, 125 - AIPotency) == 5) {
					if(BlackOut) {
						Game.FadeScreenOut(20000, false);
					}
					BeatSound.Play();
					Player.Character.Euphoria.BodyBalance.Start();
					Player.Character.Euphoria.LeanToPosition.ApplyAsForce = true;
					Player.Character.Euphoria.LeanToPosition.Amount = 1;
					Player.Character.Euphoria.LeanToPosition.Position = Player.Character.Position.Around(1);
					Player.Character.Euphoria.LeanToPosition.Start();
					Wait(500);
					Player.Character.Euphoria.LeanToPosition.Position = Player.Character.Position.Around(1);
					Player.Character.Euphoria.LeanToPosition.Start();
					if(BlackOut) {
						Game.FadeScreenIn(5, false);
					}
					Wait(500);
					Player.Character.isRagdoll = false;
				}
			} else {
				// On the player's death the effect ends with the heartbeat, drunk camera and
				// fade-out, and both fields are reset so this branch runs only once.
				BeatSound.Play();
				Function.Call("SET_DRUNK_CAM", Game.CurrentCamera, 1.0f, 1);
				Game.FadeScreenOut(2000, false);
				TranqTime = 0;
				Tranq = false;
			}
		}
		// Walking backwards lets RemoveAt drop an entry without skipping the one after it.
		for (int i = TranqVictims.Count - 1; i >= 0; i--)
		{
			if(TranqVictims[i].Exists())
			{
			if(TranqVictims[i].isAliveAndWell) {
				
				// With Potency 25 the range is 0..76, so a stumble starts about once every 77
				// ticks; setting waitone to 50 enters the first step of PedStumble.
				if(Rand.Next(0, 102 - Potency) == 1) {
					TranqVictims[i].Metadata.waitone = 50;
					PedStumble(TranqVictims[i]);	
				}
					
				// Each tick drains 0.06, so a single dose of 30 lasts 500 ticks.
				TranqVictims[i].Metadata.PedTranqTime -= 0.06;
				if(TranqVictims[i].Metadata.PedTranqTime < 0) {
					TranqVictims[i].Metadata.PedTranqTime = 0;
					TranqVictims.RemoveAt(i);
				}
			} else {
				TranqVictims.RemoveAt(i);
			}
			} else {
				TranqVictims.RemoveAt(i);
			}
		}
	}
	/// <summary>
	/// Runs one step of a countdown kept in waitone, called once per tick through NextStumble.
	/// Traced from 50: the first call leans the ped and leaves 38, the call at 29 leans again and
	/// leaves 18, and the call at 10 ends the ragdoll and leaves -1, so the ped is not queued
	/// again.
	/// </summary>
	public void PedStumble(Ped Victim)
	{
		if(Victim.Exists())
		{
		if(Victim.Metadata.waitone >= 40) {
			if(Victim.isRagdoll || Victim.isGettingUp) {
				// A ped that is already down when a new stumble begins loses 2 health.
				Victim.Health -= 2;
			}
			Victim.Euphoria.BodyBalance.Start();
			Victim.Euphoria.LeanToPosition.ApplyAsForce = true;
			Victim.Euphoria.LeanToPosition.Amount = 1;
			Victim.Euphoria.LeanToPosition.Position = Victim.Position.Around(1);
			Victim.Euphoria.LeanToPosition.Start();
			Victim.Metadata.waitone = 39;
			}
		if(Victim.Metadata.waitone < 30 && Victim.Metadata.waitone > 20) {
			Victim.Euphoria.LeanToPosition.Position = Victim.Position.Around(1);
			Victim.Euphoria.LeanToPosition.Start();
			Victim.Metadata.waitone = 19;
			}
		if(Victim.Metadata.waitone <= 10) {
			Victim.isRagdoll = false;
			Victim.Metadata.waitone = 0;
			}
		Victim.Metadata.waitone -= 1;
		if(Victim.Metadata.waitone >= 1) {
			NextStumble.Add(Victim);
		} else {
			Victim.isRagdoll = false;
		}
		}
	}
	
	void Tranq_Tick (object sender, EventArgs e)
	{
		// Queued stumbles advance before new ones are started, so each victim moves one step per
		// tick. Walking the queue from its end leaves the entries that PedStumble appends for the
		// next tick.
		for (int i = NextStumble.Count - 1; i >= 0; i--)
		{
			PedStumble(NextStumble[i]);
			NextStumble.RemoveAt(i);
		}
		Tranquilizer();
		
		foreach (Ped Haj in World.GetPeds(Player.Character.Position, 80))
		{
			if(Haj.Exists())
			{
			if(Haj != Player.Character && Haj.HasBeenDamagedBy(Weapon.Rifle_M4))
			{
				// Clearing the damage record stops the same hit from adding another dose on the
				// next tick.
				Function.Call("CLEAR_CHAR_LAST_WEAPON_DAMAGE", Haj);
				Haj.Accuracy = 20;
				// Hits stack: a second hit at Dosage 30 adds 30 to whatever remains.
				if(Haj.Metadata.Contains("PedTranqTime")) {
					Haj.Metadata.PedTranqTime += Dosage;
				} else {
					Haj.Metadata.PedTranqTime = Dosage;
					Haj.CowerInsteadOfFleeing = false;
				}
				if(!TranqVictims.Contains(Haj)) { TranqVictims.Add(Haj); }
			}
			if(Haj.isAliveAndWell) {
				// Only peds that are alive and well are checked. An M4 is swapped for an AK-47
				// with 200 rounds when the matching setting is off and the ped has M4 ammo. Cops
				// in vehicles that are neither helicopters nor boats are left alone.
				if(Haj.PedType == PedType.Cop) {
					if(!Exists(Haj.CurrentVehicle)) {
						if(!(FootCopCanHave)) {
							if(Haj.Weapons.AssaultRifle_M4.Ammo >= 1) {
								Haj.Weapons.RemoveAll();
								Haj.Weapons.AssaultRifle_AK47.Ammo = 200;
							}
						}
					} else {
						if(Function.Call<bool>("IS_THIS_MODEL_A_HELI", Haj.CurrentVehicle.Model)) {
							if(!(HeliCanHave)) {
								if(Haj.Weapons.AssaultRifle_M4.Ammo >= 1) {
									Haj.Weapons.RemoveAll();
									Haj.Weapons.AssaultRifle_AK47.Ammo = 200;
								}
							}
						}
						if(Function.Call<bool>("IS_THIS_MODEL_A_BOAT", Haj.CurrentVehicle.Model)) {
							if(!(BoatCanHave)) {
								if(Haj.Weapons.AssaultRifle_M4.Ammo >= 1) {
									Haj.Weapons.RemoveAll();
									Haj.Weapons.AssaultRifle_AK47.Ammo = 200;
								}
							}
						}
					}
				} else {
					// The player is skipped so the player's own M4 is kept.
					if(Haj != Player.Character) {
						if(!(PedCanHave)) {
							if(Haj.Weapons.AssaultRifle_M4.Ammo >= 1) {
								Haj.Weapons.RemoveAll();
								Haj.Weapons.AssaultRifle_AK47.Ammo = 200;
							}
						}
					}
				}
			}
		}
		}
	}
}
