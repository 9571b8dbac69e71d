/*
 * Clicks its selectable when Rewired player 0 presses the configured button, or any button when
 * anyKeyOrButton is set, but only while input is monitored and the selectable is enabled,
 * interactable and active.
 */
using PixelCrushers.DialogueSystem;
using Rewired;
using UI;
using UnityEngine;
namespace PeglinUI.SettingsMenu;

public class RewiredUIButtonTrigger : UIButtonKeyTrigger
{
	private Player _player;

	private void OnEnable()
	{
		_player = ReInput.players.GetPlayer(0);
	}

	protected void Update()
	{
		if (!UIButtonKeyTrigger.monitorInput || !base.selectable.enabled || !base.selectable.interactable || !base.selectable.gameObject.activeInHierarchy)
		{
			return;
		}
		if (_player.GetButtonDown(buttonName) || (anyKeyOrButton && _player.GetAnyButtonDown()))
		{
			// Skips the click when a submit is already clicking this selectable, so one press does
			// not click twice.
			if (skipIfBeingClickedBySubmit && IsBeingClickedBySubmit())
			{
				return;
			}
			Click();
		}
	}
}
