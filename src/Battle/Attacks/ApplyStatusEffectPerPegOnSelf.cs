/*
 * Attack that turns the number of pegs hit into stacks of a chosen status effect on the player.
 * Stacks are whole multiples of pegCountPerStack, rounded down. It can also fire the normal
 * projectile through the base class when shouldAlsoShoot is set. One second after applying the
 * effect, it reports the attack animation as ended to the attack manager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Battle.Enemies;
using Battle.Pachinko.BallBehaviours;
using Battle.StatusEffects;
using I2.Loc;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Battle.Attacks
{
    public class ApplyStatusEffectPerPegOnSelf : ProjectileAttack
    {
        [Header("Status Effect Parameteres")]
        public float pegCountPerStack = 8f;
        public StatusEffectType effectToApply;
        public bool shouldAlsoShoot;

        /// <summary>
        /// Editor-time hook that keeps the BALLWARK_GRANT text parameter equal to pegCountPerStack.
        /// </summary>
        private void OnValidate()
        {
            LocalizationParamsManager man = GetComponent<LocalizationParamsManager>();
            if (man != null)
            {
                man.SetParameterValue("BALLWARK_GRANT", pegCountPerStack.ToString(CultureInfo.InvariantCulture));
            }
        }

        public override void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int bonus, int critCount = 0)
        {
            if (shouldAlsoShoot)
            {
                base.Fire(attackManager, target, dmgValues, dmgMult, bonus, critCount);
            }
            
            GetDamage(attackManager, dmgValues, dmgMult, critCount);
            // Finds the player by tag. If there is no tagged object or no status controller on it,
            // no stacks are applied, but the end-of-animation timer still runs.
            var player = GameObject.FindWithTag("Player")?.GetComponent<PlayerStatusEffectController>();

            if (player != null)
            {
                // Each entry of dmgValues counts as one peg. With 20 pegs and 8 per stack, this
                // gives 20 × 0.125 = 2.5, floored to 2 stacks. With 7 pegs it gives 0.
                float stacksPerPeg = 1f / pegCountPerStack;
                StatusEffect s = new StatusEffect(effectToApply, Mathf.FloorToInt(dmgValues.Length * stacksPerPeg));
                
                player.ApplyStatusEffect(s);
            }

            StartCoroutine(WaitAndEndAnim());
        }

        /// <summary>
        /// The fixed one-second delay stands in for an animation before the attack manager is told
        /// the attack is finished.
        /// </summary>
        private IEnumerator WaitAndEndAnim()
        {
            yield return new WaitForSeconds(1f);
            _attackManager.AttackAnimationEnded();
        }
    }
}
