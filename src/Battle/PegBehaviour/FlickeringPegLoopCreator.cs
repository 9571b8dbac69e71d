/*
 * On Awake it sets the start delays of all child flickering pegs, including inactive ones, so they
 * fade in staggered groups. It also sets both random pauses to zero.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class FlickeringPegLoopCreator : MonoBehaviour
    {
        public int numRunners = 4;

        private void Awake()
        {
            FlickeringPeg[] pegArray = GetComponentsInChildren<FlickeringPeg>(true);
            // With fadeTime 0.8, 8 pegs and 4 runners, the step is 0.8 / 8 × 4 × 2 = 0.8 s. The
            // pegId is idx % 2, so the delays alternate between 0 s and 0.8 s.
            float fullPegFadeCycleTime = pegArray[0].fadeTime / pegArray.Length * numRunners * 2;
            int idx = 0;
            foreach (FlickeringPeg peg in pegArray)
            {
                int pegId = idx % (pegArray.Length / numRunners);
                peg.initialDelay = pegId * fullPegFadeCycleTime;
                peg.minDelay = peg.maxDelay = 0;
                idx++;
            }
        }
    }
}
