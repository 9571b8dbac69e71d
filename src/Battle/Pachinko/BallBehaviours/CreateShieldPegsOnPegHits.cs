/*
 * Decides which regular pegs a real ball turns into shield pegs: every hitsUntilShieldPeg-th
 * regular hit answers true and also grants the player one Ballwark.
 */
using Battle.StatusEffects;
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class CreateShieldPegsOnPegHits : MonoBehaviour
    {
        public int hitsUntilShieldPeg = 5;

        private PachinkoBall _pachinkoBall;
        private PlayerStatusEffectController _playerStatusEffectController;

        private int _currentHits;

        private void Awake()
        {
            _pachinkoBall = GetComponent<PachinkoBall>();
            _playerStatusEffectController = FindObjectOfType<PlayerStatusEffectController>();
        }

        /// <summary>
        /// The query itself counts the hit, so call it once per peg. With 5, the 5th and 10th
        /// regular hits return true; dummy balls and other peg types never count.
        /// </summary>
        public bool ShouldShieldCurrentPeg(Peg peg)
        {
            if(_pachinkoBall.IsDummy || peg.pegType != Peg.PegType.REGULAR) return false;

            _currentHits++;
            if (_currentHits >= hitsUntilShieldPeg)
            {
                _currentHits = 0;

                if (_playerStatusEffectController != null)
                {
                    _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, 1));
                }
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes hitsUntilShieldPeg into the SHIELD_PEG_COUNT text parameter.
        /// </summary>
        private void OnValidate()
        {
            LocalizationParamsManager locParamManager = GetComponent<LocalizationParamsManager>();
            locParamManager.SetParameterValue("SHIELD_PEG_COUNT", hitsUntilShieldPeg.ToString());
        }
    }
}
