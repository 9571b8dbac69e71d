using Map;
using Relics;
using UnityEngine;
using Worldmap;

namespace Data.Scenarios
{
    /// <summary>
    /// A dialogue scenario: the conversation it plays, the prerequisites it needs from the run, and
    /// the navigation board shown when it ends.
    /// </summary>
    [CreateAssetMenu(fileName = "New Scenario", menuName = "Scenarios/Scenario")]
    public class MapDataScenario : MapData
    {
        /// <summary>
        /// The conversation played is "Scenario/" + scenarioName.
        /// </summary>
        public string scenarioName;
        public PegLayout navigationPegLayout;
        public GameObject[] scenarioDoodads;

        [Header("Prerequisites")]
        [Tooltip("0 allows every act.")]
        [SerializeField] private int _requiredAct = 0;
        [SerializeField] private int _minimumDeckSize = 0;
        [SerializeField] private int _minimumUpgradeableOrbs = 0;
        [SerializeField] private float _minimumHealth = 0f;
        [SerializeField] private bool _requiresSecretTunnel = false;

        [Header("Dialogue variables filled before the conversation")]
        [SerializeField] private int _randomOrbsToPopulate = 0;
        [SerializeField] private int _upgradeableOrbsToPopulate = 0;

        /// <summary>
        /// Fills the dialogue variables that the conversation reads from the current deck.
        /// </summary>
        public void Init(DeckManager deckManager)
        {
            deckManager.DialoguePopulatePlayerOwnsEgg();
            deckManager.DialoguePopulateNumberOfUpgradeableOrbs();
            if (_randomOrbsToPopulate > 0)
            {
                deckManager.DialoguePopulateRandomOrbs(_randomOrbsToPopulate);
            }
            if (_upgradeableOrbsToPopulate > 0)
            {
                deckManager.DialoguePopulateUpgradableOrbs(_upgradeableOrbsToPopulate);
            }
        }

        /// <summary>
        /// True when the run meets every prerequisite of this scenario.
        /// </summary>
        public bool ValidatePreReqs(MapController mapController, DeckManager deckManager, RelicManager relicManager,
            MapNode node, float playerHealth, float playerMaxHealth)
        {
            if (_requiredAct > 0 && mapController.Act != _requiredAct) return false;
            if (DeckManager.DeckSize < _minimumDeckSize) return false;
            if (_minimumUpgradeableOrbs > 0 && deckManager.GetUpgradeableOrbs().Count < _minimumUpgradeableOrbs) return false;
            if (playerHealth < _minimumHealth) return false;
            if (_requiresSecretTunnel && (node == null || node.secretTunnelConnection == null)) return false;
            return true;
        }

        public override SceneType GetSceneType()
        {
            return SceneType.SCENARIO;
        }
    }
}
