/*
 * Base for minigame slot choosers: a slot count plus a trigger handler for each slot index.
 */
using UnityEngine;

namespace Peglin
{
    public abstract class PegMinigameChooser : MonoBehaviour
    {
        public abstract void HandleSlotTriggerActivated(int index);
        public abstract int GetNumberOfSlots();
    }
}
