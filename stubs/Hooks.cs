// Stand-in for MonoMod's generated hook namespaces On.… and IL.…: for each game method that the plug-in
// hooks, its orig delegate, its HookPoint, and the events that add to that HookPoint.
using MonoMod.Cil;
using MonoMod.RuntimeDetour;

namespace On
{
    /// <summary>
    /// MonoMod's HookGen gives each hooked method its own delegate type, such as
    /// On.RoR2.Run.hook_Awake; this stub uses these shared generic delegates instead, so lambdas
    /// and method groups added to the events behave alike, but code that names hook_ types would
    /// not build against this stub.
    /// </summary>
    public delegate void Hook<O, S>(O orig, S self);
    public delegate void Hook<O, S, A>(O orig, S self, A a);
    public delegate void Hook<O, S, A, B>(O orig, S self, A a, B b);
    public delegate R Hook<O, S, A, B, R>(O orig, S self, A a, B b);
}

namespace On.RoR2
{
    using G = global::RoR2;

    public static class Run
    {
        public delegate void orig_Awake(G.Run self);
        public delegate void orig_BeginStage(G.Run self);
        public delegate void orig_RecalculateDifficultyCoefficentInternal(G.Run self);
        public delegate int orig_GetDifficultyScaledCost_int_float(G.Run self, int baseCost, float difficultyCoefficient);
        internal static readonly HookPoint<orig_Awake> awake = new HookPoint<orig_Awake>(typeof(G.Run));
        internal static readonly HookPoint<orig_BeginStage> beginStage = new HookPoint<orig_BeginStage>(typeof(G.Run));
        internal static readonly HookPoint<orig_RecalculateDifficultyCoefficentInternal> recalculateDifficultyCoefficentInternal = new HookPoint<orig_RecalculateDifficultyCoefficentInternal>(typeof(G.Run));
        internal static readonly HookPoint<orig_GetDifficultyScaledCost_int_float> getDifficultyScaledCost_int_float = new HookPoint<orig_GetDifficultyScaledCost_int_float>(typeof(G.Run));
        public static event Hook<orig_Awake, G.Run> Awake { add => awake.Add(value); remove => awake.Remove(value); }
        public static event Hook<orig_BeginStage, G.Run> BeginStage { add => beginStage.Add(value); remove => beginStage.Remove(value); }
        public static event Hook<orig_RecalculateDifficultyCoefficentInternal, G.Run> RecalculateDifficultyCoefficentInternal { add => recalculateDifficultyCoefficentInternal.Add(value); remove => recalculateDifficultyCoefficentInternal.Remove(value); }
        public static event Hook<orig_GetDifficultyScaledCost_int_float, G.Run, int, float, int> GetDifficultyScaledCost_int_float { add => getDifficultyScaledCost_int_float.Add(value); remove => getDifficultyScaledCost_int_float.Remove(value); }
    }

    public static class CharacterBody
    {
        public delegate void orig_Start(G.CharacterBody self);
        internal static readonly HookPoint<orig_Start> start = new HookPoint<orig_Start>(typeof(G.CharacterBody));
        public static event Hook<orig_Start, G.CharacterBody> Start { add => start.Add(value); remove => start.Remove(value); }
    }

    public static class TeamManager
    {
        public delegate void orig_GiveTeamExperience(G.TeamManager self, G.TeamIndex teamIndex, ulong experience);
        public delegate void orig_GiveTeamMoney(G.TeamManager self, G.TeamIndex teamIndex, uint money);
        internal static readonly HookPoint<orig_GiveTeamExperience> giveTeamExperience = new HookPoint<orig_GiveTeamExperience>(typeof(G.TeamManager));
        internal static readonly HookPoint<orig_GiveTeamMoney> giveTeamMoney = new HookPoint<orig_GiveTeamMoney>(typeof(G.TeamManager));
        public static event Hook<orig_GiveTeamExperience, G.TeamManager, G.TeamIndex, ulong> GiveTeamExperience { add => giveTeamExperience.Add(value); remove => giveTeamExperience.Remove(value); }
        public static event Hook<orig_GiveTeamMoney, G.TeamManager, G.TeamIndex, uint> GiveTeamMoney { add => giveTeamMoney.Add(value); remove => giveTeamMoney.Remove(value); }
    }

    public static class Inventory
    {
        public delegate void orig_GiveItem(G.Inventory self, G.ItemIndex itemIndex, int count);
        internal static readonly HookPoint<orig_GiveItem> giveItem = new HookPoint<orig_GiveItem>(typeof(G.Inventory));
        public static event Hook<orig_GiveItem, G.Inventory, G.ItemIndex, int> GiveItem { add => giveItem.Add(value); remove => giveItem.Remove(value); }
    }

    public static class PurchaseInteraction
    {
        public delegate void orig_Awake(G.PurchaseInteraction self);
        internal static readonly HookPoint<orig_Awake> awake = new HookPoint<orig_Awake>(typeof(G.PurchaseInteraction));
        public static event Hook<orig_Awake, G.PurchaseInteraction> Awake { add => awake.Add(value); remove => awake.Remove(value); }
    }
}

namespace On.RoR2.Artifacts
{
    using G = global::RoR2;

    /// <summary>
    /// This stub offers no On events for these two methods, only the HookPoints that the IL events
    /// below reach; MonoMod's generated On namespace has an On event for each method.
    /// </summary>
    public static class SacrificeArtifactManager
    {
        public delegate void orig_OnServerCharacterDeath(G.CharacterBody victim);
        public delegate void orig_OnPrePopulateSceneServer(G.SceneDirector sceneDirector);
        internal static readonly HookPoint<orig_OnServerCharacterDeath> onServerCharacterDeath = new HookPoint<orig_OnServerCharacterDeath>(typeof(G.Artifacts.SacrificeArtifactManager));
        internal static readonly HookPoint<orig_OnPrePopulateSceneServer> onPrePopulateSceneServer = new HookPoint<orig_OnPrePopulateSceneServer>(typeof(G.Artifacts.SacrificeArtifactManager));
    }
}

namespace On.EntityStates.Mage.Weapon
{
    using G = global::EntityStates.Mage.Weapon;

    public static class Flamethrower
    {
        public delegate void orig_OnEnter(G.Flamethrower self);
        public delegate void orig_FireGauntlet(G.Flamethrower self);
        internal static readonly HookPoint<orig_OnEnter> onEnter = new HookPoint<orig_OnEnter>(typeof(G.Flamethrower));
        /// <summary>
        /// Only the IL event reaches fireGauntlet in this stub; MonoMod would also generate an On
        /// event for FireGauntlet.
        /// </summary>
        internal static readonly HookPoint<orig_FireGauntlet> fireGauntlet = new HookPoint<orig_FireGauntlet>(typeof(G.Flamethrower));
        public static event Hook<orig_OnEnter, G.Flamethrower> OnEnter { add => onEnter.Add(value); remove => onEnter.Remove(value); }
    }

    public static class BaseChargeBombState
    {
        public delegate void orig_OnEnter(G.BaseChargeBombState self);
        internal static readonly HookPoint<orig_OnEnter> onEnter = new HookPoint<orig_OnEnter>(typeof(G.BaseChargeBombState));
        public static event Hook<orig_OnEnter, G.BaseChargeBombState> OnEnter { add => onEnter.Add(value); remove => onEnter.Remove(value); }
    }

    public static class BaseThrowBombState
    {
        public delegate void orig_OnEnter(G.BaseThrowBombState self);
        internal static readonly HookPoint<orig_OnEnter> onEnter = new HookPoint<orig_OnEnter>(typeof(G.BaseThrowBombState));
        public static event Hook<orig_OnEnter, G.BaseThrowBombState> OnEnter { add => onEnter.Add(value); remove => onEnter.Remove(value); }
    }
}

namespace On.EntityStates.Commando
{
    /// <summary>
    /// This stub gives DodgeState.OnEnter only an IL event, while MonoMod's generated On namespace
    /// would also have an On event for it.
    /// </summary>
    public static class DodgeState
    {
        public delegate void orig_OnEnter(global::EntityStates.Commando.DodgeState self);
        internal static readonly HookPoint<orig_OnEnter> onEnter = new HookPoint<orig_OnEnter>(typeof(global::EntityStates.Commando.DodgeState));
    }
}

namespace On.EntityStates.Commando.CommandoWeapon
{
    using G = global::EntityStates.Commando.CommandoWeapon;

    public static class FireFMJ
    {
        public delegate void orig_Fire(G.FireFMJ self);
        internal static readonly HookPoint<orig_Fire> fire = new HookPoint<orig_Fire>(typeof(G.FireFMJ));
        public static event Hook<orig_Fire, G.FireFMJ> Fire { add => fire.Add(value); remove => fire.Remove(value); }
    }

    public static class ThrowGrenade
    {
        public delegate void orig_PlayAnimation(G.ThrowGrenade self, float duration);
        internal static readonly HookPoint<orig_PlayAnimation> playAnimation = new HookPoint<orig_PlayAnimation>(typeof(G.ThrowGrenade));
        public static event Hook<orig_PlayAnimation, G.ThrowGrenade, float> PlayAnimation { add => playAnimation.Add(value); remove => playAnimation.Remove(value); }
    }
}

namespace On.EntityStates.Loader
{
    public static class FireHook
    {
        public delegate void orig_OnEnter(global::EntityStates.Loader.FireHook self);
        internal static readonly HookPoint<orig_OnEnter> onEnter = new HookPoint<orig_OnEnter>(typeof(global::EntityStates.Loader.FireHook));
        public static event Hook<orig_OnEnter, global::EntityStates.Loader.FireHook> OnEnter { add => onEnter.Add(value); remove => onEnter.Remove(value); }
    }
}

namespace On.EntityStates.Toolbot
{
    using G = global::EntityStates.Toolbot;

    public static class FireGrenadeLauncher
    {
        public delegate void orig_PlayAnimation(G.FireGrenadeLauncher self, float duration);
        internal static readonly HookPoint<orig_PlayAnimation> playAnimation = new HookPoint<orig_PlayAnimation>(typeof(G.FireGrenadeLauncher));
        public static event Hook<orig_PlayAnimation, G.FireGrenadeLauncher, float> PlayAnimation { add => playAnimation.Add(value); remove => playAnimation.Remove(value); }
    }

    /// <summary>
    /// As with DodgeState, FixedUpdate can be reached only through the IL event in this stub,
    /// unlike MonoMod, which generates both kinds.
    /// </summary>
    public static class FireBuzzsaw
    {
        public delegate void orig_FixedUpdate(G.FireBuzzsaw self);
        internal static readonly HookPoint<orig_FixedUpdate> fixedUpdate = new HookPoint<orig_FixedUpdate>(typeof(G.FireBuzzsaw));
    }
}

namespace IL.RoR2
{
    public static class Run
    {
        public static event ILContext.Manipulator GetDifficultyScaledCost_int_float { add => On.RoR2.Run.getDifficultyScaledCost_int_float.Modify(value); remove => On.RoR2.Run.getDifficultyScaledCost_int_float.Unmodify(value); }
    }
}

namespace IL.RoR2.Artifacts
{
    using P = global::On.RoR2.Artifacts.SacrificeArtifactManager;

    public static class SacrificeArtifactManager
    {
        public static event ILContext.Manipulator OnServerCharacterDeath { add => P.onServerCharacterDeath.Modify(value); remove => P.onServerCharacterDeath.Unmodify(value); }
        public static event ILContext.Manipulator OnPrePopulateSceneServer { add => P.onPrePopulateSceneServer.Modify(value); remove => P.onPrePopulateSceneServer.Unmodify(value); }
    }
}

namespace IL.EntityStates.Mage.Weapon
{
    public static class Flamethrower
    {
        public static event ILContext.Manipulator FireGauntlet { add => On.EntityStates.Mage.Weapon.Flamethrower.fireGauntlet.Modify(value); remove => On.EntityStates.Mage.Weapon.Flamethrower.fireGauntlet.Unmodify(value); }
    }
}

namespace IL.EntityStates.Commando
{
    public static class DodgeState
    {
        public static event ILContext.Manipulator OnEnter { add => On.EntityStates.Commando.DodgeState.onEnter.Modify(value); remove => On.EntityStates.Commando.DodgeState.onEnter.Unmodify(value); }
    }
}

namespace IL.EntityStates.Toolbot
{
    public static class FireBuzzsaw
    {
        public static event ILContext.Manipulator FixedUpdate { add => On.EntityStates.Toolbot.FireBuzzsaw.fixedUpdate.Modify(value); remove => On.EntityStates.Toolbot.FireBuzzsaw.fixedUpdate.Unmodify(value); }
    }
}
