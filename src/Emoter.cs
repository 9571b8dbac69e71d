/*
 * Shows a question or exclamation mark above a character and bobs it up and down while visible. It
 * can also hide the mark after a delay. ShowEmote cancels any pending hide before starting a new
 * one, so only the latest timed request can hide the text.
 */
using System.Collections;
using UnityEngine;

public class Emoter : MonoBehaviour
{
	public enum Emote
	{
		NONE = 0,
		QUESTION = 1,
		EXCLAMATION = 2
	}

	public TMPro.TMP_Text _emoteText;
	public float _exclaimHeight = 0.2f;

	private float _emoteStartHeight;
	private Coroutine _hideEmoteRoutine;

	private void Awake()
	{
		// Captures the world height once. Update always bobs around this value, even if the object
		// moves later.
		_emoteStartHeight = _emoteText.transform.position.y;
	}

	public void ShowEmote(Emote emoteType, float duration = -1)
	{
		if (_hideEmoteRoutine != null)
		{
			StopCoroutine(_hideEmoteRoutine);
		}
		// A duration of zero or less, including the default -1, leaves the emote up until
		// HideEmote is called.
		if (duration > 0)
		{
			_hideEmoteRoutine = StartCoroutine(HideEmoteAfterTime(duration));
		}
		switch (emoteType)
		{
			case Emote.QUESTION:
				_emoteText.gameObject.SetActive(true);
				_emoteText.text = "?";
				break;
			case Emote.EXCLAMATION:
				_emoteText.gameObject.SetActive(true);
				_emoteText.text = "!";
				break;
			default:
				Debug.LogWarning("Unsupported Emote requested: " + emoteType);
				break;
		}
	}

	private IEnumerator HideEmoteAfterTime(float duration)
	{
		yield return new WaitForSeconds(duration);
		HideEmote();
	}

	public void HideEmote()
	{
		_emoteText.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (_emoteText.isActiveAndEnabled)
		{
			var newPos = _emoteText.transform.position;
			// Sine of twice the time gives a period of about 3.14 seconds. The text swings up to
			// _exclaimHeight above and below the start height, which is 0.2 by default.
			newPos.y = _emoteStartHeight + _exclaimHeight * Mathf.Sin(Time.time * 2f);
			_emoteText.transform.position = newPos;
		}
	}
}
