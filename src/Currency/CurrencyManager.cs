namespace Currency
{
    /// <summary>
    /// The player's gold for the run. It lives outside any scene, so the map, battles and shops all
    /// see the same amount; the map saves and restores it with its own data.
    /// </summary>
    public class CurrencyManager
    {
        /// <summary>
        /// Both events get the gold before the change, the signed change (negative when gold is
        /// removed) and whether it was silent. A silent change is shown at once, without the
        /// floating change text.
        /// </summary>
        public delegate void GoldChanged(int originalAmount, int amountChange, bool silent);

        public static GoldChanged OnGoldAdded;
        public static GoldChanged OnGoldRemoved;

        private static CurrencyManager _instance;
        public static CurrencyManager Instance => _instance ?? (_instance = new CurrencyManager());

        private int _goldAmount;

        public int GoldAmount => _goldAmount;

        private CurrencyManager()
        {
        }

        /// <summary>
        /// Equal gold counts as affordable.
        /// </summary>
        public bool CanAfford(int cost)
        {
            return _goldAmount >= cost;
        }

        /// <summary>
        /// Starting gold (a new map or a loaded save) is added silently.
        /// </summary>
        public void AddGold(int amount, bool starting = false)
        {
            if (amount <= 0)
            {
                return;
            }
            int original = _goldAmount;
            _goldAmount += amount;
            OnGoldAdded?.Invoke(original, amount, starting);
        }

        /// <summary>
        /// Gold never goes below zero: removing more than is held takes what there is, and the
        /// event reports the amount actually taken.
        /// </summary>
        public void RemoveGold(int amount, bool silent = false)
        {
            int removed = amount < _goldAmount ? amount : _goldAmount;
            if (removed <= 0)
            {
                return;
            }
            int original = _goldAmount;
            _goldAmount -= removed;
            OnGoldRemoved?.Invoke(original, -removed, silent);
        }

        public void ClearGold()
        {
            RemoveGold(_goldAmount, true);
        }
    }
}
