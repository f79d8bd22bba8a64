/*
 * Tunes a Risk of Rain 2 run through BepInEx and MonoMod hooks: it weakens monster and boss HP
 * growth per level, sets survivor move speed, scales player experience and money, swaps the
 * chest-cost exponent, and replaces the difficulty and monster-level formula. It also changes
 * survivor and monster skills. Awake binds all config entries first and then installs the hooks,
 * and every hook reads those static entries. Some tweaks multiply static skill fields once, on the
 * first Run.Awake. Others overwrite instance or prefab values each time a skill state enters, or
 * patch IL so new logic runs inside a method.
 */
using System;
using RoR2;
using BepInEx;
using Mono.Cecil.Cil;
using UnityEngine;
using UnityEngine.Networking;
using MonoMod.Cil;
using R2API.Utils;
using BepInEx.Configuration;
using MonoMod.RuntimeDetour;
using EntityStates;
using RoR2.Skills;
using RoR2.Projectile;
using BepInEx.Bootstrap;

namespace Telbevan
{
    /// <summary>
    /// The network compatibility attribute makes every player run this mod at the same version,
    /// since the hooks change server-side difficulty and shared skill values.
    /// </summary>
    [BepInDependency("com.bepis.r2api")]
    [BepInPlugin("dev.Telbevan.AllaRio", "AllaRio", "1.3.2")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    public class AllaRio : BaseUnityPlugin
    {
        // debug builds
        private bool debug = false;
        /* configgables! */
        // 0. artifacts!
        public static ConfigEntry<bool> enablePrimacy { get; set; }
        // 1. difficulty scaling
        public static ConfigEntry<float> monsterHPScaling { get; set; }
        public static ConfigEntry<float> bossHPScaling { get; set; }
        public static ConfigEntry<float> survivorBaseMoveSpeed { get; set; }
        public static ConfigEntry<float> survivorEXPMultiplier { get; set; }
        public static ConfigEntry<float> survivorMoneyMultiplier { get; set; }
        public static ConfigEntry<float> objectCostExponent { get; set; }
        public static ConfigEntry<float> MPDifficultyScaling { get; set; }
        public static ConfigEntry<bool> disableMPDifficulty { get; set; }
        // 2. balancing toggles
        public static ConfigEntry<bool> monsterBalancing { get; set; }
        public static ConfigEntry<bool> artificerChanges { get; set; }
        public static ConfigEntry<bool> captainChanges { get; set; }
        public static ConfigEntry<bool> commandoChanges { get; set; }
        public static ConfigEntry<bool> engineerChanges { get; set; }
        public static ConfigEntry<bool> huntressChanges { get; set; }
        public static ConfigEntry<bool> loaderChanges { get; set; }
        public static ConfigEntry<bool> MULTChanges { get; set; }
        public static ConfigEntry<bool> artificerFlamethrowerChanges { get; set; }
        public static ConfigEntry<bool> artificerNovaBombChanges { get; set; }
        public static ConfigEntry<bool> commandoPhaseRoundChanges { get; set; }
        public static ConfigEntry<bool> commandoRollChanges { get; set; }
        /// <summary>
        /// Fraction of the fixed 0.4-second roll that grants the timed buff. It is read once when
        /// the dodge hook is installed, so later edits need a restart.
        /// </summary>
        public static ConfigEntry<float> commandoRolliFrameAmount { get; set; }
        public static ConfigEntry<bool> commandoBarrageChanges { get; set; }
        public static ConfigEntry<bool> commandoGrenadeChanges { get; set; }
        public static ConfigEntry<bool> MULTScrapLauncherChanges { get; set; }
        /// <summary>
        /// Fraction of fullBarrier added on each saw tick that hit something. Zero or below turns
        /// the barrier gain off.
        /// </summary>
        public static ConfigEntry<float> MULTSawBarrierGainAmount { get; set; }

        /// <summary>
        /// Guards the static skill multipliers in the Run.Awake hook. Those fields persist across
        /// runs, so applying the multipliers again would compound them (1.35 × 1.35 on a second
        /// run).
        /// </summary>
        bool runOnce = false;
        /// <summary>
        /// Configuration must run before the Adjust methods. They read ConfigEntry values both
        /// while installing hooks and inside them, and the entries are null until bound.
        /// </summary>
        public void Awake()
        {
            Configuration();
            AdjustStatScaling();
            AdjustDifficultyScaling();
            AdjustResourceGain();
            AdjustCharacterSkills();
            // Primacy is only set up when its entry is on at startup. Toggling it later has no
            // effect until the game restarts.
            if (enablePrimacy.Value) Artifact_Primacy.Awake();

            if (debug)
            {
                // Only installed when debug is true. It posts both difficulty coefficients and the
                // monster team level to chat before the stage starts.
                On.RoR2.Run.BeginStage += (orig, self) =>
                {
                    Chat.AddMessage("Difficulty Coefficient: " + self.difficultyCoefficient.ToString() + " | " + self.compensatedDifficultyCoefficient.ToString());
                    Chat.AddMessage("Monster Level: " + TeamManager.instance.GetTeamLevel(TeamIndex.Monster).ToString());
                    orig(self);
                };
            }
        }

        /// <summary>
        /// Bind returns the entry stored in the config file if one exists, and otherwise creates it
        /// with the given default. The Value of each result is what the hooks read.
        /// </summary>
        public void Configuration()
        {
            // artifacts
            enablePrimacy = Config.Bind(
                "Artifacts",
                "EnablePrimacy",
                true,
                "Enables the Artifact of Primacy in the Artifacts menu.");
            // scaling
            monsterHPScaling = Config.Bind(
                "Difficulty",
                "MonsterHPScalingMod",
                0.5f,
                "Percentile reduction in monster HP gained per level (1.0 = RoR2 default)");
            bossHPScaling = Config.Bind(
                "Difficulty",
                "BossHPScalingMod",
                0.7f,
                "Percentile reduction in boss HP gained per level (1.0 = RoR2 default)");
            survivorBaseMoveSpeed = Config.Bind(
                "Difficulty",
                "SurvivorBaseMoveSpeed",
                8.5f,
                "Base movement speed for Survivors with no items (7.0 = RoR2 default)");
            survivorEXPMultiplier = Config.Bind(
                "Difficulty",
                "SurvivorEXPMultiplier",
                1.0f,
                "Multiplier on all experience Survivors receive (1.0 = RoR2 default)");
            survivorMoneyMultiplier = Config.Bind(
                "Difficulty",
                "SurvivorMoneyMultiplier",
                1.0f,
                "Multiplier on all money Survivors receive (1.0 = RoR2 default)");
            objectCostExponent = Config.Bind(
                "Difficulty",
                "ObjectCostExponent",
                1.25f,
                "Exponent used to scale the gold cost of chests/etc as the run goes on (1.25 = RoR2 default)");
            MPDifficultyScaling = Config.Bind(
                "Difficulty",
                "MultiplayerDifficultyScaling",
                0.5f,
                "Multiplier to control how much game difficulty scales for additional players in multiplayer (1.0 = RoR2 default, 0.5 = Dalrator flattened curve, 0.0 = no extra difficulty per player)");
            // When true, AdjustDifficultyScaling returns before hooking, and the game's own
            // difficulty formula stays in use.
            disableMPDifficulty = Config.Bind(
                "Compatability",
                "DisableMPDiffScalingChanges",
                false,
                "Disable changes to multiplayer difficulty scaling (Disables MP difficulty scaling hook, for compatability with mods that alter the base difficulty calculation (not mods that add a new difficulty). Default = false)");

            // balancing
            monsterBalancing = Config.Bind(
                "Balancing",
                "MonsterBalancing",
                true,
                "Should monster-specific balancing adjustments be applied? (false = RoR2 default monsters)");

            artificerChanges = Config.Bind(
                "Balancing",
                "ArtificerChanges",
                true,
                "Should Dalrator Balance changes to Artificer be applied?");
            captainChanges = Config.Bind(
                "Balancing",
                "CaptainChanges",
                true,
                "Should Dalrator Balance changes to Captain be applied?");
            commandoChanges = Config.Bind(
                "Balancing",
                "CommandoChanges",
                true,
                "Should Dalrator Balance changes to Commando be applied?");
            engineerChanges = Config.Bind(
                "Balancing",
                "EngineerChanges",
                true,
                "Should Dalrator Balance changes to Engineer be applied?");
            huntressChanges = Config.Bind(
                "Balancing",
                "HuntressChanges",
                true,
                "Should Dalrator Balance changes to Huntress be applied?");
            loaderChanges = Config.Bind(
                "Balancing",
                "LoaderChanges",
                true,
                "Should Dalrator Balance changes to Loader be applied?");
            MULTChanges = Config.Bind(
                "Balancing",
                "MULTChanges",
                true,
                "Should Dalrator Balance changes to MULT-T be applied?");

            artificerFlamethrowerChanges = Config.Bind(
                "Survivor_Artificer",
                "FlamethrowerChanges",
                true,
                "Should Dalrator Balance changes to Flamethrower be applied?");
            artificerNovaBombChanges = Config.Bind(
                "Survivor_Artificer",
                "NovaBombChanges",
                true,
                "Should Dalrator Balance changes to Nova Bomb be applied?");

            // Values above 1.0 make the buff outlast the 0.4-second roll. For example, 1.5 gives
            // 0.6 seconds.
            commandoRolliFrameAmount = Config.Bind(
                "Survivor_Commando",
                "RolliFrameAmount",
                1.0f,
                "Percentage of Commando's roll that gains iFrames, measured from the start of the roll. (1.0 = all of roll, 0.0 = no iFrames, 1.0+ = iframes linger after the roll!");
            commandoPhaseRoundChanges = Config.Bind(
                "Survivor_Commando",
                "PhaseRoundChanges",
                true,
                "Should Dalrator Balance changes to Phase Rounds be applied?");
            commandoRollChanges = Config.Bind(
                "Survivor_Commando",
                "RollChanges",
                true,
                "Should Dalrator Balance changes to Combat Dive (Roll) be applied?");
            commandoBarrageChanges = Config.Bind(
                "Survivor_Commando",
                "SuppressiveFireChanges",
                true,
                "Should Dalrator Balance changes to Suppressive Fire be applied?");
            commandoGrenadeChanges = Config.Bind(
                "Survivor_Commando",
                "GrenadeChanges",
                true,
                "Should Dalrator Balance changes to Frag Grenade be applied?");

            MULTSawBarrierGainAmount = Config.Bind(
                "Survivor_MUL-T",
                "SawBarrierGainAmount",
                0.0125f,
                "Percentage of full barrier gained per connecting tick of MUL-T's saw. (0.0125 = default)");
            MULTScrapLauncherChanges = Config.Bind(
                "Survivor_MUL-T",
                "ScrapLauncherChanges",
                true,
                "Should Dalrator Balance changes to Scrap Launcher be applied?");
        }
        /// <summary>
        /// The hook runs after orig, so the game's own level scaling is set first and then
        /// multiplied. Bodies on teams other than Monster and Player are left unchanged.
        /// </summary>
        public void AdjustStatScaling()
        {
            On.RoR2.CharacterBody.Start += (orig, self) =>
            {
                orig(self);

                if (self.teamComponent.teamIndex == TeamIndex.Monster)
                {
                    // normal monster scaling
                    if (!self.isChampion)
                    {
                        // Scales only the per-level gain. With 0.5, a monster that would gain 30
                        // health per level gains 15, while its base health is untouched. Champions
                        // take the boss multiplier instead.
                        self.levelMaxHealth *= monsterHPScaling.Value;
                        self.levelMaxShield *= monsterHPScaling.Value;
                    }
                    // boss scaling
                    else
                    {
                        self.levelMaxHealth *= bossHPScaling.Value;
                        self.levelMaxShield *= bossHPScaling.Value;
                    }
                }
                else if (self.teamComponent.teamIndex == TeamIndex.Player)
                    self.baseMoveSpeed = survivorBaseMoveSpeed.Value;
            };
        }
        /// <summary>
        /// playerMult and playerBase are fixed when the hook is installed. Only the multiplayer
        /// exponent is read again on each call.
        /// </summary>
        public void AdjustDifficultyScaling()
        {
            if (disableMPDifficulty.Value) return;
            // With the default 0.5, playerMult is 0.15 and playerBase is 0.85, so one player gives
            // a playerFactor of 1.0. At 1.0 they are 0.3 and 0.7. Mathf.Max stops playerBase going
            // negative once the setting passes about 3.33.
            float playerMult = 0.3f * MPDifficultyScaling.Value;
            float playerBase = Mathf.Max(1 - playerMult, 0);
            // The hook fully replaces the game's calculation, since orig is never called. It
            // writes both coefficients and the target monster level itself.
            On.RoR2.Run.RecalculateDifficultyCoefficentInternal += (orig, self) =>
            {
				float time = self.GetRunStopwatch();
				DifficultyDef difficultyDef = DifficultyCatalog.GetDifficultyDef(self.selectedDifficulty);
				// The multiplier converts seconds to minutes, and flooring makes the coefficients
				// rise in whole-minute steps. Example: 150 seconds gives 2.
				float minutes = Mathf.Floor(time * 0.0166666675f);
				// Four players with the default setting give 0.85 + 4 × 0.15 = 1.45. The game's
				// 1.0 setting would give 0.7 + 1.2 = 1.9.
				float playerFactor = playerBase + self.participatingPlayerCount * playerMult;
				// Raises the per-minute growth with player count. Four players at 0.5 give 4^0.1 ≈
				// 1.149. A setting of 0 makes the exponent 0, so the factor is 1 for any count.
				float playerCountFactor = Mathf.Pow(self.participatingPlayerCount, 0.2f * MPDifficultyScaling.Value);
				float timeFactor = 0.0506f * difficultyDef.scalingValue * playerCountFactor;
				// Same value as timeFactor, so the compensated and plain coefficients always
				// match.
				float compensatedTimeFactor = 0.0506f * difficultyDef.scalingValue * playerCountFactor;
				// Each cleared stage multiplies the whole coefficient by 1.15, so two clears give
				// 1.3225.
				float stageFactor = Mathf.Pow(1.15f, self.stageClearCount);
				self.compensatedDifficultyCoefficient = (playerFactor + compensatedTimeFactor * minutes) * stageFactor;
				self.difficultyCoefficient = (playerFactor + timeFactor * minutes) * stageFactor;
				// Unlike the coefficients above, this uses unfloored minutes, so the monster level
				// grows smoothly between whole minutes.
				float levelCoefficient = (playerFactor + timeFactor * (time * 0.0166666675f)) * Mathf.Pow(1.15f, self.stageClearCount);
				if (TeamManager.instance)
				{
					// Level starts at 1, when levelCoefficient equals playerFactor at time zero,
					// and gains one per 0.33 of coefficient above the player term.
					// It is capped at naturalLevelCap.
					float targetLevel = Mathf.Min((levelCoefficient - playerFactor) / 0.33f + 1f, TeamManager.naturalLevelCap);
					// Writes the backing field of targetMonsterLevel by name through reflection,
					// so the read of targetMonsterLevel below sees the value just computed.
					Reflection.SetFieldValue<float>(self, "<targetMonsterLevel>k__BackingField", targetLevel);
					// Only the server changes the team level. Clients still get the computed
					// target level but leave the team level to the server.
					if (NetworkServer.active)
					{
						uint level = (uint)Mathf.FloorToInt(self.targetMonsterLevel);
						uint teamLevel = TeamManager.instance.GetTeamLevel(TeamIndex.Monster);
						// The level is only ever raised. A lower target, such as one caused by a
						// player leaving, never reduces the monster level.
						if (level > teamLevel)
						{
							TeamManager.instance.SetTeamLevel(TeamIndex.Monster, level);
						}
					}
				}
			};
        }
        /// <summary>
        /// The experience and money hooks change only amounts given to the Player team. The cost
        /// patch changes the exponent for every caller of GetDifficultyScaledCost.
        /// </summary>
        public void AdjustResourceGain()
        {
            On.RoR2.TeamManager.GiveTeamExperience += (orig, self, teamIndex, experience) =>
            {
                // A multiplier of exactly 1.0 passes the original amount through unchanged and
                // avoids a float round trip. Otherwise the product is a float that Convert rounds
                // to the nearest whole value. For example, 15 × 1.1 = 16.5 rounds to 16, half to
                // even. A negative multiplier makes Convert throw an OverflowException.
                if (survivorEXPMultiplier.Value != 1.0f && teamIndex == TeamIndex.Player)
                    orig(self, teamIndex, Convert.ToUInt64(experience * survivorEXPMultiplier.Value));
                else orig(self, teamIndex, experience);
            };
            On.RoR2.TeamManager.GiveTeamMoney += (orig, self, teamIndex, money) =>
            {
                // Same rule as experience, but converted to a 32-bit unsigned value. Example: 25 ×
                // 1.5 = 37.5 rounds to 38.
                if (survivorMoneyMultiplier.Value != 1.0f && teamIndex == TeamIndex.Player)
                    orig(self, teamIndex, Convert.ToUInt32(money * survivorMoneyMultiplier.Value));
                else orig(self, teamIndex, money);
            };
            IL.RoR2.Run.GetDifficultyScaledCost_int_float += (il) =>
            {
                ILCursor c = new ILCursor(il);
                // Finds the spot where the game loads its hardcoded 1.25 exponent after the two
                // arguments. GotoNext throws if that exact sequence is not present, and then the
                // patch is not applied.
                c.GotoNext(
                    x => x.MatchLdarg(1),
                    x => x.MatchConvR4(),
                    x => x.MatchLdarg(2),
                    x => x.MatchLdcR4(1.25f)
                    );
                // Skipping ldarg.1, conv.r4 and ldarg.2 leaves the cursor on the ldc.r4 1.25,
                // whose operand is replaced. The config value is baked in at patch time, so later
                // edits need a restart.
                c.Index += 3;
                c.Next.Operand = objectCostExponent.Value;
            };
        }
        public void AdjustCharacterSkills()
        {
            // Changes static skill fields once, before the first run's own Awake. The outer
            // per-survivor toggles and the inner per-skill toggles are both read at that moment.
            On.RoR2.Run.Awake += (orig, self) =>
            {                
                if (!runOnce)
                {
                    if (artificerChanges.Value)
                    {
                        if (artificerFlamethrowerChanges.Value)
                        {
                            // These are multiplications on static fields, which is why runOnce is
                            // needed. Example: a 2× tick frequency combined with a 0.5× proc
                            // coefficient per tick keeps the total proc per second the same.
                            EntityStates.Mage.Weapon.Flamethrower.totalDamageCoefficient *= 1.35f;
                            EntityStates.Mage.Weapon.Flamethrower.procCoefficientPerTick *= 0.5f;
                            EntityStates.Mage.Weapon.Flamethrower.tickFrequency *= 2f;
                            EntityStates.Mage.Weapon.Flamethrower.radius *= 1.3f;
                        }
                    }
                    if (captainChanges.Value)
                    {
                        EntityStates.Captain.Weapon.FireTazer.damageCoefficient = 6f;
                    }
                    if (commandoChanges.Value)
                    {
                        if (commandoBarrageChanges.Value)
                        {
                            EntityStates.Commando.CommandoWeapon.FireBarrage.baseDurationBetweenShots *= 0.5f;
                            // Integer multiplication, so a base bullet count of 3 becomes 12.
                            EntityStates.Commando.CommandoWeapon.FireBarrage.baseBulletCount *= 4;
                            EntityStates.Commando.CommandoWeapon.FireBarrage.damageCoefficient *= 0.8f;
                            EntityStates.Commando.CommandoWeapon.FireBarrage.maxSpread *= 5f;
                            EntityStates.Commando.CommandoWeapon.FireBarrage.spreadBloomValue *= 5f;
                        }
                        if (commandoGrenadeChanges.Value)
                        {
                            EntityStates.Commando.CommandoWeapon.FireGrenade.damageCoefficient *= 1.4f;
                            EntityStates.Commando.CommandoWeapon.FireGrenade.force *= 2.2f;
                        }
                        if (commandoRollChanges.Value)
                        {
                            // The skill is fetched by a fixed catalog index, and the name check
                            // stops the edits from landing on some other skill that happens to sit
                            // at that index.
                            SkillDef skillDef = SkillCatalog.GetSkillDef(62);
                            if (skillDef.skillName == "Roll")
                            {
                                skillDef.baseMaxStock = 3;
                                // Together with three charges, the cooldown only begins once the
                                // roll ends.
                                skillDef.beginSkillCooldownOnSkillEnd = true;
                                skillDef.baseRechargeInterval = 4.5f;
                                skillDef.shootDelay = 0.05f;
                            }
                        }
                    }
                    if (engineerChanges.Value)
                    {
                        EntityStates.Engi.EngiWeapon.ChargeGrenades.baseTotalDuration *= 50f;
                        EntityStates.Engi.EngiMissilePainter.Fire.damageCoefficient *= 1.6f;
                    }
                    if (huntressChanges.Value)
                    {
                        EntityStates.Huntress.ArrowRain.damageCoefficient *= 1.5f;
                    }
                    if (loaderChanges.Value)
                    {
                        // Looks the skills up by name. A quarter of the recharge means a 4-second
                        // hook becomes 1 second, and the yank hook's 0.75 turns 4 seconds into 3.
                        SkillDef hookSkillDef = SkillCatalog.GetSkillDef(SkillCatalog.FindSkillIndexByName("FireHook"));
                        hookSkillDef.baseRechargeInterval *= 0.25f;
                        SkillDef yankHookSkillDef = SkillCatalog.GetSkillDef(SkillCatalog.FindSkillIndexByName("FireYankHook"));
                        yankHookSkillDef.baseRechargeInterval *= 0.75f;
                    }
                    if (monsterBalancing.Value)
                    {
                        EntityStates.ClayBruiser.Weapon.MinigunSpinUp.baseDuration *= 1.8f;
                        EntityStates.ClayBruiser.Weapon.MinigunSpinDown.baseDuration *= 1.5f;                        
                        EntityStates.ClayBruiser.Weapon.MinigunFire.baseDamagePerSecondCoefficient *= 0.85f;
                        EntityStates.Wisp1Monster.FireEmbers.maxSpread *= 1.5f;
                    }
                    runOnce = true;
                }
                orig(self);
            };

            // Each block below installs its hooks only if its survivor toggle is on at startup.
            // The per-skill toggles are checked inside each hook on every call, before orig runs,
            // so the original code sees the changed values.
            if (artificerChanges.Value)
            {
                // Range becomes 20 × 1.5 = 30. Each point of attack speed above 1 then adds 20
                // more range in the hook.
                float flamethrowerRangeMult = 1.5f;
                float flamethrowerRange = 20f * flamethrowerRangeMult;
                bool flameScaleSet = false;
                On.EntityStates.Mage.Weapon.Flamethrower.OnEnter += (orig, self) =>
                {
                    if (artificerFlamethrowerChanges.Value)
                    {
                        // Only attack speed above 1 counts. For example, 1.5 gives 0.5, so the
                        // effect scale is 2.0 and the range is 40.
                        float asMod = Mathf.Max(self.outer.commonComponents.characterBody.attackSpeed - 1, 0);
                        // The effect prefab is shared by every cast, so it is scaled only once per
                        // session. Scaling it on every OnEnter would compound. The attack speed at
                        // that first cast fixes the scale for good.
                        if (!flameScaleSet && self.flamethrowerEffectPrefab)
                        {
                            self.flamethrowerEffectPrefab.transform.localScale *= (flamethrowerRangeMult + asMod);
                            if (EntityStates.Mage.Weapon.Flamethrower.impactEffectPrefab)
                                EntityStates.Mage.Weapon.Flamethrower.impactEffectPrefab.transform.localScale *= 2f;
                            if (EntityStates.Mage.Weapon.Flamethrower.tracerEffectPrefab)
                                EntityStates.Mage.Weapon.Flamethrower.tracerEffectPrefab.transform.localScale *= 2f;
                            flameScaleSet = true;
                        }
                        // Raises maxDistance only when it is below 30. A value already at or above
                        // 30 is kept as it is.
                        if (self.maxDistance < flamethrowerRange)
                            self.maxDistance = flamethrowerRange + (20f * asMod);
                    }
                    orig(self);
                };
                On.EntityStates.Mage.Weapon.BaseChargeBombState.OnEnter += (orig, self) =>
                {
                    if (artificerNovaBombChanges.Value)
                    {
                        // BaseChargeBombState also has other charge subclasses, so only
                        // ChargeNovabomb gets the fixed 3-second charge.
                        if (self is EntityStates.Mage.Weapon.ChargeNovabomb && self.baseDuration != 3f)
                            self.baseDuration = 3f;
                    }
                    orig(self);
                };
                On.EntityStates.Mage.Weapon.BaseThrowBombState.OnEnter += (orig, self) =>
                {
                    if (artificerNovaBombChanges.Value)
                    {
                        // The throw hook is filtered the same way, so only the Nova Bomb throw
                        // gets 30 damage and 12000 force.
                        if (self is EntityStates.Mage.Weapon.ThrowNovabomb)
                        {
                            if (self.maxDamageCoefficient != 30f)
                                self.maxDamageCoefficient = 30f;
                            if (self.force != 12000f)
                                self.force = 12000f;
                        }
                    }
                    orig(self);
                };
                IL.EntityStates.Mage.Weapon.Flamethrower.FireGauntlet += (il) =>
                {
                    ILCursor c = new ILCursor(il);
                    // Replaces the operand of the first 0f literal in FireGauntlet. It becomes 2.5
                    // when the flamethrower toggle is on at patch time and stays 0 otherwise.
                    c.GotoNext(
                        x => x.MatchLdcR4(0f)
                        );
                    c.Next.Operand = (artificerFlamethrowerChanges.Value ? 2.5f : 0f);
                };
            }

            if (commandoChanges.Value)
            {
                // has to be hooked into FireFMJ because phase rounds don't use their own state
                On.EntityStates.Commando.CommandoWeapon.FireFMJ.Fire += (orig, self) =>
                {
                    // ThrowGrenade derives from FireFMJ, as the assignment in the PlayAnimation
                    // hook shows, so grenade throws reach this hook too. Values are set outright
                    // rather than multiplied, so repeated throws do not compound.
                    if (commandoGrenadeChanges.Value && self is EntityStates.Commando.CommandoWeapon.ThrowGrenade)
                    {
                        if (self.projectilePitchBonus != -7.5f)
                            self.projectilePitchBonus = -7.5f;
                        if (self.damageCoefficient != 9f)
                            self.damageCoefficient = 9f;
                        if (self.force != 3500f)
                            self.force = 3500f;
                    }
                    else if (commandoPhaseRoundChanges.Value && !self.GetType().IsSubclassOf(typeof(EntityStates.Commando.CommandoWeapon.FireFMJ)) )
                    {
                        if (self.damageCoefficient != 6.5f)
                            self.damageCoefficient = 6.5f;
                        // Edits the shared projectile prefab on every shot. Because the values are
                        // absolute, each shot leaves the prefab in the same state.
                        if (self.projectilePrefab)
                        {
                            ProjectileSimple projectileSimple = self.projectilePrefab.GetComponent<ProjectileSimple>();
                            projectileSimple.velocity = 220f;
                            ProjectileOverlapAttack projectileOverlapAttack = self.projectilePrefab.GetComponent<ProjectileOverlapAttack>();
                            projectileOverlapAttack.fireFrequency = 120f;
                        }
                    }
                    orig(self);
                };
                On.EntityStates.Commando.CommandoWeapon.ThrowGrenade.PlayAnimation += (orig, self, duration) =>
                {
                    // Treats the grenade state as a FireFMJ to reach its projectilePrefab. The
                    // prefab's explosion is set to detonate on an enemy and to expire after 2.5
                    // seconds.
                    EntityStates.Commando.CommandoWeapon.FireFMJ gren = self;
                    if (commandoGrenadeChanges.Value && gren.projectilePrefab)
                    {
                        ProjectileSimple projectileSimple = gren.projectilePrefab.GetComponent<ProjectileSimple>();
                        projectileSimple.velocity = 60f;
                        ProjectileImpactExplosion projectileImpactExplosion = gren.projectilePrefab.GetComponent<ProjectileImpactExplosion>();
                        projectileImpactExplosion.impactEffect.transform.localScale = Vector3.one * 12.5f;
                        projectileImpactExplosion.blastRadius = 14f;
                        projectileImpactExplosion.timerAfterImpact = false;
                        projectileImpactExplosion.destroyOnEnemy = true;
                        projectileImpactExplosion.lifetime = 2.5f;
                    }
                    orig(self, duration);
                };
                float rollDuration = 0.4f;
                float rollMod = commandoRolliFrameAmount.Value;
                // Computed once at registration. The default 1.0 gives a 0.4-second buff, and 0 or
                // below gives none, so the buff call is skipped.
                float iFrameDuration = rollMod * rollDuration;
                IL.EntityStates.Commando.DodgeState.OnEnter += (il) =>
                {
                    ILCursor c = new ILCursor(il);
                    // A fresh cursor sits at the start of OnEnter, so the delegate receives this
                    // and runs before the original body. The original code therefore reads the new
                    // speed coefficients and duration.
                    c.Emit(OpCodes.Ldarg_0);
                    c.EmitDelegate<Action<EntityStates.Commando.DodgeState>>((d) =>
                    {
                        if (commandoRollChanges.Value)
                        {
                            if (d.outer && iFrameDuration > 0)
                            {
                                if (d.outer.commonComponents.characterBody)
                                {
                                    // The buff index is a fixed value cast to BuffIndex. Its
                                    // length in seconds is iFrameDuration.
                                    d.outer.commonComponents.characterBody.AddTimedBuff((BuffIndex)3, iFrameDuration);
                                }
                            }
                            // The roll always lasts rollDuration, 0.4 seconds, even when the buff
                            // is shorter or longer.
                            d.initialSpeedCoefficient = 7f;
                            d.finalSpeedCoefficient = 1.5f;
                            d.duration = rollDuration;
                        }
                    });
                };
            }

            if (loaderChanges.Value)
            {
                // FireYankHook is a FireHook subclass, so both hooks pass through here. Other
                // subclasses are left unchanged.
                On.EntityStates.Loader.FireHook.OnEnter += (orig, self) =>
                {
                    if (self.projectilePrefab)
                    {
                        ProjectileGrappleController projectileGrappleController = self.projectilePrefab.GetComponent<ProjectileGrappleController>();
                        // The extra range is twice the current move speed, but never less than the
                        // configured base move speed. A speed of 10 adds 20, and a speed of 3 adds
                        // the default 8.5.
                        float moveSpeedDist = Mathf.Max(self.outer.commonComponents.characterBody.moveSpeed * 2, survivorBaseMoveSpeed.Value);
                        if (self is EntityStates.Loader.FireYankHook)
                        {
                            // With a move speed of 10, the yank hook reaches 90 and the plain hook
                            // reaches 105.
                            projectileGrappleController.maxTravelDistance = 70f + moveSpeedDist;
                            projectileGrappleController.maxHookDistancePitchModifier = 70f + moveSpeedDist;
                        }
                        else if (!self.GetType().IsSubclassOf(typeof(EntityStates.Loader.FireHook)))
                        {
                            projectileGrappleController.acceleration = 70f;
                            projectileGrappleController.moveAcceleration = 7.5f;
                            projectileGrappleController.maxTravelDistance = 85f + moveSpeedDist;
                            projectileGrappleController.maxHookDistancePitchModifier = 85f + moveSpeedDist;
                        }
                    }
                    orig(self);
                };
            }

            if (MULTChanges.Value)
            {
                // FireGrenadeLauncher is treated as a GenericProjectileBaseState to set its damage
                // and its shared prefab's blast radius before orig fires.
                On.EntityStates.Toolbot.FireGrenadeLauncher.PlayAnimation += (orig, self, duration) =>
                {
                    if (MULTScrapLauncherChanges.Value)
                    {
                        EntityStates.GenericProjectileBaseState genSelf = self;
                        genSelf.damageCoefficient = 4.5f;
                        if (genSelf.projectilePrefab)
                        {
                            ProjectileImpactExplosion projectileImpactExplosion = genSelf.projectilePrefab.GetComponent<ProjectileImpactExplosion>();
                            projectileImpactExplosion.impactEffect.transform.localScale = Vector3.one * 2f;
                            projectileImpactExplosion.blastRadius = 14f;
                        }
                    }
                    orig(self, duration);
                };
                IL.EntityStates.Toolbot.FireBuzzsaw.FixedUpdate += (il) =>
                {
                    ILCursor c = new ILCursor(il);
                    // Finds the point inside the branch that runs when hitOverlapLastTick is true.
                    // If hitOverlapLastTick is false, brfalse jumps past it. GotoNext throws if
                    // the sequence is missing.
                    c.GotoNext(
                        x => x.MatchLdarg(0),
                        x => x.MatchLdfld<EntityStates.Toolbot.FireBuzzsaw>("hitOverlapLastTick"),
                        x => x.MatchBrfalse(out _),
                        x => x.MatchLdarg(0));
                    // Moves past the four matched instructions, so the inserted call runs only on
                    // ticks where the saw hit something.
                    c.Index += 4;
                    c.Emit(OpCodes.Ldarg_0);
                    c.EmitDelegate<Action<EntityStates.Toolbot.FireBuzzsaw>>((b) =>
                    {
                        // Barrier per hit tick is the setting times fullBarrier. At the default
                        // 0.0125 with a full barrier of 200, each hit tick adds 2.5.
                        if (MULTSawBarrierGainAmount.Value > 0)
                            b.outer.commonComponents.healthComponent.AddBarrierAuthority(MULTSawBarrierGainAmount.Value * b.outer.commonComponents.healthComponent.fullBarrier);
                    });
                };
            }
        }
    }
}
