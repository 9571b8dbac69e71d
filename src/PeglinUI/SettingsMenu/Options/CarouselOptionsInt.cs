/*
 * A carousel that reports the displayed index itself as the setting value.
 */
namespace PeglinUI.SettingsMenu.Options;

public class CarouselOptionsInt : CarouselOptions
{
	public delegate void IntAction(int value);

	public IntAction changeSettingAction;

	public override void ApplyOption()
	{
		changeSettingAction.Invoke(_displayedOptionIndex);
	}

	public void ShowOption(int value)
	{
		// Not clamped, so the value must be a valid index into locStrings or the text lookup
		// throws.
		_displayedOptionIndex = value;
		ShowOption();
	}
}
