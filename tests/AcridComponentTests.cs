/*
 * Checks AcridComponent by adding it to a spawned body, setting its timer and moving the body one
 * unit along x and one back along z per fixed step. The tests then count and inspect the
 * FireProjectileInfo records left behind, with the walk's height above the ground at y = 0 as the
 * varied input.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace BackupSquad.Tests
{
    public class AcridComponentTests : Game
    {
        AcridComponent Walk(CharacterBody body, int timer, float height, int steps)
        {
            AcridComponent acrid = body.gameObject.AddComponent<AcridComponent>();
            acrid.timer = timer;
            for (int x = 1; x <= steps; x++)
            {
                body.transform.position = new Vector3(x, height, -x);
                StandIn.Step();
            }
            return acrid;
        }

        [Fact]
        public void DropsAPoolPerThreeUnitsOfHorizontalTravel()
        {
            CharacterBody body = Spawn(Prefab("RoR1 Chef"), Vector3.zero);
            body.level = 3;
            // Nine steps end at x = 9. The test expects three pools, the first two at steps 3 and
            // 6, set on the ground under a walk 5 units up. The timer starts at 100 and ends 9
            // lower, one per step.
            AcridComponent acrid = Walk(body, 100, 5, 9);
            Assert.Equal(91, acrid.timer);
            var pools = Records<FireProjectileInfo>();
            Assert.Equal(3, pools.Count);
            Near(new Vector3(3, 0, -3), pools[0].position);
            Near(new Vector3(6, 0, -6), pools[1].position);
            Assert.Same(Load("prefabs/projectiles/beetlequeenacid"), pools[0].projectilePrefab);
            Near(Vector3.up, pools[0].rotation * Vector3.forward);
            Assert.Equal(0.9f * body.damage, pools[0].damage, 3);
            Assert.Equal(DamageColorIndex.Poison, pools[0].damageColorIndex);
            Assert.Same(body.gameObject, pools[0].owner);
        }

        [Fact]
        public void DropsNothingWithTheTimerAtZeroOrOverADrop()
        {
            Walk(Spawn(Prefab("RoR1 Chef"), Vector3.zero), 0, 0, 9);
            // A zero timer, or a walk 7.5 units up where the 5-unit walk above does drop pools,
            // must record nothing.
            Walk(Spawn(Prefab("RoR1 Chef"), Vector3.zero), 100, 7.5f, 9);
            Assert.Empty(Records<FireProjectileInfo>());
        }
    }
}
