// Working replacement for the EnigmaticThunder library: prefab clones, registration into the game's
// catalogs, skin icons and skins, and private-field access through reflection.
using System.Reflection;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace EnigmaticThunder.Modules
{
    public static class Prefabs
    {
        /// <summary>A copy of the prefab that is itself a prefab (not live), named after the last part of the given name.</summary>
        public static GameObject InstantiateClone(GameObject prefab, string name)
        {
            GameObject clone = Object.Copy(prefab, false);
            clone.name = name.Substring(name.LastIndexOf('/') + 1);
            return clone;
        }
    }

    public static class Bodies
    {
        public static void RegisterBody(GameObject bodyPrefab) => BodyCatalog.bodyPrefabs.Add(bodyPrefab);
    }

    public static class Loadouts
    {
        public struct SkinDefInfo
        {
            public SkinDef[] BaseSkins;
            public Sprite Icon;
            public string NameToken;
            public GameObject RootObject;
            public CharacterModel.RendererInfo[] RendererInfos;
            public SkinDef.GameObjectActivation[] GameObjectActivations;
            public SkinDef.MeshReplacement[] MeshReplacements;
            public SkinDef.ProjectileGhostReplacement[] ProjectileGhostReplacements;
            public SkinDef.MinionSkinReplacement[] MinionSkinReplacements;
            public string Name;
        }

        public static void RegisterSkillFamily(SkillFamily skillFamily) => SkillCatalog.skillFamilies.Add(skillFamily);
        public static void RegisterSkillDef(SkillDef skillDef) => SkillCatalog.skillDefs.Add(skillDef);
        public static void RegisterSurvivorDef(SurvivorDef survivorDef) => SurvivorCatalog.survivorDefs.Add(survivorDef);

        /// <summary>A 16x16 icon split along its diagonals into four triangles of the given colours.</summary>
        public static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left)
        {
            var texture = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            for (int x = 0; x < 16; x++)
            {
                for (int y = 0; y < 16; y++)
                {
                    float dx = x - 7.5f, dy = y - 7.5f;
                    texture.SetPixel(x, y, System.Math.Abs(dy) >= System.Math.Abs(dx) ? (dy > 0 ? top : bottom) : (dx > 0 ? right : left));
                }
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, 16, 16), new Vector2(8, 8), 16);
        }

        public static SkinDef CreateNewSkinDef(SkinDefInfo skinDefInfo)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.baseSkins = skinDefInfo.BaseSkins;
            skinDef.icon = skinDefInfo.Icon;
            skinDef.nameToken = skinDefInfo.NameToken;
            skinDef.rootObject = skinDefInfo.RootObject;
            skinDef.rendererInfos = skinDefInfo.RendererInfos;
            skinDef.gameObjectActivations = skinDefInfo.GameObjectActivations;
            skinDef.meshReplacements = skinDefInfo.MeshReplacements;
            skinDef.projectileGhostReplacements = skinDefInfo.ProjectileGhostReplacements;
            skinDef.minionSkinReplacements = skinDefInfo.MinionSkinReplacements;
            skinDef.name = skinDefInfo.Name;
            return skinDef;
        }
    }
}

namespace EnigmaticThunder.Util
{
    public static class Reflection
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void SetFieldValue<T>(this object instance, string fieldName, T value) => instance.GetType().GetField(fieldName, Flags).SetValue(instance, value);
        public static T GetFieldValue<T>(this object instance, string fieldName) => (T)instance.GetType().GetField(fieldName, Flags).GetValue(instance);
    }
}
