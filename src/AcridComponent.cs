/*
 * Leaves a trail of acid pools under a character while its timer counts down. On each physics tick
 * with a positive timer, it decrements the timer and compares the body's horizontal position with
 * the last drop point. Once the body has moved more than 3 units, it casts a ray down from the
 * body's core, up to 8 units against world geometry. It then fires the acid projectile at the hit
 * point, facing along the surface normal.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace BackupSquad
{
    public class AcridComponent : MonoBehaviour
    {
        public bool isSecreting;

        public Vector3 lastPosition;
        public Vector3 currentPosition;
        /// <summary>
        /// Number of remaining physics ticks during which acid can be dropped; at zero or below
        /// nothing happens.
        /// </summary>
        public int timer;

        public void Awake()
        {

            lastPosition = Vector3.zero;
            currentPosition = Vector3.zero;
            timer = 0;

        }

        public void FixedUpdate()
        {

            if(timer > 0)
            {
                timer--;
                currentPosition = transform.position;
                //Measure distance on a flat plane
                currentPosition.y = 0;
                if (Vector3.Distance(currentPosition, lastPosition) > 3)
                {

                    // The drop point moves before the raycast, so a move with no ground within 8
                    // units still uses up that 3-unit step.
                    lastPosition = transform.position;
                    lastPosition.y = 0;
                    RaycastHit raycastHit;
                    if (Physics.Raycast(new Ray
                    {
                        origin = base.GetComponent<CharacterBody>().corePosition,
                        direction = Vector3.down
                    }, out raycastHit, 8f, LayerIndex.world.mask))
                    {
                        

                        GameObject acidPrefab = Resources.Load<GameObject>("prefabs/projectiles/beetlequeenacid");
                        
                        // Each pool deals 90% of the body's damage (20 becomes 18) and rolls its
                        // own crit.
                        FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                        {
                            projectilePrefab = acidPrefab,
                            crit = base.GetComponent<CharacterBody>().RollCrit(),
                            force = 0f,
                            damage = base.GetComponent<CharacterBody>().damage * 0.9f,
                            owner = base.gameObject,
                            rotation = Quaternion.LookRotation(raycastHit.normal),
                            position = raycastHit.point,
                            damageColorIndex = DamageColorIndex.Poison
                        };
                        ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                    }
                }
            }
        }
    }
}
