/*
 * Lays out two rows of slots between the player and the last slot position, places the battle's
 * starter enemies, and then keeps each enemy linked to the slot it stands in. Spawning, moving and
 * removal all update that link and the enemy list together, and the turn order, attack range and
 * splash queries read it back. Initialize must run first: before it both rows are empty, so no
 * enemy can be placed. The enemies' turn runs as one coroutine that moves each enemy, has it
 * attack, and waits for it to finish or time out before the next one acts. Victory needs no living
 * enemy that counts, and callers can also read a counter of operations that are still open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle.Attacks;
using Battle.Enemies;
using Battle.StatusEffects;
using Relics;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// Holds the battle's enemies and the slots they stand in. The ground and flying rows have the
    /// same number of slots, aligned by column; slot 0 is next to the player, so an enemy in slot i
    /// attacks from range i + 1. Stationary slots hold enemies placed outside the rows, which count
    /// the column nearest to them. On the enemies' turn each enemy in turn, front to back, moves
    /// towards the player and then attacks.
    /// </summary>
    public class EnemyManager : MonoBehaviour
    {
        /// <summary>
        /// Flags lets the splash query combine rows with | and test them with &amp;. The values
        /// GROUND 1, FLYING 2 and STATIONARY 4 also set the tie order in EnemiesInTurnOrder.
        /// </summary>
        [Flags]
        public enum SlotType
        {
            GROUND = 1 << 0,
            FLYING = 1 << 1,
            STATIONARY = 1 << 2,
        }

        /// <summary>
        /// A null Enemy marks a free slot. Index is the column, and for a stationary slot it is the
        /// nearest ground column.
        /// </summary>
        public class EnemySlot
        {
            public Enemy Enemy;
            public Vector3 Position;
            public int Index;
            public SlotType Type;
        }

        [Header("Slots")]
        [Tooltip("Slots in each row when the battle does not say.")]
        [SerializeField] private int _defaultSlotCount = 6;
        [Tooltip("Distance from the player to the first slot.")]
        [SerializeField] private float _firstSlotDistance = 2f;
        [Tooltip("Height of the flying row above the ground row.")]
        [SerializeField] private float _flyingHeightOffset = 3f;
        [Tooltip("Longest wait for one enemy's move or attack before the turn goes on.")]
        [SerializeField] private float _actionTimeout = 10f;

        /// <summary>
        /// Both rows stay empty until Initialize runs, so FreeSlotFromBack finds nothing and
        /// HasRoomFor returns false.
        /// </summary>
        private EnemySlot[] _groundSlots = new EnemySlot[0];
        private EnemySlot[] _flyingSlots = new EnemySlot[0];
        /// <summary>
        /// Each stationary slot is made for one starter spawn and is dropped when its enemy is
        /// removed.
        /// </summary>
        private readonly List<EnemySlot> _stationarySlots = new List<EnemySlot>();
        private readonly List<Enemy> _enemies = new List<Enemy>();
        private StatusEffectData _statusEffectData;
        private RelicManager _relicManager;
        /// <summary>
        /// Set for the whole coroutine, so a second TakeTurns call made during the turn does
        /// nothing.
        /// </summary>
        private bool _takingTurns;

        public List<Enemy> Enemies => _enemies;

        /// <summary>True while the enemies take their turn or any of them is acting.</summary>
        public bool EnemiesActing => _takingTurns || EnemiesAnimating();

        /// <summary>The player's centre, which enemies attack.</summary>
        public Vector2 playerPosition { get; private set; }
        public float groundEnemiesHeight { get; private set; }
        public float flyingEnemiesHeight { get; private set; }
        /// <summary>
        /// ResolveVictoryBlockingOperation clamps this counter, so it never goes below zero.
        /// </summary>
        public int ongoingVictoryBlockingOperations { get; private set; }

        public int FlyingEnemyCount => CountLiving(true);
        public int GroundEnemyCount => CountLiving(false);

        public void Initialize(Vector2 playerPos, Vector3 lastSlotPosition, int numSlots, List<StarterSpawn> starterSpawns,
            StatusEffectData statusEffectData, RelicManager relicManager)
        {
            playerPosition = playerPos;
            _statusEffectData = statusEffectData;
            _relicManager = relicManager;
            groundEnemiesHeight = lastSlotPosition.y;
            flyingEnemiesHeight = lastSlotPosition.y + _flyingHeightOffset;

            // A count of zero or less falls back to the default, and the default is kept at one or
            // more.
            int count = numSlots > 0 ? numSlots : Mathf.Max(_defaultSlotCount, 1);
            float firstX = playerPos.x + _firstSlotDistance;
            _groundSlots = new EnemySlot[count];
            _flyingSlots = new EnemySlot[count];
            for (int i = 0; i < count; i++)
            {
                // Columns are spread evenly from firstX to the last slot. With the player at x 0,
                // a first distance of 2, the last slot at x 12 and 6 slots, the columns are 2, 4,
                // 6, 8, 10 and 12. A single slot uses the last slot's x, which avoids dividing by
                // zero.
                float x = count == 1 ? lastSlotPosition.x : Mathf.Lerp(firstX, lastSlotPosition.x, i / (float)(count - 1));
                _groundSlots[i] = new EnemySlot { Index = i, Type = SlotType.GROUND, Position = new Vector3(x, groundEnemiesHeight, 0f) };
                _flyingSlots[i] = new EnemySlot { Index = i, Type = SlotType.FLYING, Position = new Vector3(x, flyingEnemiesHeight, 0f) };
            }

            if (starterSpawns != null)
            {
                foreach (StarterSpawn spawn in starterSpawns)
                {
                    PlaceStarterSpawn(spawn);
                }
            }
        }

        #region Spawning

        /// <summary>Whether the enemy's row has a free slot for it.</summary>
        public bool HasRoomFor(GameObject enemyPrefab)
        {
            // A prefab without an Enemy component gives null here, and RowFor then checks the
            // ground row.
            return FreeSlotFromBack(RowFor(enemyPrefab.GetComponent<Enemy>())) != null;
        }

        /// <summary>
        /// Creates the enemy in the rearmost free slot of its row (flying enemies in the flying
        /// row). With a spawn position it appears there and moves into the slot. Returns null when
        /// the row is full.
        /// </summary>
        public Enemy SpawnEnemy(GameObject enemyPrefab, Vector3? spawnPosition, StatusEffectData statusEffectData, RelicManager relicManager)
        {
            EnemySlot slot = FreeSlotFromBack(RowFor(enemyPrefab.GetComponent<Enemy>()));
            if (slot == null) return null;

            Enemy enemy = CreateEnemy(enemyPrefab, spawnPosition ?? slot.Position, slot, statusEffectData, relicManager);
            // If Move returns false, the enemy is put straight onto the slot so it does not stay
            // at the spawn point.
            if (spawnPosition.HasValue && !enemy.Move(slot.Position, slot.Index))
            {
                enemy.transform.position = slot.Position;
            }
            return enemy;
        }

        private void PlaceStarterSpawn(StarterSpawn spawn)
        {
            if (spawn == null || spawn.enemyPrefab == null) return;

            EnemySlot slot;
            if (spawn.slotType == SlotType.STATIONARY)
            {
                // A stationary slot is made at the spawn's own position. Its column is the ground
                // slot nearest in x.
                slot = new EnemySlot { Index = NearestColumn(spawn.position.x), Type = SlotType.STATIONARY, Position = spawn.position };
                _stationarySlots.Add(slot);
            }
            else
            {
                EnemySlot[] row = spawn.slotType == SlotType.FLYING ? _flyingSlots : _groundSlots;
                // Out-of-range indices are clamped to the row, and the search then widens from
                // there to the nearest free slot.
                slot = NearestFreeSlot(row, Mathf.Clamp(spawn.slotIndex, 0, row.Length - 1));
                if (slot == null)
                {
                    Debug.LogWarning("EnemyManager: no free slot for starter spawn " + spawn.enemyPrefab.name);
                    return;
                }
            }
            CreateEnemy(spawn.enemyPrefab, slot.Position, slot, _statusEffectData, _relicManager);
        }

        private Enemy CreateEnemy(GameObject enemyPrefab, Vector3 position, EnemySlot slot, StatusEffectData statusEffectData, RelicManager relicManager)
        {
            Enemy enemy = Instantiate(enemyPrefab, position, Quaternion.identity).GetComponent<Enemy>();
            // The slot is claimed and the enemy listed before enemy.Initialize runs, so FindSlot
            // and Enemies already include it while it initializes.
            slot.Enemy = enemy;
            _enemies.Add(enemy);
            // Data passed to this call wins, and null falls back to what Initialize stored.
            enemy.Initialize(statusEffectData != null ? statusEffectData : _statusEffectData, this,
                relicManager != null ? relicManager : _relicManager);
            return enemy;
        }

        #endregion Spawning

        #region Turn

        public void TakeTurns()
        {
            if (_takingTurns) return;
            _takingTurns = true;
            StartCoroutine(TakeTurnsRoutine());
        }

        private IEnumerator TakeTurnsRoutine()
        {
            // The order is built once when the turn starts. Enemies spawned during the turn wait
            // for the next one, and enemies removed meanwhile are skipped by CanAct.
            foreach (Enemy enemy in EnemiesInTurnOrder())
            {
                if (!CanAct(enemy)) continue;

                enemy.PreMoveTurnAction();
                yield return MoveEnemy(enemy);
                // Checked again because the enemy may have died or been disabled while it moved.
                if (!CanAct(enemy)) continue;

                EnemySlot slot = FindSlot(enemy);
                // Range is the column plus one, so an enemy in slot 2 attacks from range 3. An
                // enemy with no slot attacks from the farthest range, which is the row length.
                int range = slot != null ? slot.Index + 1 : _groundSlots.Length;
                enemy.Attack(range, playerPosition);
                yield return WaitWhileActing(enemy);
            }
            _takingTurns = false;
        }

        private IEnumerator MoveEnemy(Enemy enemy)
        {
            SpecialMovementEnemy specialMover = enemy as SpecialMovementEnemy;
            if (specialMover != null)
            {
                // The special mover gets both rows, and this method changes no slot for it.
                specialMover.StartSpecialMove(_groundSlots, _flyingSlots);
                float timer = 0f;
                // The wait ends when the move finishes, when the enemy is destroyed, or when
                // _actionTimeout seconds pass.
                while (specialMover != null && specialMover.isMoving && timer < _actionTimeout)
                {
                    timer += Time.deltaTime;
                    yield return null;
                }
                yield break;
            }

            EnemySlot slot = FindSlot(enemy);
            // Enemies without a slot, and stationary ones, never move here.
            if (slot == null || slot.Type == SlotType.STATIONARY) yield break;
            if (enemy.IsOnlyRanged || enemy.defaultMovement <= 0) yield break;
            // Enemies that prefer range stay once the player is within their reach.
            if (enemy.RangeOverMelee && slot.Index + 1 <= enemy.AttackRange) yield break;

            EnemySlot[] row = slot.Type == SlotType.FLYING ? _flyingSlots : _groundSlots;
            int target = FindMoveTarget(enemy, row, slot.Index);
            // The slot link moves only when Move accepts the target, so the old slot stays held if
            // the move is refused.
            if (target != slot.Index && enemy.Move(row[target].Position, target))
            {
                slot.Enemy = null;
                row[target].Enemy = enemy;
            }
            // Waits even when no move happened, in case PreMoveTurnAction left the enemy acting.
            yield return WaitWhileActing(enemy);
        }

        /// <summary>
        /// The slot the enemy moves to: up to defaultMovement free slots closer to the player. An
        /// occupied slot may be passed within MaxMovement (any number with FreeMovement), landing
        /// on the next free one.
        /// </summary>
        private static int FindMoveTarget(Enemy enemy, EnemySlot[] row, int index)
        {
            int best = index;
            // The search never looks further than max(defaultMovement, MaxMovement) slots ahead,
            // and it stops at slot 0.
            int limit = Mathf.Max(enemy.defaultMovement, enemy.MaxMovement);
            for (int step = 1; step <= limit; step++)
            {
                int candidate = index - step;
                if (candidate < 0) break;
                // Example with index 4, defaultMovement 2, MaxMovement 3, slots 3 and 2 taken and
                // slot 1 free. Steps 1 and 2 hit taken slots below MaxMovement, so the search goes
                // on. Step 3 lands on 1, and since 3 is at least defaultMovement it stops there.
                if (row[candidate].Enemy == null)
                {
                    best = candidate;
                    // A free slot found before defaultMovement steps is kept as the fallback while
                    // the search goes further.
                    if (step >= enemy.defaultMovement) break;
                }
                else if (!enemy.FreeMovement && step >= enemy.MaxMovement)
                {
                    // A taken slot at or past MaxMovement ends the search unless FreeMovement is
                    // set. The last free slot found, or the start, is then returned.
                    break;
                }
            }
            return best;
        }

        private IEnumerator WaitWhileActing(Enemy enemy)
        {
            float timer = 0f;
            // The wait ends once the enemy is destroyed or inactive, stops acting, or
            // _actionTimeout seconds pass.
            while (enemy != null && enemy.gameObject.activeInHierarchy && enemy.CurrentlyActing && timer < _actionTimeout)
            {
                timer += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>Applies and counts down every living enemy's status effects (poison hurts here).</summary>
        public void TickStatusEffects()
        {
            // Loops over a copy, so RemoveEnemy calls made while effects resolve do not break the
            // loop.
            foreach (Enemy enemy in new List<Enemy>(_enemies))
            {
                if (CanAct(enemy))
                {
                    enemy.ResolveStatusEffects();
                }
            }
        }

        public bool EnemiesAnimating()
        {
            foreach (Enemy enemy in _enemies)
            {
                if (enemy != null && enemy.CurrentlyActing) return true;
            }
            return false;
        }

        #endregion Turn

        #region Removal and victory

        /// <summary>Reports as destroyed every dead enemy still shown that is not acting.</summary>
        public void CleanupDeadEnemies()
        {
            foreach (Enemy enemy in new List<Enemy>(_enemies))
            {
                // Dead enemies that are still acting are left for a later call.
                if (enemy != null && enemy.CurrentHealth <= 0f && enemy.gameObject.activeInHierarchy && !enemy.CurrentlyActing)
                {
                    enemy.ForceDestruction();
                }
            }
        }

        public void RemoveEnemy(Enemy enemy)
        {
            _enemies.Remove(enemy);
            EnemySlot slot = FindSlot(enemy);
            if (slot == null) return;
            slot.Enemy = null;
            // A stationary slot belongs to one enemy, so it is dropped instead of being left free.
            if (slot.Type == SlotType.STATIONARY)
            {
                _stationarySlots.Remove(slot);
            }
        }

        /// <summary>True when no enemy that counts for victory is alive.</summary>
        public bool AllValidEnemiesDead()
        {
            foreach (Enemy enemy in _enemies)
            {
                // Null entries are skipped, so destroyed enemies still in the list do not block
                // victory.
                if (enemy != null && !enemy.ignoreForVictoryCheck && enemy.CurrentHealth > 0f) return false;
            }
            return true;
        }

        public void CreateVictoryBlockingOperation()
        {
            ongoingVictoryBlockingOperations++;
        }

        public void ResolveVictoryBlockingOperation()
        {
            // Extra resolve calls stay at zero and do not go negative.
            ongoingVictoryBlockingOperations = Mathf.Max(ongoingVictoryBlockingOperations - 1, 0);
        }

        #endregion Removal and victory

        #region Queries

        public int NumDamagedEnemies()
        {
            int count = 0;
            foreach (Enemy enemy in _enemies)
            {
                // Only living enemies below full health are counted.
                if (enemy != null && enemy.CurrentHealth > 0f && enemy.CurrentHealth < enemy.maxHealth) count++;
            }
            return count;
        }

        /// <summary>
        /// The living enemies an area attack on the target reaches: those within range columns of
        /// it (on both sides, or only behind it for BEHIND), in its own row and in the rows that
        /// slotTypes names. The target is included.
        /// </summary>
        public List<Enemy> GetSplashRangeEnemies(Enemy target, int range, AoeAttack.AoeType aoeType, SlotType slotTypes)
        {
            List<Enemy> result = new List<Enemy>();
            EnemySlot targetSlot = FindSlot(target);
            if (targetSlot == null)
            {
                if (target != null && target.CurrentHealth > 0f) result.Add(target);
                return result;
            }

            // The target's own row is always included. A ground target in column 2 with range 1
            // and FLYING reaches ground and flying columns 1 to 3, or only 2 to 3 with BEHIND.
            SlotType rows = slotTypes | targetSlot.Type;
            foreach (EnemySlot slot in AllSlots())
            {
                if (slot.Enemy == null || (rows & slot.Type) == 0 || slot.Enemy.CurrentHealth <= 0f) continue;
                int offset = slot.Index - targetSlot.Index;
                bool inRange = aoeType == AoeAttack.AoeType.BEHIND
                    ? offset >= 0 && offset <= range
                    : Mathf.Abs(offset) <= range;
                // A stationary slot counts by its nearest column whenever STATIONARY is in the
                // rows.
                if (inRange && !result.Contains(slot.Enemy)) result.Add(slot.Enemy);
            }
            return result;
        }

        private int CountLiving(bool flying)
        {
            int count = 0;
            foreach (Enemy enemy in _enemies)
            {
                if (enemy != null && enemy.CurrentHealth > 0f && enemy.IsFlying == flying) count++;
            }
            return count;
        }

        private static bool CanAct(Enemy enemy)
        {
            return enemy != null && enemy.gameObject.activeInHierarchy && enemy.CurrentHealth > 0f;
        }

        /// <summary>Front to back by column; within a column ground, then flying, then stationary.</summary>
        private List<Enemy> EnemiesInTurnOrder()
        {
            List<EnemySlot> slots = new List<EnemySlot>();
            foreach (EnemySlot slot in AllSlots())
            {
                if (slot.Enemy != null) slots.Add(slot);
            }
            // Sorts by column first, then by the Type values 1, 2, 4, so ground comes before
            // flying and flying before stationary.
            slots.Sort((a, b) => a.Index != b.Index ? a.Index.CompareTo(b.Index) : a.Type.CompareTo(b.Type));

            List<Enemy> order = new List<Enemy>();
            foreach (EnemySlot slot in slots)
            {
                if (!order.Contains(slot.Enemy)) order.Add(slot.Enemy);
            }
            // Enemies with no slot act last, in the order they were added.
            foreach (Enemy enemy in _enemies)
            {
                if (!order.Contains(enemy)) order.Add(enemy);
            }
            return order;
        }

        private IEnumerable<EnemySlot> AllSlots()
        {
            foreach (EnemySlot slot in _groundSlots) yield return slot;
            foreach (EnemySlot slot in _flyingSlots) yield return slot;
            foreach (EnemySlot slot in _stationarySlots) yield return slot;
        }

        private EnemySlot FindSlot(Enemy enemy)
        {
            if (enemy == null) return null;
            foreach (EnemySlot slot in AllSlots())
            {
                if (slot.Enemy == enemy) return slot;
            }
            return null;
        }

        private EnemySlot[] RowFor(Enemy enemy)
        {
            return enemy != null && enemy.IsFlying ? _flyingSlots : _groundSlots;
        }

        private static EnemySlot FreeSlotFromBack(EnemySlot[] row)
        {
            // Searches from the highest index down, which is the slot farthest from the player.
            for (int i = row.Length - 1; i >= 0; i--)
            {
                if (row[i].Enemy == null) return row[i];
            }
            return null;
        }

        private static EnemySlot NearestFreeSlot(EnemySlot[] row, int index)
        {
            for (int distance = 0; distance < row.Length; distance++)
            {
                // At each distance the slot behind is checked before the slot in front. For index
                // 2 with slots 2 and 3 taken, distance 1 returns slot 1.
                if (index + distance < row.Length && row[index + distance].Enemy == null) return row[index + distance];
                if (index - distance >= 0 && row[index - distance].Enemy == null) return row[index - distance];
            }
            return null;
        }

        private int NearestColumn(float x)
        {
            int nearest = 0;
            for (int i = 1; i < _groundSlots.Length; i++)
            {
                // The strict comparison keeps the lower column on ties, and an empty row gives
                // column 0.
                if (Mathf.Abs(_groundSlots[i].Position.x - x) < Mathf.Abs(_groundSlots[nearest].Position.x - x)) nearest = i;
            }
            return nearest;
        }

        #endregion Queries
    }
}
