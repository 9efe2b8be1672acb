/*
 * Four entity states form an enforcer's skill set, tied to the isShielding flag on the body's
 * EnforcerComponent. The utility toggles that flag: raising the shield adds the Slow80 buff and
 * one special stock, and lowering it removes the buff. The primary reads the flag to shorten its
 * recovery, and the secondary reads it to decide whether to turn toward the aim before lunging.
 * The special throws a grenade cloned from the game's prefab once and reused. Each state returns
 * to the main state on authority once fixedAge reaches its duration.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using EntityStates.Huntress.HuntressWeapon;
using EntityStates.Mage.Weapon;
using EntityStates.Engi.EngiWeapon;
using EntityStates.Commando.CommandoWeapon;
using EnigmaticThunder.Modules;
using EntityStates.BeetleGuardMonster;

namespace BackupSquad
{
    public class EnforcerPrimary : BaseState
    {
		private float duration;
		/// <summary>
		/// Public static, so a change to it affects every enforcer. At attack speed 1 the shot
		/// takes 0.857 seconds, or 0.514 while shielding.
		/// </summary>
		public static float totalDuration = 0.857f;

        public override void OnEnter()
        {
            base.OnEnter();
			if (!GetComponent<EnforcerComponent>().isShielding)
			{
				duration = totalDuration / this.attackSpeedStat;
			}
			else
				duration = (totalDuration / this.attackSpeedStat) * 0.6f;
			var aimRay = base.GetAimRay();
			// Aim mode lasts a fixed 2 seconds, whatever the state's length.
			base.StartAimMode(aimRay, 2f, false);
			if (base.isAuthority)
            {
                // Eight pellets at 0.375× damage each add up to 3× if all hit. They spread up to 8
                // degrees, and one crit roll covers them all.
                BulletAttack bulletAttack = new BulletAttack
                {
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0f,
                    maxSpread = 8,
                    bulletCount = 8,
                    procCoefficient = 0.5f,
                    damage = this.damageStat * 0.375f,
                    force = 100f,
                    falloffModel = BulletAttack.FalloffModel.None,
                    tracerEffectPrefab = Resources.Load<GameObject>("prefabs/effects/tracers/tracerbanditshotgun"),
                    muzzleName = "HandL",
                    hitEffectPrefab = Resources.Load<GameObject>("prefabs/effects/impacteffects/hitspark1"),
                    isCrit = Util.CheckRoll(this.critStat, base.characterBody.master)
                };
				bulletAttack.HitEffectNormal = true;
				// Pellets stop at world geometry, hit targets up to 2 units off their line and
				// reach out to 80 units.
				bulletAttack.stopperMask = LayerIndex.world.mask;
				bulletAttack.smartCollision = true;
				bulletAttack.radius = 2;
                bulletAttack.maxDistance = 80;
				bulletAttack.Fire();
			}
			
			base.PlayAnimation("Grapple", "FireHookIntro");
			Util.PlaySound(FireLightsOut.attackSoundString, base.gameObject);
			float recoilScale = 2f;
			// recoilScale doubles the recoil ranges: vertical -6 to -8, horizontal -1 to 1.
			base.AddRecoil(-3f * recoilScale, -4f * recoilScale, -0.5f * recoilScale, 0.5f * recoilScale);
		}

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            // The exit animation plays on the Grapple layer whether the state ends normally or is
            // interrupted.
            base.PlayAnimation("Grapple", "FireHookExit");
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }


    public class EnforcerSecondary : BaseState
    {
		private bool hasAttacked;
		private readonly float totalDuration = 1f;
		private float duration;
		public override void OnEnter()
        {
			base.OnEnter();
			// Without the shield, the body first turns to the aim, flattened to the ground plane;
			// with the shield up, it lunges along its current facing.
			if (!GetComponent<EnforcerComponent>().isShielding)
			{
				Vector3 aimDirection = base.GetAimRay().direction;
				aimDirection.y = 0f;
				aimDirection = aimDirection.normalized;
				base.characterDirection.forward = aimDirection;
			}
			// The lunge of 30 is added to the current velocity rather than replacing it.
			base.characterMotor.velocity += base.characterDirection.forward * 30f;

			duration = this.totalDuration / this.attackSpeedStat;
			this.hasAttacked = false;
			
			base.PlayAnimation("FullBody, Override", "BigPunch", "BigPunch.playbackRate", duration);
			Util.PlayAttackSpeedSound(EntityStates.BeetleGuardMonster.FireSunder.initialAttackSoundString, base.gameObject, this.attackSpeedStat * 1.25f);
		}

		public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= this.duration)
			{
                this.outer.SetNextStateToMain();
            }
            // The hit comes at 30% of the duration, 0.3 seconds at attack speed 1. hasAttacked is
            // set outside the authority check, so every instance marks the hit as done.
            if (base.fixedAge >= this.duration * 0.3f && !this.hasAttacked)
			{
				if(base.isAuthority)
				{

					// The blast sits 2 units ahead with radius 10 and deals 2.1× damage with stun
					// and a 4000 forward push, with no falloff.
					BlastAttack.Result blastResult = new BlastAttack
					{
						attacker = base.gameObject,
						baseDamage = base.damageStat * 2.1f,
						baseForce = 0f,
						bonusForce = base.characterDirection.forward * 4000f,
						crit = Util.CheckRoll(this.critStat, 0f, null),
						damageType = DamageType.Stun1s,
						falloffModel = BlastAttack.FalloffModel.None,
						position = base.characterBody.corePosition + base.characterDirection.forward * 2f,
						damageColorIndex = DamageColorIndex.Default,
						procCoefficient = 1f,
						radius = 10f,
						teamIndex = base.GetTeam()
					}.Fire();

					// A hit bounces the body back 20 and up 20; a miss halves horizontal speed so
					// the lunge slows.
					if (blastResult.hitCount > 0)
					{
						base.characterMotor.velocity = Vector3.zero;
						base.characterMotor.velocity += base.characterDirection.forward * -20f;
						base.characterMotor.velocity.y = 20f;
					}
					else
					{
						base.characterMotor.velocity.x *= 0.5f;
						base.characterMotor.velocity.z *= 0.5f;
					}

					// Two ground effects play, one at the feet and one 4 units ahead.
					EffectData effectData = new EffectData
					{
						rotation = Quaternion.identity,
						scale = 1f,
						origin = this.characterBody.footPosition
					};

					EffectData effectData2 = new EffectData
					{
						rotation = Quaternion.identity,
						scale = 1f,
						origin = this.characterBody.footPosition + this.characterDirection.forward * 4f
					};

					EffectManager.SpawnEffect(Resources.Load<GameObject>("prefabs/effects/impacteffects/beetleguardsunderpop"), effectData, true);
					EffectManager.SpawnEffect(Resources.Load<GameObject>("prefabs/effects/impacteffects/beetleguardgroundslam"), effectData2, true);


				}
				hasAttacked = true;
            }

        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Stun;
        }
    }

    public class EnforcerUtility : BaseState
    {
		private readonly float totalDuration = 1f;
		private float duration;

		public override void OnEnter()
        {
            base.OnEnter();

			// On raising, the length is 1 / attackSpeed; lowering overrides it to a fixed 0.25
			// seconds.
			duration = totalDuration / attackSpeedStat;
			Util.PlaySound(sfxLocator.barkSound, base.gameObject);
			if (!GetComponent<EnforcerComponent>().isShielding)
			{
				// Raising sets the flag read by EnforcerComponent and the other states, slows the
				// body with Slow80, and grants one special stock.
				GetComponent<EnforcerComponent>().isShielding = true;
				base.characterBody.AddBuff(RoR2Content.Buffs.Slow80);
				base.skillLocator.special.AddOneStock();

				base.PlayCrossfade("Gesture, Additive", "ChargePunchIntro", "ChargePunchIntro.playbackRate", this.duration, 0.1f);
				base.PlayCrossfade("Gesture, Override", "ChargePunchIntro", "ChargePunchIntro.playbackRate", this.duration, 0.1f);

				EffectData effectData = new EffectData
				{
					rotation = Quaternion.identity,
					scale = 1f,
					origin = this.characterBody.footPosition
				};

				EffectManager.SpawnEffect(Resources.Load<GameObject>("prefabs/effects/impacteffects/beetleguardsunderpop"), effectData, true);
			}
			else
            {

				// Lowering removes the same buff and blanks both gesture layers.
				GetComponent<EnforcerComponent>().isShielding = false;
				base.characterBody.RemoveBuff(RoR2Content.Buffs.Slow80);
				base.PlayAnimation("Gesture, Additive", "Empty");
				base.PlayAnimation("Gesture, Override", "Empty");
				duration = .25f;
			}
		}

        public override void FixedUpdate()
        {
            base.FixedUpdate();
			if (base.fixedAge >= duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only a Vehicle-level interrupt or higher can cut the toggle short.
            return InterruptPriority.Vehicle;
        }
    }


    public class EnforcerSpecial : BaseState
    {
		/// <summary>
		/// Static, so after the first throw every enforcer body shares one clone.
		/// </summary>
		private static GameObject grenadePrefab;
		private readonly float totalDuration = 0.1f;
		private float duration;
		public override void OnEnter()
        {
            base.OnEnter();

			var aimRay = base.GetAimRay();
			base.StartAimMode(aimRay, 2f, false);
			
			base.PlayAnimation("Grapple", "FireHookIntro");

			// At 0.1 / attackSpeed, the state ends almost at once after the throw.
			duration = totalDuration / this.attackSpeedStat;
			if (base.isAuthority)
			{
				// The game's grenade prefab is cloned and tuned on the first throw only, so the
				// settings below change that clone alone; later throws reuse it.
				var grenade = grenadePrefab;
				if (!grenade)
				{
					grenade = Prefabs.InstantiateClone(FireGrenades.projectilePrefab, "Prefabs/Custom/EnforcerGrenade");

					var grenadeExplosion = grenade.GetComponent<ProjectileImpactExplosion>();
					// The clone deals full blast damage and proc in radius 10 with no falloff. It
					// explodes on touching world geometry or an enemy and adds a 100 upward push.
					grenadeExplosion.blastDamageCoefficient = 1f;
					grenadeExplosion.blastProcCoefficient = 1f;
					grenadeExplosion.blastRadius = 10;
					grenadeExplosion.destroyOnWorld = true;
					grenadeExplosion.destroyOnEnemy = true;
					grenadeExplosion.falloffModel = BlastAttack.FalloffModel.None;
					grenadeExplosion.impactEffect = Resources.Load<GameObject>("prefabs/effects/impacteffects/newtlandingimpact");
					grenadeExplosion.bonusBlastForce = new Vector3(0, 100, 0);



					// Every blast from the clone carries stun and AOE damage types.
					grenade.GetComponent<ProjectileDamage>().damageType = DamageType.Stun1s | DamageType.AOE;
					grenadePrefab = grenade;
				}
				// The launch point defaults to the body core, or to the "HandL" child when the
				// model has a ChildLocator.
				var modelLocator = this.GetComponent<ModelLocator>();
				var muzzleIndex = 0;
				var launchPos = base.characterBody.corePosition;// default

				if (modelLocator && modelLocator.modelTransform)
				{
					var child = modelLocator.modelTransform.GetComponent<ChildLocator>();

					if (child)
					{
						muzzleIndex = child.FindChildIndex("HandL");
						launchPos = child.FindChild(muzzleIndex).position;
					}
				}

				// The grenade deals 2.5× damage and launches at speed 80; the Bleed
				// damageColorIndex only picks the colour of the damage numbers.
				FireProjectileInfo projectileInfo = new FireProjectileInfo
				{
					projectilePrefab = grenade,
					position = launchPos,
					rotation = Quaternion.LookRotation(this.GetAimRay().direction),
					damage = this.damageStat * 2.5f,
					force = 200f,
					crit = Util.CheckRoll(this.critStat, 0f, null),
					damageColorIndex = DamageColorIndex.Bleed,
					target = null,
					speedOverride = 80f,
					fuseOverride = -1f,
					owner = gameObject
				};
				ProjectileManager.instance.FireProjectile(projectileInfo);
			}

			Util.PlaySound(FireShotgun.attackSoundString, base.gameObject);
	}

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= duration)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            // The Grapple exit animation closes the throw whether the state ends normally or is
            // interrupted.
            base.PlayAnimation("Grapple", "FireHookExit");
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
