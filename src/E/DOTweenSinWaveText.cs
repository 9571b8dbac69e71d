using DG.Tweening;
using TMPro;
using UnityEngine;

namespace E
{
    /// <summary>
    /// Floats a label up and down on a sine wave while enabled (the title's play label, while it is
    /// the only way to start). Disabling it stops the wave and puts the label back where it rests.
    /// </summary>
    public class DOTweenSinWaveText : MonoBehaviour
    {
        /// <summary>
        /// The label to move; empty means the first text at or under this object, else this object.
        /// </summary>
        [SerializeField] TMP_Text _text;
        [SerializeField] float _amplitude = 3f;
        /// <summary>
        /// Seconds from one crest to the other; a full wave takes twice as long.
        /// </summary>
        [SerializeField] float _halfPeriod = 0.6f;

        private Transform _target;
        private float _restY;
        private Tween _wave;

        private void OnEnable()
        {
            if (_target == null)
            {
                if (_text == null)
                {
                    _text = GetComponentInChildren<TMP_Text>();
                }
                _target = _text != null ? _text.transform : transform;
            }
            _restY = _target.localPosition.y;
            // An in-out sine ease between the two crests, played back and forth, traces a sine
            // around the resting height.
            _wave = _target.DOLocalMoveY(_restY - _amplitude, _halfPeriod).From(_restY + _amplitude).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        }

        private void OnDisable()
        {
            if (_wave != null)
            {
                _wave.Kill();
                _wave = null;
            }
            if (_target != null)
            {
                Vector3 position = _target.localPosition;
                position.y = _restY;
                _target.localPosition = position;
            }
        }
    }
}
