using System.Collections;
using Battle;
using PeglinUI.PostBattle;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Enabled by the battle on victory. It opens the post-battle rewards (the upgrade options canvas),
/// and when they are over sets the board up for navigation: the slots on each side show the room
/// they lead to and a navigation ball is armed. The ball falling into a slot picks the next node
/// and loads the map; a missed ball is re-armed by the battle.
/// </summary>
public class PostBattleController : MonoBehaviour
{
    public GameObject upgradeOptionsCanvas;
    [Tooltip("Played instead of this controller after the final node's battle.")]
    public GameObject winTimeline;

    [SerializeField] private BattleController _battleController;
    [SerializeField] private DeckManager _deckManager;
    [SerializeField] private SlotManager _leftSlotManager;
    [SerializeField] private SlotManager _rightSlotManager;
    [Tooltip("Seconds from victory to the rewards.")]
    [SerializeField] private float _rewardsDelay = 0.5f;

    private bool _navigationStarted;
    private bool _leaving;

    private void OnEnable()
    {
        BattleUpgradeCanvas.OnBattleUpgradeOver += StartNavigation;
        SlotTrigger.onSlotTriggerActivated += HandleSlotTriggerActivated;
        StartCoroutine(OpenRewards());
    }

    private void OnDisable()
    {
        BattleUpgradeCanvas.OnBattleUpgradeOver -= StartNavigation;
        SlotTrigger.onSlotTriggerActivated -= HandleSlotTriggerActivated;
    }

    private IEnumerator OpenRewards()
    {
        yield return new WaitForSeconds(_rewardsDelay);
        // Configured before activation, since the canvas sets its options up in Start.
        upgradeOptionsCanvas.GetComponent<BattleUpgradeCanvas>()
            .ConfigureForPostBattleRewards(_deckManager, _battleController.PlayerHealthController);
        upgradeOptionsCanvas.SetActive(true);
    }

    private void StartNavigation()
    {
        if (_navigationStarted) return;
        _navigationStarted = true;

        // With one way on (or no map, in a test battle) there is nothing to aim at.
        if (StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length <= 1)
        {
            StaticGameData.chosenNextNodeIndex = 0;
            LoadMap();
            return;
        }

        _battleController.PreparePegsForNavigation();

        var child = StaticGameData.currentNode.ChildNodes[0];
        _leftSlotManager.gameObject.SetActive(true);
        _leftSlotManager.ConfigureForNavigation(child.activeIcon, Worldmap.MapNode.GetColorForNodeType(child.RoomType));

        child = StaticGameData.currentNode.RightChild;
        _rightSlotManager.gameObject.SetActive(true);
        _rightSlotManager.ConfigureForNavigation(child.activeIcon, Worldmap.MapNode.GetColorForNodeType(child.RoomType));

        _battleController.ArmNavigationBall();
    }

    /// <summary>Slots 0 and 1 lead to the first child, 3 and up to the last, the middle one to the middle child.</summary>
    private void HandleSlotTriggerActivated(int index)
    {
        if (_leaving || !_battleController.IsNavigating()) return;
        _battleController.NavigationSuccessful();

        int childCount = StaticGameData.currentNode.ChildNodes.Length;
        if (index < 2)
        {
            StaticGameData.chosenNextNodeIndex = 0;
        }
        else if (index > 2)
        {
            StaticGameData.chosenNextNodeIndex = childCount - 1;
        }
        else
        {
            StaticGameData.chosenNextNodeIndex = childCount / 2;
        }
        LoadMap();
    }

    private void LoadMap()
    {
        _leaving = true;
        // After an act's boss, the map goes on to the next act.
        if (StaticGameData.loadNextSceneIndex > 0) Map.MapController.instance.ProceedAfterBattle();
        else SceneManager.LoadScene(string.IsNullOrEmpty(StaticGameData.activeMapScene) ? "ForestMap" : StaticGameData.activeMapScene);
    }
}
