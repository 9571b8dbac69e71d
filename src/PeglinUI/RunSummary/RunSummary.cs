/*
 * Shows the unlocks earned in a run as two carousels, one of orb icons and one of relic icons,
 * then sends the player back to the main menu. OnEnable reads the queued orb and relic unlocks
 * from PersistentPlayerData and builds both carousels from them. It then clears both queues and
 * saves, so the same unlocks are shown only once. Update gives UI focus to the continue button
 * while a controller is in use and clears it for pointer input.
 */
using System.Collections.Generic;
using PeglinUI.LoadoutManager;
using Saving;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UI;
namespace PeglinUI.RunSummary;

public class RunSummary : MonoBehaviour
{
	[Header("Scene References")]
	public ImageCarousel orbsCarousel;

	public ImageCarousel relicsCarousel;

	public Transform orbList;

	public Transform relicList;

	public GameObject continueButton;

	public GameObject newClassUnlockedInfo;

	[Header("External References")]
	public DeckManager deckManager;

	public Relics.RelicManager relicManager;

	public GameObject orbCapsulePrefab;

	public GameObject relicCapsulePrefab;

	/// <summary>
	/// Records which input mode the selection was last set for, so Update changes the selection
	/// only when input switches between controller and pointer, not every frame.
	/// </summary>
	private bool _isControllerActive;

	private void OnEnable()
	{
		// Leaves at once when nothing is queued or no cruciball is unlocked; the queues are then
		// left as they are, because the clearing below is not reached.
		if ((PersistentPlayerData.Instance.QueuedOrbUnlocks.Count == 0 && PersistentPlayerData.Instance.QueuedRelicUnlocks.Count == 0) || !PersistentPlayerData.Instance.AnyCruciballUnlocked())
		{
			SceneManager.LoadSceneAsync("MainMenu");
			return;
		}
		bool anyOrbs = SetupOrbs();
		bool anyRelics = SetupRelics();
		// The queues can be non-empty yet give no icons after lookup; the menu load then starts
		// but the rest of the method still runs, so the queues are still cleared and saved.
		if (!anyOrbs && !anyRelics)
		{
			SceneManager.LoadSceneAsync("MainMenu");
		}
		if (newClassUnlockedInfo != null)
		{
			newClassUnlockedInfo.SetActive(PersistentPlayerData.Instance.QueuedClassUnlocks.Count > 0);
		}
		PersistentPlayerData.Instance.QueuedOrbUnlocks.Clear();
		PersistentPlayerData.Instance.QueuedRelicUnlocks.Clear();
		PersistentPlayerData.Instance.SavePersistentData();
	}

	private void Update()
	{
		if (!ControllerInputManager.IsPointerBased && !_isControllerActive)
		{
			EventSystem.current.SetSelectedGameObject(continueButton.gameObject);
			_isControllerActive = true;
		}
		else if (ControllerInputManager.IsPointerBased && _isControllerActive)
		{
			EventSystem.current.SetSelectedGameObject(null);
			_isControllerActive = false;
		}
	}

	private void Start()
	{
		Object.FindObjectOfType<FadeCurtain>().FadeOut();
	}

	private bool SetupRelics()
	{
		List<Relics.Relic> relics = relicManager.GetRelicsForEffects(PersistentPlayerData.Instance.QueuedRelicUnlocks);
		if (relics.Count > 0)
		{
			List<GameObject> icons = new List<GameObject>();
			foreach (Relics.Relic relic in relics)
			{
				// The capsule prefab is spawned under the list, and the carousel receives the
				// capsule's child LoadoutIcon object, not the capsule root.
				LoadoutIcon icon = Object.Instantiate(relicCapsulePrefab, relicList).GetComponentInChildren<LoadoutIcon>();
				icon.InitializeRelic(relic);
				icon.SetupTooltipEventsRelic();
				icons.Add(icon.gameObject);
			}
			relicsCarousel.Initialize(icons);
			return true;
		}
		relicsCarousel.gameObject.SetActive(false);
		return false;
	}

	private bool SetupOrbs()
	{
		List<GameObject> orbPrefabs = deckManager.GetOrbPrefabs(PersistentPlayerData.Instance.QueuedOrbUnlocks);
		if (orbPrefabs.Count > 0)
		{
			List<GameObject> icons = new List<GameObject>();
			foreach (GameObject orbPrefab in orbPrefabs)
			{
				LoadoutIcon icon = Object.Instantiate(orbCapsulePrefab, orbList).GetComponentInChildren<LoadoutIcon>();
				icon.InitializeOrb(orbPrefab, 0);
				icon.SetupTooltipEventsOrb();
				icons.Add(icon.gameObject);
			}
			orbsCarousel.Initialize(icons);
			return true;
		}
		orbsCarousel.gameObject.SetActive(false);
		return false;
	}

	public void LoadMainMenu()
	{
		SceneManager.LoadScene("MainMenu");
	}
}
