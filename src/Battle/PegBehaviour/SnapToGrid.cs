using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// Keeps a placed peg on the board grid: while enabled, its position is rounded to the nearest
    /// multiple of gridSize each frame. Moving pegs turn it off.
    /// </summary>
    public class SnapToGrid : MonoBehaviour
    {
        public float gridSize = 0.25f;

        private void Update()
        {
            if (gridSize <= 0f)
            {
                return;
            }

            Vector3 position = transform.position;
            position.x = Mathf.Round(position.x / gridSize) * gridSize;
            position.y = Mathf.Round(position.y / gridSize) * gridSize;
            transform.position = position;
        }
    }
}
