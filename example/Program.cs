// The start: plays the host's part. The loader loads the plug-in, whose input is its config file,
// BepInEx/config/dev.Telbevan.AllaRio.cfg under the working folder (written at the first start), then the
// stand-in game plays what each job needs and one line is printed a job.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using EntityStates.ClayBruiser.Weapon;
using EntityStates.Commando;
using EntityStates.Commando.CommandoWeapon;
using EntityStates.Loader;
using EntityStates.Mage.Weapon;
using EntityStates.Toolbot;
using RoR2;
using RoR2.Artifacts;
using RoR2.Projectile;
using RoR2.Skills;
using Telbevan;
using UnityEngine;
using static System.FormattableString;

/// <summary>
/// Main runs J1 to J14 in order on one process, so the shared prefabs below, the static state
/// fields, the catalogs and the chat log all carry over from one job to the next; each job that
/// needs a run starts with NewRun, and the outputs of later jobs can depend on earlier ones.
/// </summary>
public static class Program
{
    // Prefabs are shared by every use, as the game's are.
    static readonly GameObject flamethrowerEffect = new GameObject("Flamethrower effect");
    /// <summary>
    /// Whatever is changed on one of these prefabs while a state enters stays on it for later
    /// entries and later jobs, just as flamethrowerEffect is handed to both Flamethrower states in
    /// J7.
    /// </summary>
    static readonly GameObject fmjProjectile = Prefab("FMJ", typeof(ProjectileSimple), typeof(ProjectileOverlapAttack));
    static readonly GameObject grenadeProjectile = Prefab("Grenade", typeof(ProjectileSimple), typeof(ProjectileImpactExplosion));
    static readonly GameObject hookProjectile = Prefab("Hook", typeof(ProjectileGrappleController));
    static readonly GameObject yankHookProjectile = Prefab("Yank hook", typeof(ProjectileGrappleController));
    static readonly GameObject scrapProjectile = Prefab("Scrap", typeof(ProjectileImpactExplosion));

    public static void Main()
    {
        Load();
        // J3, J12 and J13 have optional parameters, so as method groups they do not convert to
        // Func<string>; the lambdas call them with their defaults.
        foreach (var job in new Func<string>[] { J1, J2, () => J3(), J4, J5, J6, J7, J8, J9, J10, J11, () => J12(), () => J13(), J14 })
            Console.WriteLine(job());
    }

    /// <summary>What the game does at start-up: the loader loads the plug-ins, then the catalogs are built.</summary>
    public static void Load(string skill62 = "Roll")
    {
        // The plug-in components are created before BuildCatalogs fills the skill and artifact
        // catalogs, so at creation the plug-in sees the catalogs as they were before this call.
        Chainloader.LoadPlugins(typeof(AllaRio).Assembly);
        BuildCatalogs(skill62);
    }

    /// <summary>
    /// skill62 lets a caller choose the name given to skill index 62, so the same jobs can be run
    /// with a different skill in that slot.
    /// </summary>
    public static void BuildCatalogs(string skill62 = "Roll")
    {
        // Builds 64 SkillDefs, indexes 0 to 63: index 62 takes skill62, 10 is "FireHook", 11 is
        // "FireYankHook" and every other index i gets "Skill" + i, so index 5 is "Skill5"; J6
        // finds 62 by index and the two hooks by name.
        SkillCatalog.allSkillDefs = Enumerable.Range(0, 64).Select(i => new SkillDef { skillName = i == 62 ? skill62 : i == 10 ? "FireHook" : i == 11 ? "FireYankHook" : "Skill" + i }).ToArray();
        ArtifactCatalog.Init();
        // The static Flamethrower effect prefabs are replaced by new objects on every build, so J7
        // reads scales from objects that nothing has touched before this build.
        Flamethrower.impactEffectPrefab = new GameObject("Flamethrower impact");
        Flamethrower.tracerEffectPrefab = new GameObject("Flamethrower tracer");
    }

    /// <summary>
    /// Adds the components in the order given; a prefab with a ProjectileImpactExplosion also gets
    /// an impact effect object, so "Grenade" gets "Grenade impact", while the FMJ and hook prefabs
    /// get none.
    /// </summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        var prefab = new GameObject(name);
        foreach (var type in components) prefab.AddComponent(type);
        var explosion = prefab.GetComponent<ProjectileImpactExplosion>();
        // Unity's Object converts to false when the component is absent, so GetComponent finding
        // nothing skips this.
        if (explosion) explosion.impactEffect = new GameObject(name + " impact");
        return prefab;
    }

    /// <summary>A new run, with its team manager. The run before ends, and its artifacts are turned off.</summary>
    public static Run NewRun()
    {
        // On the first call there is no RunArtifactManager yet and the loop runs over an empty
        // array; later calls turn every catalog artifact off, so Primacy from J12 and Primacy and
        // Sacrifice from J13 do not leak into later jobs.
        foreach (var artifact in RunArtifactManager.instance ? ArtifactCatalog.artifactDefs : new ArtifactDef[0])
            RunArtifactManager.instance.SetArtifactEnabled(artifact, false);
        new GameObject("TeamManager").AddComponent<TeamManager>();
        return new GameObject("Run").AddComponent<Run>();
    }

    /// <summary>A component whose fields are set before it wakes, as a prefab's are.</summary>
    public static T Spawn<T>(string name, Action<T> setUp) where T : Component
    {
        // The object is made inactive before AddComponent so the component does not wake yet;
        // Unity runs Awake when an active object gets the component or when the object is
        // activated.
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        var component = gameObject.AddComponent<T>();
        // setUp writes the fields while the component is still asleep, so Awake and whatever hooks
        // Awake see these values rather than the defaults.
        setUp(component);
        // Activation wakes the component with the fields set above; the caller gets it back after
        // Awake, so any value it reads is what Awake left.
        gameObject.SetActive(true);
        return component;
    }

    /// <summary>
    /// The team is set before setUp runs, so setUp can read it, and the body's name follows the
    /// team, as in "Monster body".
    /// </summary>
    public static CharacterBody Body(TeamIndex team, Action<CharacterBody> setUp = null) =>
        Spawn<CharacterBody>(team + " body", body => { body.teamComponent.teamIndex = team; setUp?.Invoke(body); });

    /// <summary>A survivor with attack speed 1.5, move speed 10 and a full barrier of 100, and its state machine.</summary>
    static EntityStateMachine Survivor()
    {
        var body = Body(TeamIndex.Player, b => { b.attackSpeed = 1.5f; b.moveSpeed = 10f; });
        // The HealthComponent is added after the body has already woken; J10 relies on its full
        // barrier of 100.
        body.gameObject.AddComponent<HealthComponent>().fullBarrier = 100f;
        // The state machine comes last; J8 and J10 reach the body and health component through its
        // commonComponents.
        return body.gameObject.AddComponent<EntityStateMachine>();
    }

    /// <summary>
    /// The base cost is set before Awake, so the value returned is whatever Awake left, not the
    /// cost passed in; J5 passes 25 and prints the result.
    /// </summary>
    static int Purchase(CostTypeIndex costType, int cost) => Spawn<PurchaseInteraction>(costType + " purchase", p => { p.costType = costType; p.cost = cost; }).cost;

    /// <summary>
    /// Gives null when no catalog artifact has this name token; J12 and J13 test the result before
    /// enabling it.
    /// </summary>
    static ArtifactDef Primacy() => ArtifactCatalog.artifactDefs.FirstOrDefault(a => a.nameToken == "ARTIFACT_PRIMACY_NAME");

    public static string J1()
    {
        // The same path the plug-in's ConfigFile is given: BepInEx/config/ followed by the plug-in
        // GUID and ".cfg".
        string path = Path.Combine("BepInEx", "config", "dev.Telbevan.AllaRio.cfg");
        // Counts "key = value" lines only: Bind writes each description as "## …" and each default
        // as "# Default value: …", both starting with "#", and section headers contain no " = ".
        int entries = File.ReadLines(path).Count(line => !line.StartsWith("#") && line.Contains(" = "));
        return Invariant($"J1 config {path}: {entries} entries, MonsterHPScalingMod = {AllaRio.monsterHPScaling.Value}");
    }

    public static string J2()
    {
        NewRun();
        // All three bodies start from the same 33 HP and 10 shield per level and differ only in
        // team and champion flag, so the output shows which of them the load changed.
        var monster = Body(TeamIndex.Monster, b => { b.levelMaxHealth = 33f; b.levelMaxShield = 10f; });
        var boss = Body(TeamIndex.Monster, b => { b.isChampion = true; b.levelMaxHealth = 33f; b.levelMaxShield = 10f; });
        var neutral = Body(TeamIndex.Neutral, b => { b.levelMaxHealth = 33f; b.levelMaxShield = 10f; });
        // Body(TeamIndex.Player) spawns a fourth body only to read a survivor's base move speed.
        return Invariant($"J2 HP/shield per level 33/10 becomes: monster {monster.levelMaxHealth}/{monster.levelMaxShield}, boss {boss.levelMaxHealth}/{boss.levelMaxShield}, neutral {neutral.levelMaxHealth}/{neutral.levelMaxShield}; base move speed: survivor {Body(TeamIndex.Player).baseMoveSpeed}, neutral {neutral.baseMoveSpeed}");
    }

    public static string J3(int players = 4, float seconds = 600f, int stagesCleared = 2)
    {
        // The inputs are written straight into the run's fields, and the recalculation is then
        // called directly instead of waiting for the run to update.
        var run = NewRun();
        run.selectedDifficulty = DifficultyIndex.Normal;
        run.participatingPlayerCount = players;
        run.runStopwatch = seconds;
        run.stageClearCount = stagesCleared;
        // The method name is spelled as the game spells it; the hook events bind to it by that
        // name.
        run.RecalculateDifficultyCoefficentInternal();
        return Invariant($"J3 {players} players, scaling 2, {seconds} s, {stagesCleared} stages cleared: difficulty {run.difficultyCoefficient:F3}, compensated {run.compensatedDifficultyCoefficient:F3}, target monster level {run.targetMonsterLevel:F2}, monster team level {TeamManager.instance.GetTeamLevel(TeamIndex.Monster)}");
    }

    public static string J4()
    {
        NewRun();
        var teams = TeamManager.instance;
        foreach (var team in new[] { TeamIndex.Player, TeamIndex.Monster })
        {
            // Both teams receive the same 100 experience and 25 money, so any difference in the
            // printed totals comes from the team.
            teams.GiveTeamExperience(team, 100);
            teams.GiveTeamMoney(team, 25);
        }
        // teamExperience and teamMoney are arrays indexed by the team's enum value.
        return Invariant($"J4 100 experience and 25 money given: Player team gets {teams.teamExperience[(int)TeamIndex.Player]} and {teams.teamMoney[(int)TeamIndex.Player]}, Monster team {teams.teamExperience[(int)TeamIndex.Monster]} and {teams.teamMoney[(int)TeamIndex.Monster]}");
    }

    public static string J5()
    {
        // The coefficient is written after the run has woken, so nothing recomputes it before
        // Purchase reads it.
        NewRun().difficultyCoefficient = 2f;
        return Invariant($"J5 chest of base cost 25 at difficulty coefficient 2 costs {Purchase(CostTypeIndex.Money, 25)}");
    }

    public static string J6()
    {
        // The edits are made once a session, on the first run's Awake; a second run changes nothing more.
        NewRun();
        NewRun();
        // Index 62 holds the skill named by BuildCatalogs' skill62, "Roll" by default.
        var roll = SkillCatalog.GetSkillDef(62);
        // The hooks are found by name rather than by indexes 10 and 11, so this keeps working if
        // their slots change.
        var hook = SkillCatalog.GetSkillDef(SkillCatalog.FindSkillIndexByName("FireHook"));
        var yank = SkillCatalog.GetSkillDef(SkillCatalog.FindSkillIndexByName("FireYankHook"));
        return Invariant($"J6 Flamethrower {Flamethrower.totalDamageCoefficient}/{Flamethrower.procCoefficientPerTick}/{Flamethrower.tickFrequency}/{Flamethrower.radius}, FireTazer {EntityStates.Captain.Weapon.FireTazer.damageCoefficient}, ")
            + Invariant($"FireBarrage {FireBarrage.baseDurationBetweenShots}/{FireBarrage.baseBulletCount}/{FireBarrage.damageCoefficient}/{FireBarrage.maxSpread}/{FireBarrage.spreadBloomValue}, FireGrenade {FireGrenade.damageCoefficient}/{FireGrenade.force}, ")
            + Invariant($"skill 62 {roll.skillName} {roll.baseMaxStock}/{roll.beginSkillCooldownOnSkillEnd}/{roll.baseRechargeInterval}/{roll.shootDelay}, ChargeGrenades {EntityStates.Engi.EngiWeapon.ChargeGrenades.baseTotalDuration}, ")
            + Invariant($"EngiMissilePainter {EntityStates.Engi.EngiMissilePainter.Fire.damageCoefficient}, ArrowRain {EntityStates.Huntress.ArrowRain.damageCoefficient}, FireHook {hook.baseRechargeInterval}, FireYankHook {yank.baseRechargeInterval}, ")
            + Invariant($"Minigun {MinigunSpinUp.baseDuration}/{MinigunSpinDown.baseDuration}/{MinigunFire.baseDamagePerSecondCoefficient}, FireEmbers {EntityStates.Wisp1Monster.FireEmbers.maxSpread}");
    }

    public static string J7()
    {
        NewRun();
        var machine = Survivor();
        // Only the first Flamethrower is kept; the second one uses the same effect prefab, so the
        // scale printed is the prefab's after both entries.
        var flamethrower = new Flamethrower { flamethrowerEffectPrefab = flamethrowerEffect };
        machine.SetState(flamethrower);
        machine.SetState(new Flamethrower { flamethrowerEffectPrefab = flamethrowerEffect });
        var charge = new ChargeNovabomb();
        machine.SetState(charge);
        var thrown = new ThrowNovabomb();
        machine.SetState(thrown);
        // maxDistance and lastShot come from the first state, whose FireGauntlet ran inside its
        // OnEnter; charge and thrown are read after their OnEnter has run.
        return Invariant($"J7 at attack speed 1.5, after two flamethrowers: max distance {flamethrower.maxDistance}, effect scale {flamethrowerEffect.transform.localScale.x}, impact {Flamethrower.impactEffectPrefab.transform.localScale.x}, tracer {Flamethrower.tracerEffectPrefab.transform.localScale.x}, shot spread {flamethrower.lastShot.maxSpread}; ChargeNovabomb duration {charge.baseDuration}, ThrowNovabomb damage {thrown.maxDamageCoefficient}, force {thrown.force}");
    }

    public static string J8()
    {
        NewRun();
        var machine = Survivor();
        // The body is kept to read the timed buff after DodgeState has entered.
        var body = machine.commonComponents.characterBody;
        var fmj = new FireFMJ { projectilePrefab = fmjProjectile };
        machine.SetState(fmj);
        var grenade = new ThrowGrenade { projectilePrefab = grenadeProjectile };
        machine.SetState(grenade);
        // DodgeState reads the body's move speed of 10; with the coefficients 5, 2.5 and 0.3
        // unchanged it would print roll speed 5 × 10 = 50 and slowing (5 − 2.5) × 10 / 0.3 ≈ 83.33
        // per second.
        var dodge = new DodgeState();
        machine.SetState(dodge);
        var explosion = grenadeProjectile.GetComponent<ProjectileImpactExplosion>();
        // Buff index 3 is looked up as given; "none" is printed when the body has no timed buff at
        // that index.
        string buff = body.timedBuffs.TryGetValue((BuffIndex)3, out float time) ? Invariant($"{time} s") : "none";
        return Invariant($"J8 phase round damage {fmj.damageCoefficient}, velocity {fmjProjectile.GetComponent<ProjectileSimple>().velocity}, fire frequency {fmjProjectile.GetComponent<ProjectileOverlapAttack>().fireFrequency}; ")
            + Invariant($"grenade pitch {grenade.projectilePitchBonus}, damage {grenade.damageCoefficient}, force {grenade.force}, velocity {grenadeProjectile.GetComponent<ProjectileSimple>().velocity}, blast radius {explosion.blastRadius}, impact scale {explosion.impactEffect.transform.localScale.x}, timer after impact {explosion.timerAfterImpact}, destroy on enemy {explosion.destroyOnEnemy}, lifetime {explosion.lifetime}; ")
            + Invariant($"dodge buff 3: {buff}, speed {dodge.initialSpeedCoefficient} to {dodge.finalSpeedCoefficient} over {dodge.duration} s, roll speed {dodge.rollSpeed}, slowing {dodge.rollDeceleration}/s");
    }

    public static string J9()
    {
        NewRun();
        var machine = Survivor();
        machine.SetState(new FireHook { projectilePrefab = hookProjectile });
        machine.SetState(new FireYankHook { projectilePrefab = yankHookProjectile });
        // The grapple controllers are read from the shared prefabs after both states have entered,
        // so they show what the two entries left.
        var hook = hookProjectile.GetComponent<ProjectileGrappleController>();
        var yank = yankHookProjectile.GetComponent<ProjectileGrappleController>();
        return Invariant($"J9 at move speed 10: FireHook reach {hook.maxTravelDistance}/{hook.maxHookDistancePitchModifier}, acceleration {hook.acceleration}/{hook.moveAcceleration}; FireYankHook reach {yank.maxTravelDistance}/{yank.maxHookDistancePitchModifier}, acceleration {yank.acceleration}/{yank.moveAcceleration}");
    }

    public static string J10()
    {
        NewRun();
        var machine = Survivor();
        var launcher = new FireGrenadeLauncher { projectilePrefab = scrapProjectile };
        machine.SetState(launcher);
        var saw = new FireBuzzsaw();
        machine.SetState(saw);
        var health = machine.commonComponents.healthComponent;
        // One FixedUpdate with a hit flagged is run and the barrier is read, then one without a
        // hit; the output gives the barrier after the hit and the change the miss added on top of
        // it.
        saw.hitOverlapLastTick = true;
        saw.FixedUpdate();
        float afterHit = health.barrier;
        saw.hitOverlapLastTick = false;
        saw.FixedUpdate();
        var explosion = scrapProjectile.GetComponent<ProjectileImpactExplosion>();
        return Invariant($"J10 scrap launcher damage {launcher.damageCoefficient}, blast radius {explosion.blastRadius}, impact scale {explosion.impactEffect.transform.localScale.x}; buzzsaw, full barrier 100: {afterHit} after a hit, {health.barrier - afterHit} more after a miss");
    }

    /// <summary>
    /// Lists every artifact's localized name; only artifacts with a selected small icon also get
    /// their description and the sampled pixels of both small icons.
    /// </summary>
    public static string J11() => "J11 artifacts: " + string.Join(", ", ArtifactCatalog.artifactDefs.Select(a => Language.GetString(a.nameToken)
        + (a.smallIconSelectedSprite ? $" ({Language.GetString(a.descriptionToken)} Icons, top/right: {Paint(a.smallIconDeselectedSprite)} and {Paint(a.smallIconSelectedSprite)})" : "")));

    /// <summary>
    /// Samples the icon texture at pixel (8, 15) and pixel (15, 8) and joins them with "/".
    /// </summary>
    static string Paint(Sprite icon) => icon.texture.GetPixel(8, 15) + "/" + icon.texture.GetPixel(15, 8);

    public static string J12(bool enable = true)
    {
        NewRun().difficultyCoefficient = 2f;
        var primacy = Primacy();
        // Primacy is enabled only when it is in the catalog and enable is true, so J12(false)
        // gives a baseline to compare with.
        if (enable && primacy) RunArtifactManager.instance.SetArtifactEnabled(primacy, true);
        // The base stats are set before the body wakes, and the per-level stats are read after it
        // has woken.
        var body = Body(TeamIndex.Player, b => { b.baseMaxHealth = 110f; b.baseRegen = 1f; b.baseJumpPower = 15f; b.baseDamage = 12f; b.baseAttackSpeed = 1f; });
        var inventory = new GameObject("Inventory").AddComponent<Inventory>();
        // The literal 0 converts to ItemIndex 0.
        inventory.GiveItem(0);
        // When Primacy is not in the catalog, the check uses ArtifactIndex.None and the line reads
        // "off".
        return Invariant($"J12 Primacy {(RunArtifactManager.instance.IsArtifactEnabled(primacy ? primacy.artifactIndex : ArtifactIndex.None) ? "on" : "off")}: survivor per level HP {body.levelMaxHealth}, shield {body.levelMaxShield}, regen {body.levelRegen}, jump {body.levelJumpPower}, damage {body.levelDamage}, attack speed {body.levelAttackSpeed}, move speed {body.levelMoveSpeed}, crit {body.levelCrit}, armor {body.levelArmor}; ")
            + Invariant($"1 item gives {inventory.GetItemCount(0)}; chest of base 25 at coefficient 2 costs {Purchase(CostTypeIndex.Money, 25)}; printer of 1 white item costs {Purchase(CostTypeIndex.WhiteItem, 1)}");
    }

    /// <summary>
    /// Each call builds a new SceneDirector with fresh card prefabs, so repeated calls in J13 share
    /// no spawned objects.
    /// </summary>
    public static SceneDirector Populate(int credit)
    {
        var scene = new GameObject("SceneDirector").AddComponent<SceneDirector>();
        scene.interactableCredit = credit;
        foreach (var (name, weight) in new[] { ("Chest", 10), ("Scrapper", 5), ("Duplicator", 5), ("BrokenDrone", 1), ("BrokenTurret", 4) })
        {
            var prefab = new GameObject(name);
            // Only the Scrapper card's prefab gets a ScrapperController, so code looking for that
            // component can tell it apart from the other cards.
            if (name == "Scrapper") prefab.AddComponent<ScrapperController>();
            // Each card's weight is set here; the output line in J13 prints the weights as they
            // stand after population.
            scene.interactableCategories.cards.Add(new DirectorCard { spawnCard = new SpawnCard { prefab = prefab }, selectionWeight = weight });
        }
        scene.PopulateScene();
        return scene;
    }

    public static string J13(bool enable = true)
    {
        var run = NewRun();
        run.participatingPlayerCount = 4;
        var primacy = Primacy();
        if (enable && primacy) RunArtifactManager.instance.SetArtifactEnabled(primacy, true);
        // The stage begins before population, so anything that runs at stage start is in place
        // when the scene is filled.
        run.BeginStage();
        var scene = Populate(200);
        string spawned = string.Join(", ", scene.spawnedObjects.GroupBy(o => o.name).Select(g => g.Key + " x" + g.Count()));
        string cards = string.Join(", ", scene.interactableCategories.cards.Select(c => c.spawnCard.prefab.name + " " + c.selectionWeight));
        // Six credits checks how the director behaves when the credit runs out early.
        int few = Populate(6).spawnedObjects.Count;
        // Sacrifice stays on for the rest of J13 and is only turned off by the next NewRun.
        RunArtifactManager.instance.SetArtifactEnabled(SacrificeArtifactManager.myArtifact, true);
        int sacrifice = Populate(200).spawnedObjects.Count;
        var monster = Body(TeamIndex.Monster);
        // dropCount is static and is never reset, so the drops for this job are found as a
        // difference from the count read here.
        int drops = SacrificeArtifactManager.dropCount;
        for (int i = 0; i < 10000; i++) GlobalEventManager.OnCharacterDeath(monster);
        return Invariant($"J13 4 players, cards of 1 credit: 200 credits buy {scene.spawnedObjects.Count} ({spawned}) from cards {cards}; 6 credits buy {few}; with Sacrifice, 200 credits buy {sacrifice} and 10000 kills drop {SacrificeArtifactManager.dropCount - drops}");
    }

    public static string J14()
    {
        var run = NewRun();
        // Chat.log is shared by all jobs, so the count taken before BeginStage separates out the
        // lines this stage adds.
        int before = Chat.log.Count;
        run.BeginStage();
        return "J14 chat when a stage begins: " + (Chat.log.Count > before ? string.Join(" / ", Chat.log.Skip(before)) : "none");
    }
}
