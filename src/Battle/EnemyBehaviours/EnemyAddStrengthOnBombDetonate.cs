/*
 * Component whose only content is the serialized onlyRigged flag.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.EnemyBehaviours
{
    public class EnemyAddStrengthOnBombDetonate : MonoBehaviour
    {
        public bool onlyRigged;
    }
}
