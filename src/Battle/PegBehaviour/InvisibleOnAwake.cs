/*
 * Sets the sprite's alpha to zero on Awake and keeps its colour, so it starts fully transparent.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class InvisibleOnAwake : MonoBehaviour
    {
        private void Awake()
        {
            var rend = GetComponent<SpriteRenderer>();
            var color = rend.color;
            color.a = 0f;
            rend.color = color;
        }
    }
}
