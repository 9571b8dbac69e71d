/*
 * A settings option asset that turns a chosen index into a bool, with index 0 giving false and any
 * other index true, and raises it through an inspector-wired UnityEvent.
 */
using Saving;
using UI;
using UnityEngine;
using UnityEngine.Events;
namespace PeglinUI.SettingsMenu.Options;

[CreateAssetMenu(fileName = "BooleanOption", menuName = "Option/Boolean Option")]
public class BooleanOption : Option
{
	[System.Serializable]
	public class BooleanAction : UnityEvent<bool>
	{
	}

	public BooleanAction changeSettingAction = new BooleanAction();

	public override void ApplyOption(int index)
	{
		bool value = index != 0;
		changeSettingAction.Invoke(value);
	}
}
