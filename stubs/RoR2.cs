// Stand-in for the game that loads the plug-in: its bodies and their parts, skills, attacks, effects and
// catalogs, plain enough for the plug-in's code to run. Nothing is drawn, played or sent over a network.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags { None = 0, IgnoreFallDamage = 1, Mechanical = 2, ImmuneToExecutes = 4 }

        public BodyFlags bodyFlags;
        public float level = 1;
        public float baseDamage, levelDamage, baseCrit, levelCrit, baseMaxHealth, levelMaxHealth, baseArmor, levelArmor;
        public float baseRegen, levelRegen, baseMoveSpeed, levelMoveSpeed, baseAttackSpeed, levelAttackSpeed;
        public GameObject crosshairPrefab;
        public GameObject preferredPodPrefab;
        public string baseNameToken;
        public Texture portraitIcon;
        public Transform aimOriginTransform;
        public CharacterMaster master;
        public bool isPlayerControlled;
        public bool isSprinting;
        Dictionary<BuffDef, int> buffs;

        /// <summary>
        /// Only the base and per-level parts: the game's RecalculateStats also folds in items and
        /// buffs, so Slow80 stacks change no speed here. At level 3 with baseDamage 12 and
        /// levelDamage 2.4, damage is 12 + 2.4 × 2 = 16.8.
        /// </summary>
        public float damage => baseDamage + levelDamage * (level - 1);
        public float attackSpeed => baseAttackSpeed + levelAttackSpeed * (level - 1);
        public float crit => baseCrit + levelCrit * (level - 1);
        public float moveSpeed => baseMoveSpeed + levelMoveSpeed * (level - 1);
        public float maxHealth => baseMaxHealth + levelMaxHealth * (level - 1);
        /// <summary>
        /// A fixed one unit above the feet here, where the game reads the body's core transform.
        /// </summary>
        public Vector3 corePosition => transform.position + Vector3.up;
        public Vector3 footPosition => transform.position;
        public InputBankTest inputBank => GetComponent<InputBankTest>();

        void Awake() => buffs = new Dictionary<BuffDef, int>();

        public void AddBuff(BuffDef buffDef) => buffs[buffDef] = GetBuffCount(buffDef) + 1;
        public void RemoveBuff(BuffDef buffDef) => buffs[buffDef] = GetBuffCount(buffDef) - 1;
        public int GetBuffCount(BuffDef buffDef) => buffs.TryGetValue(buffDef, out int count) ? count : 0;
        public bool RollCrit() => Util.CheckRoll(crit, master);
    }

    public class CharacterMaster : MonoBehaviour { }

    public class BuffDef : ScriptableObject { }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static BuffDef Slow80 = new BuffDef { name = "Slow80" };
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
        private GenericSkill[] allSkills;
    }

    public class GenericSkill : MonoBehaviour
    {
        private SkillFamily _skillFamily;
        public int stock;
        public float rechargeStopwatch;

        public SkillFamily skillFamily => _skillFamily;
        /// <summary>
        /// Always the family's first variant; the game uses the skill chosen in the loadout, or an
        /// override.
        /// </summary>
        public SkillDef skillDef => skillFamily.variants[0].skillDef;

        void Awake() => stock = skillDef.baseMaxStock;

        public void AddOneStock() => stock++;

        /// <summary>With the required stock there, spends stockToConsume and starts the activation state on the named state machine.</summary>
        public bool ExecuteIfReady()
        {
            // Checks only stock: the game's SkillDef.CanExecute also asks whether the running
            // state allows interruption at the skill's interruptPriority, so here the new state
            // always replaces the current one on the next step.
            if (stock < skillDef.requiredStock)
                return false;
            stock -= skillDef.stockToConsume;
            GetComponents<EntityStateMachine>().First(m => m.customName == skillDef.activationStateMachineName).SetNextState(skillDef.activationState.Instantiate());
            return true;
        }

        void FixedUpdate()
        {
            if (stock >= skillDef.baseMaxStock)
                return;
            // Counts against baseRechargeInterval alone, with none of the cooldown reduction the
            // game applies from items.
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch >= skillDef.baseRechargeInterval)
            {
                stock += skillDef.rechargeStock;
                rechargeStopwatch -= skillDef.baseRechargeInterval;
            }
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public EntityState state;
        EntityState nextState;

        void Awake()
        {
            // Always starts in Idle; the game's machine starts in its configured initialStateType.
            state = new Idle { outer = this };
            state.OnEnter();
        }

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        /// <summary>
        /// Idle here; the game goes to the machine's configured mainStateType.
        /// </summary>
        public void SetNextStateToMain() => SetNextState(new Idle());

        void FixedUpdate()
        {
            if (nextState != null)
            {
                EntityState entering = nextState;
                nextState = null;
                state.OnExit();
                state = entering;
                state.OnEnter();
            }
            state.FixedUpdate();
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
        }

        private SkinnedMeshRenderer mainSkinnedMeshRenderer;
        public RendererInfo[] baseRendererInfos;
    }

    public class ChildLocator : MonoBehaviour
    {
        public Transform[] transforms;

        /// <summary>
        /// Matches the child object's name and gives -1 when there is none; FindChild then throws
        /// on that index, where the game's ChildLocator returns null.
        /// </summary>
        public int FindChildIndex(string childName) => Array.FindIndex(transforms, t => t.gameObject.name == childName);
        public Transform FindChild(int childIndex) => transforms[childIndex];
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public class SkinDef : ScriptableObject
    {
        public struct GameObjectActivation { }
        public struct MeshReplacement { }
        public struct ProjectileGhostReplacement { }
        public struct MinionSkinReplacement { }

        public SkinDef[] baseSkins;
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos;
        public GameObjectActivation[] gameObjectActivations;
        public MeshReplacement[] meshReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public Vector3 standardLocalCameraPos;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
        public Vector3 idealLocalCameraPos;
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward = Vector3.forward;
    }

    /// <summary>Moves the body by its velocity each step, with gravity above the ground plane.</summary>
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public float walkSpeedPenaltyCoefficient = 1f;
        public KinematicCharacterMotor Motor;

        /// <summary>
        /// The ground is the plane y = 0 and nothing else collides, where the game moves bodies
        /// through KinematicCharacterMotor. From y = 0 with velocity (0, 10, 0), the first step
        /// adds no gravity, as gravity applies only above the plane; a later step that would end
        /// below it sets y to 0 and drops any downward speed.
        /// </summary>
        void FixedUpdate()
        {
            if (transform.position.y > 0)
                velocity += Physics.gravity * Time.fixedDeltaTime;
            Vector3 next = transform.position + velocity * Time.fixedDeltaTime;
            if (next.y <= 0)
            {
                next.y = 0;
                velocity.y = Mathf.Max(velocity.y, 0);
            }
            transform.position = next;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection = Vector3.forward;

        public Ray GetAimRay() => new Ray(GetComponent<CharacterBody>().aimOriginTransform.position, aimDirection);
    }

    public enum TeamIndex { Neutral, Player, Monster, Lunar }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public class SfxLocator : MonoBehaviour
    {
        public string barkSound;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public CharacterBody body => GetComponent<CharacterBody>();

        void Awake() => health = body.maxHealth;

        /// <summary>Runs through the On.RoR2.HealthComponent.TakeDamage hooks; a rejected hit changes nothing.</summary>
        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.chain.Build<On.RoR2.HealthComponent.orig_TakeDamage>((self, info) => self.TakeDamageUnhooked(info), (hook, orig) => (self, info) => hook(orig, self, info))(this, damageInfo);

        /// <summary>
        /// No armor, shields or death, and a crit does not double the damage as in the game: health
        /// just falls by damageInfo.damage and may go below zero.
        /// </summary>
        void TakeDamageUnhooked(DamageInfo damageInfo)
        {
            if (!damageInfo.rejected)
                health -= damageInfo.damage;
        }
    }

    public class PaladinBarrierController : MonoBehaviour
    {
        public Transform barrierPivotTransform;
        public float blockLaserDamageCoefficient, blockLaserDistance, blockLaserProcCoefficient;
    }

    public class AnimateShaderAlpha : MonoBehaviour
    {
        public AnimationCurve alphaCurve;
        public bool destroyOnEnd, disableOnEnd;
        public float time, timeMax;
    }

    public class SurvivorDef
    {
        public GameObject bodyPrefab;
        public string descriptionToken, displayNameToken;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public string name;
            /// <summary>
            /// Keeps only the name; isFolder and parent are ignored.
            /// </summary>
            public Node(string name, bool isFolder, Node parent) => this.name = name;
        }
    }

    public static class BodyCatalog
    {
        /// <summary>
        /// A plain list here; the game builds its catalogs once from content packs and gives each
        /// entry an index.
        /// </summary>
        public static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
    }

    public static class SurvivorCatalog
    {
        public static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
    }

    [Flags]
    public enum DamageType { Generic = 0, Stun1s = 1, IgniteOnHit = 2, ClayGoo = 4, AOE = 8 }

    public enum DamageColorIndex { Default, Bleed, Poison }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage;
        public bool crit, rejected;
        public DamageType damageType;
        public Vector3 force, position;
    }

    public struct LayerIndex
    {
        /// <summary>
        /// Fixed numbers here, where the game looks each layer up by name.
        /// </summary>
        public static LayerIndex world = new LayerIndex { intVal = 8 };
        public static LayerIndex noCollision = new LayerIndex { intVal = 9 };
        public int intVal;
        public LayerMask mask => new LayerMask { value = 1 << intVal };
    }

    public class BlastAttack
    {
        public enum FalloffModel { None }

        public struct Result
        {
            public int hitCount;
        }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient;
        public bool crit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel;

        /// <summary>Every live HealthComponent of another team whose core lies within the radius takes a hit.</summary>
        public Result Fire()
        {
            // Tests each live object's core point against the radius, with none of the game's hurt
            // boxes, line of sight or falloff; each object on another team takes baseDamage once.
            GameStandIn.records.Add(this);
            var result = new Result();
            foreach (GameObject g in GameObject.live.ToArray())
            {
                HealthComponent target = g.GetComponent<HealthComponent>();
                if (!target || target.GetComponent<TeamComponent>().teamIndex == teamIndex || Vector3.Distance(target.body.corePosition, position) > radius)
                    continue;
                target.TakeDamage(new DamageInfo { attacker = attacker, inflictor = inflictor, damage = baseDamage, crit = crit, damageType = damageType, position = position, force = (target.body.corePosition - position).normalized * baseForce + bonusForce });
                result.hitCount++;
            }
            return result;
        }

        public override string ToString() => $"blast {baseDamage:F1} dmg r{radius} at {position} {damageType}";
    }

    public class BulletAttack
    {
        public enum FalloffModel { None }

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float minSpread, maxSpread, procCoefficient, damage, force, radius, maxDistance;
        public uint bulletCount;
        public FalloffModel falloffModel;
        public string muzzleName;
        public bool isCrit, HitEffectNormal, smartCollision;
        public LayerMask stopperMask;

        /// <summary>
        /// Only recorded: no ray is cast and nothing is hit, so bullet skills leave the target's
        /// health as it was.
        /// </summary>
        public void Fire() => GameStandIn.records.Add(this);

        public override string ToString() => $"bullets {bulletCount} x {damage:F1} dmg along {aimVector}";
    }

    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation;
        public float scale;

        public override string ToString() => $"effect at {origin}";
    }

    public static class EffectManager
    {
        /// <summary>
        /// Only records the effect data; the prefab and transmit are ignored.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) => GameStandIn.records.Add(effectData);
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) => SpawnEffect(effectPrefab, new EffectData { origin = position, rotation = rotation }, transmit);
    }

    public class PlayedSound
    {
        public string soundString;
        public GameObject source;

        public override string ToString() => "sound " + soundString;
    }

    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            // Returns 0 instead of a playing id from the sound engine.
            GameStandIn.records.Add(new PlayedSound { soundString = soundString, source = gameObject });
            return 0;
        }

        /// <summary>
        /// Ignores attackSpeedStat, which the game hands to the sound engine as a parameter.
        /// </summary>
        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat) => PlaySound(soundString, gameObject);
        public static bool CheckRoll(float percentChance, CharacterMaster master) => UnityEngine.Random.Range(0f, 100f) < percentChance;
        /// <summary>
        /// Ignores luck; in the game positive luck rerolls the chance in the roller's favour.
        /// </summary>
        public static bool CheckRoll(float percentChance, float luck, CharacterMaster master) => CheckRoll(percentChance, master);

        /// <summary>The point of segment a-b nearest p.</summary>
        public static Vector3 ClosestPointOnLine(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            return a + ab * Mathf.Clamp(Vector3.Dot(p - a, ab) / ab.sqrMagnitude, 0, 1);
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName, skillDescriptionToken, skillName, skillNameToken;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, cancelSprintingOnActivation, forceSprintDuringState, fullRestockOnAssign, isCombatSkill, mustKeyPress;
        public InterruptPriority interruptPriority;
        public Sprite icon;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants;
    }

    public static class SkillCatalog
    {
        public static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
    }
}

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force, speedOverride, fuseOverride;
        public bool crit;
        public DamageColorIndex damageColorIndex;

        public override string ToString() => $"projectile {projectilePrefab.name} {damage:F1} dmg from {position} along {rotation * Vector3.forward}";
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// Only recorded: no projectile object appears, so the components set on projectile prefabs
        /// never act.
        /// </summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo) => GameStandIn.records.Add(fireProjectileInfo);
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastDamageCoefficient, blastProcCoefficient, blastRadius;
        public bool destroyOnWorld, destroyOnEnemy;
        public BlastAttack.FalloffModel falloffModel;
        public GameObject impactEffect;
        public Vector3 bonusBlastForce;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public DamageType damageType;
    }

    public class BoomerangProjectile : MonoBehaviour
    {
        public float travelSpeed, transitionDuration, charge, distanceMultiplier;
    }

    public class ProjectileDotZone : MonoBehaviour
    {
        public float damageCoefficient;
    }

    public class ProjectileOverlapAttack : MonoBehaviour
    {
        public float fireFrequency, damageCoefficient, resetInterval;
    }
}

namespace RoR2.UI
{
    /// <summary>Placeholder: src only imports this namespace.</summary>
    public class HUD : MonoBehaviour { }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public CapsuleCollider Capsule;

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            Capsule.radius = radius;
            Capsule.height = height;
            Capsule.center = new Vector3(0, yOffset, 0);
        }

        // The stand-in's motor never snaps to the ground, so there is nothing to release.
        public void ForceUnground() { }
    }
}
