/*
 * While isBoosted is set, each physics tick empties the special skill's stock and zeroes its
 * recharge stopwatch, so the special can neither fire nor recharge.
 */
using RoR2;
using UnityEngine;

namespace BackupSquad
{
    public partial class ChefComponent : MonoBehaviour
    {
        public void Awake()
        {
            isBoosted = false;
        }

        public void FixedUpdate()
        {
            if(isBoosted)
            {
                GenericSkill genericSkill = GetComponent<SkillLocator>().special;
                genericSkill.stock = 0;
                genericSkill.rechargeStopwatch = 0;
            }
        }
    }
}
