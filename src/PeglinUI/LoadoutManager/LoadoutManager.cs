/*
 * Manages the starting orbs and relics of the selected class on the character select screen and
 * hands them to StaticGameData for a new run. Class changes from characterSelectController look up
 * the matching ClassLoadoutPairs entry and, unless a custom loadout exists, reset StartingOrbs and
 * StartingRelics to that class's defaults, then refill the relic and orb pools. The orb and relic
 * editor panels raise accept and cancel events, which this class turns back into the lists before
 * redrawing the icons. OnEnable snapshots the lists so that Cancel can restore them.
 */
using System.Collections.Generic;
using Battle.Enemies;
using Cruciball;
using DG.Tweening;
using Peglin.Achievements;
using Peglin.ClassSystem;
using PeglinUI.MainMenu;
using Relics;
using Rewired.Integration.UnityUI;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
	public class LoadoutManager : MonoBehaviour
	{
		/// <summary>
		/// Set by ClassChange, and stays null until some ClassLoadoutPairs entry matches a class.
		/// </summary>
		public ClassLoadoutData SelectedClassLoadout { get; protected set; }
		
		[Header("Prefab refs")]
		[FormerlySerializedAs("loadoutOrbImagePrefab")] public GameObject loadoutImagePrefab;
		
		[Header("Scene Refs")]
		public Camera cam;
		public float canvasFadeTime = 0.6f;
		
		public CharacterSelectController characterSelectController;
		public CanvasGroup characterSelectCanvasGroup;
		
		public CanvasGroup loadoutBaseDisplayCanvasGroup;
		public int objectsPerLine = 5;
		
		[FormerlySerializedAs("imageCarousel")] public ImageCarousel orbImagesCarousel;
		public ImageCarousel relicImagesCarousel;

		public HorizontalLayoutGroup orbImagesContainer;
		public HorizontalLayoutGroup relicImagesContainer;

		public GameObject loadoutBasePanel;
		public LoadoutEditorOrbs orbLoadoutEditorPanel;
		public LoadoutEditorRelics relicLoadoutEditorPanel;

		public GameObject customLoadoutWarning;
		/// <summary>
		/// Snapshots taken in OnEnable; Cancel restores StartingOrbs, StartingRelics and
		/// _hasCustomLoadout from them.
		/// </summary>
		private List<GameObject> _originalStartingOrbs = new List<GameObject>();
		private List<Relic> _originalStartingRelics = new List<Relic>();
		private bool _originalHasCustomLoadout;
		/// <summary>
		/// Holds one entry per distinct orb name, rebuilt by PopulateOrbUI. The orb editor receives
		/// these same objects.
		/// </summary>
		private List<LoadoutOrbData> _startingOrbData = new List<LoadoutOrbData>();

		[Header("ScriptableObject Refs")] [SerializeField]
		private OrbPool _availableOrbs;
		[SerializeField] private OrbPool _specialOrbs;
		[SerializeField] private RelicSet _globalRelics;
		[SerializeField] private RelicManager _relicManager;
		
		[SerializeField] private DeckManager _deckManager;
		[SerializeField] private CruciballManager _cruciballManager;

		public CruciballParticleToggle CruciballParticleSystem;

		[Header("Class Loadouts")] public ClassLoadoutPairs[] ClassLoadouts;

		public GameObject editOrbsButton;
		
		private Class selectedClass;
		
		[HideInInspector]
		public List<GameObject> StartingOrbs;

		[HideInInspector] 
		public List<Relic> StartingRelics; 
		
		private RewiredEventSystem _rewiredEventSystem;
		
		/// <summary>
		/// Set by either editor's accept, cleared only by DefaultLoadout, and restored by Cancel.
		/// While true, class changes keep the current lists and AddStartingOrbs uses StartingOrbs.
		/// </summary>
		private bool _hasCustomLoadout;

		private void Awake()
		{
			// Cleared before the first class fills the pools, not after.
			_relicManager.ResetRelicPools();
			// Runs before the OnSelectedClassChanged subscription, so the lists already hold
			// Peglin's defaults when a Peglin pair exists.
			ClassChange(Class.Peglin);
			characterSelectController.isInLoadoutShowcase = false;
			characterSelectController.OnSelectedClassChanged += ClassChange;
			
			_rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
			
			orbLoadoutEditorPanel.OnAcceptButtonClicked += SaveStartingOrbsAndSwitchToBaseLoadout;
			orbLoadoutEditorPanel.OnCancelButtonClicked += ReturnToBaseLoadoutFromOrbEditor;
			relicLoadoutEditorPanel.OnAcceptButtonClicked += SaveRelicsAndSwitchToBaseLoadout;
			relicLoadoutEditorPanel.OnCancelButtonClicked += ReturnToBaseLoadoutFromRelicEditor;

			// Publishes the whole loadout table to StaticGameData.
			StaticGameData.classLoadouts = ClassLoadouts;
		}

		private void OnDestroy()
		{
			characterSelectController.OnSelectedClassChanged -= ClassChange;
			orbLoadoutEditorPanel.OnAcceptButtonClicked -= SaveStartingOrbsAndSwitchToBaseLoadout;
			orbLoadoutEditorPanel.OnCancelButtonClicked -= ReturnToBaseLoadoutFromOrbEditor;
			relicLoadoutEditorPanel.OnAcceptButtonClicked -= SaveRelicsAndSwitchToBaseLoadout;
			relicLoadoutEditorPanel.OnCancelButtonClicked -= ReturnToBaseLoadoutFromRelicEditor;
		}

		private void OnEnable()
		{
			// Awake has already filled the lists through ClassChange, since Awake runs before the
			// first OnEnable.
			_originalStartingOrbs.Clear();
			_originalStartingOrbs.AddRange(StartingOrbs);
			
			_originalStartingRelics.Clear();
			_originalStartingRelics.AddRange(StartingRelics);
			_originalHasCustomLoadout = _hasCustomLoadout;
			
			EventSystem.current.SetSelectedGameObject(editOrbsButton);
		}

		public void SetupDataForNewGame()
		{
			// A custom loadout turns achievements off for the run.
			AchievementManager.AchievementsOn = !_hasCustomLoadout;
			AddStartingOrbs();
			AddStartingRelics();
		}

		private void ClassChange(SelectableCharacter character)
		{
			ClassChange(character.characterClass);
		}

		/// <summary>
		/// Checks every pair. If several pairs share a class, each match re-runs the setup and the
		/// last one wins; with no match, nothing changes.
		/// </summary>
		private void ClassChange(Class cl)
		{
			foreach (ClassLoadoutPairs pair in ClassLoadouts)
			{
				if (pair.Class == cl)
				{
					selectedClass = cl;
					SelectedClassLoadout = pair.Loadout;
					
					if (!_hasCustomLoadout)
					{
						if (StartingOrbs == null)
						{
							StartingOrbs = new List<GameObject>();
						}
						
						// Clearing and refilling keeps the same list instances that the relic
						// editor and other callers hold.
						StartingOrbs.Clear();
						StartingOrbs.AddRange(SelectedClassLoadout.StartingOrbs);
						
						
						if (StartingRelics == null)
						{
							StartingRelics = new List<Relic>();
						}
						
						StartingRelics.Clear();
						StartingRelics.AddRange(SelectedClassLoadout.StartingRelics);
					}
					
					SetupLoadout();
				}
			}
		}

		/// <summary>
		/// Rebuilds the orb icons with one icon per distinct orb name and a count. Example: [A, A,
		/// B] gives A×2 and B×1, which makes two icons and two _startingOrbData entries.
		/// </summary>
		private void PopulateOrbUI(List<GameObject> orbsToPopulate)
		{
			_startingOrbData.Clear();
			
			foreach (Transform child in orbImagesContainer.transform)
			{
				// Destroy takes effect at the end of the frame, so the old icons still exist while
				// the new ones are added.
				Destroy(child.gameObject);
			}
			
			Dictionary<string, LoadoutOrbData> uniqueOrbs = new Dictionary<string, LoadoutOrbData>();

			List<GameObject> newOrbImages = new List<GameObject>();
			foreach (GameObject orb in orbsToPopulate)
			{
				// Grouping is by GameObject name, so two different prefabs with the same name
				// merge into one entry.
				if (uniqueOrbs.ContainsKey(orb.name))
				{
					uniqueOrbs[orb.name].Amount++;
				}
				else
				{
					LoadoutOrbData data = new LoadoutOrbData(orb, 1);
					uniqueOrbs.Add(orb.name, data);
				}
			}

			foreach (LoadoutOrbData data in uniqueOrbs.Values)
			{
				LoadoutIcon li = Instantiate(loadoutImagePrefab, orbImagesContainer.transform).GetComponent<LoadoutIcon>();
				li.InitializeOrb(data.orbPrefab, data.Amount);
				newOrbImages.Add(li.gameObject);
				
				_startingOrbData.Add(data);
			}
            
			orbImagesCarousel.Initialize(newOrbImages);
		}

		/// <summary>
		/// Makes one icon per relic, including duplicates, with no grouping as in the orb case.
		/// </summary>
		private void PopulateRelicUI(List<Relic> startingRelics)
		{
			// The carousel's Initialize destroys the icons it held, so the old relic icons do not
			// stack up in relicImagesContainer.
			List<GameObject> newRelicImages = new List<GameObject>();
			foreach (Relic relic in startingRelics)
			{
				LoadoutIcon li = Instantiate(loadoutImagePrefab, relicImagesContainer.transform).GetComponent<LoadoutIcon>();
				li.InitializeRelic(relic);
				newRelicImages.Add(li.gameObject);
			}
			
			relicImagesCarousel.Initialize(newRelicImages);
		}

		/// <summary>
		/// Calls _relicManager's own PopulateRelicPools, not the method below. Only the relics are
		/// published to StaticGameData here; the orbs are published in SetupDataForNewGame.
		/// </summary>
		private void SetupLoadout()
		{
			_relicManager.PopulateRelicPools(selectedClass);
			
			_deckManager.SetupClassOrbPools(selectedClass);
			AddStartingRelics();
		}

		/// <summary>
		/// Sorts each global relic into the pool for its final rarity after class overrides.
		/// Rarities outside the five cases are skipped, and relics are added without checking what
		/// is already in the pool.
		/// </summary>
		public void PopulateRelicPools()
		{
			foreach (Relic r in _globalRelics.relics)
			{
				switch (GetFinalRarityForRelic(r))
				{
					case RelicRarity.COMMON:
						_relicManager.CommonRelicPool.Add(r);
						break;
					case RelicRarity.RARE:
						_relicManager.RareRelicPool.Add(r);
						break;
					case RelicRarity.BOSS:
						_relicManager.BossRelicPool.Add(r);
						break;
					case RelicRarity.NONE:
						_relicManager.RareScenarioRelicPool.Add(r);
						break;
					case RelicRarity.UNAVAILABLE:
						_relicManager.UnavailableRelicPool.Add(r);
						break;

				}
			}
		}

		/// <summary>
		/// Restores the class defaults, redraws both carousels and clears the custom flag.
		/// </summary>
		public void DefaultLoadout()
		{
			StartingOrbs.Clear();
			StartingOrbs.AddRange(SelectedClassLoadout.StartingOrbs);
			
			StartingRelics.Clear();
			StartingRelics.AddRange(SelectedClassLoadout.StartingRelics);
			
			PopulateOrbUI(StartingOrbs);
			PopulateRelicUI(StartingRelics);
			
			_hasCustomLoadout = false;
		}

		public void Cancel()
		{
			StartingOrbs.Clear();
			StartingOrbs.AddRange(_originalStartingOrbs);
			
			StartingRelics.Clear();
			StartingRelics.AddRange(_originalStartingRelics);
			
			_hasCustomLoadout = _originalHasCustomLoadout;
			
			// Cancel restores the OnEnable snapshot first, so the fade back and the warning
			// reflect the restored flag.
			ReturnFromLoadoutSelection();
		}

		public void MoveToLoadoutSelection()
		{
			CruciballParticleSystem.DisableSystem();
			// The icons are built before the fade, so they are ready when SwitchToLoadoutCanvas
			// shows the loadout canvas.
			PopulateOrbUI(StartingOrbs);
			PopulateRelicUI(StartingRelics);
			
			Sequence seq = DOTween.Sequence();
			// The loadout canvas is switched in only after the character-select fade-out
			// completes.
			seq.Append(characterSelectCanvasGroup.DOFade(0f, canvasFadeTime)).onComplete += SwitchToLoadoutCanvas;
			seq.Play();

			if (characterSelectController.currentlySelectedInstance != null)
			{
				characterSelectController.isInLoadoutShowcase = true;
				characterSelectController.currentlySelectedInstance.StartLoadoutShowcase();
			}
		}

		public void ReturnFromLoadoutSelection()
		{
			Sequence seq = DOTween.Sequence();
			seq.Append(loadoutBaseDisplayCanvasGroup.DOFade(0f, canvasFadeTime)).onComplete +=
				SwitchToCharacterSelectCanvas;
			seq.Play();

			if (characterSelectController.currentlySelectedInstance != null)
			{
				characterSelectController.isInLoadoutShowcase = false;
				characterSelectController.currentlySelectedInstance.StopLoadoutShowcase();
			}

			// The warning stays visible on character select whenever the loadout is custom.
			if (_hasCustomLoadout)
			{
				customLoadoutWarning.SetActive(true);
			}
			else
			{
				customLoadoutWarning.SetActive(false);
			}
		}

		public void MoveToOrbEditor()
		{
			loadoutBasePanel.SetActive(false);
			// Shown first, so the icons it makes under it are active and found. The editor gets the
			// live LoadoutOrbData objects, not copies.
			orbLoadoutEditorPanel.gameObject.SetActive(true);
			// Edits the editor makes to these shared objects are dropped on cancel, because the
			// return path rebuilds _startingOrbData from StartingOrbs.
			orbLoadoutEditorPanel.Initialize(_startingOrbData, _deckManager);
		}

		/// <summary>
		/// The cancel path: StartingOrbs is unchanged, so redrawing reverts the icons and the orb
		/// data.
		/// </summary>
		private void ReturnToBaseLoadoutFromOrbEditor()
		{
			orbLoadoutEditorPanel.gameObject.SetActive(false);
			PopulateOrbUI(StartingOrbs);
			PopulateRelicUI(StartingRelics);
			loadoutBasePanel.SetActive(true);
			
			EventSystem.current.SetSelectedGameObject(editOrbsButton);
		}

		public void MoveToRelicEditor()
		{
			loadoutBasePanel.SetActive(false);
			relicLoadoutEditorPanel.gameObject.SetActive(true);
			// The editor receives the StartingRelics list itself, not a copy.
			relicLoadoutEditorPanel.Initialize(_relicManager, StartingRelics);
		}

		private void ReturnToBaseLoadoutFromRelicEditor()
		{
			relicLoadoutEditorPanel.gameObject.SetActive(false);
			PopulateOrbUI(StartingOrbs);
			PopulateRelicUI(StartingRelics);
			loadoutBasePanel.SetActive(true);
			
			EventSystem.current.SetSelectedGameObject(editOrbsButton);
		}

		private void SwitchToLoadoutCanvas()
		{
			characterSelectCanvasGroup.gameObject.SetActive(false);
			loadoutBaseDisplayCanvasGroup.gameObject.SetActive(true);
			loadoutBaseDisplayCanvasGroup.DOFade(1f, canvasFadeTime).From(0f);
		}

		private void SwitchToCharacterSelectCanvas()
		{
			characterSelectCanvasGroup.gameObject.SetActive(true);
			characterSelectCanvasGroup.DOFade(1f, canvasFadeTime).From(0);
			loadoutBaseDisplayCanvasGroup.gameObject.SetActive(false);
			
			CruciballParticleSystem.EnableSystem();
		}

		private void AddStartingRelics()
		{
			// ToArray copies, so later edits to StartingRelics do not reach StaticGameData until
			// this runs again.
			StaticGameData.StartingRelics = StartingRelics.ToArray();
		}

		private void AddStartingOrbs()
		{
			if (_hasCustomLoadout)
			{
				StaticGameData.StartingOrbs = StartingOrbs.ToArray();
			}
			else
			{
				// Without a custom loadout the class defaults are used directly, whatever
				// StartingOrbs holds.
				StaticGameData.StartingOrbs = SelectedClassLoadout.StartingOrbs.ToArray();
			}
		}

		/// <summary>
		/// Checks the override sets in the order common, rare, boss, rare-scenario, unavailable,
		/// and the first set containing the relic wins. Example: a relic in both the rare and boss
		/// overrides gets RARE. Null sets are skipped, and a relic in none of them keeps its
		/// globalRarity.
		/// </summary>
		RelicRarity GetFinalRarityForRelic(Relic r)
		{
			if (SelectedClassLoadout.CommonRelicOverrides != null && SelectedClassLoadout.CommonRelicOverrides.relics.Contains(r))
			{
				return RelicRarity.COMMON;
			}
			if (SelectedClassLoadout.RareRelicOverrides != null && SelectedClassLoadout.RareRelicOverrides.relics.Contains(r))
			{
				return RelicRarity.RARE;
			}
			if (SelectedClassLoadout.BossRelicOverrides != null && SelectedClassLoadout.BossRelicOverrides.relics.Contains(r))
			{
				return RelicRarity.BOSS;
			}
			if (SelectedClassLoadout.RareScenarioRelicOverrides != null && SelectedClassLoadout.RareScenarioRelicOverrides.relics.Contains(r))
			{
				return RelicRarity.NONE;
			}
			if (SelectedClassLoadout.UnavailableRelicOverrides != null && SelectedClassLoadout.UnavailableRelicOverrides.relics.Contains(r))
			{
				return RelicRarity.UNAVAILABLE;
			}
			return r.globalRarity;
		}

		/// <summary>
		/// Merges the class override sets into the matching pools without duplicates; the
		/// unavailable overrides are not merged here.
		/// </summary>
		public void AddClassSpecificRelicsToPools(ClassLoadoutData loadoutData)
		{
			if (loadoutData.CommonRelicOverrides != null)
			{
				AddRelicOverridesToPool(SelectedClassLoadout.CommonRelicOverrides.relics, _relicManager.CommonRelicPool);
			}
			if (loadoutData.RareRelicOverrides != null)
			{
				AddRelicOverridesToPool(SelectedClassLoadout.RareRelicOverrides.relics, _relicManager.RareRelicPool);
			}
			if (loadoutData.BossRelicOverrides != null)
			{
				AddRelicOverridesToPool(SelectedClassLoadout.BossRelicOverrides.relics, _relicManager.BossRelicPool);
			}
			if (loadoutData.RareScenarioRelicOverrides != null)
			{
				AddRelicOverridesToPool(SelectedClassLoadout.RareScenarioRelicOverrides.relics, _relicManager.RareScenarioRelicPool);
			}
		}

		/// <summary>
		/// Keeps the order of the override list and adds each relic only if the pool lacks it.
		/// </summary>
		private static void AddRelicOverridesToPool(List<Relic> overrideList, List<Relic> pool)
		{
			foreach (Relic r in overrideList)
			{
				if (!pool.Contains(r))
				{
					pool.Add(r);
				}
			}
		}

		/// <summary>
		/// Expands the editor's counts back into a flat list. Example: A×2 and B×1 become [A, A,
		/// B].
		/// </summary>
		private void SaveStartingOrbsAndSwitchToBaseLoadout()
		{
			_hasCustomLoadout = true;
			StartingOrbs.Clear();
			foreach (LoadoutOrbData data in orbLoadoutEditorPanel.selectedStartingOrbs)
			{
				for (int i = 0; i < data.Amount; i++)
				{
					StartingOrbs.Add(data.orbPrefab);
				}
			}
			
			ReturnToBaseLoadoutFromOrbEditor();
		}

		private void SaveRelicsAndSwitchToBaseLoadout()
		{
			_hasCustomLoadout = true;
			StartingRelics.Clear();
			// Takes the editor's selectedStartingRelics as the new list, replacing the old one in
			// place.
			StartingRelics.AddRange(relicLoadoutEditorPanel.selectedStartingRelics);
			ReturnToBaseLoadoutFromRelicEditor();
		}
	}
}
