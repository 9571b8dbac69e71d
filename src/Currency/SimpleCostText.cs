/*
 * Shows a gold price in a text component and keeps the text colour and the parent button's enabled
 * state in line with whether the player can afford it. While enabled, it listens to
 * CurrencyManager's gold events and rechecks affordability on each change. SetGold sets the price
 * and hides the parent when the price is zero. AttemptUnaffordablePurchase shakes the parent
 * sideways and requests an invalid-selection sound.
 */
using System.Collections;
using DG.Tweening;
using PeglinUI;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Currency
{
	public class SimpleCostText : MonoBehaviour
	{
		private int goldAmount;
		private TMPro.TMP_Text goldText;
		private Color _defaultColor;
		private Color _unaffordableColor = Color.red;
		private Vector3 _initialParentPos;

		private void Awake()
		{
			goldText = GetComponent<TMPro.TMP_Text>();
			// This captures the authored colour before any change, so affordable prices can switch
			// back to it.
			_defaultColor = goldText.color;
		}

		private void OnEnable()
		{
			CurrencyManager.OnGoldAdded += HandleCurrencyChange;
			CurrencyManager.OnGoldRemoved += HandleCurrencyChange;
			CheckForAffordability();
		}

		private void OnDisable()
		{
			CurrencyManager.OnGoldAdded -= HandleCurrencyChange;
			CurrencyManager.OnGoldRemoved -= HandleCurrencyChange;
		}

		IEnumerator Start()
		{
			yield return null;
		}

		private void HandleCurrencyChange(int originalAmount, int currencyChange, bool silent)
		{
			CheckForAffordability();
		}

		public void SetGold(int newGoldAmount)
		{
			goldAmount = newGoldAmount;

			// A zero price hides the whole parent and returns before the affordability check.
			if (goldAmount == 0)
			{
				transform.parent.gameObject.SetActive(false);
				return;
			}
			
			transform.parent.gameObject.SetActive(true);
			this.goldText.text = goldAmount.ToString(System.Globalization.CultureInfo.InvariantCulture);
			
			CheckForAffordability();
		}

		private void CheckForAffordability()
		{
			bool canAfford = CurrencyManager.Instance.GoldAmount >= goldAmount;
			goldText.color = canAfford ? _defaultColor : _unaffordableColor;
            
			UIButtonClickEventDispatcher parentButton = GetComponentInParent<UIButtonClickEventDispatcher>();

			if (parentButton != null)
			{
				parentButton.enabled = canAfford;
			}
		}

		public void AttemptUnaffordablePurchase()
		{
			Transform parent = transform.parent;
			
			parent.DOKill();
			// A zero position means the start position has not been captured yet. Later calls
			// restore the stored position before punching, so repeated shakes do not drift.
			if (_initialParentPos == Vector3.zero)
			{
				_initialParentPos = parent.position;
			}
			else
			{
				parent.position = _initialParentPos;
			}
			
			// The punch moves along x by a tenth of the rect width, so a rect 200 wide shakes by
			// 20 units.
			parent.DOPunchPosition(new Vector3(parent.GetComponent<RectTransform>().rect.width / 10f, 0, 0), .08f, 10, 1);
			UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
		}
	}
}
