/*
 * Shows one orb in the upcoming-orb list, copying its sprite, colour, scale, animator and level
 * frame from the prefab passed to Initialize. Initialize must run before anything that uses
 * _attack or the widget pool. After PreSetActive and then SetActive, the orb copies the rotation
 * of the live ball's Sprite child each frame until a shot is fired. While active, it swaps sprites
 * on critical hits for orbs with ChangeSpriteOnCrit and shows the persistence multiplier text.
 * Hovering for 0.2 s takes a widget from the shared pool to show the attack's details, and leaving
 * hides it. Pressing the active orb raises OrbDiscardButton.OnOrbDiscardButtonClicked.
 */
using Battle;
using Battle.Attacks;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using DG.Tweening;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using TMPro;
using UI.OrbDisplay;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeglinUI.OrbDisplay;

public class UpcomingOrbDisplay : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
	public delegate void DiscardTriggered();

	[SerializeField]
	private Vector3 _widgetOffset = new Vector3(5f, 0f);

	[SerializeField]
	private GameObject _infoWidgetPrefab;

	[SerializeField]
	private CanvasGroup _textCanvas;

	[SerializeField]
	private SpriteRenderer _levelSpecificFrame;

	[SerializeField]
	private Sprite _orbLevel2Sprite;

	[SerializeField]
	private Sprite _orbLevel3Sprite;

	[SerializeField]
	private GameObject _mainOrbLevelFrameMask;

	/// <summary>
	/// Set to true by SetActive and never cleared in this class; it gates rotation tracking, crit
	/// sprite swaps and discard presses.
	/// </summary>
	private bool _isActiveOrb;

	private BattleController _battleController;

	private ObjectPoolerDict _orbInfoWidgetPool;

	private Canvas _orbInfoCanvas;

	private GameObject _infoWidgetGameObject;

	private float _mouseOverTime;

	private bool _isTooltipDisplaying;

	private Animator _animator;

	private SpriteRenderer _renderer;

	private CircleCollider2D _collider;

	private const float HOVER_MOUSE_TIME = 0.2f;

	public static DiscardTriggered OnDiscardTriggered = delegate
	{
	};

	private Transform _aimingShotTransform;

	/// <summary>
	/// Set when any shot is fired and cleared by UpdatePersistentOrb, so the display stops
	/// following the aim between those two events.
	/// </summary>
	private bool _blockTracking;

	private Attack _attack;

	public GameObject mainOrbLevelFrameMask => _mainOrbLevelFrameMask;

	public Attack attack => _attack;

	private void Awake()
	{
		_battleController = FindObjectOfType<BattleController>();
		_renderer = GetComponent<SpriteRenderer>();
	}

	public void Initialize(GameObject orbPrefab, ObjectPoolerDict orbInfoWidgetPool, Canvas orbInfoCanvas)
	{
		SpriteRenderer orbRenderer = orbPrefab.GetComponentInChildren<SpriteRenderer>();
		_collider = GetComponent<CircleCollider2D>();
		_renderer.sprite = orbRenderer.sprite;
		_renderer.color = orbRenderer.color;
		Vector3 localScale = orbRenderer.transform.localScale;
		// The display takes the x scale of the orb's sprite child, and the collider radius is
		// divided by the same factor so the world-space hit area stays the same size: a scale of 2
		// doubles the transform and halves the radius.
		base.transform.localScale *= localScale.x;
		_collider.radius /= localScale.x;
		Animator orbAnimator = orbPrefab.GetComponentInChildren<Animator>();
		if (orbAnimator != null && orbAnimator.enabled)
		{
			_animator = GetComponent<Animator>();
			_animator.runtimeAnimatorController = orbAnimator.runtimeAnimatorController;
			// The orb's animator controller is reused, but with speed 0 it does not advance.
			_animator.speed = 0f;
		}
		_attack = orbPrefab.GetComponent<Attack>();
		// Only levels 2 and 3 change the frame sprite; any other level keeps the default frame.
		if (_attack.Level > 1 || _attack.NextLevelPrefab != null)
		{
			if (_attack.Level == 2)
			{
				_levelSpecificFrame.sprite = _orbLevel2Sprite;
			}
			else if (_attack.Level == 3)
			{
				_levelSpecificFrame.sprite = _orbLevel3Sprite;
			}
		}
		// orbPrefab must carry an Attack component, because _attack is used here without a null
		// check.
		_attack.UpdateBattleParameters();
		_orbInfoWidgetPool = orbInfoWidgetPool;
		_orbInfoCanvas = orbInfoCanvas;
	}

	public void UpdateDetails()
	{
		if (_attack != null)
		{
			_attack.UpdateBoardDetails();
			_attack.UpdateBattleParameters();
		}
	}

	private void OnEnable()
	{
		BattleController.onCriticalHitActivated += HandleCriticalHit;
		BattleController.OnBallCreationComplete += UpdateAimTrackingTransform;
		PlayerHealthController.OnHealthDepleted += DisableCollider;
		PachinkoBall.OnShotFired += HandleShotFired;
	}

	private void OnDisable()
	{
		BattleController.onCriticalHitActivated -= HandleCriticalHit;
		BattleController.OnBallCreationComplete -= UpdateAimTrackingTransform;
		PlayerHealthController.OnHealthDepleted -= DisableCollider;
		PachinkoBall.OnShotFired -= HandleShotFired;
	}

	private void HandleCriticalHit()
	{
		if (!_isActiveOrb || _attack == null)
		{
			return;
		}
		ChangeSpriteOnCrit changeSpriteOnCrit = _attack.GetComponent<ChangeSpriteOnCrit>();
		if (changeSpriteOnCrit != null)
		{
			SpriteRenderer attackRenderer = _attack.GetComponentInChildren<SpriteRenderer>();
			// Orbs with startsDull switch to the attack's current sprite on a crit; all others
			// switch to their dull sprite.
			if (changeSpriteOnCrit.startsDull)
			{
				_renderer.sprite = attackRenderer.sprite;
			}
			else
			{
				_renderer.sprite = changeSpriteOnCrit.dullSprite;
			}
		}
	}

	private void Update()
	{
		if (_isActiveOrb && !_blockTracking && _aimingShotTransform != null)
		{
			base.transform.rotation = _aimingShotTransform.rotation;
		}
	}

	public void UpdatePersistentOrb(int persistLevel)
	{
		_blockTracking = false;
		if (persistLevel >= 0)
		{
			_textCanvas.gameObject.SetActive(true);
			_textCanvas.alpha = 1f;
			// The text shows persistLevel + 2, so level 0 reads "x 2"; a negative level hides the
			// text through alpha only and leaves the canvas object active.
			_textCanvas.GetComponentInChildren<TMP_Text>().text = "x " + (persistLevel + 2);
		}
		else
		{
			_textCanvas.alpha = 0f;
		}
	}

	public void StartTextCanvasFade(float fadeTime)
	{
		_textCanvas.alpha = 0f;
	}

	private void DisableCollider()
	{
		GetComponent<Collider2D>().enabled = false;
	}

	private void HandleShotFired(Vector2 aimVector)
	{
		DisableActiveTransform();
	}

	private void DisableActiveTransform()
	{
		_blockTracking = true;
	}

	private void OnMouseOver()
	{
		if (!_isTooltipDisplaying)
		{
			// Hover time builds up only while the pointer stays on the collider, and OnMouseExit
			// resets it, so the tooltip needs 0.2 s of unbroken hover.
			_mouseOverTime += Time.deltaTime;
			if (_mouseOverTime >= HOVER_MOUSE_TIME)
			{
				ShowTooltip();
			}
		}
	}

	public void PreSetActive()
	{
		// SetActive reads the _aimingShotTransform set here, so this call must come first.
		UpdateAimTrackingTransform();
		ChangeSpriteOnCrit changeSpriteOnCrit = _attack.GetComponent<ChangeSpriteOnCrit>();
		if (changeSpriteOnCrit != null && changeSpriteOnCrit.startsDull)
		{
			_renderer.sprite = _aimingShotTransform.GetComponent<SpriteRenderer>().sprite;
		}
	}

	public void SetActive()
	{
		_isActiveOrb = true;
		_renderer.sprite = _aimingShotTransform.GetComponent<SpriteRenderer>().sprite;
		UpdatePersistentOrb(BattleController.currentBallPersistLevel);
	}

	private void UpdateAimTrackingTransform()
	{
		if (_battleController != null)
		{
			// This is the Sprite child of the battle's active ball, whose rotation Update copies
			// and whose sprite the active display shows.
			_aimingShotTransform = _battleController.activePachinkoBall.transform.Find("Sprite").transform;
		}
	}

	private void ShowTooltip()
	{
		// The attack's board details and battle parameters are refreshed first, so the widget
		// shows current values.
		UpdateDetails();
		_isTooltipDisplaying = true;
		_infoWidgetGameObject = _orbInfoWidgetPool.InstantiateObject(_infoWidgetPrefab);
		_infoWidgetGameObject.SetActive(true);
		_infoWidgetGameObject.transform.SetParent(_orbInfoCanvas.transform);
		OrbInfoWidget orbInfoWidget = _infoWidgetGameObject.GetComponent<OrbInfoWidget>();
		orbInfoWidget.Initialize(_attack);
		orbInfoWidget.MoveToPosition(base.transform.position, _widgetOffset);
	}

	private void OnMouseExit()
	{
		_mouseOverTime = 0f;
		if (_isTooltipDisplaying)
		{
			_isTooltipDisplaying = false;
			// The widget is only deactivated, not destroyed.
			_infoWidgetGameObject.SetActive(false);
			_infoWidgetGameObject = null;
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Only the active orb turns a press into a discard request; OnPointerUp does nothing.
		if (_isActiveOrb)
		{
			OrbDiscardButton.OnOrbDiscardButtonClicked?.Invoke();
		}
	}
}
