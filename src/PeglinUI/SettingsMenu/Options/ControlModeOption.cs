/*
 * A settings option that sets click-to-aim on SettingsManager directly: index 0 turns it off and
 * any other index turns it on.
 */
using Saving;
using UnityEngine;
using UnityEngine.Events;
namespace PeglinUI.SettingsMenu.Options;

[CreateAssetMenu(fileName = "ControlModeOption", menuName = "Options/Control Mode Option")]
public class ControlModeOption : Option
{
	public override void ApplyOption(int index)
	{
		bool clickToAim = index != 0;
		SettingsManager.Instance.ClickToAim = clickToAim;
	}
}
