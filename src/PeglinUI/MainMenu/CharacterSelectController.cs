/*
 * Spawns one instance of each character prefab in a row and keeps the unlocked ones as a
 * scrollable selection list. Each selection change is announced through OnSelectedClassChanged.
 * Start creates every instance hidden and selects the first one a frame later. The unlocked
 * instances are shown once achievement data is loaded, either at once or through
 * PersistentPlayerData.OnAchievementsLoaded. Arrow scrolling and clicking on a character both go
 * through ChangeClass(int), which indexes _availableCharacters. The controller also answers the
 * menu orb-drop events by picking the nearest visible character that is not already dropping an
 * orb, and it writes the static NumClassesUnlocked that MainMenuRandomOrbDrop reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle;
using Peglin.Achievements;
using Peglin.ClassSystem;
using Saving;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.MainMenu;

public class CharacterSelectController : MonoBehaviour
{
	public delegate void SelectedClassChanged(SelectableCharacter newClass);

	public Button leftArrow;

	public Button rightArrow;

	public SelectableCharacter[] characterSelectPrefabs;

	public Class currentlySelectedClass;

	/// <summary>
	/// Starts as an empty delegate, so invoking it works even when nothing has subscribed.
	/// </summary>
	public SelectedClassChanged OnSelectedClassChanged = delegate
	{
	};

	/// <summary>
	/// Holds every spawned character in prefab order; _availableCharacters is the unlocked subset
	/// in the same order, and _currentClassIndex indexes that subset.
	/// </summary>
	private List<SelectableCharacter> _characterSelectInstances = new List<SelectableCharacter>();

	private List<SelectableCharacter> _availableCharacters = new List<SelectableCharacter>();

	public float initialSpacing = 3f;

	public float loadoutShowcasePositionX = 9.5f;

	private int _currentClassIndex;

	/// <summary>
	/// While this is true, ChangeClass ignores every selection request, from both the arrows and
	/// clicks.
	/// </summary>
	[HideInInspector]
	public bool isInLoadoutShowcase;

	public static Action OnOrbDropRequestFailed = delegate
	{
	};

	/// <summary>
	/// Static count of unlocked classes; it stays 1 until EnableUnlockedCharacters recounts it, and
	/// MainMenuRandomOrbDrop keeps this many orbs in play.
	/// </summary>
	public static int NumClassesUnlocked = 1;

	public SelectableCharacter currentlySelectedInstance { get; protected set; }

	private void OnEnable()
	{
		MainMenuRandomOrbDrop.OnNextDropPosChosen += ChooseCharacterToMove;
		MainMenuRandomOrbDrop.OnPachinkoBallDropRequest += TellCharacterToDropOrb;
		PersistentPlayerData.OnAchievementsLoaded += EnableUnlockedCharacters;
	}

	private void OnDisable()
	{
		MainMenuRandomOrbDrop.OnNextDropPosChosen -= ChooseCharacterToMove;
		MainMenuRandomOrbDrop.OnPachinkoBallDropRequest -= TellCharacterToDropOrb;
		PersistentPlayerData.OnAchievementsLoaded -= EnableUnlockedCharacters;
	}

	private IEnumerator Start()
	{
		int spawnedCount = 0;
		foreach (SelectableCharacter selectableCharacter in characterSelectPrefabs)
		{
			GameObject instance = UnityEngine.Object.Instantiate(selectableCharacter.gameObject, base.transform);
			// Each instance is offset to the right by initialSpacing times its spawn order; with
			// the default of 3 the offsets run 0, 3, 6.
			instance.transform.position += Vector3.right * initialSpacing * (spawnedCount++);
			SelectableCharacter character = instance.GetComponent<SelectableCharacter>();
			SpriteRenderer spriteRenderer = instance.GetComponentInChildren<SpriteRenderer>();
			character.OnClassMouseSelected += ChangeClass;
			// spawnedCount has already been incremented here, so sorting orders run 1, 2, 3 and
			// later characters draw on top.
			spriteRenderer.sortingOrder = spawnedCount;
			character.loadoutShowcasePositionX = loadoutShowcasePositionX;
			// Instances start hidden; only EnableUnlockedCharacters shows them, and
			// FindClosestPeglin skips hidden ones.
			instance.gameObject.SetActive(false);
			_characterSelectInstances.Add(character);
		}
		// Selection waits until the end of the frame, and it needs at least one prefab because
		// index 0 is read directly.
		yield return new WaitForEndOfFrame();
		// The first prefab is selected and activated here whether or not it is unlocked.
		currentlySelectedClass = _characterSelectInstances[0].characterClass;
		currentlySelectedInstance = _characterSelectInstances[0];
		currentlySelectedInstance.gameObject.SetActive(true);
		OnSelectedClassChanged?.Invoke(currentlySelectedInstance);
		leftArrow.gameObject.SetActive(false);
		rightArrow.gameObject.SetActive(false);
		// If achievements finished loading before this point, their event has already fired, so
		// the unlock pass runs directly.
		if (PersistentPlayerData.Instance.AchievementsLoaded)
		{
			EnableUnlockedCharacters();
		}
	}

	public void ScrollClassRight()
	{
		int count = _availableCharacters.Count;
		// Wraps from the last available character to the first; with 3 available, index 2 goes to
		// 0.
		if (_currentClassIndex + 1 >= count)
		{
			_currentClassIndex = 0;
		}
		else
		{
			_currentClassIndex++;
		}
		ChangeClass(_currentClassIndex);
	}

	public void ScrollClassLeft()
	{
		int count = _availableCharacters.Count;
		// Wraps from the first available character to the last; with 3 available, index 0 goes to
		// 2.
		if (_currentClassIndex - 1 < 0)
		{
			_currentClassIndex = count - 1;
		}
		else
		{
			_currentClassIndex--;
		}
		ChangeClass(_currentClassIndex);
	}

	/// <summary>
	/// The index refers to _availableCharacters, not to all spawned instances; the old selection is
	/// deselected before the new one is selected.
	/// </summary>
	private void ChangeClass(int index)
	{
		if (!isInLoadoutShowcase)
		{
			_currentClassIndex = index;
			currentlySelectedInstance.DeselectCharacter();
			currentlySelectedClass = _availableCharacters[index].characterClass;
			currentlySelectedInstance = _availableCharacters[index];
			currentlySelectedInstance.SelectCharacter();
			OnSelectedClassChanged?.Invoke(currentlySelectedInstance);
		}
	}

	/// <summary>
	/// Maps a clicked character to its position in the available list by comparing classes; if the
	/// class is missing, the error is only logged and the selection stays as it was.
	/// </summary>
	private void ChangeClass(SelectableCharacter character)
	{
		for (int i = 0; i < _availableCharacters.Count; i++)
		{
			if (_availableCharacters[i].characterClass == character.characterClass)
			{
				ChangeClass(i);
				return;
			}
		}
		UnityEngine.Debug.LogError($"Asked for class not in our available class list {character.characterClass}");
	}

	private void ChooseCharacterToMove(Vector2 pos)
	{
		// The idle argument has no effect; the search only skips characters already dropping an
		// orb and those not shown (locked), whose animation would never drop it.
		SelectableCharacter selectableCharacter = FindClosestPeglin(pos, idle: true);
		if (selectableCharacter != null)
		{
			selectableCharacter.MoveToPoint(pos);
		}
	}

	/// <summary>
	/// Linear search over all spawned instances; returns null when every one is hidden or already
	/// dropping an orb.
	/// </summary>
	private SelectableCharacter FindClosestPeglin(Vector2 pos, bool idle = false)
	{
		float closestDistance = float.MaxValue;
		SelectableCharacter result = null;
		foreach (SelectableCharacter characterSelectInstance in _characterSelectInstances)
		{
			if (!characterSelectInstance.droppingOrb && characterSelectInstance.gameObject.activeSelf)
			{
				// pos becomes a Vector3 with z set to 0, so an instance's z position adds to the
				// distance.
				float magnitude = (characterSelectInstance.transform.position - (Vector3)pos).magnitude;
				if (magnitude < closestDistance)
				{
					closestDistance = magnitude;
					result = characterSelectInstance;
				}
			}
		}
		return result;
	}

	private void TellCharacterToDropOrb(Vector2 pos)
	{
		SelectableCharacter selectableCharacter = FindClosestPeglin(pos, idle: true);
		if (selectableCharacter != null)
		{
			selectableCharacter.MoveAndDropOrb(pos);
		}
		else
		{
			// No character was free, so the spawner is told and can retry or give up.
			OnOrbDropRequestFailed?.Invoke();
		}
	}

	private void EnableUnlockedCharacters()
	{
		// The list is rebuilt on each call, so repeated achievement loads don't add duplicate
		// entries.
		_availableCharacters.Clear();
		if (_characterSelectInstances == null || _characterSelectInstances.Count == 0)
		{
			UnityEngine.Debug.LogWarning("CharacterSelectController::EnableUnlockedCharacters(): AchievementManager started before we have set up our character instsances");
			return;
		}
		NumClassesUnlocked = 0;
		foreach (SelectableCharacter characterSelectInstance in _characterSelectInstances)
		{
			// A character counts as unlocked if it starts unlocked or the achievement at its
			// unlockAchievementId is unlocked; this pass only shows characters and never hides
			// any.
			if (characterSelectInstance.startsUnlocked || AchievementData.Achievements[characterSelectInstance.unlockAchievementId].Unlocked)
			{
				characterSelectInstance.gameObject.SetActive(true);
				_availableCharacters.Add(characterSelectInstance);
				NumClassesUnlocked++;
			}
		}
		// The arrows appear only when there is more than one character to scroll between.
		bool canScroll = _availableCharacters.Count > 1;
		leftArrow.gameObject.SetActive(canScroll);
		rightArrow.gameObject.SetActive(canScroll);
	}
}
