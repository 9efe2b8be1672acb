/*
 * Four entity states make up a chef's skill set, linked through the isBoosted flag on the body's
 * ChefComponent. ChefSpecial sets the flag and hands back to the main state at once. The next
 * primary, secondary or utility to run reads the flag, clears it and takes a stronger branch: a
 * ring of nine cleavers, a wider igniting slam, or a leap with a stun blast instead of a ground
 * dash. Primary and secondary scale their length by attack speed and act once at the halfway
 * point, guarded by hasAttacked.
 */
using EntityStates;
using EntityStates.BeetleQueenMonster;
using EntityStates.ClayBoss;
using EnigmaticThunder.Modules;
using EntityStates.Huntress.HuntressWeapon;
using EntityStates.Mage.Weapon;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace BackupSquad
{
    public class ChefPrimary : BaseState
    {
		/// <summary>
		/// Static, so once created, one tuned clone is shared by every chef body and every throw.
		/// </summary>
		private static GameObject cleaverPrefab;
		private bool hasAttacked;
		private readonly float totalDuration = 0.45f;
		private float duration;
		public override void OnEnter()
        {
            base.OnEnter();
			hasAttacked = false;
			// At attack speed 1.5 the state lasts 0.45 / 1.5 = 0.3 seconds, and the throw happens
			// at 0.15.
			this.duration = totalDuration / this.attackSpeedStat;

			base.StartAimMode(base.GetAimRay(), this.duration, false);

			base.PlayCrossfade("Gesture", "FullSwing2", "FullSwing.playbackRate", this.duration * 2f, 0.2f);

			Util.PlayAttackSpeedSound(ThrowGlaive.attackSoundString, base.gameObject, this.attackSpeedStat * 1.8f);
		}

		public override void FixedUpdate()
        {
            base.FixedUpdate();
            
			// The exit and throw checks are separate, so on a tick where both hold, the state is
			// marked to leave and still throws on that tick.
			if (base.isAuthority && base.fixedAge >= this.duration)
            {
                this.outer.SetNextStateToMain();
            }
			// hasAttacked limits the throw to one tick, even though the half-duration test stays
			// true until exit.
			if (base.isAuthority && base.fixedAge >= this.duration * 0.5f && !this.hasAttacked)
            {
				hasAttacked = true;
				// The sawmerang prefab is cloned and tuned on the first throw only; later throws
				// reuse that clone.
				GameObject sawmerang = cleaverPrefab;
				if (!sawmerang)
				{
					// Cloned from the game's sawmerang resource, so the changes below alter the
					// copy and not the loaded prefab.
					sawmerang = Prefabs.InstantiateClone(Resources.Load<GameObject>("prefabs/projectiles/sawmerang"), "Prefabs/Projectiles/ChefCleaver");

					sawmerang.GetComponent<BoomerangProjectile>().travelSpeed = 175;
					sawmerang.GetComponent<BoomerangProjectile>().transitionDuration = 1f;
					sawmerang.GetComponent<BoomerangProjectile>().charge = 0.75f;
					sawmerang.GetComponent<BoomerangProjectile>().distanceMultiplier = 0.1f;



					// The dot zone and the overlap attack are the clone's two damage sources; each
					// coefficient scales the damage passed in through FireProjectileInfo.
					sawmerang.GetComponent<ProjectileDotZone>().damageCoefficient = 0.03f;
					sawmerang.GetComponent<ProjectileOverlapAttack>().fireFrequency = 60f;

					sawmerang.GetComponent<ProjectileOverlapAttack>().damageCoefficient = 1.75f;
					sawmerang.GetComponent<ProjectileOverlapAttack>().resetInterval = 5;
					cleaverPrefab = sawmerang;
				}

			

				// The launch point defaults to the body core; when the model has a ChildLocator,
				// the "HandR" child is used instead, raised one unit.
				var modelLocator = this.GetComponent<ModelLocator>();
				var muzzleIndex = 0;
				var launchPos = base.characterBody.corePosition;// default

				if (modelLocator && modelLocator.modelTransform)
				{
					var child = modelLocator.modelTransform.GetComponent<ChildLocator>();

					if (child)
					{
						muzzleIndex = child.FindChildIndex("HandR");
						launchPos = child.FindChild(muzzleIndex).position;
						launchPos.y += 1;
					}
				}

				// Unboosted, a single cleaver flies along the aim ray.
				if (!GetComponent<ChefComponent>().isBoosted)
				{
					FireProjectileInfo projectileInfo = new FireProjectileInfo
					{
						projectilePrefab = sawmerang,
						position = launchPos,
						rotation = Quaternion.LookRotation(this.GetAimRay().direction),
						damage = this.damageStat * 1f,
						force = 80f,
						crit = Util.CheckRoll(this.critStat, 0f, null),
						damageColorIndex = DamageColorIndex.Default,
						target = null,
						owner = gameObject
					};
					ProjectileManager.instance.FireProjectile(projectileInfo);
				}
				else
                {

					// The flag is cleared before the ring fires, so one activation of the special
					// buys one boosted throw.
					GetComponent<ChefComponent>().isBoosted = false;


					// A float counter keeps cleaverIndex / 9 a fractional division.
					float cleaverIndex = 0;
					while (cleaverIndex < 9)
                    {
						float fullCircle = (2f * Mathf.PI);
						// Nine directions evenly spaced on the horizontal circle, 40 degrees
						// apart: cleaverIndex 0 points along +x, and 2 is at 80 degrees.
						Vector3 direction = new Vector3(Mathf.Cos(cleaverIndex / 9 * fullCircle), 0, Mathf.Sin(cleaverIndex / 9 * fullCircle));
						// The ring ignores the aim ray: rotations come from fixed world
						// directions, and crit is rolled separately for each cleaver.
						FireProjectileInfo projectileInfo = new FireProjectileInfo
						{
							projectilePrefab = sawmerang,
							position = launchPos,
							rotation = Quaternion.LookRotation(direction),
							damage = this.damageStat * 1f,
							force = 80f,
							crit = Util.CheckRoll(this.critStat, 0f, null),
							damageColorIndex = DamageColorIndex.Default,
							target = null,
							owner = gameObject
						};
						ProjectileManager.instance.FireProjectile(projectileInfo);

						cleaverIndex++;

					}
				}
			}



		}

		public override void OnExit()
        {
            base.OnExit();
        }

        /// <summary>
        /// Only interrupts of PrioritySkill or higher can cut the throw short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

    }


    public class ChefSecondary : BaseState
    {
		private bool hasAttacked;
		private readonly float totalDuration = 1f;
		private float duration;
		public override void OnEnter()
        {
			base.OnEnter();
			// The length is 1 / attackSpeed; at attack speed 2 the slam lands at 0.25 seconds and
			// the state ends at 0.5.
			this.duration = this.totalDuration / this.attackSpeedStat;

			base.PlayAnimation("Gesture", "ChargeSlam", "ChargeSlam.playbackRate", this.duration);
			base.StartAimMode(base.GetAimRay(), this.duration, false);

			// The sound rate is fixed at 2 rather than scaled by attack speed.
			Util.PlayAttackSpeedSound(EntityStates.BeetleQueenMonster.ChargeSpit.attackSoundString, base.gameObject, 2);
			hasAttacked = false;
		}

		public override void FixedUpdate()
        {
			
            base.FixedUpdate();

			if (base.isAuthority && base.fixedAge >= this.duration)
            {
                this.outer.SetNextStateToMain();
            }

			if (base.isAuthority && base.fixedAge >= this.duration * 0.5f && !this.hasAttacked)
            {
				this.hasAttacked = true;
				// On the hit tick the charge animation gives way to the slam.
				base.PlayAnimation("Gesture", "Slam", "Slam.playbackRate", this.duration);


				if (!GetComponent<ChefComponent>().isBoosted)
				{
					float damageCoefficient = 2.6f;
					
					GameObject effect = Resources.Load<GameObject>("prefabs/effects/impacteffects/igniteexplosionvfx");

					// The unboosted blast deals 2.6× damage in radius 8, centred 8 units ahead (4
					// × 2). It stuns and pushes targets along the facing with 5000 force, with no
					// falloff.
					new BlastAttack
					{
						attacker = base.gameObject,
						inflictor = base.gameObject,
						teamIndex = base.GetTeam(),
						baseDamage = base.damageStat * damageCoefficient,
						baseForce = 0f,
						bonusForce = base.characterDirection.forward * 5000f,
						crit = Util.CheckRoll(this.critStat, 0f, null),
						damageColorIndex = DamageColorIndex.Default,
						damageType = DamageType.Stun1s,
						falloffModel = BlastAttack.FalloffModel.None,
						position = base.characterBody.corePosition + base.characterDirection.forward * 4f * 2f,
						procCoefficient = 1f,
						radius = 8f
					}.Fire();

					// Three flame effects mark 4, 8 and 12 units ahead; the middle one sits on the
					// blast centre.
					EffectManager.SimpleEffect(effect, base.characterBody.corePosition + base.characterDirection.forward * 4f, Quaternion.identity, true);
					EffectManager.SimpleEffect(effect, base.characterBody.corePosition + base.characterDirection.forward * 4f * 2f, Quaternion.identity, true);
					EffectManager.SimpleEffect(effect, base.characterBody.corePosition + base.characterDirection.forward * 4f * 3f, Quaternion.identity, true);


				}

				else
                {
					float damageCoefficient = 4.2f;
					
					GameObject effect = Resources.Load<GameObject>("prefabs/effects/impacteffects/igniteexplosionvfx");

					// Clearing the flag here means only this slam consumes the boost.
					GetComponent<ChefComponent>().isBoosted = false;

					// The boosted blast is centred on the body with radius 14 and 4.2× damage, and
					// it ignites on hit and pushes targets upward.
					new BlastAttack
					{
						attacker = base.gameObject,
						inflictor = base.gameObject,
						teamIndex = base.GetTeam(),
						baseDamage = base.damageStat * damageCoefficient,
						baseForce = 2000f,
						bonusForce = Vector3.up * 3000f,
						crit = Util.CheckRoll(this.critStat, 0f, null),
						damageColorIndex = DamageColorIndex.Default,
						damageType = DamageType.IgniteOnHit,
						falloffModel = BlastAttack.FalloffModel.None,
						position = base.characterBody.corePosition,
						procCoefficient = 1f,
						radius = 14f
					}.Fire();


					EffectManager.SimpleEffect(effect, base.characterBody.corePosition, Quaternion.identity, true);

					// One effect sits at the centre, plus eight random ones up to 12 units away in
					// any direction, above and below included, for nine in total.
					int effectCount = 0;
					while (effectCount < 8)
                    {
						effectCount++;
						EffectManager.SimpleEffect(effect, base.characterBody.corePosition + Random.insideUnitSphere * 12, Quaternion.identity, true);
					}

				}
			}
			


		}

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Stun;
        }
    }

    public class ChefUtility : BaseState
    {
		private float speedCoefficient;
		/// <summary>
		/// timer paces the foot effects and blastTimer the goo pulses during the ground dash.
		/// </summary>
		private int timer;
		private int blastTimer;
		private float duration;
		private bool hasLanded;
		/// <summary>
		/// isBoosted is cleared on entry, so wasBoosted is what fixes which branch FixedUpdate
		/// takes for the whole state.
		/// </summary>
		private bool wasBoosted;
		/// <summary>
		/// The model base position at entry; the bob offset is added to it, and OnExit puts it
		/// back.
		/// </summary>
		private Vector3 baseModelPosition;
		private Vector3 bobOffset;
		private RoR2.CharacterBody.BodyFlags baseFlags;
		public override void OnEnter()
        {
            base.OnEnter();
			timer = 0;
			blastTimer = 0;
			
			
			
			baseModelPosition = GetComponent<ModelLocator>().modelBaseTransform.gameObject.transform.localPosition;
			bobOffset = Vector3.zero;
			Util.PlayAttackSpeedSound(Recover.beginMulchSoundString, this.gameObject, 2);

			if (!GetComponent<ChefComponent>().isBoosted)
            {
				// Ground dash: the body drives at four times move speed for 1 / attackSpeed
				// seconds.
				speedCoefficient = 4;
				wasBoosted = false;
				duration = 1f / attackSpeedStat;
            }
			else
            {
				hasLanded = false;
				GetComponent<ChefComponent>().isBoosted = false;
				wasBoosted = true;
				// Leap: 0.25 seconds is only a minimum, because the state also waits for landing.
				duration = 0.25f;

				// The launch blast deals 2× damage in radius 8, applies stun plus goo, and never
				// crits.
				new BlastAttack
				{
					attacker = base.gameObject,
					inflictor = base.gameObject,
					teamIndex = base.GetTeam(),
					baseDamage = base.damageStat * 2f,
					baseForce = 500f,
					crit = false,
					damageColorIndex = DamageColorIndex.Default,
					damageType = DamageType.Stun1s | DamageType.ClayGoo,
					falloffModel = BlastAttack.FalloffModel.None,
					position = base.characterBody.corePosition,
					procCoefficient = 1f,
					radius = 8f

				}.Fire();

				Util.PlayAttackSpeedSound(PrepTarBall.prepTarBallSoundString, base.gameObject, 0.5f);

				GameObject effect = Resources.Load<GameObject>("prefabs/effects/muzzleflashes/muzzleflashclayboss");

				EffectManager.SimpleEffect(effect, base.characterBody.corePosition, Quaternion.identity, true);

				

				int effectCount = 0;
				while (effectCount < 8)
				{
					effectCount++;
					EffectManager.SimpleEffect(effect, base.characterBody.corePosition + Random.insideUnitSphere * 6, Quaternion.identity, true);
				}

				// The body is ungrounded first so that the upward velocity set next can lift it
				// off the floor.
				this.characterMotor.Motor.ForceUnground();

				// Velocity is 7.5 × move speed along the aim. Its vertical part is clamped to 0
				// through 5 × move speed, then raised by 1. With move speed 7, aiming straight
				// down gives y = 1, and aiming straight up gives 35 + 1 = 36.
				base.characterMotor.velocity = base.GetAimRay().direction * 7.5f * this.moveSpeedStat;
				base.characterMotor.velocity.y = Mathf.Clamp(base.characterMotor.velocity.y, 0f, 5f * this.moveSpeedStat) + 1;
			}
			// Fall-damage and execute immunity are added for the dash; OnExit puts back the flags
			// saved here.
			baseFlags = base.characterBody.bodyFlags;
			base.characterBody.bodyFlags |= RoR2.CharacterBody.BodyFlags.IgnoreFallDamage | RoR2.CharacterBody.BodyFlags.ImmuneToExecutes;
		}
		
		public override void FixedUpdate()
        {
            base.FixedUpdate();
			if (!wasBoosted)
            {
				if ((timer >= 8))
                {
					timer = 0;

					GameObject effect = Resources.Load<GameObject>("prefabs/effects/muzzleflashes/muzzleflashclayboss");

					
					// The last argument is false, so this effect is not sent over the network.
					EffectManager.SimpleEffect(effect, base.characterBody.footPosition, Quaternion.identity, false);




				}
				// Random.Range with ints excludes the upper bound, so timer grows by 1 to 3 each
				// tick and a foot effect appears every three to eight ticks.
				timer += Random.Range(1, 4);
				if ((blastTimer >= 2) && base.isAuthority)
                {
					// Setting -1 before the increment below restarts the count at 0, so a goo
					// pulse fires every third tick: 0, 1, 2, fire.
					blastTimer = -1;
					// A zero-damage goo pulse of radius 6, one unit ahead of the body.
					new BlastAttack
					{
						attacker = base.gameObject,
						inflictor = base.gameObject,
						teamIndex = base.GetTeam(),
						baseDamage = 0f,
						baseForce = 0f,
						crit = false,
						damageColorIndex = DamageColorIndex.Default,
						damageType = DamageType.ClayGoo,
						falloffModel = BlastAttack.FalloffModel.None,
						position = base.characterBody.corePosition + base.characterDirection.forward * 1f,
						procCoefficient = 1f,
						radius = 6f
					}.Fire();
				}
				this.blastTimer++;

				if (base.isAuthority && base.fixedAge >= this.duration)
				{
					this.outer.SetNextStateToMain();
					// On leaving, horizontal velocity is cut to a quarter so the dash does not
					// carry on.
					base.characterMotor.velocity.x = this.characterMotor.velocity.x / 4;
					this.characterMotor.velocity.z = this.characterMotor.velocity.z / 4;
					base.characterMotor.walkSpeedPenaltyCoefficient = 1f;
				}
                else
				{
					characterBody.isSprinting = false;

					// Bob height follows sin(π · fixedAge / duration): 0 at the start, 1 at the
					// halfway point and back to 0 at the end.
					bobOffset.y = Mathf.Sin((((base.fixedAge / this.duration)) * 180f * Mathf.Deg2Rad));


					this.GetComponent<ModelLocator>().modelBaseTransform.gameObject.transform.localPosition = baseModelPosition + bobOffset;

					base.characterMotor.walkSpeedPenaltyCoefficient = 0f;
					// Each tick, horizontal velocity is replaced by facing × 4 × move speed, for
					// example 28 at move speed 7. Vertical velocity is kept, so falling still
					// works.
					Vector3 driveVelocity = base.characterDirection.forward * (this.speedCoefficient * this.moveSpeedStat);

					Vector3 oldVelocity = this.characterMotor.velocity;
					this.characterMotor.velocity = new Vector3
					{
						x = driveVelocity.x,
						y = oldVelocity.y,
						z = driveVelocity.z
					};
				}
            }
			else
            {
				// Landing is detected by any world collider within one unit of the transform while
				// the body is not rising, so the ground left at launch does not count.
				int worldColliderCount = Physics.OverlapSphere(this.transform.position, 1f, LayerIndex.world.mask).Length;

				if (worldColliderCount != 0 && base.characterMotor.velocity.y <= 0)
                {
					hasLanded = true;
				}

				// hasLanded latches, so the leap ends on the first tick past 0.25 seconds once
				// ground has been touched at any point.
				if (base.isAuthority && base.fixedAge >= this.duration && hasLanded)
				{
					this.outer.SetNextStateToMain();

					GameObject effect = Resources.Load<GameObject>("prefabs/effects/muzzleflashes/muzzleflashclayboss");

					EffectManager.SimpleEffect(effect, base.characterBody.corePosition, Quaternion.identity, true);

					// Landing damps horizontal speed to a quarter and vertical speed to half.
					base.characterMotor.velocity.x = this.characterMotor.velocity.x / 4;
					this.characterMotor.velocity.z = this.characterMotor.velocity.z / 4;
					this.characterMotor.velocity.y = this.characterMotor.velocity.y / 2;
					base.characterMotor.walkSpeedPenaltyCoefficient = 1f;
				}
			}

		}


        public override void OnExit()
        {
			// Restoring here covers interrupted dashes as well as normal ends.
			this.GetComponent<ModelLocator>().modelBaseTransform.gameObject.transform.localPosition = baseModelPosition;

			Util.PlayAttackSpeedSound(Recover.stopMulchSoundString, this.gameObject, 2);





			base.characterBody.bodyFlags = baseFlags;
			// Normal ends reset this in FixedUpdate; resetting it here also covers a dash cut
			// short by an interrupt.
			base.characterMotor.walkSpeedPenaltyCoefficient = 1f;

			base.characterBody.isSprinting = false;


			base.OnExit();
        }

        /// <summary>
        /// Only a Stun-level interrupt or higher can end the dash early.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Stun;
        }
    }


    public class ChefSpecial : BaseState
    {
		public override void OnEnter()
        {
            base.OnEnter();

			// Arms the boost on this body. It stays set until a boosted primary, secondary or
			// utility clears it, and repeated casts do not stack.
			base.GetComponent<ChefComponent>().isBoosted = true;
			EffectData effectData = new EffectData
			{
				origin = base.characterBody.corePosition,
				start = base.characterBody.corePosition
			};
			EffectManager.SpawnEffect(Resources.Load<GameObject>("prefabs/effects/levelupeffectenemy"), effectData, true);
			Util.PlayAttackSpeedSound(EntityStates.Bell.SpawnState.spawnSoundString, gameObject, 4);
			// The state hands back to main as soon as it is entered; it has no timing of its own.
			this.outer.SetNextStateToMain();
		}
    }

}
