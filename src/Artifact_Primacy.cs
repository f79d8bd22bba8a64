/*
 * Adds an artifact that, while enabled in a run, makes items scarcer, multiplies each item grant
 * and gives player-team bodies stronger per-level growth. Awake must run first: it sets up the
 * artifact's tokens and icons, adds it to the artifact catalog, and installs hooks on item grants,
 * costs, body start and the sacrifice artifact's code. Those hooks stay installed for the whole
 * session and check the artifact's enabled state on each call, so turning it off restores normal
 * behavior without unhooking. Only the scene-director handlers are added and removed with the
 * artifact, and only on the server.
 */
using RoR2;
using R2API;
using R2API.Utils;
using MonoMod.Cil;
using UnityEngine;
using UnityEngine.Networking;
using System;
using Mono.Cecil.Cil;

namespace Telbevan {
    [R2APISubmoduleDependency(nameof(LanguageAPI), nameof(LoadoutAPI))]
    public class Artifact_Primacy {
        // Constants for artifact
        private const float sacrificeDropChance = 1.65f;
        private const float droneSpawnChance = 0.5f;

        // Variables for tokens
        private const string ArtifactNameToken = "ARTIFACT_PRIMACY_NAME";
        private const string ArtifactDescToken = "ARTIFACT_PRIMACY_DESC";

        // Called in plugin initialization
        public static void Awake() {
            InitArtifact();
            CharacterStatScaling();
            // Each grant of count items becomes count times 3, so one picked-up item adds three
            // stacks.
            ItemDuplication(3);
            // Triples base costs passed through difficulty scaling and the item costs of purchase
            // interactions.
            ItemCost(3);
        }
        // Setting up artifact visuals and subscriptions
        private static void InitArtifact() {
            primacyDef.nameToken = ArtifactNameToken;
            primacyDef.descriptionToken = ArtifactDescToken;
            primacyDef.smallIconDeselectedSprite = LoadoutAPI.CreateSkinIcon(Color.gray, Color.black, Color.gray, Color.black);
            primacyDef.smallIconSelectedSprite = LoadoutAPI.CreateSkinIcon(Color.red, Color.black, Color.red, Color.black);
            LanguageAPI.Add(ArtifactNameToken, "Artifact of Primacy");
            LanguageAPI.Add(ArtifactDescToken, "Items become scarce but powerful. Survivors gain greater strength with levels.");
            
            // The catalog asks for extra entries when it builds, so the definition joins the list
            // then and gets the artifactIndex that every hook below reads.
            ArtifactCatalog.getAdditionalEntries += delegate (System.Collections.Generic.List<ArtifactDef> list) {
                list.Add(primacyDef);
            };
            Stage.onServerStageBegin += OnServerStageBegin;
            RunArtifactManager.onArtifactEnabledGlobal += OnArtifactEnabled;
            RunArtifactManager.onArtifactDisabledGlobal += OnArtifactDisabled;
        }
        // Character scaling
        private static void CharacterStatScaling() {
            On.RoR2.CharacterBody.Start += delegate (On.RoR2.CharacterBody.orig_Start orig, CharacterBody self) {
                orig(self);
                // Only player-team bodies get the changed growth; the values are set after orig so
                // they replace what Start left.
                if (RunArtifactManager.instance.IsArtifactEnabled(primacyDef.artifactIndex) && self.teamComponent.teamIndex == TeamIndex.Player) {
                    // Per-level gains scale from base stats, e.g. base health 110 gives
                    // round(66.0) = 66 more health each level; movement speed, crit and armor
                    // gains are flat amounts per level.
                    self.levelMaxHealth = Mathf.Round(self.baseMaxHealth * 0.6f);
                    self.levelMaxShield = Mathf.Round(self.baseMaxShield * 0.6f);
                    self.levelRegen = self.baseRegen * 0.4f;
                    self.levelMoveSpeed = 0.1f;
                    self.levelJumpPower = self.baseJumpPower * 0.038f;
                    self.levelDamage = self.baseDamage * 0.5f;
                    self.levelAttackSpeed = self.baseAttackSpeed * 0.04f;
                    self.levelCrit = 1f;
                    self.levelArmor = 0.5f;
                }
            };
        }
        // Item duplication
        private static void ItemDuplication(int itemsGivenMultiplier) {
            On.RoR2.Inventory.GiveItem += delegate (On.RoR2.Inventory.orig_GiveItem orig, Inventory self, ItemIndex itemIndex, int count) {
                if (RunArtifactManager.instance.IsArtifactEnabled(primacyDef.artifactIndex)) orig(self, itemIndex, count * itemsGivenMultiplier);
                else orig(self, itemIndex, count);
            };
        }
        // Item cost normal
        private static void ItemCost(int costMultiplier) {
            On.RoR2.Run.GetDifficultyScaledCost_int_float += delegate (On.RoR2.Run.orig_GetDifficultyScaledCost_int_float orig, Run self, int baseCost, float difficultyCoefficient) {
                if (RunArtifactManager.instance.IsArtifactEnabled(primacyDef.artifactIndex)) {
                    // Only the base cost is tripled, so the tripled value then goes through the
                    // same difficulty scaling as before.
                    return orig(self, baseCost * costMultiplier, difficultyCoefficient);
                }
                return orig(self, baseCost, difficultyCoefficient);
            };
            On.RoR2.PurchaseInteraction.Awake += delegate (On.RoR2.PurchaseInteraction.orig_Awake orig, PurchaseInteraction self) {
                if (RunArtifactManager.instance.IsArtifactEnabled(primacyDef.artifactIndex)) {
                    // Only costs paid in items of these tiers are tripled, e.g. a cost of one
                    // white item becomes three; the change comes before orig so the original Awake
                    // sees the new cost.
                    if (self.costType == CostTypeIndex.WhiteItem || self.costType == CostTypeIndex.GreenItem || self.costType == CostTypeIndex.RedItem || self.costType == CostTypeIndex.BossItem) self.cost *= 3;
                }
                orig(self);
            };
            IL.RoR2.Artifacts.SacrificeArtifactManager.OnServerCharacterDeath += (il) => {
                ILCursor c = new ILCursor(il);
                // Finds a return immediately followed by loading the constant 5.0, the value this
                // hook treats as the sacrifice drop chance.
                c.GotoNext(
                    x => x.MatchRet(),
                    x => x.MatchLdcR4(5.0f)
                );
                // Stepping past both instructions leaves the cursor just after 5.0 is pushed, so
                // the delegate pops that value and pushes its replacement.
                c.Index += 2;
                c.EmitDelegate<Func<float, float>>((f) => {
                    if (RunArtifactManager.instance.IsArtifactEnabled(primacyDef.artifactIndex)) return sacrificeDropChance;
                    return f;
                });
            };
            IL.RoR2.Artifacts.SacrificeArtifactManager.OnPrePopulateSceneServer += (il) => {
                ILCursor c = new ILCursor(il);
                c.GotoNext(
                    x => x.MatchLdarg(0),
                    x => x.MatchDup(),
                    x => x.MatchCallvirt<SceneDirector>("get_interactableCredit"),
                    x => x.MatchLdcI4(2),
                    x => x.MatchDiv()
                );
                // Four steps from the match's start put the cursor after the constant 2 and before
                // div, so the delegate swaps the divisor; with the artifact on it returns 1 and
                // the credit is divided by 1 instead of being halved.
                c.Index += 4;
                c.EmitDelegate<Func<int, int>>((i) => {
                    if (RunArtifactManager.instance.IsArtifactEnabled(primacyDef.artifactIndex)) return 1;
                    return i;
                });
            };
        }
        // Called when the host begins a stage
        private static void OnServerStageBegin(Stage stage) {
            // Reseeding from the run's treasure RNG at each stage ties this generator to the run's
            // seed.
            treasureRng.ResetSeed(Run.instance.treasureRng.nextUlong);
        }
        // When artifact is turned on, subscribe to events
        private static void OnArtifactEnabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef) {
            // Director handlers are only subscribed on the host, so clients never add them.
            if (!NetworkServer.active) return;
            if (artifactDef != primacyDef) return;
            SceneDirector.onPrePopulateSceneServer += OnPrePopulateSceneServer;
            SceneDirector.onGenerateInteractableCardSelection += OnGenerateInteractableCardSelection;
        }
        // When artifact is turned off, unsubscribe from events
        private static void OnArtifactDisabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef) {
            // No server check is needed here: removing a handler that was never added leaves a C#
            // event unchanged.
            if (artifactDef != primacyDef) return;
            SceneDirector.onGenerateInteractableCardSelection -= OnGenerateInteractableCardSelection;
            SceneDirector.onPrePopulateSceneServer -= OnPrePopulateSceneServer;
        }
        // Called when the SceneDirector generates a list of interactables for this stage
        private static void OnGenerateInteractableCardSelection(SceneDirector sceneDirector, DirectorCardCategorySelection dccs) {
            // Drops each card the predicate rejects from this stage's interactable selection.
            dccs.RemoveCardsThatFailFilter(IsViableInteractable);
        }
        // Called when removing cards that fail filters
        private static bool IsViableInteractable(DirectorCard card) {
            GameObject gameObject = card.spawnCard.prefab;
            // Cards without a prefab are removed.
            if (!gameObject) return false;
            // Scrappers and any prefab whose name contains Duplicator are removed from the
            // selection.
            if (gameObject.GetComponent<ScrapperController>() || gameObject.name.Contains("Duplicator")) return false;
            // Broken interactables keep half their weight rounded down, e.g. weight 5 becomes 2
            // and weight 1 becomes 0.
            if (gameObject.name.Contains("Broken")) card.selectionWeight = Mathf.FloorToInt(card.selectionWeight * 0.5f);
            return true;
        }
        // Called on SceneDirector prepopulation event
        private static void OnPrePopulateSceneServer(SceneDirector sceneDirector) {
            // Interactable credit drops to a third by integer division but never below the number
            // of participating players, e.g. 220 credits becomes 73, while 3 credits with 4
            // players becomes 4.
            sceneDirector.interactableCredit = Mathf.Max(sceneDirector.interactableCredit / 3, Run.instance.participatingPlayerCount);
        }
        // Creates the artifact
        private static ArtifactDef primacyDef = ScriptableObject.CreateInstance<ArtifactDef>();
        // Saved RNG value (avoids using non-determinitics Rng methods)
        private static readonly Xoroshiro128Plus treasureRng = new Xoroshiro128Plus(0ul);
    }
}
