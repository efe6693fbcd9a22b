/*
 * Drives a per-tick tranquilizer effect on the player from shared M4Tranq state: it turns potency
 * into a label, optionally shows a status overlay, starts a drunk camera when the player is hit by
 * the M4 rifle, and counts the effect down until the camera is reset.
 */
using System;

using GTA;
using GTA.Native;



public class TranqStep : Script
{
    
    
    private string PotencyDisplay = "Harmless";

    public TranqStep()
    {
        Tick += TranqStep_Tick;
        
        
        
    }

    

    private void TranqStep_Tick(object sender, EventArgs e)
    {

        // Later checks overwrite earlier ones, so the highest threshold reached wins: Potency 65
        // ends as "Strong", and a negative value keeps the previous label.
        if (M4Tranq.Potency >= 0) { PotencyDisplay = "Harmless"; } 
        if (M4Tranq.Potency >= 20) { PotencyDisplay = "Weak"; }
        if (M4Tranq.Potency >= 40) { PotencyDisplay = "Mild"; }
        if (M4Tranq.Potency >= 60) { PotencyDisplay = "Strong"; }
        if (M4Tranq.Potency >= 80) { PotencyDisplay = "Fatal"; }


        if (M4Tranq.ShowInfo)
        {
            Game.DisplayText(
                "Active Tranquilizer Darts - " + M4Tranq.TranqVictims.Count.ToString() + "\n" +
                "TranqTime - " + ((int)M4Tranq.TranqTime).ToString() + "\n" +
                "Potency - " + PotencyDisplay  + "\n" +
                "Dosage - " + (M4Tranq.Dosage / 100d).ToString() + "mg" + "\n" +
                "Peds Have Tranquilizers - " + M4Tranq.PedCanHave.ToString() + "\n" +             
                "Heli Cops Have Tranquilizers - " + M4Tranq.HeliCanHave.ToString() + "\n" +
                "Boat Cops Have Tranquilizers - " + M4Tranq.BoatCanHave.ToString() + "\n" +
                "Other Cops Have Tranquilizers - " + M4Tranq.FootCopCanHave.ToString()
                );
        }
        

        if (Player.Character.HasBeenDamagedBy(Weapon.Rifle_M4))
        {
            // Clearing the recorded damage stops the same hit from restarting the effect on the
            // next tick.
            Function.Call("CLEAR_CHAR_LAST_WEAPON_DAMAGE", Player.Character);

            if(Game.CurrentCamera.Exists())
            {
                M4Tranq.Tranq = true;
                M4Tranq.TranqTime = M4Tranq.AIDosage;

                // The cast truncates, so a TranqTime of 7.9 gives a 7000 ms drunk camera.
                Function.Call("SET_DRUNK_CAM", Game.CurrentCamera, 0.3f, (int)M4Tranq.TranqTime * 1000);

            }
        }
        if(M4Tranq.Tranq) 
        { 

            // At 0.06 per tick, a TranqTime of 6 goes below zero after 101 ticks.
            M4Tranq.TranqTime -= .06d;

            if (M4Tranq.TranqTime < 0) { 
                
                // Resets the camera, zeroes the timer and clears the flag so the countdown stops.
                Function.Call("SET_DRUNK_CAM", Game.CurrentCamera, 1f, 1); M4Tranq.TranqTime = 0; M4Tranq.Tranq = false; 
            }
        }



    }
}
