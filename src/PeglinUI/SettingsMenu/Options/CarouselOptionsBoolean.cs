/*
 * A two-entry carousel where index 1 means true and any other index false; ShowOption(bool) sets
 * the display from a stored value without calling ApplyOption, so no setting change fires.
 */
namespace PeglinUI.SettingsMenu.Options;

public class CarouselOptionsBoolean : CarouselOptions
{
	public delegate void BooleanAction(bool value);

	public BooleanAction changeSettingAction;

	public override void ApplyOption()
	{
		bool value = _displayedOptionIndex == 1;
		changeSettingAction.Invoke(value);
	}

	public void ShowOption(bool value)
	{
		_displayedOptionIndex = (value ? 1 : 0);
		ShowOption();
	}
}
