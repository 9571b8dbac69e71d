/*
 * Lets a controller move a slider while it is selected: a tilt moves it once, and holding the tilt
 * repeats the move after a delay, timed in unscaled time so it still runs when Time.timeScale is
 * zero.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace PeglinUI.SettingsMenu;

public class SliderOption : MonoBehaviour
{
	public float minValue;

	public float maxValue = 1f;

	[Header("Prefab References")]
	public Slider slider;

	private Player _player;

	/// <summary>
	/// Time the current tilt has been held; zero means no tilt is in progress, so the next tilt
	/// moves the slider at once.
	/// </summary>
	protected float _slidingTimer;

	protected float _slidingSkipTimer;

	private void OnEnable()
	{
		slider.minValue = minValue;
		slider.maxValue = maxValue;
		// The menu sets the stored value without notifying; its listeners (the percentage text)
		// show it as the menu opens.
		slider.onValueChanged.Invoke(slider.value);
		_player = ReInput.players.GetPlayer(0);
	}

	private void Update()
	{
		if (EventSystem.current.currentSelectedGameObject != base.gameObject)
		{
			_slidingTimer = 0f;
			return;
		}
		float horizontal = _player.GetAxis("UIHorizontal");
		if (horizontal == 0f)
		{
			horizontal = _player.GetAxis("Horizontal");
		}
		if (horizontal != 0f)
		{
			if (_slidingTimer == 0f)
			{
				// The step is 0.05 times the axis, so a half tilt moves 0.025; the slider clamps
				// the result to its range.
				slider.value += 0.05f * horizontal;
				_slidingTimer += Time.unscaledDeltaTime;
			}
			else if (_slidingTimer >= 0.5f && _slidingSkipTimer >= 0.1f)
			{
				_slidingTimer += Time.unscaledDeltaTime;
				slider.value += 0.05f * horizontal;
				_slidingSkipTimer = 0f;
			}
			else if (_slidingTimer >= 0.5f && _slidingSkipTimer < 0.1f)
			{
				_slidingSkipTimer += Time.unscaledDeltaTime;
			}
			else
			{
				_slidingTimer += Time.unscaledDeltaTime;
			}
		}
		else
		{
			_slidingTimer = 0f;
		}
	}
}
