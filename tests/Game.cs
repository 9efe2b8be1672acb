using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackupSquad.Tests
{
    /// <summary>
    /// Loads the plug-in once, as the loader does, and gives each test a clean world: what a test spawns
    /// is destroyed after it, and the record list starts empty.
    /// </summary>
    public abstract class Game : IDisposable
    {
        static Game()
        {
            GameStandIn.Start();
            new GameObject("BepInEx_Manager").AddComponent<BackupSquad>();
        }

        readonly List<GameObject> spawned = new List<GameObject>();

        protected Game() => GameStandIn.records.Clear();

        public void Dispose()
        {
            spawned.ForEach(UnityEngine.Object.Destroy);
            StandIn.Step();
        }

        protected static GameObject Prefab(string survivorName) => SurvivorCatalog.survivorDefs.Single(s => s.displayNameToken == survivorName).bodyPrefab;
        protected static GameObject Load(string path) => Resources.Load<GameObject>(path);

        protected CharacterBody Spawn(GameObject prefab, Vector3 position, TeamIndex team = TeamIndex.Player, bool player = true)
        {
            CharacterBody body = GameStandIn.Spawn(prefab, position, team, player);
            spawned.Add(body.gameObject);
            return body;
        }

        protected CharacterBody Target(Vector3 position, TeamIndex team = TeamIndex.Monster) => Spawn(Load("Prefabs/CharacterBodies/CommandoBody"), position, team, false);

        /// <summary>Steps until the condition holds and returns how many steps that took.</summary>
        protected static int StepsUntil(Func<bool> condition, int max = 2000)
        {
            int steps = 0;
            while (!condition() && steps < max)
            {
                StandIn.Step();
                steps++;
            }
            Assert.True(condition(), "condition not reached");
            return steps;
        }

        protected static bool Idle(CharacterBody body) => body.GetComponents<EntityStateMachine>().Single(m => m.customName == "Weapon").state is EntityStates.Idle;

        /// <summary>Uses the slot and steps until its state has ended.</summary>
        protected static int UseAndFinish(GenericSkill slot)
        {
            Assert.True(slot.ExecuteIfReady());
            StandIn.Step();
            return 1 + StepsUntil(() => Idle(slot.GetComponent<CharacterBody>()));
        }

        /// <summary>A state or timer of the given length, started on the first step, ends within these steps.</summary>
        protected static void AssertTakes(float seconds, int steps) => Assert.InRange(steps, (int)Math.Ceiling(seconds * 60) - 1, (int)Math.Ceiling(seconds * 60) + 2);

        protected static SkillLocator Slots(CharacterBody body) => body.GetComponent<SkillLocator>();

        protected static List<T> Records<T>() => GameStandIn.records.OfType<T>().ToList();

        protected static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
    }
}
