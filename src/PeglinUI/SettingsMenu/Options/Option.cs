using UnityEngine;
namespace PeglinUI.SettingsMenu.Options;

/// <summary>
/// A setting offered as a list of choices: locStrings are the choices' localization terms, and
/// ApplyOption applies the choice at that index.
/// </summary>
public abstract class Option : ScriptableObject
{
    public string[] locStrings;

    public abstract void ApplyOption(int index);
}
