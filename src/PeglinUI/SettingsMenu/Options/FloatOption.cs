/*
 * A settings option asset that maps a chosen index into floatValues, which is kept parallel to
 * locStrings, and raises the float through an inspector-wired UnityEvent.
 */
using Saving;
using UI;
using UnityEngine;
using UnityEngine.Events;
namespace PeglinUI.SettingsMenu.Options;

[CreateAssetMenu(fileName = "FloatOption", menuName = "Options/Float Option")]
public class FloatOption : Option
{
	[System.Serializable]
	public class FloatAction : UnityEvent<float>
	{
	}

	public float[] floatValues;

	public FloatAction changeSettingAction = new FloatAction();

	private void OnValidate()
	{
		if (floatValues.Length != locStrings.Length)
		{
			Debug.LogError("Uneven length in locstrings and options in FloatOption " + this.name);
		}
	}

	public override void ApplyOption(int index)
	{
		// The index is used unchecked, so it must lie within floatValues.
		float value = floatValues[index];
		changeSettingAction.Invoke(value);
	}
}
