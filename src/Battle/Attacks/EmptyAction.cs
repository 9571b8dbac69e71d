using UnityEngine;

namespace Battle.Attacks
{
    /// <summary>
    /// Basic (attack with no status effect) state
    /// </summary>
    public class EmptyAction : Attack
    {
        public override void Fire(AttackManager attackManager, Battle.Enemies.Enemy target, float[] dmgMultipliers, float dmgMult, int dmgBonus, int critCount = 0)
        {
            // Does no damage and only ends the attack animation, so the turn still moves on.
            _attackManager.AttackAnimationEnded();
        }
    } // class
} // namespace
