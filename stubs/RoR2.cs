// Stand-in for the game (RoR2, RoR2.Artifacts, RoR2.Skills, RoR2.Projectile): the types the plug-in touches, each
// method it hooks going through the hook layer (stubs/Hooks.cs) to a body named orig_…, and only as much play as
// the jobs need to be seen. Its tuning values are the stand-in's own plain numbers.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Artifacts;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex { Neutral, Player, Monster }
    public enum DifficultyIndex { Easy, Normal, Hard }
    public enum CostTypeIndex { None, Money, WhiteItem, GreenItem, RedItem, BossItem }
    public enum BuffIndex { None = -1 }
    public enum ItemIndex { None = -1 }
    public enum ArtifactIndex { None = -1 }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public DifficultyIndex selectedDifficulty;
        public int participatingPlayerCount = 1, stageClearCount;
        public float runStopwatch, difficultyCoefficient = 1f, compensatedDifficultyCoefficient = 1f;
        public float targetMonsterLevel { get; private set; }
        public Xoroshiro128Plus treasureRng = new Xoroshiro128Plus(0);

        public float GetRunStopwatch() => runStopwatch;

        public void Awake() => On.RoR2.Run.awake.Chain(this);
        void orig_Awake()
        {
            instance = this;
            gameObject.AddComponent<RunArtifactManager>();
        }

        public void BeginStage() => On.RoR2.Run.beginStage.Chain(this);
        void orig_BeginStage() => new GameObject("Stage").AddComponent<Stage>();

        public void RecalculateDifficultyCoefficentInternal() => On.RoR2.Run.recalculateDifficultyCoefficentInternal.Chain(this);
        // The player term is 0.7 + 0.3 per player, and the per-minute growth is steepened by the player count to the power 0.2.
        void orig_RecalculateDifficultyCoefficentInternal()
        {
            float minutes = GetRunStopwatch() * 0.0166666675f;
            float playerFactor = 0.7f + participatingPlayerCount * 0.3f;
            float timeFactor = 0.0506f * DifficultyCatalog.GetDifficultyDef(selectedDifficulty).scalingValue * Mathf.Pow(participatingPlayerCount, 0.2f);
            float stageFactor = Mathf.Pow(1.15f, stageClearCount);
            compensatedDifficultyCoefficient = difficultyCoefficient = (playerFactor + timeFactor * Mathf.Floor(minutes)) * stageFactor;
            if (!TeamManager.instance) return;
            targetMonsterLevel = Mathf.Min(((playerFactor + timeFactor * minutes) * stageFactor - playerFactor) / 0.33f + 1f, TeamManager.naturalLevelCap);
            uint level = (uint)Mathf.FloorToInt(targetMonsterLevel);
            if (NetworkServer.active && level > TeamManager.instance.GetTeamLevel(TeamIndex.Monster))
                TeamManager.instance.SetTeamLevel(TeamIndex.Monster, level);
        }

        public int GetDifficultyScaledCost(int baseCost) => GetDifficultyScaledCost(baseCost, difficultyCoefficient);
        public int GetDifficultyScaledCost(int baseCost, float difficultyCoefficient) => On.RoR2.Run.getDifficultyScaledCost_int_float.Chain(this, baseCost, difficultyCoefficient);
        int orig_GetDifficultyScaledCost_int_float(int baseCost, float difficultyCoefficient) => (int)(baseCost * Mathf.Pow(difficultyCoefficient, 1.25f));
    }

    public class DifficultyDef
    {
        public float scalingValue;
    }

    public static class DifficultyCatalog
    {
        static readonly DifficultyDef[] difficultyDefs = { new DifficultyDef { scalingValue = 1f }, new DifficultyDef { scalingValue = 2f }, new DifficultyDef { scalingValue = 3f } };

        public static DifficultyDef GetDifficultyDef(DifficultyIndex difficultyIndex) => difficultyDefs[(int)difficultyIndex];
    }

    public class TeamManager : MonoBehaviour
    {
        public static TeamManager instance;
        public static readonly uint naturalLevelCap = 99;
        readonly uint[] teamLevels = { 1, 1, 1 };
        public readonly ulong[] teamExperience = new ulong[3];
        public readonly uint[] teamMoney = new uint[3];

        void Awake() => instance = this;

        public uint GetTeamLevel(TeamIndex teamIndex) => teamLevels[(int)teamIndex];
        public void SetTeamLevel(TeamIndex teamIndex, uint level) => teamLevels[(int)teamIndex] = level;

        public void GiveTeamExperience(TeamIndex teamIndex, ulong experience) => On.RoR2.TeamManager.giveTeamExperience.Chain(this, teamIndex, experience);
        /// <summary>
        /// Only the sum grows in this stub. The game also raises the team's level as its experience
        /// passes each level's threshold.
        /// </summary>
        void orig_GiveTeamExperience(TeamIndex teamIndex, ulong experience) => teamExperience[(int)teamIndex] += experience;

        public void GiveTeamMoney(TeamIndex teamIndex, uint money) => On.RoR2.TeamManager.giveTeamMoney.Chain(this, teamIndex, money);
        void orig_GiveTeamMoney(TeamIndex teamIndex, uint money) => teamMoney[(int)teamIndex] += money;
    }

    public static class Chat
    {
        public static readonly List<string> log = new List<string>();

        public static void AddMessage(string message) => log.Add(message);
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string> { ["ARTIFACT_SACRIFICE_NAME"] = "Artifact of Sacrifice" };

        public static string GetString(string token) => strings.TryGetValue(token, out var text) ? text : token;
    }

    public class TeamComponent
    {
        public TeamIndex teamIndex;
    }

    public class CharacterBody : MonoBehaviour
    {
        public readonly TeamComponent teamComponent = new TeamComponent();
        public bool isChampion;
        public float baseMaxHealth, baseMaxShield, baseRegen, baseMoveSpeed = 7f, baseJumpPower, baseDamage, baseAttackSpeed = 1f;
        public float levelMaxHealth, levelMaxShield, levelRegen, levelMoveSpeed, levelJumpPower, levelDamage, levelAttackSpeed, levelCrit, levelArmor;
        public float attackSpeed = 1f, moveSpeed = 7f;
        public readonly Dictionary<BuffIndex, float> timedBuffs = new Dictionary<BuffIndex, float>();

        public void AddTimedBuff(BuffIndex buffType, float duration) => timedBuffs[buffType] = duration;

        public void Start() => On.RoR2.CharacterBody.start.Chain(this);
        // A body comes with its stats set, as a prefab's are; nothing more is worked out here.
        void orig_Start() { }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float barrier, fullBarrier;

        public void AddBarrierAuthority(float value) => barrier = Mathf.Min(barrier + value, fullBarrier);
    }

    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemIndex, int> itemStacks = new Dictionary<ItemIndex, int>();

        public int GetItemCount(ItemIndex itemIndex) => itemStacks.TryGetValue(itemIndex, out int count) ? count : 0;

        public void GiveItem(ItemIndex itemIndex, int count = 1) => On.RoR2.Inventory.giveItem.Chain(this, itemIndex, count);
        void orig_GiveItem(ItemIndex itemIndex, int count) => itemStacks[itemIndex] = GetItemCount(itemIndex) + count;
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public CostTypeIndex costType;
        public int cost;

        public void Awake() => On.RoR2.PurchaseInteraction.awake.Chain(this);
        // Gold costs rise with the run's difficulty; item costs stay as they are.
        void orig_Awake()
        {
            if (costType == CostTypeIndex.Money && Run.instance) cost = Run.instance.GetDifficultyScaledCost(cost);
        }
    }

    /// <summary>The xoroshiro128+ generator, its state seeded through splitmix64.</summary>
    public class Xoroshiro128Plus
    {
        ulong state0, state1;

        public Xoroshiro128Plus(ulong seed) => ResetSeed(seed);

        public void ResetSeed(ulong seed)
        {
            state0 = SplitMix64(ref seed);
            state1 = SplitMix64(ref seed);
        }

        static ulong SplitMix64(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
            return z ^ (z >> 31);
        }

        public ulong nextUlong
        {
            get
            {
                ulong s0 = state0, s1 = state1, result = s0 + s1;
                s1 ^= s0;
                state0 = (s0 << 24 | s0 >> 40) ^ s1 ^ (s1 << 16);
                state1 = s1 << 37 | s1 >> 27;
                return result;
            }
        }
    }

    public class ArtifactDef : ScriptableObject
    {
        public string nameToken, descriptionToken;
        public Sprite smallIconSelectedSprite, smallIconDeselectedSprite;
        public ArtifactIndex artifactIndex = ArtifactIndex.None;
    }

    public static class ArtifactCatalog
    {
        public static event Action<List<ArtifactDef>> getAdditionalEntries;
        public static ArtifactDef[] artifactDefs = new ArtifactDef[0];

        /// <summary>Built once the plug-ins are loaded: the game's artifacts, then those the plug-ins add, indexed in that order.</summary>
        public static void Init()
        {
            // Sacrifice alone stands for the game's artifacts in this stub, so an added artifact
            // gets index 1 here. The game's own catalog holds many more artifacts, so indices
            // there start higher.
            var list = new List<ArtifactDef> { SacrificeArtifactManager.myArtifact };
            getAdditionalEntries?.Invoke(list);
            for (int i = 0; i < list.Count; i++) list[i].artifactIndex = (ArtifactIndex)i;
            artifactDefs = list.ToArray();
        }
    }

    public class RunArtifactManager : MonoBehaviour
    {
        public static RunArtifactManager instance;
        public static event Action<RunArtifactManager, ArtifactDef> onArtifactEnabledGlobal, onArtifactDisabledGlobal;
        readonly HashSet<ArtifactIndex> enabledArtifacts = new HashSet<ArtifactIndex>();

        void Awake() => instance = this;

        public bool IsArtifactEnabled(ArtifactIndex artifactIndex) => enabledArtifacts.Contains(artifactIndex);

        public void SetArtifactEnabled(ArtifactDef artifactDef, bool enabled)
        {
            if (enabled ? enabledArtifacts.Add(artifactDef.artifactIndex) : enabledArtifacts.Remove(artifactDef.artifactIndex))
                (enabled ? onArtifactEnabledGlobal : onArtifactDisabledGlobal)?.Invoke(this, artifactDef);
        }
    }

    public class Stage : MonoBehaviour
    {
        public static event Action<Stage> onServerStageBegin;

        void Start()
        {
            if (NetworkServer.active) onServerStageBegin?.Invoke(this);
        }
    }

    public static class GlobalEventManager
    {
        /// <summary>A character has died: with Sacrifice on, the server rolls for a drop.</summary>
        public static void OnCharacterDeath(CharacterBody victim)
        {
            if (NetworkServer.active && SacrificeArtifactManager.enabled) SacrificeArtifactManager.OnServerCharacterDeath(victim);
        }
    }

    public class SpawnCard
    {
        public GameObject prefab;
        public int directorCreditCost = 1;
    }

    public class DirectorCard
    {
        public SpawnCard spawnCard;
        public int selectionWeight = 1;
    }

    public class DirectorCardCategorySelection
    {
        public readonly List<DirectorCard> cards = new List<DirectorCard>();

        public void RemoveCardsThatFailFilter(Predicate<DirectorCard> filter) => cards.RemoveAll(card => !filter(card));
    }

    public class ScrapperController : MonoBehaviour { }

    public class SceneDirector : MonoBehaviour
    {
        public static event Action<SceneDirector> onPrePopulateSceneServer;
        public static event Action<SceneDirector, DirectorCardCategorySelection> onGenerateInteractableCardSelection;
        public int interactableCredit { get; set; }
        public DirectorCardCategorySelection interactableCategories = new DirectorCardCategorySelection();
        public readonly List<GameObject> spawnedObjects = new List<GameObject>();
        /// <summary>
        /// Seeded with a fixed 0 in this stub, so every scene draws the same sequence of rolls. The
        /// game seeds its director's rng from the run.
        /// </summary>
        readonly Xoroshiro128Plus rng = new Xoroshiro128Plus(0);

        /// <summary>Lets the artifacts change the credit and the cards, then spends the credit on cards picked by weight.</summary>
        public void PopulateScene()
        {
            onPrePopulateSceneServer?.Invoke(this);
            if (SacrificeArtifactManager.enabled) SacrificeArtifactManager.OnPrePopulateSceneServer(this);
            onGenerateInteractableCardSelection?.Invoke(this, interactableCategories);
            while (true)
            {
                var affordable = interactableCategories.cards.Where(c => c.selectionWeight > 0 && c.spawnCard.directorCreditCost <= interactableCredit).ToList();
                if (affordable.Count == 0) return;
                long roll = (long)(rng.nextUlong % (ulong)affordable.Sum(c => c.selectionWeight));
                var card = affordable.First(c => (roll -= c.selectionWeight) < 0);
                interactableCredit -= card.spawnCard.directorCreditCost;
                spawnedObjects.Add(card.spawnCard.prefab);
            }
        }
    }

    public class BulletAttack
    {
        public float maxSpread, radius, maxDistance;
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public CommonComponentCache commonComponents => new CommonComponentCache { characterBody = GetComponent<CharacterBody>(), healthComponent = GetComponent<HealthComponent>() };

        public void SetState(EntityStates.EntityState newState)
        {
            newState.outer = this;
            newState.OnEnter();
        }
    }

    public struct CommonComponentCache
    {
        public CharacterBody characterBody;
        public HealthComponent healthComponent;
    }
}

namespace RoR2.Artifacts
{
    public static class SacrificeArtifactManager
    {
        public static readonly ArtifactDef myArtifact = new ArtifactDef { nameToken = "ARTIFACT_SACRIFICE_NAME" };
        public static int dropCount;

        internal static bool enabled => RunArtifactManager.instance.IsArtifactEnabled(myArtifact.artifactIndex);

        public static void OnServerCharacterDeath(CharacterBody victim) => On.RoR2.Artifacts.SacrificeArtifactManager.onServerCharacterDeath.Chain(victim);
        // Monsters drop an item 5 times in 100.
        static void orig_OnServerCharacterDeath(CharacterBody victim)
        {
            if (victim.teamComponent.teamIndex != TeamIndex.Monster) return;
            if (5f > Run.instance.treasureRng.nextUlong % 10000 * 0.01f) dropCount++;
        }

        public static void OnPrePopulateSceneServer(SceneDirector sceneDirector) => On.RoR2.Artifacts.SacrificeArtifactManager.onPrePopulateSceneServer.Chain(sceneDirector);
        // Sacrifice halves what the scene may spend on interactables.
        static void orig_OnPrePopulateSceneServer(SceneDirector sceneDirector) => sceneDirector.interactableCredit /= 2;
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public int baseMaxStock = 1;
        public bool beginSkillCooldownOnSkillEnd;
        public float baseRechargeInterval = 4f, shootDelay = 0.3f;
    }

    public static class SkillCatalog
    {
        /// <summary>Filled by the host at start-up; a skill's index is its place here.</summary>
        public static SkillDef[] allSkillDefs = new SkillDef[0];

        public static SkillDef GetSkillDef(int skillIndex) => allSkillDefs[skillIndex];
        public static int FindSkillIndexByName(string skillName) => Array.FindIndex(allSkillDefs, s => s.skillName == skillName);
    }
}

namespace RoR2.Projectile
{
    public class ProjectileSimple : MonoBehaviour
    {
        public float velocity = 100f;
    }

    public class ProjectileOverlapAttack : MonoBehaviour
    {
        public float fireFrequency = 60f;
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public GameObject impactEffect;
        public float blastRadius = 5f, lifetime = 5f;
        public bool timerAfterImpact = true, destroyOnEnemy;
    }

    public class ProjectileGrappleController : MonoBehaviour
    {
        public float maxTravelDistance = 80f, maxHookDistancePitchModifier = 80f, acceleration = 50f, moveAcceleration = 5f;
    }
}
