/*
 * When a real ball strikes a non-bomb peg, the peg takes a hit and is reset, and optionally
 * buffed. Collisions handle solid pegs and triggers handle slime-only pegs.
 */
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	public class ResetPegOnCollision : MonoBehaviour
	{
		public int buffAmount;
		private PachinkoBall _pachinkoBall;

		private void OnEnable()
		{
			_pachinkoBall = GetComponent<PachinkoBall>();
		}

		private void OnValidate()
		{
			GetComponent<LocalizationParamsManager>()?.SetParameterValue(LocParamKeys.BUFF_AMOUNT, buffAmount.ToString());
		}

		private void OnCollisionEnter2D(Collision2D collision)
		{
			if (_pachinkoBall.IsDummy) return;

			Peg peg = collision.collider.GetComponentInParent<Peg>();
			if (peg != null && peg.pegType != Peg.PegType.BOMB)
			{
				peg.DoPegCollision(GetComponent<PachinkoBall>(), Peg.CollisionType.COLLIDER);
				// Long pegs take the hit but are not reset.
				if (peg is not LongPeg) peg.Reset(BattleController.criticalActive);
				if (buffAmount > 0) peg.AddBuff(buffAmount);
			}
		}

		private void OnTriggerEnter2D(Collider2D collider)
		{
			SlimeOnlyPeg peg = collider.GetComponentInParent<SlimeOnlyPeg>();
			// Dummy balls still get the slime slowdown but skip the hit, reset and buff.
			if (_pachinkoBall.IsDummy)
			{
				if (peg != null)
				{
					peg.ApplySlimeVelocityReduction(_pachinkoBall, Peg.CollisionType.COLLIDER);
				}
				return;
			}

			if (peg != null)
			{
				peg.DoPegCollision(_pachinkoBall, Peg.CollisionType.COLLIDER);
				peg.Reset(BattleController.criticalActive);
				if(buffAmount > 0) peg.AddBuff(buffAmount);
			}
		}
	}
}
