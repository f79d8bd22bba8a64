// Stand-in for the game's skill states (EntityStates…): the fields the plug-in reads and writes, and the
// methods it hooks, each going through the hook layer (stubs/Hooks.cs) to a body named orig_….
// An EntityStateMachine enters a state by running its OnEnter. Tuning values are the stand-in's own.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class EntityState
    {
        public EntityStateMachine outer;

        public virtual void OnEnter() { }
        public virtual void FixedUpdate() { }
    }

    public class GenericProjectileBaseState : EntityState
    {
        public float damageCoefficient = 2f;
        public GameObject projectilePrefab;

        public override void OnEnter() => PlayAnimation(0.5f);
        public virtual void PlayAnimation(float duration) { }
    }
}

namespace EntityStates.Mage.Weapon
{
    public class Flamethrower : EntityState
    {
        public static float totalDamageCoefficient = 20f, procCoefficientPerTick = 1f, tickFrequency = 4f, radius = 2f;
        public static GameObject impactEffectPrefab, tracerEffectPrefab;
        public GameObject flamethrowerEffectPrefab;
        public float maxDistance = 20f;
        public BulletAttack lastShot;

        public override void OnEnter() => On.EntityStates.Mage.Weapon.Flamethrower.onEnter.Chain(this);
        void orig_OnEnter() => FireGauntlet();

        void FireGauntlet() => On.EntityStates.Mage.Weapon.Flamethrower.fireGauntlet.Chain(this);
        void orig_FireGauntlet() => lastShot = new BulletAttack { maxSpread = 0f, radius = radius, maxDistance = maxDistance };
    }

    public class BaseChargeBombState : EntityState
    {
        public float baseDuration = 1.5f;

        public override void OnEnter() => On.EntityStates.Mage.Weapon.BaseChargeBombState.onEnter.Chain(this);
        /// <summary>
        /// The game's BaseChargeBombState.OnEnter sets up the charge (duration from attack speed,
        /// animation, charge effect); here the body is empty, so only hooks change anything.
        /// </summary>
        void orig_OnEnter() { }
    }

    public class ChargeNovabomb : BaseChargeBombState { }

    public class BaseThrowBombState : EntityState
    {
        public float maxDamageCoefficient = 6f, force = 2000f;

        public override void OnEnter() => On.EntityStates.Mage.Weapon.BaseThrowBombState.onEnter.Chain(this);
        /// <summary>
        /// The game's BaseThrowBombState.OnEnter fires the bomb projectile; this body does nothing,
        /// so only the fields that hooks set are observable.
        /// </summary>
        void orig_OnEnter() { }
    }

    public class ThrowNovabomb : BaseThrowBombState { }
}

namespace EntityStates.Commando
{
    public class DodgeState : EntityState
    {
        public float initialSpeedCoefficient = 5f, finalSpeedCoefficient = 2.5f, duration = 0.3f;
        public float rollSpeed, rollDeceleration;

        public override void OnEnter() => On.EntityStates.Commando.DodgeState.onEnter.Chain(this);
        // The roll starts at initialSpeedCoefficient times the body's move speed and slows to finalSpeedCoefficient over duration.
        void orig_OnEnter()
        {
            float moveSpeed = outer.commonComponents.characterBody.moveSpeed;
            rollSpeed = initialSpeedCoefficient * moveSpeed;
            rollDeceleration = (initialSpeedCoefficient - finalSpeedCoefficient) * moveSpeed / duration;
        }
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    public class FireFMJ : EntityState
    {
        public float projectilePitchBonus, damageCoefficient = 3f, force = 500f;
        public GameObject projectilePrefab;

        public override void OnEnter()
        {
            PlayAnimation(0.5f);
            Fire();
        }

        public virtual void PlayAnimation(float duration) { }

        public void Fire() => On.EntityStates.Commando.CommandoWeapon.FireFMJ.fire.Chain(this);
        /// <summary>
        /// The game's FireFMJ.Fire spawns the projectile from projectilePrefab; here the body is
        /// empty.
        /// </summary>
        void orig_Fire() { }
    }

    public class ThrowGrenade : FireFMJ
    {
        public override void PlayAnimation(float duration) => On.EntityStates.Commando.CommandoWeapon.ThrowGrenade.playAnimation.Chain(this, duration);
        void orig_PlayAnimation(float duration) => base.PlayAnimation(duration);
    }

    public class FireBarrage : EntityState
    {
        public static float baseDurationBetweenShots = 0.2f, damageCoefficient = 1f, maxSpread = 1f, spreadBloomValue = 0.2f;
        public static int baseBulletCount = 3;
    }

    public class FireGrenade : EntityState
    {
        public static float damageCoefficient = 5f, force = 1000f;
    }
}

namespace EntityStates.Captain.Weapon
{
    public class FireTazer : EntityState
    {
        public static float damageCoefficient = 2f;
    }
}

namespace EntityStates.Engi.EngiWeapon
{
    public class ChargeGrenades : EntityState
    {
        public static float baseTotalDuration = 2f;
    }
}

namespace EntityStates.Engi.EngiMissilePainter
{
    public class Fire : EntityState
    {
        public static float damageCoefficient = 5f;
    }
}

namespace EntityStates.Huntress
{
    public class ArrowRain : EntityState
    {
        public static float damageCoefficient = 2f;
    }
}

namespace EntityStates.Loader
{
    public class FireHook : EntityState
    {
        public GameObject projectilePrefab;

        public override void OnEnter() => On.EntityStates.Loader.FireHook.onEnter.Chain(this);
        void orig_OnEnter() { }
    }

    public class FireYankHook : FireHook { }
}

namespace EntityStates.Toolbot
{
    public class FireGrenadeLauncher : GenericProjectileBaseState
    {
        public override void PlayAnimation(float duration) => On.EntityStates.Toolbot.FireGrenadeLauncher.playAnimation.Chain(this, duration);
        void orig_PlayAnimation(float duration) => base.PlayAnimation(duration);
    }

    public class FireBuzzsaw : EntityState
    {
        public bool hitOverlapLastTick;
        public int ticksHit;

        public override void FixedUpdate() => On.EntityStates.Toolbot.FireBuzzsaw.fixedUpdate.Chain(this);
        void orig_FixedUpdate()
        {
            if (hitOverlapLastTick) ticksHit++;
        }
    }
}

namespace EntityStates.ClayBruiser.Weapon
{
    public class MinigunSpinUp : EntityState
    {
        public static float baseDuration = 1f;
    }

    public class MinigunSpinDown : EntityState
    {
        public static float baseDuration = 1f;
    }

    public class MinigunFire : EntityState
    {
        public static float baseDamagePerSecondCoefficient = 2f;
    }
}

namespace EntityStates.Wisp1Monster
{
    public class FireEmbers : EntityState
    {
        public static float maxSpread = 2f;
    }
}
