namespace Battle.Enemies
{
    /// <summary>
    /// An enemy that moves by its own rules instead of stepping along its row: on its turn the
    /// EnemyManager calls StartSpecialMove with both rows of slots (aligned by column) and waits
    /// while isMoving is set. The subclass updates the slots it leaves and takes.
    /// </summary>
    public abstract class SpecialMovementEnemy : Enemy
    {
        public bool isMoving;

        public abstract void StartSpecialMove(EnemyManager.EnemySlot[] groundSlots, EnemyManager.EnemySlot[] flyingSlots);
    }
}
