/*
 * Makes a walking boss that eats. On its move it swallows the nearest FodderEnemy within
 * _enemyEatDistance instead of walking, and its melee attack walks the player into its mouth. Both
 * paths open the mouth by trigger and run timed coroutines for emotes and the final pull toward
 * the SpriteMask position. WaitForOpenMouth and WaitForCloseMouth each wait on the inherited
 * _animationHasFinished flag and clear it, so the open and close animations must finish in that
 * order. During a meal, CurrentlyActing stays true until the mouth has closed again.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Battle.Enemies
{
    public class DemonWallBossWalkEnemy : WalkEnemy
    {
        [Header("Demon Wall Boss Properties")]
        [Tooltip("Don't eat enemies further than this, move closer first.")]
        [SerializeField] private float _enemyEatDistance = 2f;
        [SerializeField] private float _enemyCanvasFadeTime = 0.5f;
        [SerializeField] private float _emoteDisplayDelay = 0.3f;
        [SerializeField] private float _enemyEmoteTime = 1.2f;
        [SerializeField] private float _timeFromEmoteStartToFlip = 0.65f;
        [SerializeField] private float _peglinStartWalkDelay = 0.25f;
        [SerializeField] private float _peglinWalkIntoMouthTime = 0.85f;

        private SpriteMask _spriteMask;
        
        private static readonly int OpenMouth = Animator.StringToHash("open_mouth");
        private static readonly int CloseMouth = Animator.StringToHash("close_mouth");
        
        private static readonly int Moving = Animator.StringToHash("moving");

        protected override void Awake()
        {
            base.Awake();
            _spriteMask = GetComponentInChildren<SpriteMask>();
        }

        /// <summary>
        /// Picks the closest fodder by horizontal distance only. One beyond _enemyEatDistance is
        /// skipped, and a tie keeps the first one found because of the strict comparison. For
        /// example, fodder at 1.5 and 3 with the default 2 picks the one at 1.5.
        /// </summary>
        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            var fodderEnemies = FindObjectsOfType<FodderEnemy>();
            FodderEnemy closestFodderEnemy = null;
            float closestDistance = float.MaxValue;
            if (fodderEnemies != null && fodderEnemies.Length > 0)
            {
                foreach (var fodderEnemy in fodderEnemies)
                {
                    var distance = Mathf.Abs(fodderEnemy.transform.position.x - transform.position.x);
                    if (distance > _enemyEatDistance || !(distance < closestDistance)) continue;
                    closestDistance = distance;
                    closestFodderEnemy = fodderEnemy;
                }
            }
            
            if (closestFodderEnemy != null)
            {
                CurrentlyActing = true;
                closestFodderEnemy.FadeOutCanvas(_enemyCanvasFadeTime);
                var emoter = closestFodderEnemy.GetComponent<Emoter>();
                _anim.SetTrigger(OpenMouth);
                StartCoroutine(WaitAndDisplayEmote(emoter));
                StartCoroutine(WaitAndFlipEnemy(closestFodderEnemy, emoter._emoteText));
                StartCoroutine(WaitForOpenMouth());
                // Returns false without walking. With no fodder in range it falls back to the base
                // walk.
                return false;
            }

            return base.Move(position, slotIndex);
        }

        protected override IEnumerator MeleeAttack()
        {
            CurrentlyActing = true;
            var playerHealthController = FindObjectOfType<PlayerHealthController>();
            var playerAnimator = playerHealthController.GetComponent<Animator>();
            var emoter = playerAnimator.GetComponent<Emoter>();
            _anim.SetTrigger(OpenMouth);
            StartCoroutine(WaitAndDisplayEmote(emoter));
            StartCoroutine(PeglinStartRunning(playerAnimator));
            yield return StartCoroutine(WaitForOpenMouth());
            // Waits the walk time less the start delay, counted from when the mouth finished
            // opening: 0.85 - 0.25 = 0.6 s with the defaults.
            yield return new WaitForSeconds(_peglinWalkIntoMouthTime - _peglinStartWalkDelay);
            playerHealthController.DealUnblockableDamage(2000f);
            _anim.SetTrigger(CloseMouth);
        }

        /// <summary>
        /// Mirrors the player on x so it faces the mouth, then runs it to the mask's x with an
        /// InBack ease. The child canvas is flipped back so its contents are not mirrored along
        /// with the player.
        /// </summary>
        private IEnumerator PeglinStartRunning(Animator playerAnimator)
        {
            yield return new WaitForSeconds(_peglinStartWalkDelay);
            var localScale = playerAnimator.transform.localScale;
            localScale.x *= -1f;
            playerAnimator.transform.localScale = localScale;
            playerAnimator.SetBool(Moving, true);
            var playerCanvas = playerAnimator.GetComponentInChildren<Canvas>();
            if (playerCanvas != null)
            {
                localScale = playerCanvas.transform.localScale;
                localScale.x *= -1f;
                playerCanvas.transform.localScale = localScale;
            }
            playerAnimator.transform
                .DOMoveX(_spriteMask.transform.position.x, _peglinWalkIntoMouthTime)
                .SetEase(Ease.InBack);
        }

        private IEnumerator WaitAndDisplayEmote(Emoter emoter)
        {
            yield return new WaitForSeconds(_emoteDisplayDelay);
            emoter.ShowEmote(Emoter.Emote.EXCLAMATION, _enemyEmoteTime);
        }

        private IEnumerator WaitAndFlipEnemy(FodderEnemy fodderEnemy, TMP_Text emoteText)
        {
            // With the defaults, the fodder starts its pull into the mouth 0.65 + 1.0 = 1.65 s
            // after Move.
            yield return new WaitForSeconds(_timeFromEmoteStartToFlip);
            yield return new WaitForSeconds(1.0f);
            StartCoroutine(EatFodderEnemy(fodderEnemy));
        }

        private IEnumerator WaitForOpenMouth()
        {
            while (!_animationHasFinished)
                yield return null;
            // Cleared, so WaitForCloseMouth waits for the close animation to finish.
            _animationHasFinished = false;
        }

        private IEnumerator EatFodderEnemy(FodderEnemy enemy)
        {
            // ForceMoveToPoint returns the travel time, so the enemy is removed from the manager
            // and destroyed only after it reaches the mouth.
            var duration = enemy.ForceMoveToPoint(_spriteMask.transform.position);
            yield return new WaitForSeconds(duration);
            _enemyManager.RemoveEnemy(enemy);
            Destroy(enemy.gameObject);
            _anim.SetTrigger(CloseMouth);
            StartCoroutine(WaitForCloseMouth());
        }
        
        private IEnumerator WaitForCloseMouth()
        {
            while (!_animationHasFinished)
                yield return null;
            _animationHasFinished = false;
            CurrentlyActing = false;
        }
    }
}
