/*
 * Shows a strip of preview icons for the enemies still to spawn, sorted by spawn turn, and keeps
 * the strip topped up as spawns are popped. Initialize turns the wave groups into one sorted spawn
 * list, creates up to _maxPreviewCount previews and rolls the scroll open. PopSpawn rolls the
 * scroll up and shrinks the mask. When that tween completes, FinishPop destroys the oldest
 * previews, and UpdatePreviewAndReveal adds the next spawns that have no preview yet and rolls the
 * scroll down again. _lastEnemyPreviewedIndex marks the newest spawn with a preview, and _numToPop
 * counts the pops requested while a roll-up is running.
 */
using System.Linq;
using Battle.Enemies;
using Data;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using TMPro;

namespace Battle
{
    /// <summary>
    /// The enemy here is the Enemy component on the prefab, not on a spawned instance.
    /// </summary>
    internal struct Spawn
    {
        public int turnNumber;
        public Enemy enemy;

        public Spawn(int turnNumber, Enemy enemy)
        {
            this.turnNumber = turnNumber;
            this.enemy = enemy;
        }
    }

    public class EnemyInfoManager : MonoBehaviour
    {
        // Animator hashes
        private static readonly int RollUp = Animator.StringToHash("RollUp");
        private static readonly int RollDown = Animator.StringToHash("RollDown");
        
        [Header("Scene Elements")]
        [SerializeField] private EnemyInfoElement _enemyInfoElementPrefab;
        /// <summary>
        /// Shows "+N" for spawns that have no preview yet, and is hidden when N is zero or less.
        /// </summary>
        [SerializeField] private TMP_Text _moreUpcomingEnemiesIndicator;
        [SerializeField] private Transform _enemyInfoContainer;
        
        [Header("ScrollPieces")]
        public Animator _scrollAnim;
        public UnityEngine.UI.Mask _mask;
        [Header("Scroll Mask Values")]
        public float _maskMinHeight = 1.3f;
        /// <summary>
        /// Mask heights are the y of the mask's sizeDelta: the collapsed height during a pop and
        /// the full height when revealed. The two times are tween durations in seconds.
        /// </summary>
        public float _maskFullHeight = 6.195f;   
        public float _maskHideTime = 0.25f;
        public float _maskDisplayTime = 0.65f;

        [Header("Other")]
        [SerializeField]
        private int _maxPreviewCount = 10;
        
        private List<Spawn> _upcomingSpawns = new();
        /// <summary>
        /// The queue follows spawn order, so Dequeue removes the preview for the earliest turn
        /// first.
        /// </summary>
        private Queue<EnemyInfoElement> _enemyInfoElements = new();

        /// <summary>
        /// With no spawns this stays 0, so the indicator count works out to -1 and the indicator is
        /// hidden.
        /// </summary>
        private int _lastEnemyPreviewedIndex;
        private int _numToPop;

        public void Initialize(WaveGroup[] waveGroups)
        {
            var spawns = new List<Spawn>();

            foreach (var group in waveGroups)
            {
                foreach (var waveData in group.waveData)
                {
                    var enemyPrefab = waveData.spawnData.enemyPrefab;
                    Enemy enemy = enemyPrefab.GetComponent<Enemy>();
                    spawns.Add(new Spawn(waveData.turnNumber, enemy));
                }
            }
            
            // OrderBy is a stable sort, so spawns on the same turn keep their wave-group and wave
            // order.
            _upcomingSpawns = spawns.OrderBy(s => s.turnNumber).ToList();

            if (_moreUpcomingEnemiesIndicator == null)
            {
                Debug.LogError("Missing assignment for MoreUpcomingEnemiesIndicator");
            }
            
            // With no spawns, the scroll stays rolled up and no previews are made.
            if (_upcomingSpawns.Count > 0)
            {
                RevealScroll();
                CreateEnemyImages();
            }
            UpdateMoreUpcomingEnemiesIndicator();
        }

        public void PopSpawn()
        {
            // Every shown preview is already being popped, so there is none left to remove.
            if (_enemyInfoElements.Count <= _numToPop)
            {
                return;
            }
            
            _numToPop++;
            // Only the first pop starts the roll-up tween; later pops during that tween only raise
            // the count that FinishPop will consume.
            if (_numToPop > 1)
            {
                // already scheduled a pop animation, dont stack them with rapid sync'ed triggers
                return;
            }
            
            // Scrub the mask of any shrinking animation 
            _mask.rectTransform.DOKill();
            
            _scrollAnim.SetTrigger(RollUp);
            var maskValues = _mask.rectTransform.sizeDelta;
            maskValues.y = _maskMinHeight;
            // The mask shrinks to its minimum height over _maskHideTime, and FinishPop runs when
            // the tween completes.
            _mask.rectTransform.DOSizeDelta(maskValues, _maskHideTime).onComplete += FinishPop;
        }
        
        private void FinishPop()
        {
            // Dequeues one element per counted pop; PopSpawn counts no more pops than previews
            // queued.
            for (var i = 0; i < _numToPop; i++)
            {
                Destroy(_enemyInfoElements.Dequeue().gameObject);
            }

            // Resetting the count lets the next PopSpawn start a fresh roll-up.
            _numToPop = 0;
            
            UpdatePreviewAndReveal();
        }
        
        private void UpdatePreviewAndReveal()
        {
            // Reveals new previews until the queue is full again, one for each that was popped.
            if (_upcomingSpawns.Count - 1 > _lastEnemyPreviewedIndex)
            {
                // For example, with a cap of 10, 14 spawns, a last index of 9 and two previews
                // popped, the queue holds 8, so indices 10 and 11 are added and the indicator
                // shows +2.
                while (_upcomingSpawns.Count - 1 > _lastEnemyPreviewedIndex && _enemyInfoElements.Count < _maxPreviewCount)
                {
                    _lastEnemyPreviewedIndex++;
                    CreateEnemyInfoElement(_upcomingSpawns[_lastEnemyPreviewedIndex]);
                }

                UpdateMoreUpcomingEnemiesIndicator();
                RevealScroll();
            }
            else if (_enemyInfoElements.Count > 0)
            {
                // With no spawns left to preview but some previews still queued, the scroll
                // reopens; with an empty queue it stays rolled up.
                RevealScroll();
            }
        }
        
        // NOTE this should only really be visually revealing the current list of elements in the _enemyInfoElements queue
        private void RevealScroll()
        {
            _scrollAnim.SetTrigger(RollDown);
            var maskValues = _mask.rectTransform.sizeDelta;
            maskValues.y = _maskFullHeight;
            _mask.rectTransform.DOSizeDelta(maskValues, _maskDisplayTime);
        }

        private void CreateEnemyImages()
        {
            // Creates indices 0 to min(cap, count) - 1 and leaves _lastEnemyPreviewedIndex on the
            // last one created.
            for (var index = 0; index < _maxPreviewCount && index < _upcomingSpawns.Count; index++)
            {
                CreateEnemyInfoElement(_upcomingSpawns[index]);
                _lastEnemyPreviewedIndex = index;
            }
        }

        private void UpdateMoreUpcomingEnemiesIndicator()
        {
            // For example, 14 spawns with a last index of 9 give 14 - 9 - 1 = 4.
            var numOfEnemiesLeftToShow = _upcomingSpawns.Count - _lastEnemyPreviewedIndex - 1;
            if (numOfEnemiesLeftToShow <= 0)
            {
                _moreUpcomingEnemiesIndicator.gameObject.SetActive(false);
            }
            else
            {
                _moreUpcomingEnemiesIndicator.gameObject.SetActive(true);
                _moreUpcomingEnemiesIndicator.text = "+" + numOfEnemiesLeftToShow;
            }
        }

        private void CreateEnemyInfoElement(Spawn spawn)
        {
            // The new element is parented to the container, given the prefab's Enemy, and queued
            // at the back.
            var shownEnemy = Instantiate(_enemyInfoElementPrefab.gameObject, _enemyInfoContainer);
            var enemyInfoElement = shownEnemy.GetComponent<EnemyInfoElement>();
            enemyInfoElement.SetEnemy(spawn.enemy);
            _enemyInfoElements.Enqueue(enemyInfoElement);
        }
    }
}
