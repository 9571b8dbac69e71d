/*
 * Keeps non-battle orbs falling on the main menu board, one for each class counted in
 * CharacterSelectController.NumClassesUnlocked. Each request first publishes the current drop
 * position through OnPachinkoBallDropRequest. It then picks the next position and announces it
 * through OnNextDropPosChosen, so a character can move there in advance. A character's drop
 * animation calls DropPachinkoBall, which spawns the orb, and each destroyed ball can trigger a
 * new request. numPachinkoBalls and _numDropRequests together track the orbs in play and the
 * requests still pending. Hitting a RESET peg, or invoking RequestBoardReset, resets every peg
 * field.
 */
using System;
using System.Collections;
using Battle;
using Battle.PegBehaviour;
using DG.Tweening;
using UnityEngine;

namespace PeglinUI.MainMenu;

public class MainMenuRandomOrbDrop : MonoBehaviour
{
	public delegate void PachinkoBallDropEvent(Vector2 pos);

	public OrbPool availableOrbs;

	public static PachinkoBallDropEvent OnNextDropPosChosen = delegate
	{
	};

	public static PachinkoBallDropEvent OnPachinkoBallDropRequest = delegate
	{
	};

	public static Action RequestBoardReset = delegate
	{
	};

	private SpriteRenderer _spriteRenderer;

	[SerializeField]
	private RandomPegField[] _pegFields;

	private float yDropOffset = 10f;

	private int numPachinkoBalls;

	private int _numDropRequests;

	private int _numFailures;

	private Vector2 _nextOrbPos;

	private void Awake()
	{
		_spriteRenderer = GetComponent<SpriteRenderer>();
		if (_spriteRenderer != null)
		{
			_spriteRenderer.enabled = false;
		}
	}

	private IEnumerator Start()
	{
		yield return null;
		foreach (RandomPegField randomPegField in _pegFields)
		{
			randomPegField.ConvertRandomPegToReset();
			randomPegField.ConvertRandomPegToReset();
		}
		_nextOrbPos = GetSpawnPos();
		// The initial requests are spaced 0.3 s apart, one per unlocked class; the count is read
		// again on each pass.
		for (int i = 0; i < CharacterSelectController.NumClassesUnlocked; i++)
		{
			yield return new WaitForSeconds(0.3f);
			RequestPachinkoDrop();
		}
	}

	private void OnEnable()
	{
		RequestBoardReset += ResetBoard;
		Peg.OnPegActivated += HandlePegHit;
		SelectableCharacter.OnDropOrbAnimationTrigger += DropPachinkoBall;
		CharacterSelectController.OnOrbDropRequestFailed += OrbDropRequestFailed;
		PachinkoBall.OnAdditionalPachinkoBallCreated += HandlePachinkoBallCreated;
		PachinkoBall.OnPachinkoBallDestroyed += HandlePachinkoDestroyed;
	}

	private void OnDisable()
	{
		RequestBoardReset -= ResetBoard;
		Peg.OnPegActivated -= HandlePegHit;
		SelectableCharacter.OnDropOrbAnimationTrigger -= DropPachinkoBall;
		CharacterSelectController.OnOrbDropRequestFailed -= OrbDropRequestFailed;
		PachinkoBall.OnAdditionalPachinkoBallCreated -= HandlePachinkoBallCreated;
		PachinkoBall.OnPachinkoBallDestroyed -= HandlePachinkoDestroyed;
	}

	private void HandlePegHit(Peg.PegType pegType, Peg peg)
	{
		if (pegType == Peg.PegType.RESET)
		{
			ResetBoard();
		}
	}

	private void ResetBoard()
	{
		foreach (RandomPegField randomPegField in _pegFields)
		{
			randomPegField.ResetAllPegs(false);
			randomPegField.ConvertRandomPegToReset();
		}
	}

	private void HandlePachinkoBallCreated()
	{
		numPachinkoBalls++;
	}

	private void HandlePachinkoDestroyed(PachinkoBall pBall)
	{
		UnityEngine.Object.Destroy(pBall.gameObject);
		// The count is decremented before the comparison: with 2 classes unlocked and 2 balls in
		// play, one destroyed ball leaves 1, which is below 2, so a replacement is requested.
		if (--numPachinkoBalls < CharacterSelectController.NumClassesUnlocked)
		{
			RequestPachinkoDrop();
		}
	}

	private void RequestPachinkoDrop()
	{
		// A request counts as pending until DropPachinkoBall or OrbDropRequestFailed decrements
		// this counter.
		_numDropRequests++;
		OnPachinkoBallDropRequest?.Invoke(_nextOrbPos);
		_nextOrbPos = GetSpawnPos();
		OnNextDropPosChosen?.Invoke(_nextOrbPos);
	}

	private void OrbDropRequestFailed()
	{
		// After 10 failures in a row, requests stop being retried and the counters are left
		// unchanged; any successful drop resets _numFailures to 0.
		if (_numFailures >= 10)
		{
			UnityEngine.Debug.LogWarning($"Random Orb Drop Failure count too high: {_numFailures}. Cancelling request.");
		}
		else if (numPachinkoBalls + _numDropRequests < CharacterSelectController.NumClassesUnlocked)
		{
			_numFailures++;
			_numDropRequests--;
			StartCoroutine(WaitAndRequest());
		}
		else
		{
			_numFailures++;
			_numDropRequests--;
		}
	}

	private IEnumerator WaitAndRequest()
	{
		yield return new WaitForSeconds(0.65f);
		RequestPachinkoDrop();
	}

	private void DropPachinkoBall(Vector2 pos)
	{
		_numDropRequests--;
		_numFailures = 0;
		// One random orb from the pool is spawned at the drop point with no fire force, marked as
		// a non-battle orb, and its launch sound is cleared.
		PachinkoBall pachinkoBall = UnityEngine.Object.Instantiate(availableOrbs.GetRandomOrbs(1)[0], pos, Quaternion.identity).GetComponent<PachinkoBall>();
		int multiballLevel = 0;
		Multiball multiball = pachinkoBall.GetComponent<Multiball>();
		if (multiball != null)
		{
			multiballLevel += multiball.multiballLevel;
		}
		pachinkoBall.multiballLevel = multiballLevel;
		pachinkoBall.FireForce = 0f;
		pachinkoBall.isBattleOrb = false;
		pachinkoBall._launchSound = null;
		// The new ball is counted before it fires, and another request follows while fewer balls
		// are in play than classes are unlocked.
		if (++numPachinkoBalls < CharacterSelectController.NumClassesUnlocked)
		{
			RequestPachinkoDrop();
		}
		pachinkoBall.WaitAndFire(0.1f);
	}

	private Vector3 GetSpawnPos()
	{
		RandomPegField randomPegField = _pegFields[UnityEngine.Random.Range(0, _pegFields.Length)];
		// x is a random peg's x plus a jitter of up to ±0.03; y is yDropOffset, which is 10, above
		// this object.
		return new Vector2(randomPegField.GetRandomPegPosition().x + (UnityEngine.Random.value - 0.5f) * 0.06f, base.transform.position.y + yDropOffset);
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawSphere(base.transform.position + Vector3.up * yDropOffset, 1f);
	}
}
