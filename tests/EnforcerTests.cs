/*
 * Xunit tests that spawn a level 3 Enforcer at the origin and drive its four skills through the
 * stepping helpers from Game. UseAndFinish and StepsUntil return step counts, and AssertTakes
 * checks those counts against expected durations at 60 steps per second. Records collects the
 * bullets, blasts, projectiles, effects and sounds each skill produced, and the tests assert on
 * their fields. The shield tests toggle the special skill on and off. Between toggles they check
 * damage blocking by attacker position and team, the Slow80 buff, the camera offset and the shield
 * cube object.
 */
using System.Linq;
using EnigmaticThunder.Util;
using EntityStates.Commando.CommandoWeapon;
using EntityStates.Engi.EngiWeapon;
using EntityStates.Toolbot;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace BackupSquad.Tests
{
    public class EnforcerTests : Game
    {
        /// <summary>
        /// Spawns a player-team Enforcer at the origin. The attack speed passed in divides skill
        /// durations, which is why the tests below divide their expected seconds by it.
        /// </summary>
        CharacterBody Enforcer(float attackSpeed = 1)
        {
            CharacterBody body = Spawn(Prefab("RoR1 Enforcer"), Vector3.zero);
            body.baseAttackSpeed = attackSpeed;
            body.level = 3;
            return body;
        }

        [Fact]
        public void RiotShotgunFiresEightPelletsAlongTheAim()
        {
            CharacterBody body = Enforcer(2);
            Vector3 aim = new Vector3(1, 0.2f, 1).normalized;
            body.inputBank.aimDirection = aim;
            // The expected 0.857 s halved at attack speed 2 gives 0.4285 s, and ceil(25.71) = 26
            // steps, so AssertTakes accepts 25 to 28 steps.
            AssertTakes(0.857f / 2, UseAndFinish(Slots(body).primary));

            BulletAttack bullet = Assert.Single(Records<BulletAttack>());
            Assert.Equal(8u, bullet.bulletCount);
            Assert.Equal(body.damage * 0.375f, bullet.damage, 3);
            // Spread, proc coefficient, radius and range are compared as one array, in the order
            // minSpread, maxSpread, procCoefficient, radius, maxDistance.
            Assert.Equal(new[] { 0f, 8f, 0.5f, 2f, 80f }, new[] { bullet.minSpread, bullet.maxSpread, bullet.procCoefficient, bullet.radius, bullet.maxDistance });
            Assert.Equal(LayerIndex.world.mask.value, bullet.stopperMask.value);
            Near(aim, bullet.aimVector);
            Near(body.aimOriginTransform.position, bullet.origin);
            Assert.Contains(Records<PlayedSound>(), s => s.soundString == FireLightsOut.attackSoundString);
        }

        [Fact]
        public void RiotShotgunIsShorterWhileShielding()
        {
            CharacterBody body = Enforcer(2);
            UseAndFinish(Slots(body).special);
            // Raising the shield first makes the shotgun 0.6 times as long: 0.2571 s, or 26 s of
            // ceil gives 16 steps, accepted from 15 to 18.
            AssertTakes(0.857f / 2 * 0.6f, UseAndFinish(Slots(body).primary));
        }

        [Fact]
        public void ShieldSlamLungesAndKnocksTheUserBackOnAHit()
        {
            CharacterBody body = Enforcer(2);
            CharacterMotor motor = body.GetComponent<CharacterMotor>();
            // The aim has an upward component, but the facing and lunge asserted below are flat
            // along +x.
            body.inputBank.aimDirection = new Vector3(1, 0.5f, 0);
            CharacterBody target = Target(new Vector3(8, 0, 0));
            Assert.True(Slots(body).secondary.ExecuteIfReady());
            StandIn.Step();
            Near(new Vector3(1, 0, 0), body.GetComponent<CharacterDirection>().forward);
            // After one step the motor already carries a lunge of 30 along the flattened aim.
            Near(new Vector3(30, 0, 0), motor.velocity);

            // The added 1 counts the step taken above, so the whole slam up to its blast is timed:
            // 0.3 s halved is 9 steps, accepted from 8 to 11.
            AssertTakes(0.3f / 2, 1 + StepsUntil(() => Records<BlastAttack>().Any()));
            BlastAttack blast = Assert.Single(Records<BlastAttack>());
            Assert.Equal(2.1f * body.damage, blast.baseDamage, 3);
            Assert.Equal(10f, blast.radius);
            Assert.Equal(DamageType.Stun1s, blast.damageType);
            // The blast is centred 2 units ahead of the body's core along the facing.
            Near(body.corePosition + new Vector3(2, 0, 0), blast.position);
            // The target loses exactly the blast's base damage.
            Assert.Equal(target.maxHealth - blast.baseDamage, target.GetComponent<HealthComponent>().health, 3);
            // A hit replaces the forward lunge with a push back along -x and up by 20.
            Near(new Vector3(-20, 20, 0), motor.velocity);
            Assert.Equal(2, Records<EffectData>().Count);
        }

        [Fact]
        public void ShieldSlamMissHalvesHorizontalSpeed()
        {
            CharacterBody body = Enforcer(2);
            Slots(body).secondary.ExecuteIfReady();
            StepsUntil(() => Records<BlastAttack>().Any());
            // With no aim set, the lunge runs along +z, and a miss leaves 15, half the 30 lunge
            // seen in the hit test.
            Near(new Vector3(0, 0, 15), body.GetComponent<CharacterMotor>().velocity);
        }

        [Fact]
        public void ProtectAndServeRaisesThenLowersTheShield()
        {
            // Attack speed 0.5 is used here. The expected raise time below is 2 s and the expected
            // lowering time is 0.25 s.
            CharacterBody body = Enforcer(0.5f);
            EnforcerComponent enforcer = body.GetComponent<EnforcerComponent>();
            AssertTakes(2f, UseAndFinish(Slots(body).special));
            Assert.True(enforcer.isShielding);
            Assert.Equal(1, body.GetBuffCount(RoR2Content.Buffs.Slow80));
            // The special still has one stock while shielding, so the same slot can be used again
            // to lower the shield.
            Assert.Equal(1, Slots(body).special.stock);
            Assert.Single(Records<EffectData>());

            AssertTakes(0.25f, UseAndFinish(Slots(body).special));
            Assert.False(enforcer.isShielding);
            Assert.Equal(0, body.GetBuffCount(RoR2Content.Buffs.Slow80));
        }

        [Fact]
        public void CrowdControlFiresATunedGrenadeCloneFromTheLeftHand()
        {
            CharacterBody body = Enforcer();
            Vector3 aim = new Vector3(0, 0.5f, 1).normalized;
            body.inputBank.aimDirection = aim;
            UseAndFinish(Slots(body).utility);

            FireProjectileInfo grenade = Assert.Single(Records<FireProjectileInfo>());
            ProjectileImpactExplosion explosion = grenade.projectilePrefab.GetComponent<ProjectileImpactExplosion>();
            Assert.Equal(new[] { 1f, 1f, 10f }, new[] { explosion.blastDamageCoefficient, explosion.blastProcCoefficient, explosion.blastRadius });
            Assert.True(explosion.destroyOnWorld && explosion.destroyOnEnemy);
            Assert.Equal(BlastAttack.FalloffModel.None, explosion.falloffModel);
            Assert.Same(Load("prefabs/effects/impacteffects/newtlandingimpact"), explosion.impactEffect);
            Near(new Vector3(0, 100, 0), explosion.bonusBlastForce);
            Assert.Equal(DamageType.Stun1s | DamageType.AOE, grenade.projectilePrefab.GetComponent<ProjectileDamage>().damageType);
            ChildLocator hands = body.GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>();
            Near(hands.FindChild(hands.FindChildIndex("HandL")).position, grenade.position);
            Near(aim, grenade.rotation * Vector3.forward);
            Assert.Equal(new[] { 2.5f * body.damage, 200f, 80f }, new[] { grenade.damage, grenade.force, grenade.speedOverride });
            Assert.Equal(DamageColorIndex.Bleed, grenade.damageColorIndex);
            // Waits for the utility charge to come back, then fires again to show that later shots
            // reuse the same cloned prefab.
            StepsUntil(() => Slots(body).utility.stock == 1);
            UseAndFinish(Slots(body).utility);
            Assert.Same(grenade.projectilePrefab, Records<FireProjectileInfo>()[1].projectilePrefab);

            // The stock FireGrenades prefab keeps radius 4 and Generic damage, so tuning the clone
            // left its source untouched.
            Assert.Equal(4f, FireGrenades.projectilePrefab.GetComponent<ProjectileImpactExplosion>().blastRadius);
            Assert.Equal(DamageType.Generic, FireGrenades.projectilePrefab.GetComponent<ProjectileDamage>().damageType);
        }

        /// <summary>
        /// Deals 10 damage from the given attacker, or with no attacker when it is null, and
        /// returns how much health the body actually lost.
        /// </summary>
        float Hit(CharacterBody body, CharacterBody attacker)
        {
            HealthComponent health = body.GetComponent<HealthComponent>();
            float before = health.health;
            health.TakeDamage(new DamageInfo { attacker = attacker ? attacker.gameObject : null, damage = 10 });
            return before - health.health;
        }

        [Fact]
        public void RaisedShieldRejectsHitsFromAhead()
        {
            CharacterBody body = Enforcer();
            UseAndFinish(Slots(body).special);
            // The body faces +z by default, so an attacker at (1, 0, 6) is ahead. The hit is
            // absorbed and the exit sound plays exactly once.
            Assert.Equal(0, Hit(body, Target(new Vector3(1, 0, 6))));
            Assert.Single(Records<PlayedSound>(), s => s.soundString == AimStunDrone.exitSoundString);
        }

        [Fact]
        public void HitsLandFromBehindWithoutAttackerFromOtherTeamsOrWithTheShieldDown()
        {
            CharacterBody body = Enforcer();
            // Before the shield is raised, a hit from ahead does full damage.
            Assert.Equal(10, Hit(body, Target(new Vector3(0, 0, 6))));
            UseAndFinish(Slots(body).special);
            // While shielding, hits from behind, hits with no attacker and hits from a Neutral
            // attacker still land. A Lunar attacker ahead is blocked like a Monster one.
            Assert.Equal(10, Hit(body, Target(new Vector3(0, 0, -6))));
            Assert.Equal(10, Hit(body, null));
            Assert.Equal(10, Hit(body, Target(new Vector3(0, 0, 6), TeamIndex.Neutral)));
            Assert.Equal(0, Hit(body, Target(new Vector3(0, 0, 6), TeamIndex.Lunar)));
            UseAndFinish(Slots(body).special);
            Assert.Equal(10, Hit(body, Target(new Vector3(0, 0, 6))));
        }

        [Fact]
        public void ShieldCubeIsShownAheadWhileShieldingAndHiddenOnceLowered()
        {
            CharacterBody body = Enforcer();
            body.transform.position = new Vector3(3, 0, 0);
            // The shield object is read from a private field by name, so renaming that field
            // breaks this test.
            GameObject cube = body.GetComponent<EnforcerComponent>().GetFieldValue<GameObject>("myShield");
            Assert.False(cube.activeSelf);
            Assert.Equal(LayerIndex.noCollision.intVal, cube.layer);
            Assert.Equal(0.01f, cube.transform.localScale.z);
            Material material = cube.GetComponent<MeshRenderer>().material;
            Texture2D texture = Assert.IsType<Texture2D>(material.mainTexture);
            Assert.Same(texture, material.GetTexture("MyShieldTexture"));
            Assert.Equal(16, texture.width);
            // Checks all 256 pixels of the 16 by 16 texture: each one is either fully transparent
            // or has full blue.
            Assert.All(Enumerable.Range(0, 256).Select(i => texture.GetPixel(i % 16, i / 16)), p => Assert.True(p.a == 0 || p.b == 1));
            AnimateShaderAlpha alpha = cube.GetComponent<AnimateShaderAlpha>();
            // Both alpha-curve keys and the animation's time and timeMax are compared as one
            // array.
            Assert.Equal(new[] { 0f, 0.3f, 1000f, 0.7f, 100f, 1000f }, new[] { alpha.alphaCurve.keys[0].time, alpha.alphaCurve.keys[0].value, alpha.alphaCurve.keys[1].time, alpha.alphaCurve.keys[1].value, alpha.time, alpha.timeMax });

            CameraTargetParams camera = body.GetComponent<CameraTargetParams>();
            Vector3 cameraPos = camera.idealLocalCameraPos;
            body.inputBank.aimDirection = new Vector3(1, 0.4f, 0);
            UseAndFinish(Slots(body).special);
            Assert.True(cube.activeSelf);
            Vector3 forward = body.GetComponent<CharacterDirection>().forward;
            // With aim (1, 0.4, 0), the facing keeps only the aim ray's x component and drops its
            // height.
            Near(new Vector3(body.inputBank.GetAimRay().direction.x, 0, 0), forward);
            // The cube sits 1.5 units ahead of the body and 0.75 above its position, which was
            // moved to (3, 0, 0) so this offset is not measured from the origin.
            Near(body.transform.position + forward * 1.5f + Vector3.up * 0.75f, cube.transform.position);
            Near(forward.normalized, cube.transform.rotation * Vector3.forward);
            Near(new Vector3(2, -1.5f, -5), camera.idealLocalCameraPos);
            Vector2 offset = material.mainTextureOffset;
            StandIn.Step();
            // The texture offset changes every step, so the shield texture scrolls while it is
            // raised.
            Assert.NotEqual(offset, material.mainTextureOffset);

            UseAndFinish(Slots(body).special);
            Assert.False(cube.activeSelf);
            // Lowering the shield restores the camera position saved before raising it.
            Near(cameraPos, camera.idealLocalCameraPos);

            UnityEngine.Object.Destroy(body.gameObject);
            StandIn.Step(2);
            // Destroying the body also destroys the cube within two steps, and Unity's bool
            // conversion of a destroyed object is false.
            Assert.False((bool)cube);
        }
    }
}
