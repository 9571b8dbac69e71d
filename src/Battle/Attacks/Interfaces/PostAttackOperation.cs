using Battle.StatusEffects;

namespace Battle.Attacks.Interfaces
{
    /// <summary>
    /// Orb components that act once the orb's attack has finished (ProjectileAttack calls them when
    /// the fired orb is disabled).
    /// </summary>
    public interface PostAttackOperation
    {
        void HandleAttackFinished(PlayerStatusEffectController statusController);
    }
}
