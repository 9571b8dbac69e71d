/*
 * Limits how many times the orb may teleport to the top; CanTeleport both checks and spends an
 * allowance.
 */
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	public class TeleportToTop : MonoBehaviour
	{
		public int teleportLimit = 1;
        
		private int _teleportCount;

		/// <summary>
		/// Each true answer uses one teleport: with a limit of 1 the first call returns true and
		/// later calls return false.
		/// </summary>
		public bool CanTeleport()
		{
			if (_teleportCount < teleportLimit)
			{
				_teleportCount++;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Private and not called from anywhere.
		/// </summary>
		private void SetLocParams()
		{
			LocalizationParamsManager locManager = GetComponent<LocalizationParamsManager>();
			locManager.SetParameterValue("PORTAL_COUNT", teleportLimit.ToString());
		}
	}
}
