/*
 * Drives a navigation-only pachinko board that picks the next map node. Initialize spawns an orb
 * at the start point. PrepareForNavigation arms it and fills the left and right slots with the
 * current node's first and right child. When a slot trigger fires, the choice is recorded in
 * StaticGameData and the scene fades back to the map. Until a slot is hit, each destroyed ball is
 * replaced by a fresh armed one with the previous aim. FadeAndLoad and LoadSelectedScene can also
 * be called directly to fade to a named scene or back to the active map.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NavOnlyController : MonoBehaviour
{
	[SerializeField] private Relics.RelicManager _relicManager;
	[SerializeField] private GameObject _navigationOrb;
	[SerializeField] private Transform _ballStartTransform;
	[SerializeField] private Battle.SlotManager _leftSlotManager;
	[SerializeField] private Battle.SlotManager _rightSlotManager;
	[SerializeField] private float _fadeTime = 0.65f;
	private GameObject _ball;
	/// <summary>
	/// Set on the first slot hit and not cleared in this class. This stops further ball respawns
	/// once a choice is made.
	/// </summary>
	private bool _navStarted;
	private string _selectedScene;
	private PredictionManager _predictionManager;
	private void OnEnable()
	{
		PachinkoBall.OnPachinkoBallDestroyed += PachinkoBallDestroyed;
		SlotTrigger.onSlotTriggerActivated += HandleSlotTriggerActivated;
	}

	private void OnDisable()
	{
		PachinkoBall.OnPachinkoBallDestroyed -= PachinkoBallDestroyed;
		SlotTrigger.onSlotTriggerActivated -= HandleSlotTriggerActivated;
	}

	public void Initialize()
	{
		_ball = Instantiate(_navigationOrb, _ballStartTransform.position, Quaternion.identity);
		_predictionManager = FindObjectOfType<PredictionManager>();
		_ball.GetComponent<PachinkoBall>().Init(_relicManager, Vector2.zero, _predictionManager);
	}

	public void PrepareForNavigation()
	{
		_ball.GetComponent<PachinkoBall>().Arm();
		_ball.GetComponent<TrajectorySimulation>().enabled = true;
		// With fewer than two child nodes there is nothing to choose between. The board is skipped
		// and the map loads at once, without a fade.
		if (StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length <= 1)
		{
			Debug.LogWarning("In Nav with no node data.");
			//Something has gone wrong!!
			LoadSelectedScene();
			return;
		}

		
		//Left Side
		var child = StaticGameData.currentNode.ChildNodes[0];
		_leftSlotManager.gameObject.SetActive(true);
		_leftSlotManager.ConfigureForNavigation(child.activeIcon,
			Worldmap.MapNode.GetColorForNodeType(child.RoomType));
		
		//Right Side
		child = StaticGameData.currentNode.RightChild;
		_rightSlotManager.gameObject.SetActive(true);
		_rightSlotManager.ConfigureForNavigation(child.activeIcon,
			Worldmap.MapNode.GetColorForNodeType(child.RoomType));
	}
	
	private void PachinkoBallDestroyed(PachinkoBall pachinkoBall)
	{
		if (!_navStarted)
		{
			//Recycle a ball!
			var aimVector = _ball.GetComponent<PachinkoBall>().aimVector;
			_ball = Instantiate(_navigationOrb, _ballStartTransform.position, Quaternion.identity);
			_ball.GetComponent<PachinkoBall>().Init(_relicManager, aimVector, _predictionManager);
			_ball.GetComponent<PachinkoBall>().Arm();
			_ball.GetComponent<TrajectorySimulation>().enabled = true; 
		}
	}

	private void HandleSlotTriggerActivated(int index)
	{
		_navStarted = true;
		// Slots below 2 pick the first child and slots above 2 pick the last child. Slot 2 leaves
		// chosenNextNodeIndex as it was. Example: with three children, slot 4 sets the index to 2.
		if (index < 2)
		{
			StaticGameData.chosenNextNodeIndex = 0;
		} else if (index > 2)
		{
			StaticGameData.chosenNextNodeIndex = StaticGameData.currentNode.ChildNodes.Length-1;
		}

		// No scene is passed here, so the load falls back to the active map scene.
		FadeAndLoad();
	}

	public void FadeAndLoad(string selectedScene = null, float fadeTime = -1)
	{
		_selectedScene = selectedScene;
		// A fade time of zero or less, including the default -1, uses the inspector value.
		fadeTime = fadeTime > 0 ? fadeTime : _fadeTime;
		var curtain = GameObject.FindGameObjectWithTag("Curtain")?.GetComponent<Image>();
		if (curtain == null)
		{
			Debug.LogWarning("Nav controller trying to navigate with a missing curtain fade!");
			return;
		}
		
		curtain.enabled = true;
		// Stops any earlier tween on the curtain before this fade starts, so that tween's
		// completion does not also trigger a load.
		curtain.DOKill();
		PauseMenu.PauseBlock = true; //Don't let the player Pause while fading
		curtain.DOFade(1, fadeTime).From(0).onComplete += LoadSelectedScene;
	}

	public void LoadSelectedScene()
	{
		// Lifts the pause block set by FadeAndLoad. This method is also called directly from
		// PrepareForNavigation, where no fade ran.
		PauseMenu.PauseBlock = false;
		if (_selectedScene != null)
		{
			SceneManager.LoadScene(_selectedScene);
			return;
		}
		
		//If we're coming from Treasure/Scenario Nodes, the activeMapScene variable hasn't been cleared yet!
		if (StaticGameData.activeMapScene == null || StaticGameData.activeMapScene == "")
		{
			Debug.LogWarning("No active map set in treasure/scenario room!");
			SceneManager.LoadScene("ForestMap");
		}
		else
		{
			SceneManager.LoadScene(StaticGameData.activeMapScene);
		}
		
	}
}
