/*
 * A carousel whose entries map by index to FloatValues, which must run parallel to locStrings; the
 * editor logs an error when their lengths differ.
 */
using UnityEngine;
namespace PeglinUI.SettingsMenu.Options;

public class CarouselOptionsFloat : CarouselOptions
{
	public delegate void FloatAction(float value);

	public float[] FloatValues;

	public FloatAction changeSettingAction;

	private void OnValidate()
	{
		if (FloatValues.Length != locStrings.Length)
		{
			Debug.LogError("Uneven length in locstrings and options in CarouselFloatOption " + base.gameObject.name);
		}
	}

	public void ShowOption(float value)
	{
		for (int i = 0; i < FloatValues.Length; i++)
		{
			// Uses exact float equality: a stored value that matches no entry, for example 0.55
			// against 0.5 and 0.6, falls back to index 0.
			if (FloatValues[i] == value)
			{
				_displayedOptionIndex = i;
				ShowOption();
				return;
			}
		}
		_displayedOptionIndex = 0;
		ShowOption();
	}

	public override void ApplyOption()
	{
		float value = FloatValues[_displayedOptionIndex];
		changeSettingAction.Invoke(value);
	}
}
