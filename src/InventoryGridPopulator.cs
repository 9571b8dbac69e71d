/*
 * Rebuilds a grid of orb inspection buttons every time the object is enabled. It clears old
 * children and creates one option per Attack prefab in the complete deck, or only the upgradeable
 * ones when onlyShowUpgrades is set. It then points controller selection at the first button and
 * wires explicit grid navigation. Each new option also gets a zigzag note offset on its
 * ButtonHandleHover, stepping by 2 between -8 and 10. SetupNavigation is static and needs only a
 * button list and a row width.
 */
using System.Collections.Generic;
using Battle.Attacks;
using Cruciball;
using MoreMountains.Tools;
using PeglinUI.ControllerSupport;
using PeglinUI.PostBattle;
using PeglinUI.UI;
using Relics;
using Rewired.Integration.UnityUI;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGridPopulator : MonoBehaviour
{
	public CruciballManager cruciballManager;
	public DeckManager deckManager;
	public RelicManager relicManager;
	public GameObject upgradeOptionPrefab;
	public int numPerRow = 5;

	private GameObject _firstButton;
	private RewiredEventSystem _rewiredEventSystem;
	private ControllerMenuHookup _controllerMenuHookup;
	public bool onlyShowUpgrades = false;

	/// <summary>
	/// Null until OnEnable creates at least one option.
	/// </summary>
	public GameObject firstObject
	{
		get { return _firstButton; }
	}
	private void OnEnable()
	{
		transform.MMDestroyAllChildren();
		_firstButton = null;

		//Force a canvas update before we populate our grid. This means that we won't immediately want to clean it up when the new ones get created!
		Canvas.ForceUpdateCanvases();

		var minHeight = -8;
		var overrideLevelVal = -8;
		var maxHeight = 10;
		float invertHeightFactor = 2;

		bool upDirection = true;

		//Populate the results panel with sprites
		if (DeckManager.completeDeck == null)
		{
			// With no complete deck the grid stays empty and controller selection is left as it
			// was.
			return;
		}

		var buttons = new List<Button>();
		
		foreach (var prefab in DeckManager.completeDeck)
		{
			var attack = prefab.GetComponent<Attack>();
			if(attack == null) continue;
			// Prefabs without an Attack are skipped. The rest are shown unless upgrade-only mode
			// is on and the orb has no next level.
			if (attack.NextLevelPrefab != null || !onlyShowUpgrades)
			{
				attack.SoftInit(deckManager, relicManager, cruciballManager);
				var newUpgradeGO = Instantiate(upgradeOptionPrefab);
				newUpgradeGO.transform.SetParent(transform);
				newUpgradeGO.transform.localScale = Vector3.one; //Don't use old prefab settings

				var upgradeOption = newUpgradeGO.GetComponent<UpgradeOption>();
				upgradeOption.SpecifiedOrb = prefab;
				upgradeOption.upgradeType = UpgradeOption.UpgradeType.INSPECT_ORB_FOR_UPGRADE;
				newUpgradeGO.GetComponent<ButtonHandleHover>().noteOffset = overrideLevelVal;

				// The offsets bounce between the limits. The assigned values run -8, -6 and so on
				// up to 10, then 8, 6 and so on down to -8, then -6 again. Each end value is used
				// once before the direction turns.
				if (upDirection && overrideLevelVal + invertHeightFactor > maxHeight)
				{
					upDirection = !upDirection;
					overrideLevelVal -= 2;
				}
				else if(!upDirection && overrideLevelVal - invertHeightFactor < minHeight)
				{
					upDirection = !upDirection;
					overrideLevelVal += 2;
				}
				else
				{
					overrideLevelVal += upDirection ? 2 : -2;
				}

				if (_firstButton == null)
				{
					_firstButton = newUpgradeGO;
				}
				
				buttons.Add(upgradeOption.GetComponent<Button>());
			}

		}
		
		// An object tagged InputSystem carrying both the event system and a ControllerMenuHookup
		// must exist when the grid is enabled.
		_rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem")
			.GetComponent<RewiredEventSystem>();
		_controllerMenuHookup= _rewiredEventSystem.GetComponent<ControllerMenuHookup>();
		
		SetActiveButton();
		
		SetupNavigation(buttons, numPerRow);
	}

	public static void SetupNavigation(List<Button> buttons, int iconsPerRow)
	{
		for (int i = 0; i < buttons.Count; i++)
		{
			var navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit
			};
                       
			//Right
			if (buttons.Count > i + 1)
			{
				// Left and right run straight through the list, so the last button of one row
				// leads right to the first button of the next.
				navigation.selectOnRight = buttons[i+1];
			}
			
			//Left
			if (i > 0)
			{
				navigation.selectOnLeft = buttons[i-1];
			}

			//Down
			if (buttons.Count > iconsPerRow && i < (buttons.Count - iconsPerRow))
			{
				// Example with 5 per row and 12 buttons: index 6 goes down to 11. Indices 7 to 11
				// get no down link, because i must be below 12 - 5 = 7.
				var downIndex = Mathf.Clamp(i + iconsPerRow, i, buttons.Count - 1);
				navigation.selectOnDown = buttons[downIndex];
			}
			
			//Up
			if (i >= iconsPerRow)
			{
				// Buttons from the second row on get an up link, which always lands in the same
				// column.
				navigation.selectOnUp = buttons[i - iconsPerRow];
			}

			buttons[i].navigation = navigation;
		}
	}
	
	private void SetActiveButton()
	{
		if (_firstButton != null)
		{
			_controllerMenuHookup.LastSelected = _firstButton;
			_rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = _firstButton;

			// With pointer input only the remembered selection is set. The event system's
			// selection changes only for controller-style input.
			if (!ControllerInputManager.IsPointerBased)
			{
				_rewiredEventSystem.SetSelectedGameObject(_firstButton);
			}
		}
	}
}
