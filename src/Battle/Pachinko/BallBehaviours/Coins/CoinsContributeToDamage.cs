/*
 * Turns coins on pegs a real ball hits into extra damage. Both ordinary and slime-only peg hits
 * lead to a coroutine that, every quarter second, requests an additional basic peg hit at the
 * struck peg and plays the regular peg sound. The number of requests is the coins collected times
 * coinDmgMod.
 */
using Audio;
using System.Collections;
using System.Globalization;
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours.Coins
{
	public class CoinsContributeToDamage : MonoBehaviour
	{
		public int coinDmgMod = 1;

		private PachinkoBall _pachinkoBall;

		private void OnValidate()
		{
			LocalizationParamsManager locParamManager = GetComponent<LocalizationParamsManager>();
			if (locParamManager != null)
			{
				locParamManager.SetParameterValue("COIN_DMG", coinDmgMod.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				Debug.Log(gameObject.name + " does not have loc param manager.");
			}
		}

		private void Awake()
		{
			_pachinkoBall = GetComponent<PachinkoBall>();
		}

		private void OnEnable()
		{
			_pachinkoBall.OnPachinkoBallPegHit += PegHit;
			_pachinkoBall.OnPachinkoBallSlimeOnlyPegHit += PegHit;
		}

		private void OnDisable()
		{
			_pachinkoBall.OnPachinkoBallPegHit -= PegHit;
			_pachinkoBall.OnPachinkoBallSlimeOnlyPegHit -= PegHit;
		}

		private void PegHit(Peg peg)
		{
			if(_pachinkoBall.IsDummy) return;

			int numCoins = peg.NumCoins();
			// A peg that pops yields all its coins; one that stays yields at most one. With 3
			// coins that is 3 or 1, and a peg with none yields 0.
			int numDecrementOfCoins = peg.ShouldPopPegOnHit() ? numCoins : Mathf.Min(1, numCoins);
			StartCoroutine(AddDamageFromCollectedCoins(numDecrementOfCoins, peg.GetCenterOfPeg()));
		}

		private IEnumerator AddDamageFromCollectedCoins(int numCoins, Vector3 pegPos)
		{
			// 3 coins with coinDmgMod 2 gives 6 requests spread over 1.5 seconds; zero coins gives
			// none.
			for(int i = 0; i < numCoins * coinDmgMod; i++)
			{
				yield return new WaitForSeconds(0.25f);
				// Offset half a unit upward from the peg centre.
				BattleController.OnAdditionalBasicPegRequested?.Invoke(pegPos + Vector3.up * 0.5f);
				Peg.OnPegAudioRequest?.Invoke(Peg.PegType.REGULAR);
			}
		}
	}
}
