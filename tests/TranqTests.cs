/*
 * Runs M4Tranq and TranqStep through Host's text commands, then checks M4Tranq's static fields,
 * the peds' fields and metadata, the text DisplayText left and the lines written to standard
 * output. The world, the player and the script state all sit in static fields that every test
 * shares, so the constructor resets them before each test; xUnit builds a new instance of the
 * class for each one. A Host is built only after that reset, so the scripts it creates start from
 * the cleared state.
 */
using System;
using System.IO;
using System.Linq;
using GTA;
using Xunit;

public class TranqTests
{
    private readonly Host host;
    private readonly StringWriter screen = new StringWriter();

    public TranqTests()
    {
        World.Peds.Clear();
        Script.Player = new Player();
        M4Tranq.TranqVictims.Clear();
        M4Tranq.NextStumble.Clear();
        M4Tranq.Tranq = false;
        M4Tranq.TranqTime = 0;
        M4Tranq.BeatSound = new System.Media.SoundPlayer();
        // Output goes to screen, so a test can search everything the stubs printed, in order, with
        // lines ending in "\n".
        Console.SetOut(screen);
        host = new Host();
    }

    private void Run(params string[] lines) { foreach (var line in lines) { host.Run(line); } }

    private static Ped Ped(string name) { return World.Peds.Single(p => p.Name == name); }

    [Fact]
    public void Settings_are_read_clamped_and_a_missing_key_keeps_its_default()
    {
        // Script's constructor reads GetType().Name + ".ini" from the scripts folder, so this is
        // the file that new M4Tranq() reads. The finally block puts the shipped text back so that
        // later tests see the shipped settings.
        var ini = Path.Combine(Game.InstallFolder, "scripts", "M4Tranq.ini");
        var shipped = File.ReadAllText(ini);
        M4Tranq.BlackOut = false;
        try
        {
            File.WriteAllText(ini, "[variables]\nPlayer Dart Potency=150\nPlayer Tranquilizer Dosage=-5\nAI Dart Potency=-3\nAI Tranquilizer Dosage=12.5\n");
            new M4Tranq();
            // Worked through: a potency of 150 comes back as 100 and -3 as 0, a dosage of -5 as
            // 0.0, and 12.5 is kept. Black Out has no key in the file, so the test expects its
            // default, true, even though it was set to false first.
            Assert.Equal(new object[] { 100, 0.0, 0, 12.5, true }, new object[] { M4Tranq.Potency, M4Tranq.Dosage, M4Tranq.AIPotency, M4Tranq.AIDosage, M4Tranq.BlackOut });
        }
        finally { File.WriteAllText(ini, shipped); }
    }

    [Fact]
    public void Info_overlay_shows_darts_time_potency_label_dosage_and_flags()
    {
        M4Tranq.ShowInfo = true;
        M4Tranq.Potency = 65;
        // A single dart hit and a single tick. The test expects potency 65 to show as "Strong" and
        // the dosage as 0.3mg.
        Run("ped a civ", "hit a", "tick 1");
        Assert.Equal("Active Tranquilizer Darts - 1\nTranqTime - 0\nPotency - Strong\nDosage - 0.3mg\nPeds Have Tranquilizers - True\n"
            + "Heli Cops Have Tranquilizers - True\nBoat Cops Have Tranquilizers - True\nOther Cops Have Tranquilizers - True", Game.Text);
    }

    [Fact]
    public void A_ped_within_80_hit_gets_the_dose_once_a_hit_and_a_second_hit_adds_to_it()
    {
        Run("ped a civ", "ped far civ", "hit a", "hit far");
        // Peds are placed 5 from the origin, where the player stands. Moving 'far' to 100 puts it
        // past the 80 named in the test, so its hit must not dose it.
        Ped("far").Position = new Vector3 { X = 100 };
        Run("tick 1", "tick 1");
        Assert.Equal(20, Ped("a").Accuracy);
        Assert.Single(M4Tranq.TranqVictims);
        Run("hit a", "tick 1");
        Assert.Single(M4Tranq.TranqVictims);
        // The expected dose is 30 for each of the two hits, with 0.06 drained twice across the
        // three ticks.
        Assert.Equal(30 - 0.06 - 0.06 + 30, (double)Ped("a").Metadata.PedTranqTime, 6);
        Assert.False(Ped("far").Metadata.Contains("PedTranqTime"));
    }

    [Fact]
    public void A_sedated_ped_stumbles_loses_health_and_leaves_the_list_when_the_dose_runs_out()
    {
        M4Tranq.Potency = 100;
        M4Tranq.Dosage = 3;
        // With potency 100 and dosage 3, the dose is expected to run out within 60 ticks. It
        // should leave PedTranqTime at exactly 0.0, not negative.
        Run("ped a civ", "hit a", "tick 60");
        Assert.Contains("a leans", screen.ToString());
        Assert.True(Ped("a").Health < 100);
        Assert.Empty(M4Tranq.TranqVictims);
        Assert.Equal(0.0, (double)Ped("a").Metadata.PedTranqTime);
    }

    [Fact]
    public void Queued_stumbles_each_move_one_step_a_tick_leaning_again_at_29_and_ending_at_10()
    {
        Run("ped a civ", "ped b civ", "ped c civ");
        var steps = new[] { 38, 29, 10 };
        for (int i = 0; i < 3; i++)
        {
            // Metadata is dynamic, so this assignment creates the waitone key through
            // TrySetMember.
            World.Peds[i].Metadata.waitone = steps[i];
            M4Tranq.NextStumble.Add(World.Peds[i]);
        }
        // 'c' starts ragdolled so that the test can see its stumble end and clear the flag.
        Ped("c").isRagdoll = true;
        Run("tick 1");
        // Expected: 38 takes one step to 37, 29 jumps to 18 and leans 'b' again, and 10 goes to
        // -1, which ends the stumble and drops 'c' from NextStumble.
        Assert.Equal(new[] { 37, 18, -1 }, World.Peds.Select(p => (int)p.Metadata.waitone));
        Assert.Equal(new[] { false, true, false }, World.Peds.Select(p => p.isRagdoll));
        Assert.Equal(new[] { "a", "b" }, M4Tranq.NextStumble.Select(p => p.Name).OrderBy(n => n));
    }

    [Fact]
    public void Victims_that_die_or_are_gone_leave_the_list()
    {
        Run("ped a civ", "ped b civ", "hit a", "hit b", "tick 1", "kill a");
        // 'a' has Health 0 and 'b' is no longer in World.Peds, so Exists() is false for it. One
        // more tick must drop both from the list.
        World.Peds.Remove(Ped("b"));
        Run("tick 1");
        Assert.Empty(M4Tranq.TranqVictims);
    }

    [Fact]
    public void A_darted_player_is_sedated_until_the_time_drains_then_the_camera_is_reset()
    {
        M4Tranq.AIDosage = 0.1;
        Run("hit player", "tick 1");
        Assert.True(M4Tranq.Tranq);
        // With AIDosage 0.1, a single tick is enough to sedate the player. The second tick drains
        // the dose and resets the camera with 1 and 1 ms.
        Assert.Contains("drunk camera 0.3", screen.ToString());
        Run("tick 1");
        Assert.False(M4Tranq.Tranq);
        Assert.Contains("drunk camera 1 for 1 ms", screen.ToString());
    }

    [Fact]
    public void A_sedated_player_sways_with_black_out_and_dying_ends_the_sedation()
    {
        M4Tranq.AIPotency = 100;
        Run("hit player", "tick 1");
        // The loop stops at 500 ticks, so the test fails instead of hanging if the player never
        // leans.
        for (int i = 0; i < 500 && !screen.ToString().Contains("player leans"); i++) { Run("tick 1"); }
        Assert.Contains("screen fades out over 20000 ms\nplayer balances\nplayer leans\nplayer leans\nscreen fades in", screen.ToString());
        // The stub's Behaviour.Start only ever sets isRagdoll to true, so a false here means the
        // scripts cleared it.
        Assert.False(Script.Player.Character.isRagdoll);
        Run("kill player", "tick 1");
        Assert.False(M4Tranq.Tranq);
        // Once the player dies, the camera is expected to be reset and then a 2000 ms fade out to
        // follow.
        Assert.EndsWith("drunk camera 1 for 1 ms\nscreen fades out over 2000 ms\n", screen.ToString());
    }

    [Fact]
    public void M4s_are_swapped_for_AK47s_where_the_setting_is_false_and_other_loadouts_stay()
    {
        M4Tranq.FootCopCanHave = M4Tranq.HeliCanHave = M4Tranq.BoatCanHave = M4Tranq.PedCanHave = false;
        Run("ped foot cop foot m4", "ped heli cop heli m4", "ped boat cop boat m4", "ped walker civ m4", "ped car cop car m4", "ped unarmed civ", "tick 1");
        M4Tranq.PedCanHave = true;
        Run("ped kept civ m4", "tick 1");
        // Expected: the foot, heli and boat cops and the armed civilian go from M4 to 200 AK47
        // rounds. The cop in the car model, the unarmed ped and 'kept', which was created after
        // PedCanHave was turned back on, keep what they had.
        Assert.Equal(new[] { "0/200", "0/200", "0/200", "0/200", "100/0", "0/0", "100/0" },
            World.Peds.Select(p => p.Weapons.AssaultRifle_M4.Ammo + "/" + p.Weapons.AssaultRifle_AK47.Ammo));
    }
}
