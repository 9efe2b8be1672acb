/*
 * Holds the boost flag that the chef skill states set and clear.
 */
using UnityEngine;

namespace BackupSquad
{
	public partial class ChefComponent : MonoBehaviour
	{
		public bool isBoosted;
	}
}
