using Battle.Pachinko.Obstacles;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// Shows coins stacked on a peg and pays them out to the player. Collecting spawns the
    /// animations and gold, one coin at a time.
    /// </summary>
    public class PegCoinOverlay : DisableFromPrediction
    {
        private Animator _anim;
        private Peg _peg;
        private SpriteRenderer _rend;
        private TMPro.TMP_Text _text;
        private static readonly int NumCoinsParam = Animator.StringToHash("num_coins");
        private const float _multiCoinCollectionDelay = 0.35f;

        private int _numCoins = 0;
        public int NumCoins { get { return _numCoins; } }
        private bool _onSpecialPeg;
        /// <summary>
        /// Shared by all overlays; counts collection coroutines still running so other code can
        /// wait for them to finish.
        /// </summary>
        public static int ongoingCoinCollections = 0;
        private int _collectionsOnThisPeg;

        public delegate void CoinOverlayEvent(Vector3 position);
        public static CoinOverlayEvent OnCoinCollected = delegate { };

        private void OnEnable()
        {
            CheckComponents();
            // A disable stopped any collection still running here.
            _collectionsOnThisPeg = 0;
            // The animator and renderer are refreshed on enable because the count can change while
            // the object is inactive.
            _anim.SetInteger(NumCoinsParam, _numCoins);
            _rend.enabled = _numCoins > 0 && !_onSpecialPeg;
            UpdateText();
        }

        private void CheckComponents()
        {
            _anim = GetComponent<Animator>();
            // Takes the first Peg among this object and its parents, inactive ones included;
            // throws if none is found.
            _peg = GetComponentsInParent<Peg>(true)[0];
            _rend = GetComponent<SpriteRenderer>();
            _text = GetComponentInChildren<TMPro.TMP_Text>(true);
        }

        /// <summary>
        /// Adds the specified number of coins to this peg. Ignores relics, shop items, etc.
        /// This should be used when doing things like re-applying coin locations from a battle snapshot
        /// as opposed to when gold is actually given to the player.
        /// </summary>
        /// <param name="num">Number of coins to add</param>
        public void AddCoins(int num = 1)
        {
            CheckComponents(); // Lazy fix to solve problems during deser
            _numCoins += num;
            _rend.enabled = _numCoins > 0 && !_onSpecialPeg;
            _anim.SetInteger(NumCoinsParam, _numCoins);
            UpdateText();

            _peg.AddBuff(0);
        }

        private void UpdateText()
        {
            _text.text = _numCoins.ToString(CultureInfo.InvariantCulture);
            // The number is only shown for two coins or more; one coin shows just the sprite.
            _text.enabled = _numCoins > 1;
        }

        public void UpdateAlpha(float a)
        {
            if (_rend != null)
            {
                var c = _rend.color;
                c.a = a;
                _rend.color = c;
            }
        }

        public void CollectCoin()
        {
            CollectCoins(1);
        }

        /// <summary>
        /// A negative num takes every coin. num is capped at the coins left, so 5 requested from 3
        /// collects 3.
        /// </summary>
        public void CollectCoins(int num = -1)
        {
            if (_numCoins <= 0) return;

            if (num < 0)
            {
                num = _numCoins;
            }

            // Cannot get more coins than there are on the peg
            num = Mathf.Min(num, _numCoins);
            // The count is lowered before the coroutine starts, so overlapping calls cannot
            // collect the same coins twice.
            _numCoins -= num; // Lower the coin amount
            _anim.SetInteger(NumCoinsParam, _numCoins);
            UpdateText();

            if (gameObject.activeInHierarchy)
            {
                // Coroutines cannot start on an inactive object, so the else branch pays out at
                // once with no per-coin delay.
                StartCoroutine(CoinCollectionAnimation(num));
            }
            else
            {
                Debug.LogWarning("Attempting to collect coins from disabled peg");
                for (int i = 0; i < num; i++)
                {
                    TriggerCoinCollected();
                }
                FinishCollectingCoins(_numCoins);
            }
        }

        private IEnumerator CoinCollectionAnimation(int numCoins)
        {
            // Example: 3 coins are paid 0.35s apart, so the count stays raised about 1.05s.
            ongoingCoinCollections++;
            _collectionsOnThisPeg++;
            for (int i = 0; i < numCoins; i++)
            {
                TriggerCoinCollected();
                yield return new WaitForSeconds(_multiCoinCollectionDelay);
            }
            ongoingCoinCollections--;
            _collectionsOnThisPeg--;

            // Only the last collection still running on this peg may hide it: hiding stops the
            // others' coroutines before their coins are paid.
            if (_collectionsOnThisPeg == 0) FinishCollectingCoins(_numCoins);
        }

        private void TriggerCoinCollected()
        {
            // Give the player gold
            if (!_peg.relicManager.RelicEffectActive(Relics.RelicEffect.CONVERT_COIN_TO_DAMAGE))
            {
                // Each coin gives 1 gold, or 4 while navigating when the INCREASED_NAV_GOLD relic
                // is used; no gold is paid when coins are converted to damage.
                int goldMod = BattleController.CurrentBattleState == BattleController.BattleState.NAVIGATION && _peg.relicManager.AttemptUseRelic(Relics.RelicEffect.INCREASED_NAV_GOLD) ? 4 : 1;
                Currency.CurrencyManager.Instance.AddGold(goldMod);
            }

            // Trigger the attached relic effect (i.e. adding more damage)
            if (BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_SHOT_COMPLETION && _peg.relicManager.AttemptUseRelic(Relics.RelicEffect.GOLD_ADDS_TO_DAMAGE))
            {
                BattleController.OnAdditionalBasicPegRequested?.Invoke(_peg.GetCenterOfPeg() + Vector3.up * 0.5f);
                Peg.OnPegAudioRequest?.Invoke(Peg.PegType.REGULAR);
            }

            // Trigger the animation
            OnCoinCollected?.Invoke(_peg.GetCenterOfPeg());
        }

        /// <summary>
        /// Hides the overlay only once no coins remain. Partial collections leave it visible.
        /// </summary>
        private void FinishCollectingCoins(int remainingCoins)
        {
            if (remainingCoins == 0)
            {
                gameObject.SetActive(false);
                _peg.AddBuff(0);
            }
        }

        public void ToggleGuardingSpecialPeg(bool isSpecial)
        {
            _onSpecialPeg = isSpecial;
            _rend.enabled = _numCoins > 0 && !_onSpecialPeg;
            // Only the text alpha changes here; hidden text is not disabled, so an alpha set by
            // EndBattleFadeOut is replaced.
            _text.alpha = _onSpecialPeg ? 0.0f : 1.0f;
        }

        public void EndBattleFadeOut(float fadeTime = 0.65f)
        {
            _anim.SetInteger(NumCoinsParam, 0);
            _rend.DOFade(0.0f, fadeTime);
            _text.DOFade(0.0f, fadeTime);
        }
    }
}
