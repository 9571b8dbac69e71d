/*
 * Relays left-button press, drag and release on the playfield into static events that other
 * systems listen to. Input is ignored while the application is unfocused, and presses and drags
 * are also ignored while an orb discard is in progress. The discard block ends when the discard
 * finishes or after 1.5 seconds, whichever comes first. The object disables itself when the
 * player's health is depleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI.OrbDisplay;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Battle {
	public class PlayfieldMouseDetector : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
	{
		public delegate void MouseClicked();
		public delegate void MouseDragged();
		public delegate void MouseUp();

		public static bool IsMouseDown = false;
		public Action OnPlayfieldMouseDetectorToggled = () => { };
		public static MouseClicked OnMouseClicked = () => { };
		public static MouseDragged OnMouseDragged = () => { };
		public static MouseUp OnMouseUp = () => { };

		private bool _isInFocus = true;

		/// Blocks playfield input for a short time while an orb is being discarded
		private bool _discardBlock;
		private float _discardBlockTimer;
		private void Update()
		{
			// The timer counts only while a block is active. Once it reaches 1.5 s, the block is
			// lifted and the timer is reset.
			if (_discardBlock && _discardBlockTimer < 1.5f)
			{
				_discardBlockTimer += Time.deltaTime;
			}
			else if (_discardBlock && _discardBlockTimer >= 1.5f)
			{
				_discardBlock = false;
				_discardBlockTimer = 0;
			}
		}

		private void OnEnable()
		{
			_isInFocus = Application.isFocused;
			OnPlayfieldMouseDetectorToggled?.Invoke();

			// The toggle event fires on both enable and disable, so listeners learn of every
			// change in this detector's active state.
			PlayerHealthController.OnHealthDepleted += DisableSelf;
			BattleController.OnOrbDiscarded += StartDiscardBlock;
			OrbDiscardButton.OnDiscardFinished += EndDiscardBlock;
		}

		private void OnDisable()
		{
			OnPlayfieldMouseDetectorToggled?.Invoke();

			PlayerHealthController.OnHealthDepleted -= DisableSelf;
			BattleController.OnOrbDiscarded -= StartDiscardBlock;
			OrbDiscardButton.OnDiscardFinished -= EndDiscardBlock;
		}

		private void DisableSelf()
		{
			gameObject.SetActive(false);
		}

		private void StartDiscardBlock()
		{
			_discardBlock = true;
		}

		private void EndDiscardBlock()
		{
			_discardBlock = false;
			_discardBlockTimer = 0;
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// The press and drag handlers share this gate; the up handler does not, so a press
			// made before the block still ends. A press during the block can still produce an up.
			if (eventData.button == PointerEventData.InputButton.Left && _isInFocus && !_discardBlock)
			{
				OnMouseClicked.Invoke();
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && _isInFocus && !_discardBlock)
			{
				OnMouseDragged.Invoke();
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && _isInFocus)
			{
				OnMouseUp.Invoke();
			}
		}

		/// <summary>
		/// Unity runs this focus message as a coroutine, so the new focus state is applied only
		/// after the current frame has finished.
		/// </summary>
		private IEnumerator OnApplicationFocus(bool focus)
		{
			yield return new WaitForEndOfFrame();
			_isInFocus = focus;
		}
	}
}
