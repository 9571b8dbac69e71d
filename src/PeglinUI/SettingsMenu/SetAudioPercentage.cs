/*
 * Writes a slider value into its text as a percentage.
 */
using Relics;
using TMPro;
using UI;
using UnityEngine;
namespace PeglinUI.SettingsMenu;

[RequireComponent(typeof(TextMeshProUGUI))]
public class SetAudioPercentage : MonoBehaviour
{
	private TextMeshProUGUI _text;

	public int multiplier = 2;

	private void OnEnable()
	{
		if (_text == null)
		{
			_text = GetComponent<TextMeshProUGUI>();
		}
	}

	public void SetPercentageText(float value)
	{
		if (_text == null)
		{
			_text = GetComponent<TextMeshProUGUI>();
		}
		// Maps 0.001 to 0 and 1 to 100, then scales by multiplier: with multiplier 2, a value of
		// 0.5 gives 0.499 / 0.999 × 100 ≈ 49.95, which rounds to 50 and shows as 100%.
		int percentage = Mathf.RoundToInt((value - 0.001f) / 0.999f * 100f) * multiplier;
		_text.text = $"{percentage}%";
	}
}
