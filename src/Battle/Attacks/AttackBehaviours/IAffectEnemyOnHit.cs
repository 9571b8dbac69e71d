using Battle.Enemies;
using Relics;

namespace Battle.Attacks.AttackBehaviours
{
    /// <summary>
    /// Orb components that act on each enemy the orb's attack damages.
    /// </summary>
    public interface IAffectEnemyOnHit
    {
        void AffectEnemy(Enemy enemy, RelicManager relicManager);
    }
}
