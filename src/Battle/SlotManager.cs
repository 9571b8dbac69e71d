using UnityEngine;

namespace Battle
{
    /// <summary>
    /// One side's group of navigation slots (its child SlotTriggers): configured with the icon and
    /// colour of the room that side leads to.
    /// </summary>
    public class SlotManager : MonoBehaviour
    {
        public void ConfigureForNavigation(Sprite icon, Color color)
        {
            foreach (SlotTrigger slot in GetComponentsInChildren<SlotTrigger>(true))
            {
                slot.gameObject.SetActive(true);
                if (slot.icon != null)
                {
                    slot.icon.sprite = icon;
                    slot.icon.color = color;
                }
            }
        }
    }
}
