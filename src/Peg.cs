/*
 * Abstract base for the pachinko board's pegs. It holds the peg's type, slime state and buff
 * number, its coin and shield overlays, and the colliders that subclasses switch between.
 * Subclasses implement activation, collision, conversion and reset. From those paths they call the
 * helpers here: SetBlockPopping before deciding whether a hit pops, CheckForPachinkoBuff or
 * CheckForRelicBuff to change the buff text, and CollectCoin or CollectCoins to drain the coin
 * overlay. Hits and activations go out through static delegates that all pegs share. Overlays are
 * instantiated from prefabs on first need and reactivated after that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle.PegBehaviour;
using Battle.Pachinko.BallBehaviours;
using Battle.StatusEffects;
using DG.Tweening;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using Relics;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class Peg : MonoBehaviour
{
    public delegate void PegHitEvent(PegType pegType, Peg peg);

    /// <summary>
    /// These static delegates start as empty delegates, so a peg can invoke them directly even when
    /// nothing has subscribed.
    /// </summary>
    public static PegHitEvent OnPegHit = delegate { };
    public static PegHitEvent OnPegActivated = delegate { };

    public delegate void PegMultihit(PegType pegType, Peg peg, int level);

    public static PegMultihit OnPegMultihit = delegate { };

    public delegate void PegAdded(GameObject newPeg);

    public static PegAdded OnPegAdded = delegate { };

    public delegate void PegAudioRequest(PegType pegType);

    public static PegAudioRequest OnPegAudioRequest = delegate { };

    public enum CollisionType
    {
        COLLIDER,
        TRIGGER,
    }

    /// <summary>
    /// Each value other than NONE is a single bit, so values can be combined into masks;
    /// SetBlockPopping tests a ball's dontPopTheseTypes mask with HasFlag(pegType).
    /// </summary>
    public enum PegType
    {
        NONE = 0,
        REGULAR = 1 << 0,
        CRIT = 1 << 1,
        BOMB = 1 << 2,
        RESET = 1 << 3,
        DELAYED_DEATH = 1 << 4,

        DESTROYED = 1 << 5,
        SLIME_ONLY = 1 << 6,
        DULL = 1 << 7,
        BOUNCER = 1 << 8
    }

    public enum SlimeType
    {
        None = 0,
        Slow = 1,
        Web = 3,
        Yolk = 5,
        BouncySlime = 10,
        HealSlime = 15,
        FlameOverlay = 99
    }

    public PegType pegType = PegType.REGULAR;
    public SlimeType slimeType;
    public Relics.RelicManager relicManager;

    public GameObject pegTextPrefab;
    protected bool _cleared = false;
    protected TMP_Text _pegText;
    public int buffAmount = 0;

    /// <summary>
    /// Negative infinity is a sentinel. GetCenterOfPeg falls back to transform.position only while
    /// x is still below -500000, so once a collider centre has been cached, that cached value is
    /// returned after all colliders are disabled.
    /// </summary>
    protected Vector3 _position = Vector3.negativeInfinity;

    [FormerlySerializedAs("_shieldPegOverlayPrefab")] [SerializeField]
    protected Battle.PegBehaviour.PegShieldOverlay pegShieldOverlayPrefab;

    protected Battle.PegBehaviour.PegShieldOverlay PegShieldOverlayInstance;

    protected bool _shielded = false;

    [SerializeField] protected Battle.PegBehaviour.PegCoinOverlay pegCoinOverlayPrefab;
    protected Battle.PegBehaviour.PegCoinOverlay PegCoinOverlayInstance;

    [SerializeField] protected Collider2D _collider;
    [SerializeField] protected Collider2D _trigger;
    [SerializeField] protected Collider2D _poppedPegTrigger;
    [SerializeField] protected Collider2D _poppedPegCollider;
    [SerializeField] protected Collider2D _specialPegCollider;
    protected int _numBounces = 0;

    /// <summary>
    /// Recomputed on each hit by SetBlockPopping and then read for that hit; CollectCoin honours
    /// the coin flag.
    /// </summary>
    protected bool _blockPoppingFromThisHit = false;
    protected bool _blockCoinCollectionFromThisHit = false;

    [HideInInspector] public bool isBonusSpecialPeg = false;

    [HideInInspector] public int BouncesToPop = 3;

    public float DamageMultiplier = 1;

    public bool Cleared
    {
        get { return _cleared; }
    }

    public bool shielded
    {
        get { return _shielded; }
    }

    protected virtual void Awake()
    {
        // A shield overlay already under this peg in the hierarchy makes it start shielded.
        // startupShield stops that initial shield from triggering the Ballwark relic.
        PegShieldOverlayInstance = GetComponentInChildren<PegShieldOverlay>();
        if (PegShieldOverlayInstance != null)
        {
            ApplyShielding(startupShield: true);
        }
    }

    protected virtual void OnEnable()
    {
    }

    public abstract void PegActivated(bool playAudio = true);

    public abstract bool IsDelayedDeath();

    /// <summary>
    /// Determine whether a peg could be popped on the next hit with a multi-ball. 
    /// Only applies to regular pegs for now.
    /// </summary>
    /// <returns>Pop condition met</returns>
    public virtual bool ShouldPopPegOnHit()
    {
        return false;
    }

    public virtual void ApplySlimeToPeg(SlimeType sType)
    {
    }

    /// <summary>
    /// BouncySlime and HealSlime are the two kinds treated as persistent here and as indestructible
    /// in IndestructibleFromSlime; Web alone makes FragileFromSlime true.
    /// </summary>
    public bool SlimeTypeIsPersistent(SlimeType sType)
    {
        return sType == SlimeType.BouncySlime || sType == SlimeType.HealSlime;
    }

    public bool FragileFromSlime()
    {
        return slimeType == SlimeType.Web;
    }

    public bool IndestructibleFromSlime()
    {
        return slimeType == SlimeType.BouncySlime || slimeType == SlimeType.HealSlime;
    }


    public static bool PegTypeIndestructible(PegType pegType)
    {
        // The switch compares exact values, so a combined mask such as DULL|BOMB returns false.
        switch (pegType)
        {
            case PegType.DULL:
            case PegType.BOUNCER:
            case PegType.DESTROYED:
                return true;
        }

        return false;
    }

    public abstract void ConvertPegToType(PegType type);
    public abstract void ResetHitCount();
    public abstract void Reset(bool criticalHitActive = false);

    /// <summary>
    /// Determine whether the incoming conversionType is valid for the current peg
    /// </summary>
    /// <param name="pType">Desired PegType conversion</param>
    /// <param name="sType">Slime Peg Type, mostly for validation or future logic</param>
    public abstract bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None);

    public abstract void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER);

    public abstract float GetMagnetForce();

    public void AddBounce(int bounceCount)
    {
        _numBounces += bounceCount;
    }

    public virtual bool ShouldEndPierce()
    {
        return true;
    }

    public abstract void RemoveIfCleared();

    public abstract bool IsDisabled();

    /// <summary>
    /// Returns the bounds centre of the first collider that is both assigned and active and
    /// enabled, checked in this order: main collider, trigger, popped collider, special collider.
    /// _poppedPegTrigger is not consulted.
    /// </summary>
    public Vector3 GetCenterOfPeg()
    {
        if (_collider != null && _collider.isActiveAndEnabled)
        {
            _position = _collider.bounds.center;
        }
        else if (_trigger != null && _trigger.isActiveAndEnabled)
        {
            _position = _trigger.bounds.center;
        }
        else if (_poppedPegCollider != null && _poppedPegCollider.isActiveAndEnabled)
        {
            _position = _poppedPegCollider.bounds.center;
        }
        else if (_specialPegCollider != null && _specialPegCollider.isActiveAndEnabled)
        {
            _position = _specialPegCollider.bounds.center;
        }
        else if (_position.x < -500000)
        {
            _position = transform.position;
        }

        return _position;
    }

    protected virtual void InitPegText()
    {
        // The text object is instantiated once as a child of the peg; later calls reuse the cached
        // TMP_Text.
        if (_pegText == null)
        {
            GameObject newPegText = Instantiate(pegTextPrefab, transform);
            _pegText = newPegText.GetComponentInChildren<TMP_Text>();
        }
    }

    public void AddBuff(int amount)
    {
        UpdateBuff(amount);
    }

    /// <summary>
    /// With no ball or no PachinkoBuff the modifier is 0, but UpdateBuff still runs, so the text
    /// object is created and its visibility is rechecked.
    /// </summary>
    protected void CheckForPachinkoBuff(PachinkoBall pachinko = null)
    {
        int buffMod = 0;
        if (pachinko != null)
        {
            var buff = pachinko.gameObject.GetComponent<PachinkoBuff>();
            if (buff != null)
            {
                buffMod += buff.buffAmount;
            }
        }

        UpdateBuff(buffMod);
    }

    public void CheckForRelicBuff()
    {
        int buffMod = 0;
        // The relic check runs on every call; the buff grows only when AttemptUseRelic reports the
        // relic was used.
        if (relicManager.AttemptUseRelic(RelicEffect.ALL_ORBS_BUFF))
        {
            buffMod += RelicManager.ALL_ORBS_BUFF_AMOUNT;
        }

        UpdateBuff(buffMod);
    }

    /// <summary>
    /// Waits one frame and then, if the relic fires, reactivates every other non-disabled peg that
    /// has a collider within a radius of 1.5 around this peg's centre. Pegs under a PegGridObscurer
    /// that is not revealed are skipped, and activation audio is suppressed.
    /// </summary>
    protected IEnumerator RefreshSplash()
    {
        yield return null;
        if (relicManager.AttemptUseRelic(RelicEffect.REFRESH_PEGS_SPLASH))
        {
            var scan = Physics2D.OverlapCircleAll(GetCenterOfPeg(), 1.5f);
            foreach (var hit in scan)
            {
                if (hit.TryGetComponent(out Peg peg))
                {
                    var grid = peg.GetComponentInParent<PegGridObscurer>();
                    if (peg != this && !peg.IsDisabled())
                    {
                        if (grid == null || grid.isRevealed)
                        {
                            peg.PegActivated(false);
                        }
                    }
                }
            }
        }
    }

    void UpdateBuff(int buffMod)
    {
        InitPegText();

        buffAmount += buffMod;
        // The total is kept within ±999. For example, a buff of 998 plus 5 stores 999, and -995
        // minus 10 stores -999.
        buffAmount = Mathf.Clamp(buffAmount, -999, 999);
        if (_pegText != null)
        {
            _pegText.text = buffAmount.ToString();
            CheckPegTextEnabled();
        }
    }

    protected void CheckPegTextEnabled()
    {
        // Coins take precedence over the buff number: the text hides whenever the peg holds a
        // coin. It also hides on crit and reset pegs, at a buff of 0 and during navigation.
        _pegText.enabled = buffAmount != 0 && pegType != PegType.CRIT && pegType != PegType.RESET && NumCoins() <= 0 &&
                           BattleController.CurrentBattleState != BattleController.BattleState.NAVIGATION;
    }

    public void StartDelayedBombConversion()
    {
        StartCoroutine(WaitAndConvertToBomb());
    }

    protected IEnumerator WaitAndConvertToBomb()
    {
        // Conversion happens one frame after StartDelayedBombConversion rather than inside the
        // current call.
        yield return null;
        ConvertPegToType(PegType.BOMB);
    }

    public virtual bool IsWaitingForDeath()
    {
        return false;
    }

    /// <summary>
    /// Sets the peg to DESTROYED, which PegTypeIndestructible treats as indestructible. Every
    /// collider except _trigger is disabled, and then the virtual HidePeg runs.
    /// </summary>
    public void DestroyPeg()
    {
        if (PegCoinOverlayInstance)
        {
            PegCoinOverlayInstance.EndBattleFadeOut(0.65f);
        }
        pegType = PegType.DESTROYED;
        _collider.enabled = false;
        _poppedPegCollider.enabled = false;
        _poppedPegTrigger.enabled = false;
        _specialPegCollider.enabled = false;
        
        HidePeg();
    }

    protected virtual void HidePeg()
    {
        ResetShieldOverlay();
    }

    public bool IsSpecialPeg()
    {
        return pegType == PegType.RESET || pegType == PegType.CRIT;
    }

    /// <summary>
    /// Both flags are cleared before being re-evaluated, because they persist between hits.
    /// Example: a ball with dontPopPegsWithCoins hits a regular peg holding 2 coins, so popping and
    /// coin collection are both blocked. The same ball hitting a crit peg with coins blocks coin
    /// collection but blocks popping only if CRIT is in dontPopTheseTypes.
    /// </summary>
    protected virtual void SetBlockPopping(PachinkoBall pachinko)
    {
        var ballChecks = pachinko.GetComponent<DontPopSpecialPegsOnHit>();
        if (ballChecks != null)
        {
            _blockPoppingFromThisHit = false;
            _blockCoinCollectionFromThisHit = false;
            if (ballChecks.dontPopTheseTypes.HasFlag(pegType) ||
                (!IsSpecialPeg() && (ballChecks.dontPopPegsWithCoins || ballChecks.ignorePegsWithCoins) &&
                 NumCoins() > 0))
            {
                _blockPoppingFromThisHit = true;
            }

            if (ballChecks.dontPopPegsWithCoins)
            {
                _blockCoinCollectionFromThisHit = true;
            }
        }
        else
        {
            // Set to false so the next pachinko impact is accurate
            _blockPoppingFromThisHit = false;
            _blockCoinCollectionFromThisHit = false;
        }
    }

    public void UpdateOverlayAlpha(float alpha)
    {
        if (PegCoinOverlayInstance)
        {
            PegCoinOverlayInstance.UpdateAlpha(alpha);
        }

        if (PegShieldOverlayInstance)
        {
            PegShieldOverlayInstance.UpdateAlpha(alpha);
        }
    }

    

    /// <summary>
    /// Returns whether a coin was added. Bomb and bouncer pegs refuse coins, a missing prefab
    /// refuses, and the count stops at 9: at 8 coins the call adds one and returns true, and at 9
    /// it returns false.
    /// </summary>
    public virtual bool AddCoin()
    {
        // Coins not supported on bomb and bouncer pegs
        if (pegType == PegType.BOMB || pegType == PegType.BOUNCER)
        {
            return false;
        }
        
        // InitCoinPrefab reactivates a hidden overlay before the count is checked, even when the
        // add is then refused.
        if (InitCoinPrefab() && PegCoinOverlayInstance.NumCoins < 9)
        {
            PegCoinOverlayInstance.AddCoins(1);
            // The guarding state is refreshed on every successful add, so the overlay follows
            // whether the peg is currently crit or reset.
            PegCoinOverlayInstance.ToggleGuardingSpecialPeg(pegType == PegType.CRIT || pegType == PegType.RESET);
            return true;
        }

        return false;
    }

    public int NumCoins()
    {
        if (PegCoinOverlayInstance != null)
        {
            return PegCoinOverlayInstance.NumCoins;
        }
        return 0;
    }

    protected virtual bool InitCoinPrefab()
    {
        if (pegCoinOverlayPrefab == null)
        {
            return false;
        }

        if (PegCoinOverlayInstance == null)
        {
            PegCoinOverlayInstance =
                Instantiate(pegCoinOverlayPrefab, transform);
        }
        else
        {
            PegCoinOverlayInstance.gameObject.SetActive(true);
        }

        return true;
    }

    protected void CollectCoin()
    {
        if (PegCoinOverlayInstance && !_blockCoinCollectionFromThisHit)
        {
            PegCoinOverlayInstance.CollectCoin();
        }
    }

    /// <summary>
    /// Unlike CollectCoin, this ignores _blockCoinCollectionFromThisHit.
    /// </summary>
    protected void CollectCoins()
    {
        if (PegCoinOverlayInstance)
        {
            PegCoinOverlayInstance.CollectCoins(-1);
        }
    }

    /// <summary>
    /// Hides the shield overlay and zeroes its hit count instead of destroying it, so
    /// InitShieldPrefab can reactivate the same instance.
    /// </summary>
    protected virtual void ResetShieldOverlay()
    {
        if (PegShieldOverlayInstance != null)
        {
            PegShieldOverlayInstance.hitCount = 0;
            PegShieldOverlayInstance.gameObject.SetActive(false);
            _shielded = false;
        }
    }

    /// <summary>
    /// Only a regular peg that is not disabled and not already shielded can take a shield.
    /// </summary>
    public bool SupportsShielding()
    {
        if (pegType != PegType.REGULAR || IsDisabled())
        {
            return false;
        }

        if (_shielded)
        {
            return false;
        }

        return true;
    }

    public void ApplyShielding(bool claimed = false, bool startupShield = false)
    {
        // Returning early on an already shielded peg keeps the relic below from firing twice for
        // one shield.
        if (_shielded)
        {
            return;
        }

        _shielded = true;

        InitShieldPrefab();

        PegShieldOverlayInstance.hitCount = 0;
        PegShieldOverlayInstance.isClaimed = claimed;
        
        // Shields created in Awake skip this; any other new shield can grant 5 Ballwark through
        // the player status-effect event when the relic is used.
        if (!startupShield && relicManager.AttemptUseRelic(RelicEffect.ADD_BALLWARK_WHEN_SHIELD_PEG_CREATED))
        {
            var statusEffects = new StatusEffect[]
            {
                new StatusEffect(StatusEffectType.Ballwark, 5)
            };
            
            PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(statusEffects);
        }
    }

    protected virtual void InitShieldPrefab()
    {
        if (PegShieldOverlayInstance == null)
        {
            PegShieldOverlayInstance =
                Instantiate(pegShieldOverlayPrefab, transform);
        }
        else
        {
            PegShieldOverlayInstance.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The overlay decides whether the shield survives this activation. Its answer replaces
    /// _shielded and is returned, and an unshielded peg returns false without asking the overlay.
    /// </summary>
    protected bool TestShieldPegsOnActivated()
    {
        if (_shielded)
        {
            _shielded = PegShieldOverlayInstance.TestShieldedOnActivated();
        }

        return _shielded;
    }

    public void BreakShieldPegImmediately()
    {
        // A shield already broken is not broken, nor reported destroyed, again.
        if (!_shielded) return;
        _shielded = false;
        if (PegShieldOverlayInstance != null)
        {
            PegShieldOverlayInstance.BreakShieldPegImmediately();
        }
    }
}
