/*
 * Builds two playable survivors when the plugin loads by cloning the LoaderBody and HandBody
 * prefabs and rewriting each clone. Awake handles each one in the same order: clone and tag the
 * prefab, strip its skills and add four fresh GenericSkill slots, each backed by a one-variant
 * SkillFamily, register the body, paint a portrait and four icons from digit strings, set stats,
 * register a SurvivorDef, then create four SkillDefs and place them in the empty family slots.
 * Later steps read objects that earlier steps built, so the order matters. A TakeDamage hook
 * checks every hit and may reject it when the damaged body has an EnforcerComponent whose
 * isShielding flag is set.
 */
using RoR2;
using UnityEngine;
using RoR2.UI;
using RoR2.Skills;
using EnigmaticThunder.Modules;
using MonoMod.RuntimeDetour;
using BepInEx;
using EnigmaticThunder.Util;
using KinematicCharacterController;
using System;
using RoR2.Projectile;
using UnityEngine.Networking;
using EntityStates;

namespace BackupSquad
{
    /// <summary>
    /// With a hard dependency, BepInEx loads this plugin only when EnigmaticThunder is present, and
    /// loads it after that plugin; Awake calls that library's Prefabs, Loadouts and Bodies helpers
    /// throughout.
    /// </summary>
    [BepInDependency("com.EnigmaDev.EnigmaticThunder", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("com.Taldatia.BackupSquad", "Backup Squad", "0.0.3")]
    public class BackupSquad : BaseUnityPlugin
    {

        /// <summary>
        /// The first cloned body prefab, built at the start of Awake and then passed to
        /// Bodies.RegisterBody and the Enforcer SurvivorDef.
        /// </summary>
        private GameObject myEnforcer;
        /// <summary>
        /// The second cloned body prefab, built from HandBody partway through Awake and then
        /// registered and used as the Chef SurvivorDef's bodyPrefab.
        /// </summary>
        private GameObject myChef;

        /// <summary>
        /// Unity calls Awake once, when the plugin component is created. Each block below reads
        /// objects that earlier blocks built (the skill locator, the families and the sprites), so
        /// moving a block earlier can leave it reading unassigned slots.
        /// </summary>
        public void Awake()
        {

            // Clones LoaderBody under a new prefab name; every edit that follows goes to
            // myEnforcer, the object this call returns.
            myEnforcer = Prefabs.InstantiateClone(Resources.Load<GameObject>("Prefabs/CharacterBodies/LoaderBody"), "Prefabs/CharacterBodies/RoR1EnforcerBody");
            // The damage hook looks for EnforcerComponent, and its isShielding flag decides
            // whether a hit can be blocked.
            myEnforcer.AddComponent<EnforcerComponent>();

            // The new barrier controller gets its pivot and block-laser values from the component
            // on the PaladinBody prefab. Transform is a reference type, so barrierPivotTransform
            // points at the transform inside that prefab.
            PaladinBarrierController barrier = myEnforcer.AddComponent<PaladinBarrierController>();
            PaladinBarrierController pBarrier = Resources.Load<GameObject>("Prefabs/CharacterBodies/PaladinBody").GetComponent<PaladinBarrierController>();

            barrier.barrierPivotTransform = pBarrier.barrierPivotTransform;

            barrier.blockLaserDamageCoefficient = pBarrier.blockLaserDamageCoefficient;
            barrier.blockLaserDistance = pBarrier.blockLaserDistance;
            barrier.blockLaserProcCoefficient = pBarrier.blockLaserProcCoefficient;

            // Plain assignment replaces every flag the Loader body had with ImmuneToExecutes
            // alone; the Chef block uses |= and keeps the existing flags.
            myEnforcer.GetComponent<CharacterBody>().bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;

            // DestroyImmediate removes the components at once, so the GenericSkill components
            // added below are the only ones left; Object.Destroy would leave the old ones in place
            // until the end of the frame.
            foreach (GenericSkill skill in myEnforcer.GetComponentsInChildren<GenericSkill>())
            {
                UnityEngine.Object.DestroyImmediate(skill);
            }

            SkillLocator locator = myEnforcer.GetComponent<SkillLocator>();
            // allSkills is a private SkillLocator array, written through reflection; resetting it
            // to empty keeps it from holding the components destroyed above.
            locator.SetFieldValue<GenericSkill[]>("allSkills", new GenericSkill[0]);

            // Each of the four slots follows the same steps: add a GenericSkill, make a
            // SkillFamily whose variants array has one default element, register the family, and
            // write it into GenericSkill's private _skillFamily field. The SkillDef is written
            // into variants[0] near the end of Awake, into this same array object.
            locator.primary = myEnforcer.AddComponent<GenericSkill>();
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new SkillFamily.Variant[1];
            Loadouts.RegisterSkillFamily(family);
            locator.primary.SetFieldValue("_skillFamily", family);

            locator.secondary = myEnforcer.AddComponent<GenericSkill>();
            var family2 = ScriptableObject.CreateInstance<SkillFamily>();
            family2.variants = new SkillFamily.Variant[1];
            Loadouts.RegisterSkillFamily(family2);
            locator.secondary.SetFieldValue("_skillFamily", family2);

            locator.utility = myEnforcer.AddComponent<GenericSkill>();
            var family3 = ScriptableObject.CreateInstance<SkillFamily>();
            family3.variants = new SkillFamily.Variant[1];
            Loadouts.RegisterSkillFamily(family3);
            locator.utility.SetFieldValue("_skillFamily", family3);

            locator.special = myEnforcer.AddComponent<GenericSkill>();
            var family4 = ScriptableObject.CreateInstance<SkillFamily>();
            family4.variants = new SkillFamily.Variant[1];
            Loadouts.RegisterSkillFamily(family4);
            locator.special.SetFieldValue("_skillFamily", family4);

            // Disables the passive-skill entry inherited from the cloned body.
            locator.passiveSkill.enabled = false;

            // The body is registered before its stats, portrait and skills are set; those later
            // steps all edit this same GameObject.
            Bodies.RegisterBody(myEnforcer);

            // Portrait palette: each digit in the data string picks an entry, so '0' gives
            // Color.clear (alpha 0, transparent) and '4' the last colour; a digit above 4 would
            // index past the end and throw. Each Color converts implicitly to Color32, with
            // channels scaled from 0–1 to 0–255.
            Color32[] colors = new Color32[]
            {
                Color.clear,
                new Color(0.1f, 0.05f, 0.2f), //black
                new Color(0.425f, 0.4f, 0.45f), //gray
                new Color(0.65f, 0.7f, 0.6f), //lightgray
                new Color(0.95f, 1f, 0.85f) //white
           };

            #region material texture

            // 16 digits plus eight pieces of 30 give 256 digits, one for each pixel of the 16×16
            // portrait, read in row order; the splitting is only for layout.
            string data = $"" +
                $"1100000000000000" +
                $"220000000000000011000011110000" +
                $"001100011111100000110011222211" +
                $"000011001122221100001100123443" +
                $"210000110012444421000011001244" +
                $"442100001120123443210230221111" +
                $"222211122311212211112221221121" +
                $"332222332111221222222222211111" +
                $"122222222221111111222222221111";



            // The last argument turns off mipmaps. Point filtering keeps each pixel a hard square
            // when the portrait is drawn larger, and Clamp stops pixels from the opposite edge
            // bleeding in at the borders.
            Texture2D texture = new Texture2D(16, 16, TextureFormat.RGBA32, false);

            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            int x = 0;
            int y = 0;
            int dataindex = 0;

            while (y < 16)
            {
                x = 0;
                while (x < 16)
                {
                    // String row y goes to texture row 15 − y, because Unity counts texture rows
                    // from the bottom. So dataindex 0 lands at (0,15), top-left, dataindex 16 at
                    // (0,14) and dataindex 255 at (15,0). int.Parse throws on any character that
                    // is not a digit.
                    texture.SetPixel(x, Mathf.Abs(y - 15), colors[int.Parse(data.Substring(dataindex, 1))]);
                    dataindex++;

                    x++;
                }
                y++;
            }

            // SetPixel only changes the CPU-side copy; Apply uploads the pixels to the GPU, and
            // without it the portrait would not show them.
            texture.Apply();

            #endregion material texture

            CharacterBody body = myEnforcer.GetComponent<CharacterBody>();
            body.baseDamage = 12;
            // Damage growth per level is a fraction of the base: 12 × 0.2 = 2.4. Health below
            // grows by 119 × 0.3 = 35.7 and regen by 1 × 0.2 = 0.2, while crit, armour and move
            // speed are set not to grow.
            body.levelDamage = body.baseDamage * 0.2f;

            body.baseCrit = 1;
            body.levelCrit = 0;

            body.baseMaxHealth = 119;
            body.levelMaxHealth = body.baseMaxHealth * 0.3f;

            body.baseArmor = 20;
            body.levelArmor = 0;

            body.baseRegen = 1;
            body.levelRegen = body.baseRegen * 0.2f;

            body.baseMoveSpeed = 7;
            body.levelMoveSpeed = 0;

            body.baseAttackSpeed = 1;

            // The crosshair and the drop pod are both taken from the CommandoBody prefab, which is
            // loaded once for each line.
            body.crosshairPrefab = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CharacterBody>().crosshairPrefab;
            body.preferredPodPrefab = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CharacterBody>().preferredPodPrefab;

            // baseNameToken holds display text itself rather than a language key.
            body.baseNameToken = "Enforcer";
            body.portraitIcon = texture;

            // After the original OnEnter runs, any player-controlled body entering SurpriseState
            // has the state's private duration set to 0 through reflection. The check is only
            // isPlayerControlled, so this applies to every player body, not just these survivors;
            // non-player bodies keep their normal duration.
            On.EntityStates.Emote.SurpriseState.OnEnter += (orig, self) =>
            {
                orig(self);
                if (self.outer.GetComponent<CharacterBody>().isPlayerControlled)
                {
                    self.SetFieldValue<float>("duration", 0f);
                }
            };

            // The token fields hold literal English text, with a newline added to the description;
            // the style tags are rich-text markup for the game's UI.
            SurvivorDef enforcerSurvivor = new SurvivorDef
            {
                bodyPrefab = myEnforcer,
                descriptionToken = "The Enforcer is a slow but powerful character. Batting away enemies with Shield Slam guarantees you will keep enemies at a safe range. Make sure to use Protect and Serve against walls to prevent enemies from flanking you." + Environment.NewLine,
                primaryColor = new Color(0.48f, 0.59f, 0.77f),
                displayNameToken = "RoR1 Enforcer",
                desiredSortPosition = 44.44f
            };

            Loadouts.RegisterSurvivorDef(enforcerSurvivor);

            #region enforcer icons

            // Icon palette with nine entries, so icon digits can run from 0 to 8. Colours built
            // from three floats get alpha 1, so unlike the portrait palette, entry 0 here is
            // opaque.
            Color[] cols = new Color[]
            {
                new Color(0.2f, 0.0f, 0.15f),

                new Color(0.33f, 0.08f, 0.08f),

                new Color(0.7f, 0.25f, 0.28f),

                new Color(0.0f, 0.0f, 0.0f),

                new Color(0.45f, 0.45f, 0.42f),

                new Color(0.20f, 0.18f, 0.40f),

                new Color(0.40f, 0.38f, 0.65f),

                new Color(0.65f, 0.65f, 0.75f),

                new Color(0.88f, 0.88f, 0.8f)
            };

            // The loop below reads 256 characters from each of these four strings with one shared
            // index, so each string needs at least 256 digits or Substring throws.
            string dataHappy = $"1111111221121111111111222222211111111122622622111111111226786221111111122787222111111122787862211111122687367221111127687366221111127676666222111127687663222211127787663432221127687663433221117787663433221111687663433221111187663433221111117663433221111111";

            string dataAnger = $"0000011111000000000111111111000000111111111111110111777111111111111167711117777711116881777657771116688765755775175666555755375577555565555573557765566355335555566666653355555556777765555566665666666556661111556666666111111155666661111110005666665111100000";

            string dataAlt = $"1125555555555211125778888887752112566717717665211256677777766521125667311376652112566711117665211256678778766521125667777776652112566777177665211256671171766521125661111776652112566711177665211256677771166521125667777170652112577888888775211125555555555211";

            string dataTransAnger = $"1112222222222111112222222222221112227222222222212227222222222222222222222772882222222227822227222772278722222227277228722222222272228822222222227728822222222222778872222222222277882227222222227886772222272222788777722222222188877772222222118888776722222111";

            // All four icons are 16×16 without mipmaps, matching the 16-wide, 16-tall loop and the
            // sprite rects below.
            Texture2D angerTestIcon = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            Texture2D altTestIcon = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            Texture2D happyTestIcon = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            Texture2D transAngerTestIcon = new Texture2D(16, 16, TextureFormat.RGBA32, false);

            angerTestIcon.filterMode = FilterMode.Point;
            altTestIcon.filterMode = FilterMode.Point;
            happyTestIcon.filterMode = FilterMode.Point;
            transAngerTestIcon.filterMode = FilterMode.Point;

            angerTestIcon.wrapMode = TextureWrapMode.Clamp;
            altTestIcon.wrapMode = TextureWrapMode.Clamp;
            happyTestIcon.wrapMode = TextureWrapMode.Clamp;
            transAngerTestIcon.wrapMode = TextureWrapMode.Clamp;

            // The same x, y and dataindex used for the portrait are reused here, so they are reset
            // first; one pass then writes the same pixel position in all four icons.
            x = 0;
            y = 0;
            dataindex = 0;

            while (y < 16)
            {
                x = 0;
                while (x < 16)
                {
                    // Unlike the portrait loop, string row y goes to texture row y with no flip,
                    // so dataindex 0 lands at (0,0), bottom-left.
                    happyTestIcon.SetPixel(x, y, cols[int.Parse(dataHappy.Substring(dataindex, 1))]);
                    angerTestIcon.SetPixel(x, y, cols[int.Parse(dataAnger.Substring(dataindex, 1))]);
                    altTestIcon.SetPixel(x, y, cols[int.Parse(dataAlt.Substring(dataindex, 1))]);
                    transAngerTestIcon.SetPixel(x, y, cols[int.Parse(dataTransAnger.Substring(dataindex, 1))]);
                    dataindex++;

                    x++;
                }
                y++;
            }

            // Apply uploads each icon texture; the sprites cut below read from these textures.
            happyTestIcon.Apply();
            angerTestIcon.Apply();
            altTestIcon.Apply();
            transAngerTestIcon.Apply();

            #endregion enforcer icons

            // Each sprite is cut with a rect that starts at y 16 with height −16, a pivot argument
            // of (8,8) and 16 pixels per unit.
            Sprite happySprite = Sprite.Create(happyTestIcon, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16);
            Sprite angerSprite = Sprite.Create(angerTestIcon, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16);
            Sprite altSprite = Sprite.Create(altTestIcon, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16);
            Sprite transAngerSprite = Sprite.Create(transAngerTestIcon, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16);

            // All four Enforcer skills run on the "Weapon" state machine, which holds one state at
            // a time; interruptPriority decides whether a newly activated skill can replace the
            // running one.
            SkillDef enforcerPrimary = ScriptableObject.CreateInstance<SkillDef>();
            enforcerPrimary.activationState = new EntityStates.SerializableEntityStateType(typeof(EnforcerPrimary));
            enforcerPrimary.activationStateMachineName = "Weapon";
            enforcerPrimary.baseMaxStock = 1;
            enforcerPrimary.baseRechargeInterval = 1f;
            // With beginSkillCooldownOnSkillEnd, the recharge starts when the skill's state exits,
            // not when it is activated.
            enforcerPrimary.beginSkillCooldownOnSkillEnd = true;
            enforcerPrimary.canceledFromSprinting = false;
            enforcerPrimary.cancelSprintingOnActivation = true;
            enforcerPrimary.fullRestockOnAssign = true;
            enforcerPrimary.interruptPriority = EntityStates.InterruptPriority.Skill;
            enforcerPrimary.isCombatSkill = true;
            enforcerPrimary.mustKeyPress = false;
            enforcerPrimary.rechargeStock = 1;
            enforcerPrimary.requiredStock = 1;
            // stockToConsume 0 means activating takes no stock, so with requiredStock 1 and
            // baseMaxStock 1 the stock stays full and the primary can fire again as soon as its
            // state ends.
            enforcerPrimary.stockToConsume = 0;

            enforcerPrimary.skillDescriptionToken = "Fire a short range blast for <style=cIsDamage>160% damage</style>, hitting all enemies.";
            enforcerPrimary.skillName = "ENFORCER_PRIMARY";
            enforcerPrimary.skillNameToken = "Riot Shotgun";
            enforcerPrimary.icon = happySprite;

            SkillDef enforcerSecondary = ScriptableObject.CreateInstance<SkillDef>();
            enforcerSecondary.activationState = new EntityStates.SerializableEntityStateType(typeof(EnforcerSecondary));
            enforcerSecondary.activationStateMachineName = "Weapon";
            enforcerSecondary.baseMaxStock = 1;
            enforcerSecondary.baseRechargeInterval = 5f;
            enforcerSecondary.beginSkillCooldownOnSkillEnd = true;
            enforcerSecondary.canceledFromSprinting = false;
            enforcerSecondary.cancelSprintingOnActivation = false;
            // forceSprintDuringState keeps the body sprinting while the slam runs, and
            // canceledFromSprinting false stops that sprint from ending the skill.
            enforcerSecondary.forceSprintDuringState = true;
            enforcerSecondary.fullRestockOnAssign = true;
            enforcerSecondary.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;
            enforcerSecondary.isCombatSkill = true;
            enforcerSecondary.mustKeyPress = false;
            enforcerSecondary.rechargeStock = 1;
            enforcerSecondary.requiredStock = 1;
            enforcerSecondary.stockToConsume = 1;

            enforcerSecondary.skillDescriptionToken = "Smash <style=cIsDamage>nearby enemies</style> for <style=cIsDamage>210%</style>, knocking them back.";
            enforcerSecondary.skillName = "ENFORCER_SECONDARY";
            enforcerSecondary.skillNameToken = "Shield Slam";
            enforcerSecondary.icon = angerSprite;

            SkillDef enforcerUtility = ScriptableObject.CreateInstance<SkillDef>();
            enforcerUtility.activationState = new EntityStates.SerializableEntityStateType(typeof(EnforcerUtility));
            enforcerUtility.activationStateMachineName = "Weapon";
            enforcerUtility.baseMaxStock = 1;
            enforcerUtility.baseRechargeInterval = 2f;
            enforcerUtility.beginSkillCooldownOnSkillEnd = true;
            enforcerUtility.canceledFromSprinting = false;
            enforcerUtility.cancelSprintingOnActivation = false;
            enforcerUtility.fullRestockOnAssign = true;
            enforcerUtility.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;
            // The utility is the only Enforcer skill flagged as non-combat.
            enforcerUtility.isCombatSkill = false;
            enforcerUtility.mustKeyPress = false;
            enforcerUtility.rechargeStock = 1;
            enforcerUtility.requiredStock = 1;
            enforcerUtility.stockToConsume = 1;

            enforcerUtility.skillDescriptionToken = "Take a <style=cIsUtility>defensive stance, blocking all damage from the front.</style> <style=cIsDamage>Increases your attack speed</style>, but <style=cIsUtility>reduces movement.</style>";
            enforcerUtility.skillName = "ENFORCER_UTILITY";
            enforcerUtility.skillNameToken = "Protect and Serve";
            enforcerUtility.icon = altSprite;

            SkillDef enforcerSpecial = ScriptableObject.CreateInstance<SkillDef>();
            enforcerSpecial.activationState = new EntityStates.SerializableEntityStateType(typeof(EnforcerSpecial));
            enforcerSpecial.activationStateMachineName = "Weapon";
            enforcerSpecial.baseMaxStock = 1;
            enforcerSpecial.baseRechargeInterval = 5f;
            enforcerSpecial.beginSkillCooldownOnSkillEnd = true;
            enforcerSpecial.canceledFromSprinting = false;
            enforcerSpecial.cancelSprintingOnActivation = true;
            enforcerSpecial.fullRestockOnAssign = true;
            enforcerSpecial.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;
            enforcerSpecial.isCombatSkill = true;
            enforcerSpecial.mustKeyPress = false;
            enforcerSpecial.rechargeStock = 1;
            enforcerSpecial.requiredStock = 1;
            enforcerSpecial.stockToConsume = 1;

            enforcerSpecial.skillDescriptionToken = "Launch a <style=cIsDamage>stun grenade, stunning enemies</style> in a huge radius for <style=cIsDamage>250% damage.</style>";
            enforcerSpecial.skillName = "ENFORCER_SPECIAL";
            enforcerSpecial.skillNameToken = "Crowd Control";
            enforcerSpecial.icon = transAngerSprite;

            // SkillDefs are registered before being placed into the families, which then hold
            // direct references to these same objects.
            Loadouts.RegisterSkillDef(enforcerPrimary);
            Loadouts.RegisterSkillDef(enforcerSecondary);
            Loadouts.RegisterSkillDef(enforcerUtility);
            Loadouts.RegisterSkillDef(enforcerSpecial);

            // The skillFamily getters return the families written into _skillFamily through
            // reflection earlier, so variants[0] below fills the very arrays that were registered.
            SkillFamily primaryFamily = locator.primary.skillFamily;
            SkillFamily secondaryFamily = locator.secondary.skillFamily;
            SkillFamily utilityFamily = locator.utility.skillFamily;
            SkillFamily specialFamily = locator.special.skillFamily;

            // Fills the one empty slot of each family; the viewable node is named after the
            // skill's name token, with false and no parent node.
            primaryFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = enforcerPrimary,
                viewableNode = new ViewablesCatalog.Node(enforcerPrimary.skillNameToken, false, null)
            };
            secondaryFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = enforcerSecondary,
                viewableNode = new ViewablesCatalog.Node(enforcerSecondary.skillNameToken, false, null)
            };
            utilityFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = enforcerSpecial,
                viewableNode = new ViewablesCatalog.Node(enforcerSpecial.skillNameToken, false, null)
            };
            specialFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = enforcerUtility,
                viewableNode = new ViewablesCatalog.Node(enforcerUtility.skillNameToken, false, null)
            };

            // Registered once here, this hook runs on every TakeDamage call in the game and passes
            // hits on unchanged for bodies without EnforcerComponent.
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;

            // Clones HandBody for the Chef; every edit that follows goes to myChef.
            myChef = Prefabs.InstantiateClone(Resources.Load<GameObject>("Prefabs/CharacterBodies/HandBody"), "Prefabs/CharacterBodies/RoR1ChefBody");
            myChef.AddComponent<ChefComponent>();
            // |= adds ImmuneToExecutes and keeps the flags HandBody already had.
            myChef.GetComponent<CharacterBody>().bodyFlags |= CharacterBody.BodyFlags.ImmuneToExecutes;

            // Scales the model base to 75% and moves it 0.5 units along its own up axis; Translate
            // defaults to Space.Self.
            GameObject chefModel = myChef.GetComponent<ModelLocator>().modelBaseTransform.gameObject;
            chefModel.transform.localScale = Vector3.one * 0.75f;
            chefModel.transform.Translate(new Vector3(0, 0.5f, 0));
            myChef.GetComponent<CharacterBody>().aimOriginTransform.Translate(new Vector3(0, -0, 0));

            foreach (KinematicCharacterMotor kmotor in myChef.GetComponentsInChildren<KinematicCharacterMotor>())
            {
                // Every motor's capsule radius and height are scaled by the same 0.75 as the
                // model, with y offset 0. For example, a radius of 1 and height of 2 would become
                // 0.75 and 1.5.
                kmotor.SetCapsuleDimensions(kmotor.Capsule.radius * 0.75f, kmotor.Capsule.height * 0.75f, 0);
            }

            //commando cam is much more better than the default one
            myChef.GetComponent<CameraTargetParams>().cameraParams.standardLocalCameraPos = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CameraTargetParams>().cameraParams.standardLocalCameraPos;

            // modelTransform is the mesh object itself, which is where CharacterModel and
            // ModelSkinController live, unlike the model base moved above.
            GameObject model = myChef.GetComponentInChildren<ModelLocator>().modelTransform.gameObject;

            CharacterModel characterModel = model.GetComponent<CharacterModel>();

            // Object.Destroy takes effect at the end of the frame; the controller added on the
            // next line is the one whose skins array is set below.
            if (model.GetComponent<ModelSkinController>())
                UnityEngine.Object.Destroy(model.GetComponent<ModelSkinController>());

            ModelSkinController modelSkinController = model.AddComponent<ModelSkinController>();

            // Reads the private mainSkinnedMeshRenderer field of CharacterModel through
            // reflection.
            SkinnedMeshRenderer characterModelRend = characterModel.GetFieldValue<SkinnedMeshRenderer>("mainSkinnedMeshRenderer");

            // The default skin takes the model's baseRendererInfos as they are, with every
            // replacement array empty, so it adds no mesh, projectile-ghost or minion-skin swaps.
            SkinDef defaultSkinDef = Loadouts.CreateNewSkinDef(new Loadouts.SkinDefInfo
            {
                BaseSkins = Array.Empty<SkinDef>(),
                GameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>(),
                Icon = Loadouts.CreateSkinIcon(new Color(1, 0, 1), new Color(0, 1, 0), new Color(1, 0, 1), new Color(0, 1, 0)),
                MeshReplacements = new SkinDef.MeshReplacement[0]
                {

                },
                ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0],
                MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0],
                Name = "skinChefDefault",
                NameToken = "skinChefDefault",
                RendererInfos = characterModel.baseRendererInfos,
                RootObject = model,
            });

            // A single skin, so the Chef's only skin index is 0.
            modelSkinController.skins = new SkinDef[]
            {
                defaultSkinDef
            };

            // Same skill strip as for the Enforcer: DestroyImmediate clears the inherited
            // GenericSkill components before the four new slots are added.
            foreach (GenericSkill skill in myChef.GetComponentsInChildren<GenericSkill>())
            {
                UnityEngine.Object.DestroyImmediate(skill);
            }

            SkillLocator chefLocator = myChef.GetComponent<SkillLocator>();
            // Empties the private allSkills cache for the same reason as before, so it holds no
            // destroyed components.
            chefLocator.SetFieldValue<GenericSkill[]>("allSkills", new GenericSkill[0]);

            // Same four steps per slot as for the Enforcer: new GenericSkill, a one-variant
            // SkillFamily left empty for now, registration, and a reflection write into
            // _skillFamily.
            chefLocator.primary = myChef.AddComponent<GenericSkill>();
            var chefFamily = ScriptableObject.CreateInstance<SkillFamily>();
            chefFamily.variants = new SkillFamily.Variant[1];
            Loadouts.RegisterSkillFamily(chefFamily);
            chefLocator.primary.SetFieldValue("_skillFamily", chefFamily);

            chefLocator.secondary = myChef.AddComponent<GenericSkill>();
            var chefFamily2 = ScriptableObject.CreateInstance<SkillFamily>();
            chefFamily2.variants = new SkillFamily.Variant[1];
            Loadouts.RegisterSkillFamily(chefFamily2);
            chefLocator.secondary.SetFieldValue("_skillFamily", chefFamily2);

            chefLocator.utility = myChef.AddComponent<GenericSkill>();
            var chefFamily3 = ScriptableObject.CreateInstance<SkillFamily>();
            chefFamily3.variants = new SkillFamily.Variant[1];
            Loadouts.RegisterSkillFamily(chefFamily3);
            chefLocator.utility.SetFieldValue("_skillFamily", chefFamily3);

            chefLocator.special = myChef.AddComponent<GenericSkill>();
            var chefFamily4 = ScriptableObject.CreateInstance<SkillFamily>();
            chefFamily4.variants = new SkillFamily.Variant[1];
            Loadouts.RegisterSkillFamily(chefFamily4);
            chefLocator.special.SetFieldValue("_skillFamily", chefFamily4);

            // Disables the passive-skill entry inherited from HandBody.
            chefLocator.passiveSkill.enabled = false;

            Bodies.RegisterBody(myChef);

            // Same five-colour palette as the Enforcer portrait, so '0' is transparent and digits
            // above 4 would throw.
            Color32[] chefColors = new Color32[]
            {
                Color.clear,
                new Color(0.1f, 0.05f, 0.2f), //black
                new Color(0.425f, 0.4f, 0.45f), //gray
                new Color(0.65f, 0.7f, 0.6f), //lightgray
                new Color(0.95f, 1f, 0.85f) //white
           };

            #region chef material texture

            // 256 digits read row by row, flipped vertically the same way as the Enforcer
            // portrait.
            string chefData = $"0003344443433000000033333333000000000344443000000000044444400000000003333330000000003444444300002110233333320112001023333332010001101233332101100100233333320010011111233211111000002233332200000000122222210000100111111111100121221111111122122123432222343212";

            Texture2D chefTexture = new Texture2D(16, 16, TextureFormat.RGBA32, false);

            chefTexture.filterMode = FilterMode.Point;
            chefTexture.wrapMode = TextureWrapMode.Clamp;
            // A separate set of counters from the Enforcer's x, y and dataindex, reset again
            // before the Chef icon loop.
            int chef_x = 0;
            int chef_y = 0;
            int chef_dataindex = 0;

            while (chef_y < 16)
            {
                chef_x = 0;
                while (chef_x < 16)
                {
                    // String row chef_y goes to texture row 15 − chef_y, so the first 16 digits
                    // form the top row.
                    chefTexture.SetPixel(chef_x, Mathf.Abs(chef_y - 15), chefColors[int.Parse(chefData.Substring(chef_dataindex, 1))]);
                    chef_dataindex++;

                    chef_x++;
                }
                chef_y++;
            }

            // Uploads the Chef portrait pixels so they become visible as the portrait icon.
            chefTexture.Apply();

            #endregion chef material texture

            // Unlike the Enforcer's fractional growth, the Chef grows by flat amounts per level: 3
            // damage, 35 health and 3 armour, from base values of 12, 115 and 0.
            CharacterBody chefBody = myChef.GetComponent<CharacterBody>();
            chefBody.baseDamage = 12;
            chefBody.levelDamage = 3f;

            chefBody.baseCrit = 1;
            chefBody.levelCrit = 0;

            chefBody.baseMaxHealth = 115;
            chefBody.levelMaxHealth = 35;

            chefBody.baseArmor = 0;
            chefBody.levelArmor = 3;

            chefBody.baseRegen = 1;
            chefBody.levelRegen = chefBody.baseRegen * 0.2f;

            chefBody.baseMoveSpeed = 7;
            chefBody.levelMoveSpeed = 0;

            chefBody.baseAttackSpeed = 1;

            chefBody.crosshairPrefab = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CharacterBody>().crosshairPrefab;
            // The crosshair comes from CommandoBody and the drop pod from ToolbotBody.
            chefBody.preferredPodPrefab = Resources.Load<GameObject>("Prefabs/CharacterBodies/ToolbotBody").GetComponent<CharacterBody>().preferredPodPrefab;

            chefBody.baseNameToken = "RoR1 Chef";
            chefBody.portraitIcon = chefTexture;

            On.EntityStates.Emote.SurpriseState.OnEnter += (orig, self) =>
            {
                orig(self);
                if (self.outer.GetComponent<CharacterBody>().isPlayerControlled)
                {
                    self.SetFieldValue<float>("duration", 0f);
                }
            };

            // The description joins three literal sentences with style tags and ends with a
            // newline; like the Enforcer, the token fields hold display text rather than keys.
            SurvivorDef chefSurvivor = new SurvivorDef
            {
                bodyPrefab = myChef,
                descriptionToken = "" +
                $"<style=cIsDamage>BOOSTED DICE:</style> THROW 9 CLEAVERS IN A CIRCLE FOR 9x100% DAMAGE. BOOMERANGS BACK. " +
                $"<style=cIsDamage>BOOSTED SEAR:</style> COOK CUSTOMERS FOR 420% UNTIL INCINERATED, KNOCKING THEM AWAY. " +
                $"<style=cIsDamage>BOOSTED GLAZE:</style> RIDE ON A HUGE WAVE OF OIL, SLOWING CUSTOMERS. SEARING GLAZED CUSTOMERS STUNS THEM AND DEALS 78% DAMAGE." + Environment.NewLine,
                primaryColor = new Color(0.74f, 0.74f, 0.76f),
                displayNameToken = "RoR1 Chef",
                desiredSortPosition = 44.44f
            };

            Loadouts.RegisterSurvivorDef(chefSurvivor);

            #region chef icons

            // Six opaque entries, so Chef icon digits can run from 0 to 5; a higher digit would
            // index past the end and throw.
            Color[] chefCols = new Color[]
            {
                new Color(0.25f, 0.2421875f, 0.33203125f),
                new Color(0.36328125f, 0.4609375f, 0.515625f),
                new Color(0.875f, 0.875f, 0.80078125f),
                new Color(0.99609375f, 0.99609375f, 0.99609375f),
                new Color(0.7f, 0.5f, 0f),
                new Color(0.9f, 0.8f, 0.25f),
            };

            // The loop reads 256 characters from each of these four strings using one shared
            // index.
            string chefDataProud = $"0000000011000000111111112210000000000012222100001111112222221000111112222222210000012222012222101112222211222221012222222222222212222222222222232222222222222233222222222222233122222222222233102222222222233100222222212233100022222212233100002222211233100000";
            string chefDataAlt = $"1111111111111111100000000000000110400000004400011000000000440401100400000000440110454000400454011222222222222221120000000000002112222222222233211222222222222221122222222222222112222222222222211222222222223321122222222222222110001111111100011121111111111211";
            string chefDataTransAnger = $"0000055400000000000000554550000000000000555004004040000505500444404555500000044444455500400004044005500440004400403054440305540040035444300555004000544444404500504054444440540054505444444050005450534444454000545555344454405554555544455434555555555555555340";
            string chefDataPan = $"5544444444444455544233323333244544233333333332444233333333333324433333333333333443333323333323344233332333332224422332233332222441222212222212144411211122221144544111111111144555442233332244555554233333324555555423333332455555544211112445555555444444445555";

            Texture2D chefProudTexture = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            Texture2D chefAltTexture = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            Texture2D chefTransAngerTexture = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            Texture2D chefPanTexture = new Texture2D(16, 16, TextureFormat.RGBA32, false);

            chefProudTexture.filterMode = FilterMode.Point;
            chefAltTexture.filterMode = FilterMode.Point;
            chefTransAngerTexture.filterMode = FilterMode.Point;
            chefPanTexture.filterMode = FilterMode.Point;

            chefProudTexture.wrapMode = TextureWrapMode.Clamp;
            chefAltTexture.wrapMode = TextureWrapMode.Clamp;
            chefTransAngerTexture.wrapMode = TextureWrapMode.Clamp;
            chefPanTexture.wrapMode = TextureWrapMode.Clamp;

            // The counters are reset after the portrait loop so this pass starts again at the
            // first digit of each string.
            chef_x = 0;
            chef_y = 0;
            chef_dataindex = 0;

            while (chef_y < 16)
            {
                chef_x = 0;
                while (chef_x < 16)
                {
                    // As with the Enforcer icons, the row is not flipped: string row chef_y is
                    // written to texture row chef_y.
                    chefProudTexture.SetPixel(chef_x, chef_y, chefCols[int.Parse(chefDataProud.Substring(chef_dataindex, 1))]);
                    chefAltTexture.SetPixel(chef_x, chef_y, chefCols[int.Parse(chefDataAlt.Substring(chef_dataindex, 1))]);
                    chefTransAngerTexture.SetPixel(chef_x, chef_y, chefCols[int.Parse(chefDataTransAnger.Substring(chef_dataindex, 1))]);
                    chefPanTexture.SetPixel(chef_x, chef_y, chefCols[int.Parse(chefDataPan.Substring(chef_dataindex, 1))]);
                    chef_dataindex++;

                    chef_x++;
                }
                chef_y++;
            }

            // Each icon texture must be applied before its sprite is shown.
            chefProudTexture.Apply();
            chefAltTexture.Apply();
            chefTransAngerTexture.Apply();
            chefPanTexture.Apply();

            #endregion chef icons

            // Sprites are assigned to skills in this order: proud texture to the primary, alt to
            // the secondary, transAnger to the utility, and pan to the special.
            Sprite cleaverSprite = Sprite.Create(chefProudTexture, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16);
            Sprite searSprite = Sprite.Create(chefAltTexture, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16);
            Sprite glazeIcon = Sprite.Create(chefTransAngerTexture, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16);
            Sprite spatulaSprite = Sprite.Create(chefPanTexture, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16);

            // The Chef skills share the "Weapon" state machine, with recharge times of 1, 3, 4 and
            // 8 seconds for primary, secondary, utility and special.
            SkillDef chefPrimary = ScriptableObject.CreateInstance<SkillDef>();
            chefPrimary.activationState = new EntityStates.SerializableEntityStateType(typeof(ChefPrimary));
            chefPrimary.activationStateMachineName = "Weapon";
            chefPrimary.baseMaxStock = 1;
            chefPrimary.baseRechargeInterval = 1f;
            chefPrimary.beginSkillCooldownOnSkillEnd = true;
            chefPrimary.canceledFromSprinting = false;
            chefPrimary.cancelSprintingOnActivation = true;
            chefPrimary.fullRestockOnAssign = true;
            chefPrimary.interruptPriority = EntityStates.InterruptPriority.Skill;
            chefPrimary.isCombatSkill = true;
            chefPrimary.mustKeyPress = false;
            chefPrimary.rechargeStock = 1;
            chefPrimary.requiredStock = 1;
            // As with the Enforcer primary, activation takes no stock, so the Chef primary can
            // repeat once its state ends.
            chefPrimary.stockToConsume = 0;

            chefPrimary.skillDescriptionToken = "THROW CLEAVER TOWARDS CUSTOMERS FOR <style=cIsDamage>100% DAMAGE.</style> BOOMERANGS BACK";
            chefPrimary.skillName = "CHEF_PRIMARY";
            chefPrimary.skillNameToken = "DICE";
            chefPrimary.icon = cleaverSprite;

            SkillDef chefSecondary = ScriptableObject.CreateInstance<SkillDef>();
            chefSecondary.activationState = new EntityStates.SerializableEntityStateType(typeof(ChefSecondary));
            chefSecondary.activationStateMachineName = "Weapon";
            chefSecondary.baseMaxStock = 1;
            chefSecondary.baseRechargeInterval = 3f;
            chefSecondary.beginSkillCooldownOnSkillEnd = true;
            chefSecondary.canceledFromSprinting = false;
            chefSecondary.cancelSprintingOnActivation = true;
            chefSecondary.fullRestockOnAssign = true;
            chefSecondary.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;
            chefSecondary.isCombatSkill = true;
            chefSecondary.mustKeyPress = false;
            chefSecondary.rechargeStock = 1;
            chefSecondary.requiredStock = 1;
            chefSecondary.stockToConsume = 1;

            chefSecondary.skillDescriptionToken = "COOK CUSTOMERS FOR 260% DAMAGE UNTIL GOLDEN BROWN, KNOCKING THEM AWAY.";
            chefSecondary.skillName = "CHEF_SECONDARY";
            chefSecondary.skillNameToken = "SEAR";
            chefSecondary.icon = searSprite;

            SkillDef chefUtility = ScriptableObject.CreateInstance<SkillDef>();
            chefUtility.activationState = new EntityStates.SerializableEntityStateType(typeof(ChefUtility));
            chefUtility.activationStateMachineName = "Weapon";
            chefUtility.baseMaxStock = 1;
            chefUtility.baseRechargeInterval = 4f;
            chefUtility.beginSkillCooldownOnSkillEnd = true;
            chefUtility.canceledFromSprinting = false;
            chefUtility.cancelSprintingOnActivation = false;
            chefUtility.fullRestockOnAssign = true;
            chefUtility.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;
            chefUtility.isCombatSkill = true;
            chefUtility.mustKeyPress = false;
            chefUtility.rechargeStock = 1;
            chefUtility.requiredStock = 1;
            chefUtility.stockToConsume = 1;

            chefUtility.skillDescriptionToken = "RIDE A WAVE OF OIL, SLOWING CUSTOMERS. SEARING GLAZED CUSTOMERS DEALS +78% DAMAGE AND STUNS.";
            chefUtility.skillName = "CHEF_UTILITY";
            chefUtility.skillNameToken = "GLAZE";
            chefUtility.icon = glazeIcon;

            SkillDef chefSpecial = ScriptableObject.CreateInstance<SkillDef>();
            chefSpecial.activationState = new EntityStates.SerializableEntityStateType(typeof(ChefSpecial));
            chefSpecial.activationStateMachineName = "Weapon";
            chefSpecial.baseMaxStock = 1;
            chefSpecial.baseRechargeInterval = 8f;
            chefSpecial.beginSkillCooldownOnSkillEnd = true;
            chefSpecial.canceledFromSprinting = false;
            chefSpecial.cancelSprintingOnActivation = true;
            chefSpecial.fullRestockOnAssign = true;
            chefSpecial.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;
            // The special is the only Chef skill flagged as non-combat.
            chefSpecial.isCombatSkill = false;
            chefSpecial.mustKeyPress = false;
            chefSpecial.rechargeStock = 1;
            chefSpecial.requiredStock = 1;
            chefSpecial.stockToConsume = 1;

            chefSpecial.skillDescriptionToken = "PREPARE A MASTER MEAL. <style=cIsUtility>BOOSTING THE NEXT ABILITY CAST</style>";
            chefSpecial.skillName = "CHEF_SPECIAL";
            chefSpecial.skillNameToken = "SECOND HELPING";
            chefSpecial.icon = spatulaSprite;

            // Registered before being placed into the families that point at them.
            Loadouts.RegisterSkillDef(chefPrimary);
            Loadouts.RegisterSkillDef(chefSecondary);
            Loadouts.RegisterSkillDef(chefUtility);
            Loadouts.RegisterSkillDef(chefSpecial);

            // Reads back the families set through reflection, so variants[0] below fills the
            // arrays that were registered.
            SkillFamily chefPrimaryFamily = chefLocator.primary.skillFamily;
            SkillFamily chefSecondaryFamily = chefLocator.secondary.skillFamily;
            SkillFamily chefUtilityFamily = chefLocator.utility.skillFamily;
            SkillFamily chefSpecialFamily = chefLocator.special.skillFamily;

            // Each Chef family gets the SkillDef of the same slot, with a viewable node named
            // after its token.
            chefPrimaryFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = chefPrimary,
                viewableNode = new ViewablesCatalog.Node(chefPrimary.skillNameToken, false, null)
            };
            chefSecondaryFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = chefSecondary,
                viewableNode = new ViewablesCatalog.Node(chefSecondary.skillNameToken, false, null)
            };
            chefUtilityFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = chefUtility,
                viewableNode = new ViewablesCatalog.Node(chefUtility.skillNameToken, false, null)
            };
            chefSpecialFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = chefSpecial,
                viewableNode = new ViewablesCatalog.Node(chefSpecial.skillNameToken, false, null)
            };

        }

        /// <summary>
        /// Runs in place of HealthComponent.TakeDamage for every body. It may mark the hit as
        /// rejected, but it always forwards the hit to orig, so the game's own handler decides what
        /// a rejected hit does.
        /// </summary>
        private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, RoR2.HealthComponent self, DamageInfo damageInfo)
        {
            // Bodies without EnforcerComponent skip straight to orig unchanged.
            if (self.body.GetComponent<EnforcerComponent>())
            {
                // Blocking needs the flag to be set and a non-null attacker; hits with no
                // attacker, such as those from the environment, are never rejected here.
                if (self.body.GetComponent<EnforcerComponent>().isShielding && damageInfo.attacker)
                {
                    Transform attacker = damageInfo.attacker.transform;
                    Transform body = self.body.transform;
                    // This is the body's facing direction, normalized so that body.position + facing
                    // is a point one unit ahead.
                    Vector3 facing = self.GetComponent<CharacterDirection>().forward.normalized;

                    // Projects the attacker's position onto the line from the body through the
                    // point one unit ahead; the result is compared with the body's own position
                    // just below.
                    Vector3 closestPoint = RoR2.Util.ClosestPointOnLine(body.position, body.position + facing, attacker.position);

                    // A hit is rejected only when that projection does not equal body.position and
                    // the attacker's team is Player, Monster or Lunar; any other team index is let
                    // through.
                    if (closestPoint != body.position && (damageInfo.attacker.GetComponent<TeamComponent>().teamIndex == RoR2.TeamIndex.Player ||
                        damageInfo.attacker.GetComponent<TeamComponent>().teamIndex == RoR2.TeamIndex.Monster || damageInfo.attacker.GetComponent<TeamComponent>().teamIndex == RoR2.TeamIndex.Lunar))
                    {
                        // Setting rejected before calling orig lets the original handler see the
                        // flag; the sound is taken from a public static string on an existing
                        // entity state.
                        damageInfo.rejected = true;
                        RoR2.Util.PlaySound(EntityStates.Toolbot.AimStunDrone.exitSoundString, self.body.gameObject);
                    }
                }
            }

            // Called on every path, with or without rejection.
            orig(self, damageInfo);
        }
    }
}
