/*
 * Pairs an orb prefab with a count and raises OnAmountChanged on every set, including the
 * constructor's first one.
 */
using UnityEngine;

namespace PeglinUI.LoadoutManager
{
    public class LoadoutOrbData
    {
        private int _amount;
        public GameObject orbPrefab;

        public int Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                _amount = value;
                // Fires even when the value does not change, and has no listener during
                // construction.
                OnAmountChanged?.Invoke(_amount);
            }
        }

        public delegate void AmountChanged(int amt);
        public AmountChanged OnAmountChanged;

        public LoadoutOrbData(GameObject orbPrefab, int amount)
        {
            this.orbPrefab = orbPrefab;
            Amount = amount;
        }
    }
}
