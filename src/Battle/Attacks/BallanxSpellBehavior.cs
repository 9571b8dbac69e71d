/*
 * On enable, spawns a lob object and waits for its peak event. Only then does it drop itself to
 * ground height and start its own animator, so the spears appear after the lob reaches its top
 * point.
 */
using UnityEngine;

namespace Battle.Attacks
{
    public class BallanxSpellBehavior : SpellBehavior
    {
        public GameObject ballanxLobPrefab;
        private PeglinBattleAnimationController _peglin;
        private Animator _animator;

        protected override void OnEnable()
        {
            // Cached here because SpawnSpears runs later, from the lob's event, and needs it.
            _animator = GetComponent<Animator>();
            
            GameObject ballanx = GameObject.Instantiate(ballanxLobPrefab);
            var lob = ballanx.GetComponentInChildren<BallanxLob>();
            lob.maxPointReached.AddListener(SpawnSpears);
        }

        void SpawnSpears()
        {
            transform.position = new Vector3(transform.position.x, 0, transform.position.z);
            _animator.enabled = true;
        }
    }
}
