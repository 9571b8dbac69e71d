using System.Collections;
using UnityEngine;

namespace Battle.Attacks
{
    /// <summary>
    /// The visual of a targeted attack, placed on its enemy and enabled by the attack. It raises
    /// OnSpellHit when the strike lands and OnSpellEnded when it is over, then removes itself.
    /// Animation events (SpellHit, SpellEnded) raise them; the set times raise them for a spell
    /// whose clip has no such event. Each is raised once per enable.
    /// </summary>
    public class SpellBehavior : MonoBehaviour
    {
        public delegate void SpellEvent();
        public SpellEvent OnSpellHit;
        public SpellEvent OnSpellEnded;

        [SerializeField] protected AudioClip _spellClip;
        [Tooltip("Seconds from enable to the strike, when no animation event comes first.")]
        [SerializeField] protected float _hitTime = 0.3f;
        [Tooltip("Seconds from enable to the end, when no animation event comes first.")]
        [SerializeField] protected float _endTime = 0.6f;

        protected AudioSource _audioSource;
        private bool _hit;
        private bool _ended;

        public void Initialize(AudioSource audioSource)
        {
            _audioSource = audioSource;
        }

        protected virtual void OnEnable()
        {
            _hit = false;
            _ended = false;
            if (_audioSource != null && _spellClip != null)
            {
                _audioSource.PlayOneShot(_spellClip);
            }
            StartCoroutine(RunSpell());
        }

        protected virtual void OnDisable()
        {
            StopAllCoroutines();
        }

        private IEnumerator RunSpell()
        {
            yield return new WaitForSeconds(_hitTime);
            SpellHit();
            yield return new WaitForSeconds(Mathf.Max(_endTime - _hitTime, 0f));
            SpellEnded();
        }

        /// <summary>Animation event: the strike lands.</summary>
        public void SpellHit()
        {
            if (_hit) return;
            _hit = true;
            OnSpellHit?.Invoke();
        }

        /// <summary>Animation event: the spell is over. A strike not yet raised is raised first.</summary>
        public void SpellEnded()
        {
            if (_ended) return;
            SpellHit();
            _ended = true;
            OnSpellEnded?.Invoke();
            Destroy(gameObject);
        }
    }
}
