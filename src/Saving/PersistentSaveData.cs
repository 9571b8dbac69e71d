/*
 * Holds the cross-run progress as plain arrays and flags so that DataSerializer can write it into
 * the base store by reflection. The getters hand out the stored arrays themselves, so changing an
 * element changes the data the next save writes.
 */
using ToolBox.Serialization;
using UnityEngine;

namespace Saving
{
    /// <summary>
    /// The cross-run save entry behind PersistentPlayerData, kept in the base store. Class levels
    /// are indexed by Class value; relics are stored as RelicEffect values.
    /// </summary>
    public class PersistentSaveData : SaveObjectData
    {
        /// <summary>
        /// Private fields need [SerializeField] for DataSerializer's field scan to save them.
        /// One-dimensional arrays of int, string and bool are arrays of leaf types, so all of these
        /// qualify.
        /// </summary>
        [SerializeField] private int[] _cruciballLevels;
        [SerializeField] private int[] _unlockedRelics;
        [SerializeField] private string[] _unlockedOrbs;
        [SerializeField] private int[] _queuedRelicUnlocks;
        [SerializeField] private string[] _queuedOrbUnlocks;
        [SerializeField] private bool[] _achievementData;
        [SerializeField] private bool _hasPurchasedFullGameUnlock;

        /// <summary>
        /// DataSerializer.Save stores the entry under this name, so saving a second instance
        /// replaces the first.
        /// </summary>
        public override string Name => PersistentPlayerData.SAVE_KEY;
        public int[] CruciballLevels => _cruciballLevels;
        public int[] UnlockedRelics => _unlockedRelics;
        public string[] UnlockedOrbs => _unlockedOrbs;
        public int[] QueuedRelicUnlocks => _queuedRelicUnlocks;
        public string[] QueuedOrbUnlocks => _queuedOrbUnlocks;
        /// <summary>
        /// Null on saves written before achievements were stored.
        /// </summary>
        public bool[] AchievementData { get => _achievementData; set => _achievementData = value; }
        public bool HasPurchasedFullGameUnlock => _hasPurchasedFullGameUnlock;

        /// <summary>
        /// Loading may skip this constructor, because the class has no parameterless one and
        /// DataSerializer then creates it uninitialized. Any field missing from the file stays null
        /// or false.
        /// </summary>
        public PersistentSaveData(int[] cruciballLevels, int[] unlockedRelics, string[] unlockedOrbs,
            int[] queuedRelicUnlocks, string[] queuedOrbUnlocks, bool[] achievementData,
            bool hasPurchasedFullGameUnlock) : base(false, DataSerializer.SaveType.BASE)
        {
            _cruciballLevels = cruciballLevels;
            _unlockedRelics = unlockedRelics;
            _unlockedOrbs = unlockedOrbs;
            _queuedRelicUnlocks = queuedRelicUnlocks;
            _queuedOrbUnlocks = queuedOrbUnlocks;
            _achievementData = achievementData;
            _hasPurchasedFullGameUnlock = hasPurchasedFullGameUnlock;
        }
    }
}
