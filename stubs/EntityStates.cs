// Stand-in for the game's entity states (EntityStates.*), the sound strings and prefabs that the plug-in
// reads off the game's own states, and the generated hook events (On.*) with the chain they run through.
using System;
using System.Collections.Generic;
using MonoMod.RuntimeDetour;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Stun, Vehicle }

    public struct SerializableEntityStateType
    {
        public Type stateType;
        public SerializableEntityStateType(Type stateType) => this.stateType = stateType;
        internal EntityState Instantiate() => (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub; the game returns whether this client has authority over the
        /// object's network identity.
        /// </summary>
        public bool isAuthority => true;
        protected CharacterBody characterBody => GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        protected SkillLocator skillLocator => GetComponent<SkillLocator>();
        protected SfxLocator sfxLocator => GetComponent<SfxLocator>();

        public T GetComponent<T>() => outer.GetComponent<T>();
        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        protected Ray GetAimRay() => GetComponent<InputBankTest>().GetAimRay();
        protected TeamIndex GetTeam() => GetComponent<TeamComponent>().teamIndex;

        // Animation, aim mode and recoil have nothing to draw in the stand-in.
        protected void PlayAnimation(string layerName, string animationStateName) { }
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration) { }
        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) { }
        protected void StartAimMode(Ray aimRay, float duration, bool snap) { }
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
    }

    /// <summary>Reads the body's stats on entering.</summary>
    public class BaseState : EntityState
    {
        protected float attackSpeedStat, damageStat, critStat, moveSpeedStat;

        /// <summary>
        /// Reads the stats without checking that a CharacterBody is there, so on an object without
        /// one this throws; the game's BaseState skips the reads in that case.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            attackSpeedStat = characterBody.attackSpeed;
            damageStat = characterBody.damage;
            critStat = characterBody.crit;
            moveSpeedStat = characterBody.moveSpeed;
        }
    }

    /// <summary>The state machines' main state: does nothing.</summary>
    public class Idle : EntityState { }
}

namespace EntityStates.Emote
{
    public class SurpriseState : EntityState
    {
        private float duration;

        public override void OnEnter() => On.EntityStates.Emote.SurpriseState.chain.Build<On.EntityStates.Emote.SurpriseState.orig_OnEnter>(self => self.OnEnterUnhooked(), (hook, orig) => self => hook(orig, self))(this);

        void OnEnterUnhooked()
        {
            base.OnEnter();
            duration = 1.5f;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration)
                outer.SetNextStateToMain();
        }
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    /// <summary>
    /// The game fills these static strings from its entity state configurations at start; here each
    /// is a fixed label of class and field, so the printed record shows which one was played.
    /// </summary>
    public static class FireLightsOut { public static string attackSoundString = "FireLightsOut.attack"; }
    public static class FireShotgun { public static string attackSoundString = "FireShotgun.attack"; }
}

namespace EntityStates.Engi.EngiWeapon
{
    public static class FireGrenades { public static GameObject projectilePrefab; }
}

namespace EntityStates.Huntress.HuntressWeapon
{
    public static class ThrowGlaive { public static string attackSoundString = "ThrowGlaive.attack"; }
}

namespace EntityStates.Mage.Weapon
{
    /// <summary>Placeholder: src only imports this namespace.</summary>
    public static class FireFireBolt { }
}

namespace EntityStates.BeetleGuardMonster
{
    public static class FireSunder { public static string initialAttackSoundString = "FireSunder.initialAttack"; }
}

namespace EntityStates.BeetleQueenMonster
{
    public static class ChargeSpit { public static string attackSoundString = "ChargeSpit.attack"; }
}

namespace EntityStates.ClayBoss
{
    public static class Recover
    {
        public static string beginMulchSoundString = "Recover.beginMulch";
        public static string stopMulchSoundString = "Recover.stopMulch";
    }

    public static class PrepTarBall { public static string prepTarBallSoundString = "PrepTarBall.prepTarBall"; }
}

namespace EntityStates.Toolbot
{
    public static class AimStunDrone { public static string exitSoundString = "AimStunDrone.exit"; }
}

namespace EntityStates.Bell
{
    public static class SpawnState { public static string spawnSoundString = "Bell.SpawnState.spawn"; }
}

namespace MonoMod.RuntimeDetour
{
    /// <summary>The hooks added to one method: each added hook wraps the chain before it.</summary>
    public class HookChain<THook>
    {
        readonly List<THook> hooks = new List<THook>();

        public void Add(THook hook) => hooks.Add(hook);
        public void Remove(THook hook) => hooks.Remove(hook);

        public TOrig Build<TOrig>(TOrig original, Func<THook, TOrig, TOrig> wrap)
        {
            foreach (THook hook in hooks)
                original = wrap(hook, original);
            return original;
        }
    }
}

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        internal static readonly HookChain<hook_TakeDamage> chain = new HookChain<hook_TakeDamage>();
        public static event hook_TakeDamage TakeDamage { add => chain.Add(value); remove => chain.Remove(value); }
    }
}

namespace On.EntityStates.Emote
{
    public static class SurpriseState
    {
        public delegate void orig_OnEnter(global::EntityStates.Emote.SurpriseState self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.Emote.SurpriseState self);
        internal static readonly HookChain<hook_OnEnter> chain = new HookChain<hook_OnEnter>();
        public static event hook_OnEnter OnEnter { add => chain.Add(value); remove => chain.Remove(value); }
    }
}
