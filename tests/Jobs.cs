// A test a job (figures from ../shared/jobs.md), through the plug-in's own Awake as the loader and the stand-in game
// join it in the start (example/Program.cs), then the branches the jobs rest on.
// Each test runs again in a load context of its own, with fresh copies of the stand-ins, the plug-in and the start,
// so that hooks never pile on hooks, and in a working folder of its own, for its config file.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using EntityStates.Mage.Weapon;
using RoR2;
using Telbevan;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Checks the plug-in's figures end to end: each test boots the game through Program, with default
/// settings or with config lines written first by Start, then compares a summary from a Program.J
/// method or pokes run and team state directly. Elsewhere reruns every test in a new assembly load
/// context and temporary working folder, so static state, hook subscriptions and the config file
/// begin fresh each time. The outer call returns at once and only the inner copy does the work.
/// </summary>
public class Jobs
{
    /// <summary>
    /// Expected J6 summary with every balancing change applied; set against Unedited, each
    /// differing field is one edit, e.g. FireTazer 2 becomes 6 and ChargeGrenades 2 becomes 100.
    /// </summary>
    const string Edited = "J6 Flamethrower 27/0.5/8/2.6, FireTazer 6, FireBarrage 0.1/12/0.8/5/1, FireGrenade 7/2200, skill 62 Roll 3/True/4.5/0.05, ChargeGrenades 100, EngiMissilePainter 8, ArrowRain 3, FireHook 1, FireYankHook 3, Minigun 1.8/1.5/1.7, FireEmbers 3";
    /// <summary>
    /// The same summary with the game's values untouched, as when every survivor and monster toggle
    /// is off.
    /// </summary>
    const string Unedited = "J6 Flamethrower 20/1/4/2, FireTazer 2, FireBarrage 0.2/3/1/1/0.2, FireGrenade 5/1000, skill 62 Roll 1/False/4/0.3, ChargeGrenades 2, EngiMissilePainter 5, ArrowRain 2, FireHook 4, FireYankHook 4, Minigun 1/1/2, FireEmbers 2";

    /// <summary>Runs the calling test in a fresh load context and working folder; false when already there.</summary>
    static bool Elsewhere([CallerMemberName] string test = null)
    {
        // In the copied assembly the load context is Fresh, not Default, so this returns false and
        // the test body runs; in the default one the method sets up the copy instead.
        if (AssemblyLoadContext.GetLoadContext(typeof(Jobs).Assembly) != AssemblyLoadContext.Default) return false;
        // The working folder is process-wide, which is why the assembly turns off test
        // parallelization; each test gets its own temporary folder so config files never carry
        // over between tests.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        // Loading through Fresh yields a separate Jobs type with its own statics; the method is
        // found by the caller's name, which CallerMemberName supplies.
        var copy = new Fresh().LoadFromAssemblyPath(typeof(Jobs).Assembly.Location).GetType(nameof(Jobs));
        // Reflection wraps a failing assertion in TargetInvocationException; rethrowing the inner
        // exception with its captured stack lets xunit report the real failure.
        try { copy.GetMethod(test).Invoke(Activator.CreateInstance(copy), null); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        // True tells the outer test to return, its work having been done by the copy.
        return true;
    }

    /// <summary>
    /// Loads the four listed assemblies again from the test output folder into this context;
    /// returning null for any other name lets the default context supply it, so framework and xunit
    /// types stay shared.
    /// </summary>
    class Fresh : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name) => new[] { "Stubs", "AllaRio", "example", "tests" }.Contains(name.Name)
            ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }

    /// <summary>Starts the game with these lines in the plug-in's config file.</summary>
    static void Start(params string[] config)
    {
        // Relative to the per-test folder set by Elsewhere; the file has to exist before
        // Program.Load, since the config is read during loading.
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllLines("BepInEx/config/dev.Telbevan.AllaRio.cfg", config);
        Program.Load();
    }

    /// <summary>
    /// Bomb states other than the Novabomb ones, used to show that only ChargeNovabomb and
    /// ThrowNovabomb get new values.
    /// </summary>
    class ChargeIcebomb : BaseChargeBombState { }
    class ThrowIcebomb : BaseThrowBombState { }

    [Fact]
    public void J1_config_is_written_and_its_values_read_at_the_next_start()
    {
        if (Elsewhere()) return;
        // 0.25 parses and is kept; "lots" cannot be parsed, so the boss entry falls back to its
        // default 0.7, which is both written back to the file and read as the value.
        Start("[Difficulty]", "MonsterHPScalingMod = 0.25", "BossHPScalingMod = lots");
        Assert.Equal("J1 config BepInEx/config/dev.Telbevan.AllaRio.cfg: 26 entries, MonsterHPScalingMod = 0.25", Program.J1());
        string file = File.ReadAllText("BepInEx/config/dev.Telbevan.AllaRio.cfg");
        // Checks the written layout: section header, blank line, description and default comments,
        // then the entry, with \n line endings.
        Assert.Contains("[Survivor_MUL-T]\n\n## Percentage of full barrier gained per connecting tick of MUL-T's saw. (0.0125 = default)\n# Default value: 0.0125\nSawBarrierGainAmount = 0.0125\n", file);
        Assert.Contains("BossHPScalingMod = 0.7\n", file);
        Assert.Equal(0.7f, AllaRio.bossHPScaling.Value);
    }

    [Fact]
    public void J2_monster_and_boss_HP_per_level_and_survivor_move_speed()
    {
        if (Elsewhere()) return;
        Program.Load();
        // Monsters keep half the per-level HP and shield (33 to 16.5, 10 to 5), bosses 0.7 of it
        // (23.1 and 7), matching the BossHPScalingMod default; other bodies are unchanged.
        Assert.Equal("J2 HP/shield per level 33/10 becomes: monster 16.5/5, boss 23.1/7, neutral 33/10; base move speed: survivor 8.5, neutral 7", Program.J2());
    }

    [Fact]
    public void J3_multiplayer_difficulty_scaling()
    {
        if (Elsewhere()) return;
        Program.Load();
        Assert.Equal("J3 4 players, scaling 2, 600 s, 2 stages cleared: difficulty 3.455, compensated 3.455, target monster level 7.08, monster team level 7", Program.J3());
        // Baseline: one player, no time and no stages cleared leave every figure at 1.
        Assert.Equal("J3 1 players, scaling 2, 0 s, 0 stages cleared: difficulty 1.000, compensated 1.000, target monster level 1.00, monster team level 1", Program.J3(1, 0f, 0));
    }

    [Fact]
    public void J3_monster_level_is_only_raised_and_only_on_the_server()
    {
        if (Elsewhere()) return;
        Program.Load();
        var run = Program.NewRun();
        run.selectedDifficulty = DifficultyIndex.Normal;
        run.participatingPlayerCount = 4;
        run.runStopwatch = 600f;
        // Level 9 must survive the recalculation, since the monster level is only ever raised,
        // never lowered.
        TeamManager.instance.SetTeamLevel(TeamIndex.Monster, 9);
        run.RecalculateDifficultyCoefficentInternal();
        Assert.Equal(9u, TeamManager.instance.GetTeamLevel(TeamIndex.Monster));
        // As a client the recalculation leaves the level alone, so 1 stays 1 even with 4 players
        // and 600 s on the clock.
        NetworkServer.active = false;
        TeamManager.instance.SetTeamLevel(TeamIndex.Monster, 1);
        run.RecalculateDifficultyCoefficentInternal();
        Assert.Equal(1u, TeamManager.instance.GetTeamLevel(TeamIndex.Monster));
    }

    [Fact]
    public void J3_off_switch_leaves_the_games_own_calculation()
    {
        if (Elsewhere()) return;
        Start("[Compatability]", "DisableMPDiffScalingChanges = true");
        // With the switch on, the game's own formula gives 4.279 for the same 4 players and 600 s
        // where the plug-in gives 3.455.
        Assert.Contains("difficulty 4.279, compensated 4.279,", Program.J3());
    }

    [Fact]
    public void J4_experience_and_money_multipliers()
    {
        if (Elsewhere()) return;
        Start("[Difficulty]", "SurvivorEXPMultiplier = 1.5", "SurvivorMoneyMultiplier = 1.5");
        // 100 × 1.5 = 150 and 25 × 1.5 = 37.5, shown as 38; the Monster team gets no multiplier.
        Assert.Equal("J4 100 experience and 25 money given: Player team gets 150 and 38, Monster team 100 and 25", Program.J4());
        AllaRio.survivorEXPMultiplier.Value = 1f;
        // A value far beyond float precision, added to the 150 already held, must arrive exactly,
        // so at a multiplier of 1 the amount cannot pass through a float.
        TeamManager.instance.GiveTeamExperience(TeamIndex.Player, 123456789012345678);
        Assert.Equal(123456789012345678u + 150, TeamManager.instance.teamExperience[(int)TeamIndex.Player]);
    }

    [Fact]
    public void J5_object_cost_exponent()
    {
        if (Elsewhere()) return;
        Program.Load();
        Assert.Equal("J5 chest of base cost 25 at difficulty coefficient 2 costs 59", Program.J5());
    }

    [Fact]
    public void J5_the_configured_exponent_replaces_the_games_constant()
    {
        if (Elsewhere()) return;
        Start("[Difficulty]", "ObjectCostExponent = 1.5");
        // With exponent 1.5, 25 × 2^1.5 ≈ 70.7 is shown as 70, so the cost is rounded down.
        Assert.EndsWith("costs 70", Program.J5());
    }

    [Fact]
    public void J6_balance_edits_are_made_once_a_session()
    {
        if (Elsewhere()) return;
        Program.Load();
        Assert.Equal(Edited, Program.J6());
        // A second call must give the same text: the edits are applied once per session, not again
        // on each call.
        Assert.Equal(Edited, Program.J6());
    }

    [Fact]
    public void J6_survivor_and_monster_toggles_off_leave_their_parts_alone()
    {
        if (Elsewhere()) return;
        // These toggles together bring every J6 figure back to the Unedited values.
        Start("[Balancing]", "MonsterBalancing = false", "ArtificerChanges = false", "CaptainChanges = false", "CommandoChanges = false", "EngineerChanges = false", "HuntressChanges = false", "LoaderChanges = false");
        Assert.Equal(Unedited, Program.J6());
    }

    [Fact]
    public void J6_skill_toggles_off_leave_their_skills_alone()
    {
        if (Elsewhere()) return;
        // Only Flamethrower, Roll, FireBarrage and FireGrenade keep game values; every other field
        // matches Edited.
        Start("[Survivor_Artificer]", "FlamethrowerChanges = false", "[Survivor_Commando]", "RollChanges = false", "SuppressiveFireChanges = false", "GrenadeChanges = false");
        Assert.Equal("J6 Flamethrower 20/1/4/2, FireTazer 6, FireBarrage 0.2/3/1/1/0.2, FireGrenade 5/1000, skill 62 Roll 1/False/4/0.3, ChargeGrenades 100, EngiMissilePainter 8, ArrowRain 3, FireHook 1, FireYankHook 3, Minigun 1.8/1.5/1.7, FireEmbers 3", Program.J6());
    }

    [Fact]
    public void J6_another_skill_at_index_62_is_left_alone()
    {
        if (Elsewhere()) return;
        // The skill at index 62 is named Slide here instead of Roll; the Roll edits must then not
        // be applied, so the index alone does not pick the skill.
        Program.Load("Slide");
        Assert.Contains("skill 62 Slide 1/False/4/0.3,", Program.J6());
    }

    [Fact]
    public void J7_artificer()
    {
        if (Elsewhere()) return;
        Program.Load();
        Assert.Equal("J7 at attack speed 1.5, after two flamethrowers: max distance 40, effect scale 2, impact 2, tracer 2, shot spread 2.5; ChargeNovabomb duration 3, ThrowNovabomb damage 30, force 12000", Program.J7());
    }

    [Fact]
    public void J7_flamethrower_changes_off()
    {
        if (Elsewhere()) return;
        Start("[Survivor_Artificer]", "FlamethrowerChanges = false");
        // With flamethrower changes off, distance stays 20, scales stay 1 and spread stays 0,
        // against 40, 2 and 2.5 when on.
        Assert.Contains("max distance 20, effect scale 1, impact 1, tracer 1, shot spread 0;", Program.J7());
    }

    [Fact]
    public void J7_other_bomb_states_are_untouched()
    {
        if (Elsewhere()) return;
        Program.Load();
        Program.NewRun();
        var machine = Program.Body(TeamIndex.Player).gameObject.AddComponent<EntityStateMachine>();
        var charge = new ChargeIcebomb();
        var thrown = new ThrowIcebomb();
        // Setting the states on a machine runs whatever the plug-in hooks there; these other
        // subclasses must come out with base values 1.5, 6 and 2000.
        machine.SetState(charge);
        machine.SetState(thrown);
        Assert.Equal((1.5f, 6f, 2000f), (charge.baseDuration, thrown.maxDamageCoefficient, thrown.force));
    }

    [Fact]
    public void J8_commando()
    {
        if (Elsewhere()) return;
        Program.Load();
        Assert.Equal("J8 phase round damage 6.5, velocity 220, fire frequency 120; grenade pitch -7.5, damage 9, force 3500, velocity 60, blast radius 14, impact scale 12.5, timer after impact False, destroy on enemy True, lifetime 2.5; dodge buff 3: 0.4 s, speed 7 to 1.5 over 0.4 s, roll speed 70, slowing 137.5/s", Program.J8());
    }

    [Fact]
    public void J8_no_roll_iframes_at_zero()
    {
        if (Elsewhere()) return;
        Start("[Survivor_Commando]", "RolliFrameAmount = 0");
        // A zero amount gives no dodge buff at all, shown as none, while the roll's speed figures
        // are unchanged.
        Assert.EndsWith("dodge buff 3: none, speed 7 to 1.5 over 0.4 s, roll speed 70, slowing 137.5/s", Program.J8());
    }

    [Fact]
    public void J9_loader_grapple()
    {
        if (Elsewhere()) return;
        Program.Load();
        Assert.Equal("J9 at move speed 10: FireHook reach 105/105, acceleration 70/7.5; FireYankHook reach 90/90, acceleration 50/5", Program.J9());
    }

    [Fact]
    public void J10_mult()
    {
        if (Elsewhere()) return;
        Program.Load();
        Assert.Equal("J10 scrap launcher damage 4.5, blast radius 14, impact scale 2; buzzsaw, full barrier 100: 1.25 after a hit, 0 more after a miss", Program.J10());
    }

    [Fact]
    public void J10_no_saw_barrier_at_zero()
    {
        if (Elsewhere()) return;
        Start("[Survivor_MUL-T]", "SawBarrierGainAmount = 0");
        // Zero gain gives no barrier after a hit, against 1.25 of 100 at the 0.0125 default.
        Assert.EndsWith("buzzsaw, full barrier 100: 0 after a hit, 0 more after a miss", Program.J10());
    }

    [Fact]
    public void J11_primacy_is_offered()
    {
        if (Elsewhere()) return;
        Program.Load();
        Assert.Equal("J11 artifacts: Artifact of Sacrifice, Artifact of Primacy (Items become scarce but powerful. Survivors gain greater strength with levels. Icons, top/right: RGBA(0.5, 0.5, 0.5, 1)/RGBA(0, 0, 0, 1) and RGBA(1, 0, 0, 1)/RGBA(0, 0, 0, 1))", Program.J11());
    }

    [Fact]
    public void J11_primacy_is_not_offered_when_disabled()
    {
        if (Elsewhere()) return;
        Start("[Artifacts]", "EnablePrimacy = false");
        // Only Sacrifice remains in the artifact list.
        Assert.Equal("J11 artifacts: Artifact of Sacrifice", Program.J11());
    }

    [Fact]
    public void J12_primacy_in_a_run()
    {
        if (Elsewhere()) return;
        Program.Load();
        Assert.Equal("J12 Primacy on: survivor per level HP 66, shield 0, regen 0.4, jump 0.57, damage 6, attack speed 0.04, move speed 0.1, crit 1, armor 0.5; 1 item gives 3; chest of base 25 at coefficient 2 costs 178; printer of 1 white item costs 3", Program.J12());
        // With Primacy off, survivors gain nothing extra per level, one item gives 1 and the chest
        // costs 59 as in J5, against 178 with it on.
        Assert.Equal("J12 Primacy off: survivor per level HP 0, shield 0, regen 0, jump 0, damage 0, attack speed 0, move speed 0, crit 0, armor 0; 1 item gives 1; chest of base 25 at coefficient 2 costs 59; printer of 1 white item costs 1", Program.J12(false));
    }

    [Fact]
    public void J13_primacy_on_the_server()
    {
        if (Elsewhere()) return;
        Program.Load();
        Assert.Equal("J13 4 players, cards of 1 credit: 200 credits buy 66 (Chest x59, BrokenTurret x7) from cards Chest 10, BrokenDrone 0, BrokenTurret 2; 6 credits buy 4; with Sacrifice, 200 credits buy 66 and 10000 kills drop 151", Program.J13());
        Program.NewRun();
        // A run from NewRun alone buys one object per credit: 200 credits, 200 objects.
        Assert.Equal(200, Program.Populate(200).spawnedObjects.Count);
    }

    [Fact]
    public void J13_sacrifice_alone_keeps_its_own_rules()
    {
        if (Elsewhere()) return;
        Program.Load();
        // J13(false) leaves Primacy out: with Sacrifice alone, 200 credits buy 100 rather than 66,
        // and 10000 kills drop 484 rather than 151.
        Assert.EndsWith("with Sacrifice, 200 credits buy 100 and 10000 kills drop 484", Program.J13(false));
    }

    [Fact]
    public void J13_a_client_does_not_subscribe()
    {
        if (Elsewhere()) return;
        Program.Load();
        NetworkServer.active = false;
        // On a client the plug-in adds no handler, so population keeps one object per 1-credit
        // card.
        Assert.Contains("200 credits buy 200 (", Program.J13());
    }

    [Fact]
    public void J13_each_stage_begin_reseeds_the_artifacts_rng_from_the_runs()
    {
        if (Elsewhere()) return;
        Program.Load();
        var run = Program.NewRun();
        // A fixed seed makes the expected generator reproducible: the artifact's generator must be
        // seeded with the first ulong drawn from the run's treasure generator.
        run.treasureRng = new Xoroshiro128Plus(42);
        run.BeginStage();
        var expected = new Xoroshiro128Plus(new Xoroshiro128Plus(42).nextUlong);
        // The private static field is read by reflection; one matching draw from each generator
        // shows the seeds agree.
        var artifactRng = (Xoroshiro128Plus)typeof(Artifact_Primacy).GetField("treasureRng", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.Equal(expected.nextUlong, artifactRng.nextUlong);
    }

    [Fact]
    public void J14_debug_stage_messages()
    {
        if (Elsewhere()) return;
        var host = new GameObject("AllaRio");
        // Deactivated first so AddComponent does not run Awake yet; the private debug flag is set
        // in between, and SetActive(true) then runs Awake with it on.
        host.SetActive(false);
        typeof(AllaRio).GetField("debug", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host.AddComponent<AllaRio>(), true);
        host.SetActive(true);
        // The plug-in has already been woken by hand here, so only the catalogs are built rather
        // than calling Program.Load.
        Program.BuildCatalogs();
        Assert.Equal("J14 chat when a stage begins: Difficulty Coefficient: 1 | 1 / Monster Level: 1", Program.J14());
    }

    [Fact]
    public void J14_no_messages_without_debug()
    {
        if (Elsewhere()) return;
        Program.Load();
        // Without the debug flag nothing is sent to chat when a stage begins.
        Assert.Equal("J14 chat when a stage begins: none", Program.J14());
    }
}
