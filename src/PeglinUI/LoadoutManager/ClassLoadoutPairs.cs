using System;
using Peglin.ClassSystem;

namespace PeglinUI.LoadoutManager
{
    /// <summary>
    /// Pairs a class with its loadout, as listed in the loadout manager.
    /// </summary>
    [Serializable]
    public class ClassLoadoutPairs
    {
        public Class Class;
        public ClassLoadoutData Loadout;
    }
}
