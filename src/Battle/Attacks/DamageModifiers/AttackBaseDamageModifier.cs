using Battle.StatusEffects;
using Relics;
using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    /// <summary>
    /// Adds to this orb's per-peg damage: a fixed amount, plus an amount for each orb in the deck.
    /// </summary>
    public class AttackBaseDamageModifier : MonoBehaviour
    {
        [SerializeField] protected float _normalDamageMod;
        [SerializeField] protected float _critDamageMod;
        [Tooltip("Added to both values for each orb in the complete deck.")]
        [SerializeField] protected float _modPerOrbInDeck;

        /// <param name="damageIndex">0 for the normal per-peg value, 1 for the crit one.</param>
        public virtual float GetDamageMod(DeckManager deckManager, RelicManager relicManager,
            PlayerHealthController healthController, PlayerStatusEffectController statusController, int damageIndex)
        {
            float mod = damageIndex == 0 ? _normalDamageMod : _critDamageMod;
            return mod + _modPerOrbInDeck * DeckManager.DeckSize;
        }
    }
}
