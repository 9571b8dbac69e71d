/*
 * Sets up a run when the scene starts. It resets max health, applies the cruciball max-HP cut and
 * fills current health. For a new game it then builds the deck and starting relics and offers
 * three common relics. Otherwise it builds the deck from the initial deck data and goes straight
 * to the map scene. In the new-game path, ChooseRelic opens a confirmation panel, AddRelic takes
 * the shown relic, and SkipRelic declines. Both AddRelic and SkipRelic end by fading out the
 * choice canvas and loading the map.
 */
using System.Collections.Generic;
using Cruciball;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using PeglinUI.PostBattle;
using Relics;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameInit : MonoBehaviour
{
	[Header("Player SO Vars")]
	public FloatVariable playerHealth;
	public FloatVariable maxPlayerHealth;
	[Header("Managers")]
	[SerializeField] private CruciballManager _cruciballManager;
	[SerializeField] private DeckData _initialDeck;
	[SerializeField] private DeckManager _deckManager;
	[SerializeField] private RelicManager _relicManager;
	[Header("SceneObjects")]
	[SerializeField] private GameObject _chooseRelicCanvas;
	[SerializeField] private float _chooseRelicCanvasFadeInTime = 2;
	[SerializeField] private float _chooseRelicCanvasFadeOutTime = 1;
	[SerializeField] private RelicIcon[] _chooseRelicIcons;
	[SerializeField] private UpgradeConfirmationPanel _upgradeConfirmationPanel;
	[Header("Load Data")]
	[SerializeField] private LoadMapData LoadData;
	public static string BOSS_STREAK_PREF_STRING = "ReachedBossStreak";

	private List<Relic> _chosenRelics;
	
	/// <summary>
	/// SkipRelic sets this to false, and AddRelic also runs SkipRelic. After that, further clicks
	/// during the fade-out do nothing.
	/// </summary>
	private bool _relicsAvailable = true;
	private int _chosenIndex;
	private void Start()
	{
		Input.multiTouchEnabled = false;
		// Without both variables the whole setup is skipped, leaving the deck, relics and scene
		// untouched.
		if (playerHealth == null || maxPlayerHealth == null)
		{
			Debug.LogError("Player health vars aren't set in GameInit!");
			return;
		}
		
		maxPlayerHealth.Reset();
		
		// Example: a reset max of 100 becomes 80 when the cut applies. A max of 63 gives 50.4,
		// which rounds to 50.
		var baseMaxPlayerHealth = maxPlayerHealth.Value;
		if (_cruciballManager.ShouldReduceMaxHP())
		{
			maxPlayerHealth.Set(Mathf.RoundToInt(baseMaxPlayerHealth * 0.8f));
		}
		// Current health is set after the cut, so a run starts at full health.
		playerHealth.Set(maxPlayerHealth.Value);
		var persistentUI = GameObject.FindGameObjectWithTag("PersistentUI");
		var persistUiCanvases = persistentUI.GetComponent<CanvasGroup>();

		// These static fields carry over between scenes, so they are cleared before either path
		// runs.
		StaticGameData.hasReachedBoss = false;
		StaticGameData.specificNodeOverride = null;
		StaticGameData.relicRarityOverride = RelicRarity.NONE;
		if (LoadData.NewGame)
		{
			_relicManager.Reset();

			_relicManager.SetupInternalRelicPools();
			
			//Clear run-based data
			StaticGameData.totalFloorCount = 0;

			// Preset starting orbs, when set, replace the default deck. The list is copied before
			// being handed over.
			if (StaticGameData.StartingOrbs != null)
			{
				_deckManager.InstantiateDeck(new List<GameObject>(StaticGameData.StartingOrbs));
			}
			else
			{
				_deckManager.InstantiateDeck();	
			}

			if (StaticGameData.StartingRelics != null)
			{
				foreach (Relic relic in StaticGameData.StartingRelics)
				{
					_relicManager.AddRelic(relic);
				}
			}
			
			// Extra stones and the cursed orb are added after the base deck is built, so they join
			// whichever deck was chosen above.
			for (int i = 0; i < _cruciballManager.AdditionalStarterStones(); i++)
			{
				_deckManager.AddOrbToDeck(_cruciballManager.stonePrefab.gameObject);
			}

			if (_cruciballManager.ShouldAddCursedOrb())
			{
				_deckManager.AddOrbToDeck(_cruciballManager.dudOrb1Prefab.gameObject);
			}
			_chooseRelicCanvas.GetComponent<CanvasGroup>().DOFade(1, _chooseRelicCanvasFadeInTime);
			// The persistent UI is forced to start at alpha 0 and fades in together with the relic
			// canvas.
			persistUiCanvases.DOFade(1, _chooseRelicCanvasFadeInTime).From(0);

			_chosenRelics = new List<Relic>(_relicManager.GetMultipleRelicsOfRarity(3, RelicRarity.COMMON, true));

			// Icons are filled only for as many relics as were returned, so the icon array must
			// hold at least that many entries.
			for (var i = 0; i < _chosenRelics.Count; i++)
			{
				_chooseRelicIcons[i].SetRelic(_chosenRelics[i]);
			}
		}
		else
		{
			_deckManager.InstantiateDeck(_initialDeck.Balls);
			_relicManager.Reset();
			persistUiCanvases.alpha = 1;
			LoadMapScene();
		}
	}

	public void ChooseRelic(int chosenIndex = 0)
	{
		if (_relicsAvailable)
		{
			// The index is kept so that AddRelic later adds the same relic the panel showed.
			_chosenIndex = chosenIndex;
			_upgradeConfirmationPanel.gameObject.SetActive(true);
			_upgradeConfirmationPanel.PopulateDataForRelic(_chosenRelics[chosenIndex]);
		}
	}
	
	public void AddRelic()
	{
		if (_relicsAvailable)
		{
			_upgradeConfirmationPanel.gameObject.SetActive(false);
			_relicManager.AddRelic(_chosenRelics[_chosenIndex]);
			SkipRelic();
		}
	}
	
	public void SkipRelic()
	{
		// Hides any open relic tooltip, then disables the canvas raycaster so no button can be
		// clicked while the canvas fades out.
		RelicIcon.HideTooltip.Invoke(false);
		_relicsAvailable = false;
		var canvasGroup = _chooseRelicCanvas.GetComponent<CanvasGroup>();
		canvasGroup.GetComponent<GraphicRaycaster>().enabled = false;
		// The map scene loads only once the fade finishes.
		canvasGroup.DOFade(0, _chooseRelicCanvasFadeOutTime).onComplete += LoadMapScene;
	}

	private void LoadMapScene()
	{
		SceneManager.LoadScene(LoadData.SceneToLoad);
	}
}
