// The start: does the game's and the loader's part on the stand-ins. The game fills its prefab table, the
// loader puts the plug-in on a GameObject (its Awake builds and registers both survivors), then each
// survivor is spawned as a player's body with a Monster-team target ahead and uses its four slots in turn.
using System;
using RoR2;
using UnityEngine;

GameStandIn.Start();
new GameObject("BepInEx_Manager").AddComponent<BackupSquad.BackupSquad>();

foreach (SurvivorDef survivor in SurvivorCatalog.survivorDefs)
{
    SkillLocator locator = survivor.bodyPrefab.GetComponent<SkillLocator>();
    Console.WriteLine($"{survivor.displayNameToken} ({survivor.bodyPrefab.name}): {locator.primary.skillDef.skillNameToken} | {locator.secondary.skillDef.skillNameToken} | {locator.utility.skillDef.skillNameToken} | {locator.special.skillDef.skillNameToken}");
}

foreach (SurvivorDef survivor in SurvivorCatalog.survivorDefs)
{
    Console.WriteLine();
    Console.WriteLine($"== {survivor.displayNameToken}");
    CharacterBody body = GameStandIn.Spawn(survivor.bodyPrefab, Vector3.zero, TeamIndex.Player, true);
    CharacterBody target = GameStandIn.Spawn(Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), new Vector3(0, 0, 5), TeamIndex.Monster, false);
    SkillLocator locator = body.GetComponent<SkillLocator>();
    foreach (GenericSkill slot in new[] { locator.primary, locator.secondary, locator.utility, locator.special })
    {
        // Each slot starts with the body at rest at the origin and an empty record.
        GameStandIn.records.Clear();
        body.transform.position = Vector3.zero;
        body.GetComponent<CharacterMotor>().velocity = Vector3.zero;
        slot.ExecuteIfReady();
        StandIn.Step(90);
        Console.WriteLine($"-- {slot.skillDef.skillNameToken}: stocks {locator.primary.stock}/{locator.secondary.stock}/{locator.utility.stock}/{locator.special.stock}, Slow80 x{body.GetBuffCount(RoR2Content.Buffs.Slow80)}, target health {target.GetComponent<HealthComponent>().health:F1}");
        foreach (object record in GameStandIn.records)
            Console.WriteLine("   " + record);
    }
    UnityEngine.Object.Destroy(body.gameObject);
    UnityEngine.Object.Destroy(target.gameObject);
    StandIn.Step();
}
