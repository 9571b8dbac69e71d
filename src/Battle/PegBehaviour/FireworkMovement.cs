/*
 * Switches on a row of objects one more at a time on a fixed timer, then switches them all off and
 * starts again. It only touches the objects when the step changes.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class FireworkMovement : MonoBehaviour
    {
        public GameObject[] gameObjects;
        public float timeBetweenToggle = 0.8f;
        public int prevActiveIndex;
        void Update()
        {
            // With 3 objects and 0.8 s steps, the index is -1 (all off) for 0–0.8 s, then 0, 1 and
            // 2 (all on), and at 3.2 s it wraps back to -1.
            int actualIndex = Mathf.FloorToInt(Time.time / timeBetweenToggle) % (gameObjects.Length+1) - 1;
            if (actualIndex != prevActiveIndex)
            {
                ToggleGameObjects(actualIndex);
                prevActiveIndex = actualIndex;
            }
        }

        void ToggleGameObjects(int index)
        {
            for (int i = 0; i < gameObjects.Length; i++)
            {
                gameObjects[i].SetActive(i <= index);
            }
        }
    }
}
