/*
 * A singleton that survives scene loads owns three tooltips (orb, relic and status effect), built
 * from prefabs in Awake, and shows one of them at a time on its canvas. Each Show method fills its
 * tooltip and hands it to SetupTooltip. With mouse following on, the tooltip stays hidden until
 * Update has counted HOVER_MOUSE_TIME. Otherwise it is shown at once. HideTooltip hides all three
 * and resets the hover state. Handlers for the attack-complete and deck-size events keep two
 * localization parameters on the relic tooltip up to date.
 */
using I2.Loc;
using PeglinUI;
using PeglinUI.StatusEffect;
using UnityEngine;
using Battle.StatusEffects;

[RequireComponent(typeof(Canvas))]
public class TooltipManager : MonoBehaviour
{
	[Header("Prefabs")]
	[SerializeField] GameObject _tooltipPrefab;
	[SerializeField] GameObject _tooltipRelicPrefab;
	[SerializeField] GameObject _tooltipStatusEffectsPrefab;
	LocalizationParamsManager _relicDescParams;

	/// <summary>
	/// Set by the first manager to run Awake. Any later copy destroys itself, so Instance always
	/// points at the first manager.
	/// </summary>
	static TooltipManager _instance = null;
	public static TooltipManager Instance { get { return _instance; } }

	Tooltip _tooltipOrb;
	Tooltip _tooltipRelic;
	Tooltip _tooltipStatusEffects;
	Canvas _canvas;
	RectTransform _canvasRect;
	bool _mouseControl;
	Vector3 _offset;
	Tooltip _currentTooltip;
	bool _tooltipShowing;
	float _tooltipTimer;
	const float HOVER_MOUSE_TIME = 0.3f;
	public static readonly Vector2 TOOLTIP_DEFAULT_OFFSET = new Vector2(1, -.5f);

	void Awake()
	{
		// A duplicate returns before it creates tooltips or subscribes to events. Its OnDestroy
		// unsubscribes handlers it never added, and removing a handler that was never added does
		// nothing.
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}

		_instance = this;
		DontDestroyOnLoad(gameObject);
		_tooltipOrb = Instantiate(_tooltipPrefab, transform).GetComponent<Tooltip>();
		_tooltipRelic = Instantiate(_tooltipRelicPrefab, transform).GetComponent<Tooltip>();
		_tooltipStatusEffects = Instantiate(_tooltipStatusEffectsPrefab, transform).GetComponent<Tooltip>();
		// Passing true also searches inactive children, so the parameters component is found
		// whether or not the prefab's child objects are active.
		_relicDescParams = _tooltipRelic.GetComponentInChildren<LocalizationParamsManager>(true);
		_currentTooltip = _tooltipOrb;
		HideTooltip();
		_canvas = GetComponent<Canvas>();
		// MoveToPosition assigns Camera.main again if this reference has become null.
		_canvas.worldCamera = Camera.main;
		_canvasRect = _canvas.GetComponent<RectTransform>();
		Battle.Attacks.AttackManager.OnFireComplete += UpdateRelicParamsOnAttack;
		DeckManager.onDeckSizeChanged += UpdateDeckSizeParam;
	}
	void OnDestroy()
	{
		Battle.Attacks.AttackManager.OnFireComplete -= UpdateRelicParamsOnAttack;
		DeckManager.onDeckSizeChanged -= UpdateDeckSizeParam;
	}

	void Update()
	{
		// The timer only counts while mouse control is on. Once it reaches 0.3 s, the current
		// tooltip is activated one time, and _tooltipShowing stops it from being activated again.
		// Only HideTooltip resets the timer and the flag.
		if (_mouseControl && _tooltipTimer < HOVER_MOUSE_TIME)
		{
			_tooltipTimer += Time.deltaTime;
			return;
		}
		else if (_mouseControl && _tooltipTimer >= HOVER_MOUSE_TIME && !_tooltipShowing)
		{
			_currentTooltip.gameObject.SetActive(true);
			_tooltipShowing = true;
		}
	}

	public void ShowTooltipStatusEffect(StatusEffectType effect, Vector3 position, Vector3 offset, bool followMousePos = false)
	{
		_tooltipStatusEffects.Initialize(effect);
		SetupTooltip(_tooltipStatusEffects, position, offset, followMousePos);
	}

	public void ShowTooltipRelic(Relics.Relic relic, Vector3 position, Vector3 offset, bool followMousePos = false)
	{
		_tooltipRelic.Initialize(relic);
		SetupTooltip(_tooltipRelic, position, offset, followMousePos);
	}

	public void ShowTooltipRelicLocked(Relics.Relic relic, Vector3 position, Vector3 offset, bool followMousePos = false)
	{
		_tooltipRelic.InitializeLocked(relic);
		SetupTooltip(_tooltipRelic, position, offset, followMousePos);
	}

	public void ShowTooltipOrb(Battle.Attacks.Attack attack, Vector3 position, Vector3 offset, bool followMousePos = false)
	{
		_tooltipOrb.Initialize(attack);
		SetupTooltip(_tooltipOrb, position, offset, followMousePos);
	}

	public void ShowTooltipOrbLocked(Battle.Attacks.Attack attack, Vector3 position, Vector3 offset, bool followMousePos = false)
	{
		_tooltipOrb.InitializeLocked(attack);
		SetupTooltip(_tooltipOrb, position, offset, followMousePos);
	}

	public void HideTooltip()
	{
		// Clearing _mouseControl stops Update from reopening a tooltip. Zeroing the timer makes
		// the next hover wait the full delay again.
		_mouseControl = false;
		if (_tooltipOrb != null)
		{
			_tooltipOrb.gameObject.SetActive(false);
		}
		if (_tooltipRelic != null)
		{
			_tooltipRelic.gameObject.SetActive(false);
		}
		if (_tooltipStatusEffects != null)
		{
			_tooltipStatusEffects.gameObject.SetActive(false);
		}
		_tooltipShowing = false;
		_tooltipTimer = 0;

	}

	void SetupTooltip(Tooltip tooltip, Vector3 position, Vector3 offset, bool mouseControl)
	{
		_mouseControl = mouseControl;
		_currentTooltip = tooltip;
		_offset = offset;
		// With mouse control on, showing is left to Update's delay. The tooltip is still
		// positioned now, so it appears in the right place. The z of position is dropped.
		if (!mouseControl)
		{
			tooltip.gameObject.SetActive(true);
		}
		MoveToPosition(tooltip, new Vector3(position.x, position.y), offset);
	}

	/// <summary>
	/// This is used for the echo relic which has a param to display the current echo damage bonus. 
	/// </summary>
	void UpdateRelicParamsOnAttack()
	{
		if (_relicDescParams != null)
		{
			// The value shown is the floor of the previous attack's damage times
			// ECHO_CHAMBER_PERCENT. If that product is 7.5, the text becomes "(+7)". Outside
			// battle, or with no previous damage, the parameter is cleared.
			if(BattleController.BattleActive && Battle.Attacks.AttackManager.PreviousAttackDamage > 0)
			{
				_relicDescParams.SetParameterValue("ECHO_CURRENT_DMG", $"(+{Mathf.FloorToInt(Mathf.FloorToInt(Battle.Attacks.AttackManager.PreviousAttackDamage * Relics.RelicManager.ECHO_CHAMBER_PERCENT)).ToString()})");
				return;
			}

			_relicDescParams.SetParameterValue("ECHO_CURRENT_DMG", $"");
		}
	}

	void UpdateDeckSizeParam()
	{
		if (_relicDescParams != null)
		{
			// Refreshed on every deck size change, so the relic tooltip shows the current heal
			// value.
			_relicDescParams.SetParameterValue("DECK_SIZE_HEAL_TOTAL", Relics.RelicManager.GetDeckSizeHealValue().ToString());
		}
	}

	void MoveToPosition(Tooltip tooltip, Vector3 targetPos, Vector3 offset)
	{
		if (_canvas.worldCamera == null)
		{
			_canvas.worldCamera = Camera.main;
		}

		// The tooltip is placed at target plus offset in 2D, with z set to 0.
		tooltip.transform.position = new Vector2(targetPos.x, targetPos.y) + new Vector2(offset.x, offset.y);

		// If the tooltip's |y| plus its height is more than the canvas height, it moves up by its
		// height minus offset.y. For example, height 10 with y of -8 and tooltip height 3 gives
		// -1, so it moves.
		if (_canvasRect.rect.height - Mathf.Abs(tooltip.position.y) - tooltip.height < 0f)
		{
			tooltip.position = new Vector3(tooltip.position.x, tooltip.position.y + tooltip.height - offset.y);
		}
		// If |x| plus the width overflows the canvas width, the tooltip moves left by its width
		// and twice offset.x, which puts it on the other side of the target. For example, width 10
		// with x of 8 and tooltip width 3 triggers the move.
		if (_canvasRect.rect.width - Mathf.Abs(tooltip.position.x) - tooltip.width < 0f)
		{
			tooltip.position = new Vector3(tooltip.position.x - tooltip.width - offset.x * 2, tooltip.position.y);
		}
	}
}
