/*
 * A reusable asset that holds a list of status effect types.
 */
using UnityEngine;

namespace Battle
{
    [CreateAssetMenu(menuName = "Battle/Status Effect Immunities")]
    public class StatusEffectImmunity : ScriptableObject
    {
        public Battle.StatusEffects.StatusEffectType[] Immunities;
    }
}
