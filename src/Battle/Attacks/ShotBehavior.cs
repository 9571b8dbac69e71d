using System.Collections;
using System.Collections.Generic;
using Battle.Enemies;
using Relics;
using UnityEngine;

namespace Battle.Attacks
{
    /// <summary>
    /// The shot of a projectile orb. Fire sends it from where the attack placed it towards the
    /// target; each living enemy it touches (its trigger collider, or reaching the target itself)
    /// is reported through OnShotHit. A plain shot ends on its first hit; an overflow shot flies on
    /// until the attack disables it or it has flown its full distance. A shot that ends without
    /// finishing its attack reports a null enemy, which ends the attack's animation.
    /// </summary>
    public class ShotBehavior : MonoBehaviour
    {
        public delegate void ShotHit(Enemy enemy, ShotBehavior shot, bool attackFinished);
        public ShotHit OnShotHit;

        [Tooltip("World units per second.")]
        [SerializeField] private float _speed = 18f;
        [Tooltip("Distance after which a shot that is still flying ends.")]
        [SerializeField] private float _maxDistance = 30f;
        [Tooltip("Seconds a whiffed shot shows before the attack ends.")]
        [SerializeField] private float _whiffTime = 0.4f;
        [SerializeField] private AudioClip _fireClip;
        [SerializeField] private AudioClip _hitClip;
        [SerializeField] private AudioClip _whiffClip;

        [Tooltip("May be raised to a flying target's height by the horizontal pierce relic.")]
        public bool canAimUp = true;
        [Tooltip("Flies through enemies by nature, carrying the damage left over (sword-like).")]
        public bool isNaturalOverflow;
        [HideInInspector] public bool isOverflowShot;

        private ProjectileAttack _attack;
        private AudioSource _audioSource;
        private RelicManager _relicManager;
        private Enemy _target;
        private Vector3 _direction = Vector3.right;
        private float _distanceFlown;
        private bool _flying;
        private readonly List<Enemy> _enemiesHit = new List<Enemy>();

        /// <summary>The damage the shot carries now (an overflow shot's falls as it hits).</summary>
        public float shotDamage => _attack != null ? _attack.shotDamage : 0f;

        public void Initialize(ProjectileAttack attack, AudioSource audioSource, RelicManager relicManager)
        {
            _attack = attack;
            _audioSource = audioSource;
            _relicManager = relicManager;
        }

        /// <param name="numPegs">Pegs hit for this shot; more pegs make a bigger shot (up to twice).</param>
        public void Fire(int numPegs, Enemy target)
        {
            _target = target;
            _enemiesHit.Clear();
            _distanceFlown = 0f;
            isOverflowShot = isNaturalOverflow
                             || (_relicManager != null && _relicManager.RelicEffectActive(RelicEffect.NORMAL_ATTACKS_OVERFLOW));

            Vector3 aimPoint = target != null ? AimPoint(target) : transform.position + Vector3.right;
            Vector3 toTarget = aimPoint - transform.position;
            toTarget.z = 0f;
            _direction = toTarget.sqrMagnitude > 0.0001f ? toTarget.normalized : Vector3.right;

            transform.localScale = Vector3.one * Mathf.Clamp(1f + numPegs * 0.05f, 1f, 2f);
            PlayClip(_fireClip);
            _flying = true;
        }

        /// <summary>A shot with no damage: it fizzles where it is and the attack ends.</summary>
        public void Whiff()
        {
            _flying = false;
            PlayClip(_whiffClip);
            StartCoroutine(EndWhiff());
        }

        /// <summary>Stops the shot; the attack hides it.</summary>
        public void DisableShot()
        {
            _flying = false;
        }

        private IEnumerator EndWhiff()
        {
            yield return new WaitForSeconds(_whiffTime);
            EndWithoutFinishing();
        }

        private void Update()
        {
            if (!_flying) return;

            float step = _speed * Time.deltaTime;
            if (_target != null && !_enemiesHit.Contains(_target) && IsHittable(_target))
            {
                // Reaching the target counts as touching it, whether or not colliders met.
                Vector3 toTarget = AimPoint(_target) - transform.position;
                toTarget.z = 0f;
                if (toTarget.magnitude <= step)
                {
                    transform.position += toTarget;
                    _distanceFlown += toTarget.magnitude;
                    HitEnemy(_target);
                    return;
                }
            }

            transform.position += _direction * step;
            _distanceFlown += step;
            if (_distanceFlown >= _maxDistance)
            {
                EndWithoutFinishing();
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!_flying) return;
            Enemy enemy = other.GetComponentInParent<Enemy>();
            if (enemy == null || _enemiesHit.Contains(enemy) || !IsHittable(enemy)) return;
            // Untargetable enemies are flown past unless they are the target.
            if (enemy.untargetable && enemy != _target) return;
            HitEnemy(enemy);
        }

        private void HitEnemy(Enemy enemy)
        {
            _enemiesHit.Add(enemy);
            PlayClip(_hitClip);
            if (!isOverflowShot)
            {
                _flying = false;
            }
            OnShotHit?.Invoke(enemy, this, !isOverflowShot);
        }

        private void EndWithoutFinishing()
        {
            _flying = false;
            gameObject.SetActive(false);
            OnShotHit?.Invoke(null, this, true);
        }

        private static bool IsHittable(Enemy enemy)
        {
            return enemy != null && enemy.gameObject.activeInHierarchy && enemy.CurrentHealth > 0f;
        }

        private static Vector3 AimPoint(Enemy enemy)
        {
            TargetingUI targetingUI = enemy.GetComponentInChildren<TargetingUI>(true);
            Vector3 point = enemy.transform.position;
            // The targeting marker sits over the enemy's body; the shot aims at its height.
            if (targetingUI != null) point.y = targetingUI.transform.position.y;
            return point;
        }

        private void PlayClip(AudioClip clip)
        {
            if (_audioSource != null && clip != null)
            {
                _audioSource.PlayOneShot(clip);
            }
        }
    }
}
