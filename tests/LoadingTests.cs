/*
 * Xunit tests checking that the plug-in's survivors were built as modified copies of stock bodies.
 * The Enforcer is built from LoaderBody and the Chef from HandBody. Each test loads a registered
 * prefab by display name and compares its components, flags, stats and catalog entries with the
 * source body, which must stay unchanged. AssertFreshSlots checks the shared rule for both
 * survivors: exactly four skill slots, each with its own registered single-variant family. The
 * last test shows that the surprise emote is skipped for player bodies but runs to its full
 * duration for monsters.
 */
using System;
using System.Linq;
using EnigmaticThunder.Util;
using EntityStates.Emote;
using KinematicCharacterController;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Xunit;

namespace BackupSquad.Tests
{
    public class LoadingTests : Game
    {
        /// <summary>
        /// Returns skill name tokens in slot order: primary, secondary, utility, special.
        /// </summary>
        static string[] SlotNames(GameObject body)
        {
            SkillLocator locator = body.GetComponent<SkillLocator>();
            return new[] { locator.primary, locator.secondary, locator.utility, locator.special }.Select(s => s.skillDef.skillNameToken).ToArray();
        }

        /// <summary>
        /// Requires four skill components with four distinct families, each family and skill def
        /// registered in the catalogs with exactly one variant. It also requires an empty private
        /// allSkills array, a disabled passive and the prefab listed among body prefabs.
        /// </summary>
        static void AssertFreshSlots(GameObject body)
        {
            GenericSkill[] skills = body.GetComponents<GenericSkill>();
            Assert.Equal(4, skills.Length);
            Assert.Equal(4, skills.Select(s => s.skillFamily).Distinct().Count());
            Assert.All(skills, s => Assert.Contains(s.skillFamily, SkillCatalog.skillFamilies));
            Assert.All(skills, s => Assert.Single(s.skillFamily.variants));
            Assert.All(skills, s => Assert.Contains(s.skillDef, SkillCatalog.skillDefs));
            Assert.Empty(body.GetComponent<SkillLocator>().GetFieldValue<GenericSkill[]>("allSkills"));
            Assert.False(body.GetComponent<SkillLocator>().passiveSkill.enabled);
            Assert.Contains(body, BodyCatalog.bodyPrefabs);
        }

        [Fact]
        public void EnforcerIsRegisteredAsACopyOfLoaderBody()
        {
            GameObject loader = Load("Prefabs/CharacterBodies/LoaderBody");
            GameObject prefab = Prefab("RoR1 Enforcer");
            Assert.Equal("RoR1EnforcerBody", prefab.name);
            Assert.NotNull(prefab.GetComponent<EnforcerComponent>());
            Assert.Null(loader.GetComponent<EnforcerComponent>());
            Assert.Equal(CharacterBody.BodyFlags.ImmuneToExecutes, prefab.GetComponent<CharacterBody>().bodyFlags);
            // LoaderBody keeps its own flags, its enabled passive and its unregistered primary
            // family, so building the copy did not alter the source prefab.
            Assert.Equal(CharacterBody.BodyFlags.IgnoreFallDamage, loader.GetComponent<CharacterBody>().bodyFlags);
            Assert.True(loader.GetComponent<SkillLocator>().passiveSkill.enabled);
            Assert.DoesNotContain(loader.GetComponent<SkillLocator>().primary.skillFamily, SkillCatalog.skillFamilies);

            PaladinBarrierController barrier = prefab.GetComponent<PaladinBarrierController>();
            PaladinBarrierController paladin = Load("Prefabs/CharacterBodies/PaladinBody").GetComponent<PaladinBarrierController>();
            // The barrier shares Paladin's pivot transform by reference, and its three laser
            // settings are compared as values.
            Assert.Same(paladin.barrierPivotTransform, barrier.barrierPivotTransform);
            Assert.Equal(new[] { paladin.blockLaserDamageCoefficient, paladin.blockLaserDistance, paladin.blockLaserProcCoefficient }, new[] { barrier.blockLaserDamageCoefficient, barrier.blockLaserDistance, barrier.blockLaserProcCoefficient });

            AssertFreshSlots(prefab);
            Assert.Equal(new[] { "Riot Shotgun", "Shield Slam", "Crowd Control", "Protect and Serve" }, SlotNames(prefab));
            Assert.All(prefab.GetComponents<GenericSkill>(), s => Assert.Equal(16, s.skillDef.icon.texture.width));

            CharacterBody body = Spawn(prefab, Vector3.zero);
            body.level = 4;
            // Level 4 is three levels past 1. Damage should be 12 + 3 × 2.4 = 19.2, and maximum
            // health 119 + 3 × 35.7 = 226.1.
            Assert.Equal(12 + 3 * 2.4f, body.damage, 3);
            Assert.Equal(119 + 3 * 35.7f, body.maxHealth, 3);
            Assert.Equal(1f, body.crit);
            Assert.Equal(7f, body.moveSpeed);
            Assert.Equal(20f, body.baseArmor);
            // Base regeneration plus three levels of level regeneration adds up to 1.6.
            Assert.Equal(1.6f, body.baseRegen + 3 * body.levelRegen, 3);
            CharacterBody commando = Load("Prefabs/CharacterBodies/CommandoBody").GetComponent<CharacterBody>();
            Assert.Same(commando.crosshairPrefab, body.crosshairPrefab);
            Assert.Same(commando.preferredPodPrefab, body.preferredPodPrefab);

            var portrait = (Texture2D)body.portraitIcon;
            Assert.Equal(16, portrait.height);
            // Compares through Color32 so that the expected colour is rounded to byte precision
            // like the stored pixel.
            Assert.Equal((Color)(Color32)new Color(0.1f, 0.05f, 0.2f), portrait.GetPixel(0, 15));
            Assert.Equal(0f, portrait.GetPixel(2, 15).a);

            SurvivorDef survivor = SurvivorCatalog.survivorDefs.Single(s => s.bodyPrefab == prefab);
            Assert.Equal(new Color(0.48f, 0.59f, 0.77f), survivor.primaryColor);
            Assert.Equal(44.44f, survivor.desiredSortPosition);
            Assert.StartsWith("The Enforcer is a slow but powerful character.", survivor.descriptionToken);
        }

        [Fact]
        public void ChefIsRegisteredAsAShrunkCopyOfHandBody()
        {
            // Advances one step before the prefabs are inspected.
            StandIn.Step();
            GameObject hand = Load("Prefabs/CharacterBodies/HandBody");
            GameObject prefab = Prefab("RoR1 Chef");
            Assert.Equal("RoR1ChefBody", prefab.name);
            Assert.NotNull(prefab.GetComponent<ChefComponent>());
            Assert.Equal(hand.GetComponent<CharacterBody>().bodyFlags | CharacterBody.BodyFlags.ImmuneToExecutes, prefab.GetComponent<CharacterBody>().bodyFlags);

            Transform modelBase = prefab.GetComponent<ModelLocator>().modelBaseTransform;
            Assert.Equal(0.75f, modelBase.localScale.x);
            // The model base is scaled to 0.75 and raised 0.5 above HandBody's model base.
            Near(hand.GetComponent<ModelLocator>().modelBaseTransform.localPosition + new Vector3(0, 0.5f, 0), modelBase.localPosition);
            CapsuleCollider handCapsule = hand.GetComponent<KinematicCharacterMotor>().Capsule;
            CapsuleCollider capsule = prefab.GetComponent<KinematicCharacterMotor>().Capsule;
            // The motor capsule's radius and height are both 0.75 times HandBody's.
            Assert.Equal(new[] { handCapsule.radius * 0.75f, handCapsule.height * 0.75f }, new[] { capsule.radius, capsule.height });
            Assert.Equal(Load("Prefabs/CharacterBodies/CommandoBody").GetComponent<CameraTargetParams>().cameraParams.standardLocalCameraPos, prefab.GetComponent<CameraTargetParams>().cameraParams.standardLocalCameraPos);

            GameObject model = prefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            // The model needs exactly one skin controller holding exactly one skin. That skin
            // reuses the model's base renderer infos by reference and roots at the model itself.
            SkinDef skin = Assert.Single(Assert.Single(model.GetComponents<ModelSkinController>()).skins);
            Assert.Equal("skinChefDefault", skin.name);
            Assert.Same(model.GetComponent<CharacterModel>().baseRendererInfos, skin.rendererInfos);
            Assert.Same(model, skin.rootObject);
            Assert.Equal(new Color(1, 0, 1), skin.icon.texture.GetPixel(8, 15));
            Assert.Equal(new Color(0, 1, 0), skin.icon.texture.GetPixel(15, 8));

            AssertFreshSlots(prefab);
            Assert.Equal(new[] { "DICE", "SEAR", "GLAZE", "SECOND HELPING" }, SlotNames(prefab));
            // Recharge intervals are listed in component order, which here matches slot order.
            Assert.Equal(new[] { 1f, 3f, 4f, 8f }, prefab.GetComponents<GenericSkill>().Select(s => s.skillDef.baseRechargeInterval));

            CharacterBody body = Spawn(prefab, Vector3.zero);
            body.level = 5;
            Assert.Equal(24f, body.damage);
            Assert.Equal(255f, body.maxHealth);
            // Base armor plus four levels of level armor gives 12 at level 5.
            Assert.Equal(12f, body.baseArmor + 4 * body.levelArmor);
            Assert.Same(Load("Prefabs/CharacterBodies/ToolbotBody").GetComponent<CharacterBody>().preferredPodPrefab, body.preferredPodPrefab);
            Assert.Equal(16, body.portraitIcon.width);
            Assert.Equal("RoR1 Chef", body.baseNameToken);
        }

        [Fact]
        public void SurpriseEmoteIsSkippedOnlyForPlayers()
        {
            CharacterBody player = Spawn(Prefab("RoR1 Chef"), Vector3.zero);
            CharacterBody monster = Spawn(Prefab("RoR1 Enforcer"), new Vector3(5, 0, 0), TeamIndex.Monster, false);
            foreach (CharacterBody body in new[] { player, monster })
                body.GetComponent<EntityStateMachine>().SetNextState(new SurpriseState());
            // Two steps are enough for the player's emote to be replaced by Idle, while the
            // monster is still in the emote.
            StandIn.Step(2);

            Assert.IsType<EntityStates.Idle>(player.GetComponent<EntityStateMachine>().state);
            var emote = Assert.IsType<SurpriseState>(monster.GetComponent<EntityStateMachine>().state);
            // The emote's private duration is read by name, and the test then steps ceil(duration
            // × 60) frames to reach its end.
            float duration = emote.GetFieldValue<float>("duration");
            Assert.True(duration > 0);
            StandIn.Step((int)Math.Ceiling(duration * 60));
            Assert.IsType<EntityStates.Idle>(monster.GetComponent<EntityStateMachine>().state);
        }
    }
}
