using Relics;
using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    /// <summary>
    /// Adds a flat amount to this orb's whole attack, before the damage multiplier: a fixed amount,
    /// plus an amount for each orb in the deck.
    /// </summary>
    public class AttackFlatDamageModifier : MonoBehaviour
    {
        [SerializeField] protected float _flatDamage;
        [SerializeField] protected float _flatDamagePerOrbInDeck;

        /// <param name="damageIndex">0 for a normal attack, 1 for a crit one.</param>
        public virtual float GetFlatDamageMod(DeckManager deckManager, RelicManager relicManager, int damageIndex)
        {
            return _flatDamage + _flatDamagePerOrbInDeck * DeckManager.DeckSize;
        }
    }
}
