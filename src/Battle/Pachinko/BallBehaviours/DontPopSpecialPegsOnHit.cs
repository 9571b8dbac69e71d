/*
 * Settings only: a flag set of peg types (CRIT by default) and three coin-related switches, two of
 * which AddCoinsToHitPegs reads.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	public class DontPopSpecialPegsOnHit : MonoBehaviour
	{
		[EnumFlags] public Peg.PegType dontPopTheseTypes = Peg.PegType.CRIT;
		public bool dontPopPegsWithCoins;
		public bool ignorePegsWithCoins;
		public bool completelyIgnore;
	}
}
