// Stand-in for the engine's line and trail renderers (UnityEngine.LineRenderer, TrailRenderer): the
// line's points and the trail's emitting state are held; nothing is drawn.
using System;

namespace UnityEngine
{
    public partial class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] _positions = new Vector3[0];

        public Color startColor = Color.white;
        public Color endColor = Color.white;

        /// <summary>Growing keeps the existing points (new ones at zero); shrinking drops the last ones.</summary>
        public int positionCount
        {
            get { return _positions.Length; }
            set
            {
                Vector3[] resized = new Vector3[Math.Max(0, value)];
                Array.Copy(_positions, resized, Math.Min(_positions.Length, resized.Length));
                _positions = resized;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return _positions[index];
        }

        /// <summary>Sets the first points, as many as positionCount allows.</summary>
        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
        }
    }

    public partial class TrailRenderer : Renderer
    {
        public bool emitting = true;

        /// <summary>Wipes the trail drawn so far; no trail points are kept here, so nothing is left to wipe.</summary>
        public void Clear()
        {
        }
    }
}
