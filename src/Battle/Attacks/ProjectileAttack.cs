/*
 * Base for attacks that fly a shot object from the player to the target. Initialize creates a
 * normal and a critical shot from prefabs and leaves both inactive. Fire computes the damage once
 * into _hitDamage, picks and places a shot, and subscribes OnEnemyHit to its hit event. Each hit
 * applies damage, on-hit components, overflow and statuses, and registers the enemy with
 * AttackManager; the final hit ends the attack animation and destroys this object. OnDisable then
 * runs any PostAttackOperation components and destroys both shot objects.
 */
using System.Collections.Generic;
using Battle.Enemies;
using Battle.StatusEffects;
using Cruciball;
using MoreMountains.Feedbacks;
using Relics;
using UnityEngine;
using Battle.Attacks.AttackBehaviours;
using Battle.Attacks.Interfaces;

namespace Battle.Attacks
{
    /// <summary>
    /// Base class for projectile attacks (like Sword or Splork overshot)
    /// Extend this for specific projectile types
    /// </summary>
    public class ProjectileAttack : Attack
    {
        /// <summary>
        /// The damage computed by the latest Fire call, lowered by each overflow hit.
        /// </summary>
        public float shotDamage { get { return _hitDamage; } }

        [SerializeField] private GameObject _shotPrefab;
        
        [SerializeField] private GameObject _criticalShotPrefab;

        private ShotBehavior _shot;
        private ShotBehavior _criticalShot;

        protected float _hitDamage;

        /// <summary>
        /// Set in Fire and consumed in OnDisable, so post-attack operations run only after a fire,
        /// and once per fire.
        /// </summary>
        private bool _checkForPostAttackOperations;
        
        public override void Initialize(
            Vector2 playerPosition,
            AttackManager attackManager,
            RelicManager relicManager, 
            DeckManager deckManager, 
            CruciballManager cruciballManager,
            PlayerHealthController healthController,
            PlayerStatusEffectController playerStatusEffectController
            )
        {
            base.Initialize(
                playerPosition,
                attackManager,
                relicManager,
                deckManager,
                cruciballManager,
                healthController,
                playerStatusEffectController
            );
            
            // Both prefabs are instantiated on every Initialize; a missing ShotBehavior on either
            // stops setup before the shots are initialized or hidden.
            _shot = Instantiate(_shotPrefab, _playerPosition, Quaternion.identity).GetComponent<ShotBehavior>();
            _criticalShot = Instantiate(_criticalShotPrefab, _playerPosition, Quaternion.identity).GetComponent<ShotBehavior>();

            if (_shot == null)
            {
                Debug.LogError("ProjectileAttack::OnEnable(): Fireball shot prefab has no ShotBehavior component");
                return;
            }
            if (_criticalShot == null)
            {
                Debug.LogError("ProjectileAttack::OnEnable(): Ice Spike shot prefab has no ShotBehavior component");
                return;
            }

            _shot.Initialize(this, attackManager.SfxAudioSource, _relicManager);
            _criticalShot.Initialize(this, attackManager.SfxAudioSource, _relicManager);

            // The shots stay hidden until Fire moves one into place and enables it.
            _shot.gameObject.SetActive(false);
            _criticalShot.gameObject.SetActive(false);
        }

        public override void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int dmgBonus, int critCount = 0)
        {
            // call post attack operations after the shot completes
            _checkForPostAttackOperations = true;
            
            // Damage is fixed once here and reused by every hit of this shot. With critCount 2 and
            // positive damage the critical shot is chosen; zero damage uses the normal shot, which
            // then whiffs.
            _hitDamage = GetDamage(attackManager, dmgValues, dmgMult, dmgBonus, critCount);
            ShotBehavior shot = critCount > 0 && _hitDamage > 0 ? _criticalShot : _shot;
            // A null shot goes through OnEnemyHit's null-enemy path, which ends the attack
            // animation at once so AttackManager's attacking flag can clear.
            if (shot == null)
            {
                Debug.LogWarning("ProjectileAttack::Fire(): Somehow we got called after the shot itself has been destroyed, due to a dangling delegate call");
                OnEnemyHit(null, null, true);
                return;
            }

            // With a ReverseAttack component the shot starts 25 units right of the player, unless
            // that component is limited to crits and this shot has none.
            ReverseAttack reverse = GetComponent<ReverseAttack>();

            // move, then enable the shot to start where the player is
            Vector3 startingPos = reverse == null || (reverse.onlyOnCrit && critCount <= 0) ? _playerPosition : _playerPosition + (Vector2.right * 25);
            shot.gameObject.transform.position = startingPos;
            // if target is flying, shoot upwards
            if (target != null && target.enemyTypes.HasFlag(Enemy.EnemyType.Flying))
            {
                // Only a shot that can aim up, and only if AttemptUseRelic succeeds for the
                // horizontal-pierce relic, is lifted to the flying target's height; otherwise it
                // keeps its starting height.
                if (shot.canAimUp && _relicManager.AttemptUseRelic(RelicEffect.FLYING_HORIZONTAL_PIERCE))
                {
                    Vector2 pos = shot.gameObject.transform.position;
                    pos.y = target.transform.position.y;
                    shot.transform.position = pos;
                }
            }

            shot.gameObject.SetActive(true);
            // Unsubscribed again on the final hit in OnEnemyHit.
            shot.OnShotHit += OnEnemyHit;
            if (_hitDamage > 0)
            {
                // The peg count goes to the shot; Whiff is used when damage is zero or less.
                shot.Fire(dmgValues.Length, target);
            }
            else
            {
                shot.Whiff();
            }
        }

        protected virtual void OnEnemyHit(Enemy enemy, ShotBehavior shot, bool attackFinished)
        {
            // A null enemy leaves nothing to damage, so only the attack animation is marked as
            // ended; this object is not destroyed on this path.
            if (enemy == null)
            {
                _attackManager.AttackAnimationEnded();
                return;
            }
            
            float hpBeforeDamage = enemy.CurrentHealth;
            
            // The enemy's projectile modifier passes through GetDamageMod and is used for both the
            // damage call and the overflow math below.
            float damageMod = GetDamageMod(enemy.projectileAttackDamageMod);
            enemy.DamageWithTypeMods(_hitDamage, damageMod);

            // Every IAffectEnemyOnHit component on this object is given the hit enemy.
            var hitEffects = GetComponents<IAffectEnemyOnHit>();
            if (hitEffects != null && hitEffects.Length > 0)
            {
                foreach (var hitEffect in hitEffects)
                {
                    hitEffect.AffectEnemy(enemy, _relicManager);
                }
            }

            // do overflow
            if (shot.isOverflowShot)
            {
                // find how much damage was actually applied
                float hpDifference = hpBeforeDamage;

                // - handle zero damage modifiers correctly
                if (damageMod < 1 && damageMod > 0)
                {
                    // Example: 6 HP and a 0.5 modifier means 12 damage was needed to cover it, so
                    // 12 is taken from _hitDamage.
                    hpDifference /= damageMod;
                }
                else if (damageMod == 0)
                {
                    // With a zero modifier the whole remaining damage is used up, so _hitDamage
                    // reaches 0 and the shot ends below.
                    hpDifference = _hitDamage;
                }
                
                // find overflow
                _hitDamage -= hpDifference;
                
                // if we are out of damage, disable
                if (_hitDamage <= 0)
                {
                    // Example with modifier 1: 10 damage into an enemy with 4 HP leaves 6 and the
                    // shot goes on; into 12 HP it leaves -2 and ends here.
                    shot.DisableShot();
                    attackFinished = true;
                }
                else
                {
                    // otherwise, proc the relic overflow if not natural overflow (sword) (and it wasnt a blocked attack, projectiles dont naturally overflow)
                    if (!shot.isNaturalOverflow)
                        _relicManager.AttemptUseRelic(RelicEffect.NORMAL_ATTACKS_OVERFLOW);
                }
            }
            
            // card status effects
            List<StatusEffect> statusEffects = GetStatusEffects();
            // Statuses come from GetStatusEffects, which subclasses extend, and go to each enemy
            // this shot hits; entries of type None are skipped.
            if (statusEffects != null && statusEffects.Count > 0)
            {
                foreach (StatusEffect status in statusEffects)
                {
                    if (status.EffectType != StatusEffectType.None)
                    {
                        enemy.ApplyStatusEffect(status);
                    }
                }
            }

            // Registering the enemy keeps AttackManager in its attacking state until that enemy's
            // damage animation ends.
            _attackManager.WaitForEnemyDamageAnimationToEnd(enemy);

            // On the last hit the handler is unsubscribed and the shot hidden, the manager learns
            // the attack animation ended, multiballs from a PachinkoBall component are cleared,
            // and this object is destroyed, which triggers OnDisable and its post-attack
            // operations.
            if (attackFinished)
            {
                shot.OnShotHit -= OnEnemyHit;
                shot.gameObject.SetActive(false);
                _attackManager.AttackAnimationEnded();
                var multiBall = gameObject.GetComponent<PachinkoBall>();
                if (multiBall != null)
                {
                    multiBall.DestroyMultiballs();
                }

                Destroy(gameObject);
            }
        }

        private void CallPostAttackOperations()
        {
            // Each PostAttackOperation on this object runs once with the player status controller.
            PostAttackOperation[] postOperations = GetComponents<PostAttackOperation>();
            if (postOperations != null && postOperations.Length > 0)
            {
                foreach (PostAttackOperation postOp in postOperations)
                {
                    postOp.HandleAttackFinished(_playerStatusEffectController);
                }
            }
        }

        private void OnDisable()
        {
            // Clearing the flag first keeps a later disable from running the operations again.
            if (_checkForPostAttackOperations)
            {
                _checkForPostAttackOperations = false;
                CallPostAttackOperations();
            }

            // The shots are separate scene objects, so they are destroyed along with this attack.
            if (_shot != null && _shot.gameObject != null)
            {
                Destroy(_shot.gameObject);
            }
            if (_criticalShot != null && _criticalShot.gameObject != null)
            {
                Destroy(_criticalShot.gameObject);
            }
        }

        private void OnDestroy()
        {
            // Repeats the shot cleanup; Unity's overloaded null check skips shots that OnDisable
            // already destroyed.
            if (_shot != null && _shot.gameObject != null)
            {
                Destroy(_shot.gameObject);
            }
            if (_criticalShot != null && _criticalShot.gameObject != null)
            {
                Destroy(_criticalShot.gameObject);
            }
        }
    }
}
