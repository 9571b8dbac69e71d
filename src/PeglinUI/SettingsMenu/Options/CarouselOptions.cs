/*
 * A base carousel for a settings row: the left and right arrows step an index through locStrings,
 * show the matching text and call ApplyOption, which subclasses override to push the value into a
 * setting. A controller can step the index too, by tilting the horizontal axis while this row is
 * selected. The arrow at either end is hidden, and the text is translated again whenever the
 * language changes.
 */
using Saving;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Rewired.Integration.UnityUI;
using TMPro;
using UI;
using I2.Loc;
namespace PeglinUI.SettingsMenu.Options;

public class CarouselOptions : MonoBehaviour
{
	[Header("Parameters")]
	public string[] locStrings;

	public bool isTranslatable = true;

	[Header("Scene References")]
	[SerializeField]
	private Button _leftArrow;

	[SerializeField]
	private Button _rightArrow;

	[SerializeField]
	private TextMeshProUGUI _optionText;

	protected int _displayedOptionIndex;

	private RewiredEventSystem _eventSystem;

	private bool _horizontalAxisDetected;

	private Player _player;

	private void OnEnable()
	{
		if (_eventSystem == null)
		{
			_eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
		}
		if (_player == null)
		{
			_player = ReInput.players.GetPlayer(0);
		}
		_leftArrow.onClick.AddListener(ScrollOptionLeft);
		_rightArrow.onClick.AddListener(ScrollOptionRight);
		LanguageSelect.OnLanguageChangeAction += TranslateOptionText;
	}

	private void OnDisable()
	{
		_leftArrow.onClick.RemoveListener(ScrollOptionLeft);
		_rightArrow.onClick.RemoveListener(ScrollOptionRight);
		LanguageSelect.OnLanguageChangeAction -= TranslateOptionText;
	}

	private void Update()
	{
		// Controller stepping applies only to the selected row and never in pointer mode, where
		// the arrow buttons are used instead.
		if (_eventSystem.currentSelectedGameObject != base.gameObject || ControllerInputManager.IsPointerBased)
		{
			return;
		}
		float horizontal = _player.GetAxis("Horizontal");
		if (horizontal == 0f)
		{
			horizontal = _player.GetAxis("UIHorizontal");
		}
		// Moves one step per tilt: the latch stays set until the axis returns to exactly zero. The
		// bounds check stops a tilt at either end from replaying the scroll, its apply call and
		// its sound.
		if (horizontal < 0f && !_horizontalAxisDetected && _displayedOptionIndex > 0)
		{
			_horizontalAxisDetected = true;
			ScrollOptionLeft();
		}
		else if (horizontal > 0f && !_horizontalAxisDetected && _displayedOptionIndex < locStrings.Length - 1)
		{
			_horizontalAxisDetected = true;
			ScrollOptionRight();
		}
		if (horizontal == 0f)
		{
			_horizontalAxisDetected = false;
		}
	}

	public virtual void ApplyOption()
	{
	}

	private void ScrollOptionLeft()
	{
		_displayedOptionIndex = Mathf.Clamp(_displayedOptionIndex - 1, 0, locStrings.Length - 1);
		ShowOption();
		ApplyOption();
		UI.ButtonHandleHover.OnUIButtonHover?.Invoke(2);
	}

	private void ScrollOptionRight()
	{
		_displayedOptionIndex = Mathf.Clamp(_displayedOptionIndex + 1, 0, locStrings.Length - 1);
		ShowOption();
		ApplyOption();
		UI.ButtonHandleHover.OnUIButtonHover?.Invoke(2);
	}

	protected void ShowOption()
	{
		// Showing runs before hiding, so with a single entry, index 0 is both first and last and
		// both arrows end up hidden.
		TranslateOptionText();
		CheckShowArrows();
		CheckHideArrows();
	}

	public void TranslateOptionText()
	{
		_optionText.text = (isTranslatable ? LocalizationManager.GetTranslation(locStrings[_displayedOptionIndex]) : locStrings[_displayedOptionIndex]);
	}

	private void CheckShowArrows()
	{
		if (_displayedOptionIndex < locStrings.Length - 1)
		{
			_rightArrow.gameObject.SetActive(true);
		}
		if (_displayedOptionIndex > 0)
		{
			_leftArrow.gameObject.SetActive(true);
		}
	}

	private void CheckHideArrows()
	{
		if (_displayedOptionIndex == locStrings.Length - 1)
		{
			_rightArrow.gameObject.SetActive(false);
		}
		if (_displayedOptionIndex == 0)
		{
			_leftArrow.gameObject.SetActive(false);
		}
	}
}
