/*
 * Tracks one targeted enemy for the player and changes it by click, by left/right input, or by
 * auto-selecting the enemy nearest the player on x. Initialize must supply EnemyManager,
 * RelicManager and the player position before Start, which forces a target-locked or
 * target-by-default enemy. SetTargetingStatus opens or closes manual targeting and runs
 * AutoSelect; firing a shot closes it. Relic triggers on peg hits and heals, and the static
 * OnDamageTargetedEnemy request, damage the current target, re-selecting first if it is missing or
 * dead. While the target is target-locked, SetEnemyAsTarget refuses to switch away from it.
 */
using System.Collections.Generic;
using Battle.Enemies;
using Rewired;
using UnityEngine;
using Player = Rewired.Player;

namespace Battle
{
    public class TargetingManager : MonoBehaviour
    {
        public delegate void TargetsSet(List<Enemy> targets);
        public delegate void DamageTargetedEnemyRequest(float damage);

        #region Events

        public static TargetsSet OnTargetsSet;
        public static DamageTargetedEnemyRequest OnDamageTargetedEnemy;
        #endregion

        private bool _canTarget;
        private Enemy _target;
        /// <summary>
        /// Only x is used, as the distance measure in GetClosestEnemy.
        /// </summary>
        private Vector2 _playerPosition;
        private TargetingType _targetingType;
        private EnemyManager _enemyManager;
        private Relics.RelicManager _relicManager;
        /// <summary>
        /// Rewired player 0 supplies the TargetLeft and TargetRight buttons.
        /// </summary>
        private Player _player;
        public Enemy currentTarget => _target;
        

        #region Events

        private void OnEnable()
        {
            // Enemy clicks and preview clicks both go through SetEnemyAsTarget without force, so
            // they respect _canTarget and target locks.
            Enemy.OnEnemyClicked += AttemptSetEnemyAsTarget;
            EnemyInfoElement.OnEnemyInfoElementClicked += AttemptSetEnemyAsTarget;
            PachinkoBall.OnShotFired += StopTargetingOnFire;
            Peg.OnPegActivated += HandlePegActivated;
            PlayerHealthController.OnPlayerHealed += HandlePlayerHealed;
            OnDamageTargetedEnemy += ExternalDamageTargetedRequest;
        }

        private void OnDisable()
        {
            Enemy.OnEnemyClicked -= AttemptSetEnemyAsTarget;
            EnemyInfoElement.OnEnemyInfoElementClicked -= AttemptSetEnemyAsTarget;
            PachinkoBall.OnShotFired -= StopTargetingOnFire;
            Peg.OnPegActivated -= HandlePegActivated;
            PlayerHealthController.OnPlayerHealed -= HandlePlayerHealed;
            OnDamageTargetedEnemy -= ExternalDamageTargetedRequest;
        }

        #endregion

        private void Start()
        {
            _player = ReInput.players.GetPlayer(0);
            
            // A target-locked enemy wins and ends the scan. Otherwise each target-by-default enemy
            // is forced in turn, so the last one in list order ends up targeted. force is needed
            // because _canTarget is still false here.
            foreach (Enemy enemy in _enemyManager.Enemies)
            {
                if (enemy.targetLock)
                {
                    SetEnemyAsTarget(enemy, true);
                    return;
                }
                if (enemy.targetByDefault)
                {
                    SetEnemyAsTarget(enemy, true);
                }
            }
        }

        // To be called when EnemyManager has finished spawning enemies
        public void Initialize(EnemyManager enemyManager, Relics.RelicManager relicManager, Vector3 playerPosition)
        {
            _enemyManager = enemyManager;
            _relicManager = relicManager;
            _playerPosition = playerPosition;
        }

        private void Update()
        {
            if (!_canTarget)
                return;

            // Left or right will swap targets. Moving in a straight line up to down through targets will always
            // be around clockwise to the right
            if (_player.GetButtonDown("TargetLeft"))
            {
                // With no target, either button picks the closest enemy; otherwise it steps to the
                // next enemy by position.
                Enemy enemy = (_target == null) ? GetClosestEnemy() : GetNextEnemy(_target, toTheRight: false);
                if (enemy != null)
                {
                    SetEnemyAsTarget(enemy);
                }
            }
            else if (_player.GetButtonDown("TargetRight"))
            {
                Enemy enemy = (_target == null) ? GetClosestEnemy() : GetNextEnemy(_target);
                if (enemy != null)
                {
                    SetEnemyAsTarget(enemy);
                }
            }
        }

        private void HandlePegActivated(Peg.PegType pegType, Peg peg)
        {
            // Both relics can fire on one peg hit, each dealing 1 damage; the heal is requested
            // only when that damage actually landed.
            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.DAMAGE_TARGETED_PEG_HITS))
            {
                AttemptDamageTargetedEnemy(1f);
            }

            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.LIFESTEAL_PEG_HITS))
            {
                if (AttemptDamageTargetedEnemy(1f))
                {
                    PlayerHealthController.OnExternalHealRequested?.Invoke(1f);
                }
            }
        }

        private void HandlePlayerHealed(float healAmount)
        {
            // For example, a heal of 2 deals 6 damage.
            if (healAmount > 0 && _relicManager.AttemptUseRelic(Relics.RelicEffect.DAMAGE_TARGETED_ON_HEAL))
            {
                AttemptDamageTargetedEnemy(healAmount * 3f);
            }
        }

        private void ExternalDamageTargetedRequest(float damage)
        {
            AttemptDamageTargetedEnemy(damage);
        }

        private bool AttemptDamageTargetedEnemy(float damage)
        {
            // Damage is floored to a whole number, so 2.9 becomes 2.
            damage = Mathf.FloorToInt(damage);

            // Returns false only when auto-selection finds no living, targetable enemy.
            if (_target == null) // might have died and need to go to next target
            {
                AutoSelect();
                if (_target == null) // still null?
                    return false;
            }

            if (_target.CurrentHealth <= 0)
            {
                AutoSelect();
                if (_target == null)
                    return false;
            }
            

            _target.Damage(damage, false, 0.25f);
            // if damage killed it, remove from targets
            if (_target.CurrentHealth == 0)
            {
                // Only health of exactly 0 clears the target; the next damage request then
                // auto-selects a new one.
                ClearTarget();
            }

            return true;
        }

        private void ClearTarget()
        {
            if (_target != null)
            {
                _target.ToggleTargetedUI(false);
                _target = null;
            }
        }

        // Auto target closest enemy
        public void AutoSelect()
        {
            // With no target, spell targeting or a board of only flying enemies picks the closest
            // enemy. With a target under those same conditions, it is replaced only if its
            // GameObject is inactive. Otherwise a missing or dead target is replaced.
            if ((_targetingType == TargetingType.SPELL && _target == null)
                || (_target == null && _enemyManager.FlyingEnemyCount > 0 && _enemyManager.GroundEnemyCount == 0 ))
            {
                // GetClosestEnemy can return null, in which case SetEnemyAsTarget only clears.
                SetEnemyAsTarget(GetClosestEnemy(), true);
                return;
            }
            
            if ((_target != null &&  _targetingType == TargetingType.SPELL)
                || (_target != null && _enemyManager.FlyingEnemyCount > 0 && _enemyManager.GroundEnemyCount == 0))
            {
                if (_target == null || !currentTarget.gameObject.activeSelf)
                {
                    ClearTarget();
                    // Clearing first sets _target to null, so the target-lock check in
                    // SetEnemyAsTarget cannot block the replacement.
                    SetEnemyAsTarget(GetClosestEnemy(), true);
                    return;
                }
            }
            else if (_target == null || _target.CurrentHealth <= 0) // non-spell can't re-target existing target unless dead
            {
                SetEnemyAsTarget(GetClosestEnemy(), true);
            }
        }
        
        public void SetTargetingStatus(bool canTarget, TargetingType targetingType)
        {
            _canTarget = canTarget;
            _targetingType = targetingType;
            AutoSelect();
        }

        // used for subscribing to on clicked events
        public void AttemptSetEnemyAsTarget(Enemy enemy)
        {
            SetEnemyAsTarget(enemy);
        }

        public void SetEnemyAsTarget(Enemy enemy, bool force=false)
        {
            // force skips only the _canTarget check, not the target lock.
            if (!_canTarget && !force)
                return;
            
            // With a locked target, any request is refused with a shake, even a request for that
            // same enemy.
            if (_target != null && _target.targetLock)
            {
                _target.ShakeLockedTargetUI();
                return;
            }

            ClearTarget();

            // Passing null just leaves no target.
            if (enemy != null)
            {
                _target = enemy;
                enemy.ToggleTargetedUI(true);
            }
        }

        private void StopTargetingOnFire(Vector2 vector)
        {
            // Manual targeting stays off until SetTargetingStatus turns it on again; the current
            // target is kept.
            _canTarget = false;
        }

        private Enemy GetClosestEnemy()
        {
            // Runs two passes, target-locked enemies first, measuring distance on x only. The
            // strict < keeps the earlier enemy on ties. For example, with the player at x 0 and
            // enemies at -3 and 2, the one at 2 is chosen.
            Enemy closest = null;
            
            // first look in target-locked enemies
            foreach (Enemy enemy in _enemyManager.Enemies)
            {
                if (enemy.CurrentHealth > 0 && !enemy.untargetable && !enemy.ignoreAutoTarget && enemy.targetLock)
                {
                    if (closest == null
                       || Mathf.Abs(enemy.transform.position.x - _playerPosition.x) < Mathf.Abs(closest.transform.position.x - _playerPosition.x))
                    {
                        closest = enemy;
                    }
                }
            }

            if (closest != null)
                return closest;
            
            // next look in all targetable enemies
            foreach (Enemy enemy in _enemyManager.Enemies)
            {
                if (enemy.CurrentHealth > 0 && !enemy.untargetable && !enemy.ignoreAutoTarget)
                {
                    if (closest == null
                        || Mathf.Abs(enemy.transform.position.x - _playerPosition.x) < Mathf.Abs(closest.transform.position.x - _playerPosition.x))
                    {
                        closest = enemy;
                    }
                }
            }
            return closest;
        }
        
        // Gets the next enemy to the left or right of current targeted enemy, wrapping around
        private Enemy GetNextEnemy(Enemy targetEnemy, bool toTheRight = true)
        {
            // Only the current target and untargetable enemies are excluded; health and
            // ignoreAutoTarget are not checked here.
            Enemy closest = null;
            foreach (Enemy enemy in _enemyManager.Enemies)
            {
                if (enemy != targetEnemy && !enemy.untargetable)
                {
                    if (closest == null)
                    {
                        closest = enemy;
                    }
                    else
                    {
                        closest = CompareEnemiesForPosition(targetEnemy, enemy, closest, toTheRight);
                    }
                }
            }
            return closest;
        }

        Enemy CompareEnemiesForPosition(Enemy target, Enemy a, Enemy b, bool toTheRight = true)
        {
            float px = target.transform.position.x;
            float py = target.transform.position.y;
            
            float ax = a.transform.position.x;
            float ay = a.transform.position.y;

            float bx = b.transform.position.x;
            float by = b.transform.position.y;
    
            // Enemies on the wrong side are shifted by 20 units so they rank after every enemy on
            // the wanted side, which gives the wrap-around. For example, going right from x 0, an
            // enemy at -4 becomes 16 and loses to one at 3. This ordering holds only while enemies
            // lie within 20 units of each other on x.
            const float wrapLength = 20f;

            if (toTheRight)
            {
                if (ax < px) ax += wrapLength;
                else if (Mathf.Approximately(ax, px) && ay > py) ax += wrapLength; // Same x but higher y
                
                if (bx < px) bx += wrapLength;
                else if (Mathf.Approximately(bx, px) && by > py) bx += wrapLength; // Same x but higher y
    
                // Going right, an enemy directly below the target is not shifted and so ranks
                // first. At equal adjusted x, the higher enemy wins.
                if (Mathf.Approximately(ax, bx))
                {
                    if (ay > by)
                        return a;
                    else
                        return b;
                }

                return ax < bx ? a : b;
            }

            // Going left is the mirror image: enemies on the right shift down by 20, the largest
            // adjusted x wins, and at equal x the lower enemy wins.
            if (ax > px) ax -= wrapLength;
            else if (Mathf.Approximately(ax, px) && ay < py) ax -= wrapLength; // Same x but lower y
            
            if (bx > px) bx -= wrapLength;
            else if (Mathf.Approximately(bx, px) && by < py) bx -= wrapLength; // Same x but lower y

            if (Mathf.Approximately(ax, bx))
            {
                if (ay < by)
                    return a;
                else
                    return b;
            }
            return ax > bx ? a : b;
        }

        /// <summary>
        /// Clears only when the dead enemy is the current target, bypassing any target lock.
        /// </summary>
        public void RemoveDeadEnemyFromTargets(Enemy enemy)
        {
            if (_target == enemy)
            {
                ClearTarget();
            }
        }
    }
}
