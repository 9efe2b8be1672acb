// Stand-in for the game's start: fills the Resources table with the body, projectile and effect prefabs
// that the plug-in loads, keeps the one record of what attacks, projectiles, effects and sounds were asked
// for, and spawns bodies into the world.
using System.Collections.Generic;
using EnigmaticThunder.Util;
using EntityStates;
using EntityStates.Engi.EngiWeapon;
using KinematicCharacterController;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public static class GameStandIn
    {
        /// <summary>Bullets, blasts, projectiles, effects and sounds, in the order they were asked for.</summary>
        public static readonly List<object> records = new List<object>();

        public static void Start()
        {
            SkillDef idleSkill = ScriptableObject.CreateInstance<SkillDef>();
            idleSkill.activationState = new SerializableEntityStateType(typeof(Idle));
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new[] { new SkillFamily.Variant { skillDef = idleSkill } };

            Body("LoaderBody", family, CharacterBody.BodyFlags.IgnoreFallDamage, -10);
            Body("CommandoBody", family, CharacterBody.BodyFlags.None, -12);
            Body("ToolbotBody", family, CharacterBody.BodyFlags.Mechanical, -14);
            GameObject hand = Body("HandBody", family, CharacterBody.BodyFlags.Mechanical, -9);
            hand.GetComponent<ModelLocator>().modelTransform.gameObject.AddComponent<ModelSkinController>().skins = new[] { ScriptableObject.CreateInstance<SkinDef>() };
            GameObject paladin = Body("PaladinBody", family, CharacterBody.BodyFlags.None, -11);
            PaladinBarrierController barrier = paladin.AddComponent<PaladinBarrierController>();
            barrier.barrierPivotTransform = Child(paladin, "BarrierPivot", new Vector3(0, 1, 1)).transform;
            barrier.blockLaserDamageCoefficient = 0.5f;
            barrier.blockLaserDistance = 30f;
            barrier.blockLaserProcCoefficient = 0.2f;

            GameObject sawmerang = Prefab("prefabs/projectiles/sawmerang");
            sawmerang.AddComponent<BoomerangProjectile>().travelSpeed = 60f;
            sawmerang.AddComponent<ProjectileDotZone>().damageCoefficient = 0.5f;
            sawmerang.AddComponent<ProjectileOverlapAttack>().fireFrequency = 10f;
            Prefab("prefabs/projectiles/beetlequeenacid");
            FireGrenades.projectilePrefab = Prefab("prefabs/projectiles/commandogrenadeprojectile");
            FireGrenades.projectilePrefab.AddComponent<ProjectileImpactExplosion>().blastRadius = 4f;
            FireGrenades.projectilePrefab.AddComponent<ProjectileDamage>();
            foreach (string effect in new[] { "tracers/tracerbanditshotgun", "impacteffects/hitspark1", "impacteffects/beetleguardsunderpop", "impacteffects/beetleguardgroundslam", "impacteffects/newtlandingimpact", "impacteffects/igniteexplosionvfx", "muzzleflashes/muzzleflashclayboss", "levelupeffectenemy" })
                Prefab("prefabs/effects/" + effect);
        }

        /// <summary>A live body from the prefab, standing at the position on the given team.</summary>
        public static CharacterBody Spawn(GameObject bodyPrefab, Vector3 position, TeamIndex team, bool playerControlled)
        {
            // Only clones the prefab; the game spawns a player's body through a CharacterMaster
            // and over the network, while here the body's master stays null.
            GameObject body = Object.Instantiate(bodyPrefab);
            body.transform.position = position;
            body.GetComponent<TeamComponent>().teamIndex = team;
            CharacterBody characterBody = body.GetComponent<CharacterBody>();
            characterBody.isPlayerControlled = playerControlled;
            return characterBody;
        }

        static GameObject Prefab(string path)
        {
            var prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1), false);
            Resources.table[path] = prefab;
            return prefab;
        }

        static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name, false);
            child.transform.parent = parent.transform;
            child.transform.localPosition = localPosition;
            return child;
        }

        // A body with its model (hands, renderer, child locator), four skills, motor, health, team and
        // the Body and Weapon state machines.
        static GameObject Body(string name, SkillFamily family, CharacterBody.BodyFlags flags, float cameraDistance)
        {
            GameObject body = Prefab("Prefabs/CharacterBodies/" + name);
            GameObject modelBase = Child(body, "ModelBase", Vector3.zero);
            GameObject model = Child(modelBase, "mdl" + name, Vector3.zero);
            SkinnedMeshRenderer renderer = model.AddComponent<SkinnedMeshRenderer>();
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.SetFieldValue("mainSkinnedMeshRenderer", renderer);
            characterModel.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = renderer } };
            model.AddComponent<ChildLocator>().transforms = new[] { Child(model, "HandL", new Vector3(-0.6f, 1.2f, 0.4f)).transform, Child(model, "HandR", new Vector3(0.6f, 1.2f, 0.4f)).transform };

            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.bodyFlags = flags;
            characterBody.baseDamage = 12;
            characterBody.baseMaxHealth = 110;
            characterBody.baseMoveSpeed = 7;
            characterBody.baseAttackSpeed = 1;
            characterBody.aimOriginTransform = Child(body, "AimOrigin", new Vector3(0, 1.5f, 0)).transform;
            characterBody.crosshairPrefab = new GameObject(name + "Crosshair", false);
            characterBody.preferredPodPrefab = new GameObject(name + "Pod", false);

            SkillLocator locator = body.AddComponent<SkillLocator>();
            var skills = new GenericSkill[4];
            for (int i = 0; i < 4; i++)
            {
                skills[i] = body.AddComponent<GenericSkill>();
                skills[i].SetFieldValue("_skillFamily", family);
            }
            locator.SetFieldValue("allSkills", skills);
            locator.primary = skills[0];
            locator.secondary = skills[1];
            locator.utility = skills[2];
            locator.special = skills[3];
            locator.passiveSkill.enabled = true;

            ModelLocator modelLocator = body.AddComponent<ModelLocator>();
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.modelTransform = model.transform;
            CharacterCameraParams cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            cameraParams.standardLocalCameraPos = new Vector3(0, -1, cameraDistance);
            body.AddComponent<CameraTargetParams>().cameraParams = cameraParams;
            body.AddComponent<CharacterDirection>();
            CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 1.8f;
            KinematicCharacterMotor motor = body.AddComponent<KinematicCharacterMotor>();
            motor.Capsule = capsule;
            body.AddComponent<CharacterMotor>().Motor = motor;
            body.AddComponent<InputBankTest>();
            body.AddComponent<HealthComponent>();
            body.AddComponent<TeamComponent>();
            body.AddComponent<SfxLocator>().barkSound = name + ".bark";
            body.AddComponent<EntityStateMachine>().customName = "Body";
            body.AddComponent<EntityStateMachine>().customName = "Weapon";
            return body;
        }
    }
}
