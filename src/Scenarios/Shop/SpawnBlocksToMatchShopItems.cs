/*
 * Places peg blocks on the pegboard for unsold shop items. Each array slot maps to an evenly
 * spaced x position across pegboardWidth, a block is spawned only for non-null slots, and each row
 * sits at a fixed offset from the remove-orb row's y.
 */
using Battle.PegBehaviour;
using UnityEngine;

namespace Scenarios.Shop
{
    public class SpawnBlocksToMatchShopItems : MonoBehaviour
    {
        [Header("Prefabs")]
        public PegBlock orbPegBlockPrefab;
        public PegBlock relicPegBlockPrefab;

        [Header("References")] 
        public GameObject removeOrbRow;
        
        [Header("Variables")]
        public float pegboardWidth = 16;
        public float orbBlockYOffset;
        public float relicBlockYOffset = -2;

        private float removeOrbYPos;
    
        // Start is called before the first frame update
        void Start()
        {
            // Must run before any spawn, since every block's y is measured from this value.
            removeOrbYPos = removeOrbRow.transform.position.y;
        }

        public void SpawnOrbBlocks(IPurchasableItem[] orbs)
        {
            SpawnBlocks(orbs, orbPegBlockPrefab, orbBlockYOffset);
        }

        public void SpawnRelicBlocks(IPurchasableItem[] relics)
        {
            SpawnBlocks(relics, relicPegBlockPrefab, relicBlockYOffset);
        }
    
        private void SpawnBlocks(IPurchasableItem[] items, PegBlock prefab, float yOffset)
        {
            int numBlocks = items.Length;
            float blockWidth = prefab.width;
            float gap;
            float startXPos;
        
            // Calculate gap and starting x position depending on whether numBlocks is even (or one) or odd
            if (numBlocks % 2 == 0 || numBlocks == 1)
            {
                gap = (pegboardWidth + blockWidth) / (numBlocks + 1);
                startXPos = (pegboardWidth + blockWidth) * -0.5f + gap;
            }
            else
            {
                gap = (pegboardWidth - blockWidth) / (numBlocks - 1);
                startXPos = (pegboardWidth - blockWidth) * -0.5f;
            }

            foreach (IPurchasableItem item in items)
            {
                if(item != null)
                {
                    PegBlock block = Instantiate(prefab, transform);
                    block.transform.position = new Vector3(startXPos, removeOrbYPos + yOffset);
                }

                // x advances even for null slots, so the remaining blocks keep their item's
                // column.
                startXPos += gap;
            }
        }

        public void ToggleRemoveOrbRow(bool orbRemoved)
        {
            // The row is hidden once an orb has been removed in this shop.
            removeOrbRow.SetActive(!orbRemoved);
        }
    }
}
