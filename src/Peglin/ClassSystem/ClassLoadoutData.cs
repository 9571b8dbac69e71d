/*
 * Asset describing one class's run setup: the class itself, its starting orbs and relics, relic
 * set overrides for each relic category, and orb pools for each rarity plus a scenario pool.
 */
using System.Collections.Generic;
using UnityEngine;
using Relics;

namespace Peglin.ClassSystem
{
    [CreateAssetMenu(fileName = "Class Loadout", menuName = "")]
    public class ClassLoadoutData : ScriptableObject
    {
        public Class Class;
        public List<GameObject> StartingOrbs;
        public List<Relic> StartingRelics;
        public RelicSet CommonRelicOverrides;
        public RelicSet RareRelicOverrides;
        public RelicSet BossRelicOverrides;
        public RelicSet RareScenarioRelicOverrides;
        public RelicSet UnavailableRelicOverrides;
        public OrbPool CommonOrbPool;
        public OrbPool UncommonOrbPool;
        public OrbPool RareOrbPool;
        public OrbPool ScenarioOrbPool;
    }
}
