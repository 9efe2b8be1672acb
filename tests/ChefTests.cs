/*
 * Drives each of the Chef's four skills on a spawned level-2 body and checks the projectiles,
 * blasts, effects, sounds and motion they record, in plain and boosted form. The Chef helper
 * builds the body. For the boosted cases it first uses and finishes the special, then clears the
 * records so only the tested skill's output is counted. Timings are checked in fixed steps of 1/60
 * s through StepsUntil and AssertTakes.
 */
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace BackupSquad.Tests
{
    public class ChefTests : Game
    {
        CharacterBody Chef(float attackSpeed = 1, bool boosted = false)
        {
            CharacterBody body = Spawn(Prefab("RoR1 Chef"), Vector3.zero);
            body.baseAttackSpeed = attackSpeed;
            body.level = 2;
            if (boosted)
            {
                UseAndFinish(Slots(body).special);
                // Clearing here drops the special's own effect and sound records.
                GameStandIn.records.Clear();
            }
            return body;
        }

        [Fact]
        public void DiceThrowsOneTunedCleaverFromTheRightHand()
        {
            CharacterBody body = Chef(2);
            Vector3 aim = new Vector3(-1, 0.3f, 2).normalized;
            body.inputBank.aimDirection = aim;
            Assert.True(Slots(body).primary.ExecuteIfReady());
            // At attack speed 2 the 0.45 s base duration halves to 0.225 s, and the throw is
            // expected halfway through, at 0.1125 s.
            AssertTakes(0.45f / 2 / 2, StepsUntil(() => Records<FireProjectileInfo>().Any()));

            FireProjectileInfo cleaver = Assert.Single(Records<FireProjectileInfo>());
            GameObject prefab = cleaver.projectilePrefab;
            Assert.Equal("ChefCleaver", prefab.name);
            BoomerangProjectile boomerang = prefab.GetComponent<BoomerangProjectile>();
            ProjectileOverlapAttack overlap = prefab.GetComponent<ProjectileOverlapAttack>();
            // Expected cleaver tuning, in the order of the second array: boomerang speed,
            // transition time, charge and distance multiplier, then the dot zone coefficient and
            // the overlap attack's frequency, coefficient and reset interval.
            Assert.Equal(new[] { 175f, 1f, 0.75f, 0.1f, 0.03f, 60f, 1.75f, 5f }, new[] { boomerang.travelSpeed, boomerang.transitionDuration, boomerang.charge, boomerang.distanceMultiplier, prefab.GetComponent<ProjectileDotZone>().damageCoefficient, overlap.fireFrequency, overlap.damageCoefficient, overlap.resetInterval });
            // The loaded sawmerang must still report a speed of 60, not the cleaver's 175.
            Assert.Equal(60f, Load("prefabs/projectiles/sawmerang").GetComponent<BoomerangProjectile>().travelSpeed);
            ChildLocator hands = body.GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>();
            // The cleaver starts one unit above the model's HandR child and flies along the aim.
            Near(hands.FindChild(hands.FindChildIndex("HandR")).position + Vector3.up, cleaver.position);
            Near(aim, cleaver.rotation * Vector3.forward);
            Assert.Equal(new[] { body.damage, 80f }, new[] { cleaver.damage, cleaver.force });

            // Waiting for a stock to return and throwing again must reuse the same prefab object.
            StepsUntil(() => Slots(body).primary.stock == 1);
            UseAndFinish(Slots(body).primary);
            Assert.Same(prefab, Records<FireProjectileInfo>()[1].projectilePrefab);
        }

        [Fact]
        public void BoostedDiceThrowsNineCleaversRoundTheCircle()
        {
            CharacterBody body = Chef(1, true);
            UseAndFinish(Slots(body).primary);
            var cleavers = Records<FireProjectileInfo>();
            // Nine throws split the circle into 40° steps: i = 0 faces (1, 0, 0), and i = 2 faces
            // 80° round towards +z.
            Assert.Equal(9, cleavers.Count);
            for (int i = 0; i < 9; i++)
                Near(new Vector3(Mathf.Cos(i * 40 * Mathf.Deg2Rad), 0, Mathf.Sin(i * 40 * Mathf.Deg2Rad)), cleavers[i].rotation * Vector3.forward);
            Assert.False(body.GetComponent<ChefComponent>().isBoosted);
        }

        [Fact]
        public void SearBlastsAheadAtHalfTheDuration()
        {
            CharacterBody body = Chef(2);
            CharacterBody target = Target(new Vector3(0, 0, 14));
            Slots(body).secondary.ExecuteIfReady();
            // Half the 0.5 s base duration at attack speed 2 passes before the blast.
            AssertTakes(0.5f / 2, StepsUntil(() => Records<BlastAttack>().Any()));

            BlastAttack blast = Assert.Single(Records<BlastAttack>());
            Assert.Equal(new[] { 2.6f * body.damage, 8f }, new[] { blast.baseDamage, blast.radius });
            // The blast is centred 8 units along +z from the body core. The target at z = 14 lies
            // about 6 units from it, inside the radius of 8, and loses exactly the base damage.
            Near(body.corePosition + new Vector3(0, 0, 8), blast.position);
            Near(new Vector3(0, 0, 5000), blast.bonusForce);
            Assert.Equal(DamageType.Stun1s, blast.damageType);
            Assert.Equal(target.maxHealth - blast.baseDamage, target.GetComponent<HealthComponent>().health, 3);
            Assert.Equal(new[] { 4f, 8f, 12f }, Records<EffectData>().Select(e => e.origin.z));
        }

        [Fact]
        public void BoostedSearIgnitesAllAround()
        {
            CharacterBody body = Chef(1, true);
            // A target 13 units behind is still inside the 14-unit radius centred on the body, so
            // the boosted blast reaches all round.
            CharacterBody target = Target(new Vector3(0, 0, -13));
            UseAndFinish(Slots(body).secondary);
            BlastAttack blast = Assert.Single(Records<BlastAttack>());
            Assert.Equal(new[] { 4.2f * body.damage, 14f, 2000f }, new[] { blast.baseDamage, blast.radius, blast.baseForce });
            Near(body.corePosition, blast.position);
            Near(new Vector3(0, 3000, 0), blast.bonusForce);
            Assert.Equal(DamageType.IgniteOnHit, blast.damageType);
            Assert.True(target.GetComponent<HealthComponent>().health < target.maxHealth);
            Assert.Equal(9, Records<EffectData>().Count);
            Assert.False(body.GetComponent<ChefComponent>().isBoosted);
        }

        [Fact]
        public void GlazeDrivesForwardWithAGooBlastEveryThirdStep()
        {
            CharacterBody body = Chef(2);
            body.baseMoveSpeed = 5;
            Transform modelBase = body.GetComponent<ModelLocator>().modelBaseTransform;
            Vector3 modelPosition = modelBase.localPosition;
            Slots(body).utility.ExecuteIfReady();
            // Ten steps give a blast every third step, three so far. The motor drives at 20, four
            // times the move speed of 5 set above.
            StandIn.Step(10);
            Assert.Equal(CharacterBody.BodyFlags.IgnoreFallDamage | CharacterBody.BodyFlags.ImmuneToExecutes, body.bodyFlags & (CharacterBody.BodyFlags.IgnoreFallDamage | CharacterBody.BodyFlags.ImmuneToExecutes));
            Near(new Vector3(0, 0, 20), body.GetComponent<CharacterMotor>().velocity);
            Assert.True(modelBase.localPosition.y > modelPosition.y);
            Assert.Equal(3, Records<BlastAttack>().Count);

            // The dash lasts 0.5 s, 30 steps in all, giving ten blasts. Afterwards speed falls
            // back to 5, and the model base and body flags return to their starting values.
            AssertTakes(0.5f, 10 + StepsUntil(() => Idle(body)));
            var blasts = Records<BlastAttack>();
            Assert.Equal(10, blasts.Count);
            Assert.All(blasts, b => Assert.True(b.baseDamage == 0 && b.radius == 6 && b.damageType == DamageType.ClayGoo));
            Assert.NotEmpty(Records<EffectData>());
            Near(new Vector3(0, 0, 5), body.GetComponent<CharacterMotor>().velocity);
            Near(modelPosition, modelBase.localPosition);
            Assert.Equal(Prefab("RoR1 Chef").GetComponent<CharacterBody>().bodyFlags, body.bodyFlags);
        }

        [Fact]
        public void BoostedGlazeLaunchesAlongTheAimAndEndsOnlyAfterLanding()
        {
            CharacterBody body = Chef(1, true);
            body.inputBank.aimDirection = new Vector3(0, 1, 1);
            Slots(body).utility.ExecuteIfReady();
            StandIn.Step();
            BlastAttack blast = Assert.Single(Records<BlastAttack>());
            Assert.Equal(new[] { 2 * body.damage, 8f }, new[] { blast.baseDamage, blast.radius });
            Assert.Equal(DamageType.Stun1s | DamageType.ClayGoo, blast.damageType);
            // With the aim 45° up, the expected launch is 7.5 × 7 × sin 45° ≈ 37.1 forward and 5 ×
            // 7 + 1 = 36 up. It is set in the first step along with one stunning goo blast.
            float forward = 7.5f * 7 * Mathf.Sin(45 * Mathf.Deg2Rad);
            Near(new Vector3(0, 5 * 7 + 1, forward), body.GetComponent<CharacterMotor>().velocity);
            Assert.False(body.GetComponent<ChefComponent>().isBoosted);

            StandIn.Step(30);
            Assert.False(Idle(body));
            // After 31 steps the skill is still running and needs more than 60 further steps. It
            // ends only with the body back below y = 1 and forward speed cut to a quarter, about
            // 9.3.
            Assert.True(StepsUntil(() => Idle(body)) > 60);
            Assert.True(body.transform.position.y < 1);
            Assert.Equal(forward / 4, body.GetComponent<CharacterMotor>().velocity.z, 3);
            Assert.Equal(Prefab("RoR1 Chef").GetComponent<CharacterBody>().bodyFlags, body.bodyFlags);
        }

        [Fact]
        public void SecondHelpingHoldsTheSpecialUntilTheNextSkillSpendsTheBoost()
        {
            CharacterBody body = Chef();
            GenericSkill special = Slots(body).special;
            AssertTakes(1 / 60f, UseAndFinish(special));
            Assert.True(body.GetComponent<ChefComponent>().isBoosted);
            Assert.Single(Records<EffectData>());
            Assert.Single(Records<PlayedSound>());

            // Through nine seconds of holding the boost, the special stays at zero stock and its
            // recharge stopwatch stays under two steps.
            StandIn.Step(9 * 60);
            Assert.Equal(0, special.stock);
            Assert.True(special.rechargeStopwatch < 2 / 60f);

            Slots(body).secondary.ExecuteIfReady();
            StepsUntil(() => !body.GetComponent<ChefComponent>().isBoosted);
            // Once the secondary spends the boost, the recharge runs and refills the stock one
            // step short of 8 s later, counted from when the boost cleared.
            AssertTakes(8 - 1 / 60f, StepsUntil(() => special.stock == 1));
        }
    }
}
