/*
 * Runs one pachinko peg's life in battle. A ball collision goes from OnCollisionEnter2D into
 * DoPegCollision, which settles slime, shield, multihit, pierce and shield-break effects. It then
 * calls PegActivated, which raises the hit events and either pops the peg (collider swap, squash
 * tween, destroyed sprite) or collects a coin. OnEnable subscribes to BattleController's static
 * events and OnDisable removes them; they swap sprites while a critical hit is active and run
 * SoftReset when a turn completes. The per-hit flags _slimedThisHit and _shieldedThisHit are set
 * in DoPegCollision before PegActivated and ShouldPopPegOnHit read them, so that order must hold.
 */
using Battle;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using Battle.PegBehaviour;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RegularPeg : Peg
{
    //UnityEngine
    [Header("Visuals")]
    [SerializeField] protected Sprite _regularSprite;
    /// <summary>
    /// Shown instead of _regularSprite for a peg whose _cleared flag is set, in OnEnable, Reset and
    /// ConvertToRegularPeg.
    /// </summary>
    [SerializeField] private Sprite _previouslyClearedSprite;
    /// <summary>
    /// Shown on live regular pegs while BattleController.criticalActive is true.
    /// </summary>
    [SerializeField] protected Sprite _bonusSprite;
    [SerializeField] private Sprite _resetSprite, _critSprite;
    /// <summary>
    /// Assigned when the squash tween ends; OnEnable checks for it so a popped peg keeps this
    /// sprite.
    /// </summary>
    [SerializeField] protected Sprite _destroyedSprite;
    /// <summary>
    /// Instantiated as a child of this peg when ConvertPegToType receives BOMB.
    /// </summary>
    [SerializeField] protected GameObject _bombPrefab;

    //Debug Editor
    [Header("Regular Peg Properties")]
    [SerializeField] protected float _endBattleFadeTime = 1f;
    /// <summary>
    /// When true, SupportsPegType refuses RESET and CRIT.
    /// </summary>
    public bool specialPegBlocker;
    
    //Balance Numbers  
    private const float BOMB_RELIC_FLING_FORCE = 450; //How much force a regular peg uses to throw a ball when hit by a bomb relic (e.g. fly flamebait) installed
    public float bombRelicFlingForce => BOMB_RELIC_FLING_FORCE;
    protected const int BouncesToForcePop = 10;

    //Vars
    private SpriteRenderer _renderer;
    private Animator _animator;
    protected MMFeedbacks _feedbacks;
    /// <summary>
    /// Kept so ResetRendererStatus can kill a squash tween that is still running when the peg is
    /// reset.
    /// </summary>
    private Sequence _destructionSequence;
    private RegularPegSlimeBehaviour _slimeBehaviour;
    /// <summary>
    /// Captured in Awake before any slime material is assigned; RemoveSlime puts it back for
    /// non-persistent slime.
    /// </summary>
    private PhysicsMaterial2D _defaultPhysicsMat;
    /// <summary>
    /// True only when this collision applied slime; it blocks popping and the heal-slime heal on
    /// that same hit.
    /// </summary>
    private bool _slimedThisHit;
    private InvisibleOnAwake _invis;
    /// <summary>
    /// Scale taken in OnEnable; ResetRendererStatus restores it after the squash tween has shrunk
    /// the peg.
    /// </summary>
    protected Vector3 _initialVector = Vector3.one;
    /// <summary>
    /// Set when a ball hits the popped-peg collider; the next OnCollisionEnter2D is swallowed, and
    /// Update clears the flag so it lasts at most until then.
    /// </summary>
    protected bool _revivedPegThisFrame;
    private bool _shieldedThisHit;
    
    /// <summary>
    /// Only bit 15 is set, so this mask matches layer 15 alone.
    /// </summary>
    public static readonly int PEG_LAYERMASK = 32768; //Layermask for the bonus pegs; the "pegs" layer

    //Base Methods
    protected override void Awake()
    {
        base.Awake();
        _feedbacks = GetComponent<MMFeedbacks>();
        // includeInactive is true so the slime child is found even while disabled; Reset and
        // ApplySlimeToPeg reactivate it.
        _slimeBehaviour = GetComponentInChildren<RegularPegSlimeBehaviour>(true);
        _invis = GetComponent<InvisibleOnAwake>();

        // Read before any slime change so it holds the collider's unslimed material.
        if (_collider != null)
        {
            _defaultPhysicsMat = _collider.sharedMaterial;
        }
    }

    private void Start()
    {
        // A peg placed with a slime type gets that slime's bounce material. This assumes
        // _slimeBehaviour was found in Awake.
        if (slimeType != SlimeType.None && _collider != null)
        {
            _collider.sharedMaterial = _slimeBehaviour.GetMaterialForSlimeType(slimeType);
        }
    }

    protected override void OnEnable()
    {
        // Fetches _renderer before the sprite choice below, which needs it.
        CheckComponentRefs();
        base.OnEnable();
        _initialVector = transform.localScale;
        
        // These are static events, so OnDisable must remove each handler or disabled pegs would
        // still change sprite and reset.
        BattleController.onCriticalHitActivated += ConvertToBonusPeg;
        BattleController.onCriticalHitDeactivated += ConvertToRegularPeg;
        BattleController.OnTurnComplete += SoftReset;

        // Popped, reset and crit pegs keep their own sprites; only regular pegs follow the
        // critical-hit state.
        if (_renderer != null && _renderer.sprite != _destroyedSprite && pegType != PegType.RESET && pegType != PegType.CRIT)
        {
            if (BattleController.criticalActive)
            {
                _renderer.sprite = _bonusSprite;
            }
            else
            {
                _renderer.sprite = _cleared ? _previouslyClearedSprite : _regularSprite;
            }
        }
    }

    private void CheckComponentRefs()
    {
        if (_renderer == null)
        {
            _renderer = GetComponent<SpriteRenderer>();
        }
        
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }
    }

    private void OnDisable()
    {
        BattleController.onCriticalHitActivated -= ConvertToBonusPeg;
        BattleController.onCriticalHitDeactivated -= ConvertToRegularPeg;
        BattleController.OnTurnComplete -= SoftReset;
    }

    private void Update()
    {
        // Forces zero rotation every frame, so physics contacts never leave the peg turned.
        transform.rotation = Quaternion.identity;
        
        if (_revivedPegThisFrame)
        {
            _revivedPegThisFrame = false;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // The flagged collision consumes the flag and is not processed.
        if (_revivedPegThisFrame)
        {
            _revivedPegThisFrame = false;
            return;
        }
        
        // GetComponent gives null for non-ball colliders, and DoPegCollision returns early on
        // null.
        DoPegCollision(collision.collider.GetComponent<PachinkoBall>());
    }

    public override void PegActivated(bool playAudio = true)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // A hit absorbed by a shield ends here, with no clear, no bounce count and no events.
        if (TestShieldPegsOnActivated())
        {
            return;
        }
        
        _cleared = true;
        _numBounces++;
        // Cached because Reset and PopPeg below turn pegType into REGULAR, while listeners must
        // get the type the peg had when hit.
        PegType cachedType = pegType;
        
        //Event Calls
        if (pegType == PegType.RESET)
        {
            // A reset peg resets itself, keeping the bonus sprite if a critical hit is active.
            Reset(BattleController.criticalActive);

            if (relicManager.AttemptUseRelic(Relics.RelicEffect.REFRESH_PEGS_SPLASH))
            {
                StartCoroutine(RefreshSplash());
            }
        }

        // Heals only for slime that was already there; slime applied by this same hit does not
        // heal.
        if (slimeType == SlimeType.HealSlime && !_slimedThisHit)
        {
            PlayerHealthController.OnExternalHealRequested?.Invoke(1f);
        }
        
        OnPegHit.Invoke(cachedType, this); //Notify listeners the peg has been activated
        OnPegActivated.Invoke(cachedType, this); //Notify listeners the peg has been activated

        if (playAudio)
        {
            OnPegAudioRequest?.Invoke(cachedType);
        }

        if (_feedbacks != null)
        {
            _feedbacks.PlayFeedbacks();
        }
        
        // Each activation either pops the peg or collects a coin, never both.
        if (ShouldPopPegOnHit())
        {
            PopPeg();
        }
        else
        {
            CollectCoin();
        }

        CheckForRelicBuff();
    }

    /// <summary>
    /// Restores a live peg: its main collider and trigger on, popped-peg colliders and the
    /// special-peg collider off.
    /// </summary>
    protected void SwitchToRegularColliders()
    {
        _collider.enabled = true;
        _trigger.enabled = true;
        _poppedPegTrigger.enabled = false;
        _poppedPegCollider.enabled = false;
        _specialPegCollider.enabled = false;
    }

    /// <summary>
    /// The popped-peg colliders stay off here; EnablePoppedColliders turns them on once the squash
    /// tween ends.
    /// </summary>
    protected void DisableRegularColliders()
    {
        _collider.enabled = false;
        _trigger.enabled = false;
        _specialPegCollider.enabled = false;
    }
    
    protected void EnablePoppedColliders()
    {
        _poppedPegTrigger.enabled = true;
        _poppedPegCollider.enabled = true;
    }
    
    private void PopPeg()
    {
        // Disabling _collider first makes IsDisabled true and ShouldPopPegOnHit false, so the peg
        // cannot pop twice.
        DisableRegularColliders();
        ResetShieldOverlay();
        CollectCoins();
        // Crit and reset pegs lose their special type once popped.
        pegType = PegType.REGULAR;
        PlayDestructionAnimation();
        RemoveSlime();
    }

    private void RemoveSlime()
    {
        if (slimeType != SlimeType.None)
        {
            _slimeBehaviour.StartSlimeDestruction();

            // Persistent slime keeps its type and bounce material; only the visual destruction
            // plays.
            if (!SlimeTypeIsPersistent(slimeType))
            {
                slimeType = SlimeType.None;
                _collider.sharedMaterial = _defaultPhysicsMat;
            }
        }
    }

    /// <summary>
    /// The checks run in priority order: hard blocks, fragile slime, bounce threshold, soft blocks,
    /// then the relic. Example: if BouncesToPop were 3, reaching 2 bounces pops the peg despite
    /// _blockPoppingFromThisHit, slime indestructibility or the UNPOPPABLE_PEGS relic.
    /// </summary>
    public override bool ShouldPopPegOnHit()
    {
        //Some pegs are truly uncrushable and cannot be scrubbed
        if (_slimedThisHit || _shieldedThisHit || PegTypeIndestructible(pegType) || !_collider.enabled)
        {
            return false;
        }
        
        if (FragileFromSlime())
        {
            return true;
        }
        
        if (_numBounces >= BouncesToPop - 1)
        {
            return true;
        }
        
        if (_blockPoppingFromThisHit || IndestructibleFromSlime())
        {
            return false;
        }
        
        return !relicManager.RelicEffectActive(Relics.RelicEffect.UNPOPPABLE_PEGS);
    }

    private void PlayDestructionAnimation()
    {
        _destructionSequence = DOTween.Sequence();

        // The sign keeps a mirrored peg mirrored during the tween.
        float sign = Mathf.Sign(transform.localScale.x);
        float widthScale = 1.5f * sign;
        float heightScale = 0.3f * sign;
        
        // Both steps scale x and y alike: up to 1.5 over 0.1 s, then down to 0.3 over 0.3 s. The
        // two-argument Vector3 sets z to 0.
        _destructionSequence.Append(transform.DOScale(new Vector3(widthScale, 1.5f), 0.1f));
        // Append returns the sequence, so OnComplete fires once, after both steps (0.4 s in all).
        _destructionSequence.Append(transform.DOScale(new Vector3(heightScale, 0.3f), 0.3f)).OnComplete(OnDestroyAnimationEnded);
    }

    private void SoftReset()
    {
        // && binds tighter than ||, so this reads as (enabled and REGULAR) or (CRIT, not a bonus
        // special peg, and no duplicate relic). A disabled crit peg can therefore still reset.
        if (!IsDisabled() && pegType == PegType.REGULAR ||
         ( pegType == PegType.CRIT && !isBonusSpecialPeg && !relicManager.RelicEffectActive(Relics.RelicEffect.DUPLICATE_SPECIAL_PEGS)))
        {
            Reset();
        }
        else
        {
            // Popped regular pegs and other types only lose their hit count and stay as they are.
            ResetHitCount();
        }
    }

    public override void Reset(bool criticalHitActive = false)
    {
        //To fix a case where re-arrange during orb scrub can cause a crash:
        if (PegTypeIndestructible(pegType))
        {
            return;
        }

        pegType = PegType.REGULAR;
        isBonusSpecialPeg = false;

        if (PegCoinOverlayInstance)
        {
            PegCoinOverlayInstance.ToggleGuardingSpecialPeg(false);
        }

        FlickeringPeg flic = GetComponent<FlickeringPeg>();
        // IsDisabled is read before SwitchToRegularColliders below, so it still reflects the
        // popped state here.
        if (SlimeTypeIsPersistent(slimeType) && !_slimeBehaviour.gameObject.activeSelf)
        {
            _slimeBehaviour.gameObject.SetActive(true);
            _slimeBehaviour.ApplySlime(slimeType);
        }
        else if (IsDisabled() && slimeType != SlimeType.None && !SlimeTypeIsPersistent(slimeType) && flic != null) {
            flic.StartFlickerSequence();
        }

        SwitchToRegularColliders();

        _numBounces = 0;

        if (_pegText != null)
        {
            // The text shows buffAmount again.
            _pegText.text = buffAmount.ToString();
            CheckPegTextEnabled();
        }

        if (_renderer == null)
        {
            // Without a renderer the colliders and counter are already reset and only the visuals
            // are skipped.
            return;
        }
        
        ResetRendererStatus();

        if (criticalHitActive)
        {
            _renderer.sprite = _bonusSprite;
        }
        else
        {
            _renderer.sprite = _cleared ? _previouslyClearedSprite : _regularSprite;
        }
    }

    public override void ConvertPegToType(PegType type)
    {
        // Without a renderer no conversion happens at all, bomb included.
        if (_renderer == null)
        {
            return;
        }
        
        PegType cachedType = pegType; //In case the conversion fails, we can revert to the cached type

        // A reset peg is never overwritten by a crit.
        if (cachedType == PegType.RESET && type == PegType.CRIT)
        {
            Debug.LogWarning("Crit potion is attempting to clobber a reset potion!");
            return;
        }
        pegType = type;
        if (_pegText != null)
        {
            _pegText.enabled = false;
        }
        
        //Grid Obscurer Logic
        PegGridObscurer obscurer = GetComponentInParent<PegGridObscurer>();
        if (obscurer != null)
        {
            // The obscurer hears about crit and reset here; the bomb case updates it below.
            if (pegType == PegType.CRIT || pegType == PegType.RESET)
            {
                if (obscurer != null)
                {
                    obscurer.PegTypeChanged(pegType);
                }
            }
        }
        
        if (PegCoinOverlayInstance != null)
        {
            PegCoinOverlayInstance.ToggleGuardingSpecialPeg(type == PegType.CRIT || type == PegType.RESET);
        }

        switch (type)
        {
            case PegType.CRIT:
                _renderer.sprite = _critSprite;
                _specialPegCollider.enabled = true;
                break;
            case PegType.RESET:
                _renderer.sprite = _resetSprite;
                _specialPegCollider.enabled = true;

                if (_shielded)
                {
                    BreakShieldPegImmediately();
                }
                break;
            case PegType.BOMB:
                // The bomb is parented to this peg before DestroyPeg runs.
                GameObject bombObject = Instantiate(_bombPrefab, transform);
                OnPegAdded?.Invoke(bombObject);

                //Grid Obscurer Logic
                if (obscurer != null)
                {
                    obscurer.assignedPeg = bombObject.GetComponent<Peg>();
                    obscurer.PegTypeChanged(PegType.BOMB);
                }
                DestroyPeg();
                break;
            case PegType.DULL:
                // A DULL peg keeps its current sprite and only loses the special-peg collider.
                _specialPegCollider.enabled = false;
                break;
            default:
                Debug.LogWarning($"Attempted to turn a peg into an unsupported peg type {type}");
                // Unsupported types put the type back to the cached one.
                pegType = cachedType;
                break;
        }
        
        CheckRendererAlpha();
    }

    private void CheckRendererAlpha()
    {
        // Flickering pegs manage their own alpha.
        if (GetComponent<FlickeringPeg>() != null)
        {
            return;
        }
        
        Color color = _renderer.color;
        
        if ((pegType == PegType.CRIT) || pegType == PegType.RESET)
        {
            // Example: a crit peg with InvisibleOnAwake gets alpha 0.75, and without it alpha 1.
            // Other types on an invisible peg get 0, while visible regular pegs keep their alpha.
            color.a = _invis == null ? 1 : 0.75f;
        }
        else if (_invis != null)
        {
            color.a = 0f;
        }
        
        _renderer.color = color;
    }

    public override void ApplySlimeToPeg(SlimeType sType)
    {
        // Only a slime that SupportsPegType accepts, which must also differ from the current one,
        // is applied.
        if (SupportsPegType(PegType.SLIME_ONLY, sType) && sType != slimeType)
        {
            if (sType == SlimeType.FlameOverlay)
            {
                // Flame slime removes any shield at once.
                BreakShieldPegImmediately();
            }
            
            _slimeBehaviour.gameObject.SetActive(true);
            slimeType = sType;
            _slimeBehaviour.ApplySlime(sType);
            
            if (_collider != null)
            {
                _collider.sharedMaterial = _slimeBehaviour.GetMaterialForSlimeType(sType);
            }

            FlickeringPeg flic = GetComponent<FlickeringPeg>();
            if (flic != null)
            {
                // A slimed peg stops flickering and is redrawn at full scale and alpha.
                flic.StopFlicker();
                ResetRendererStatus();
            }
        }
    }

    public virtual void ConvertToBonusPeg()
    {
        // Only live regular pegs switch; special or popped pegs keep their sprite.
        if (_renderer != null && pegType == PegType.REGULAR && !IsDisabled())
        {
            _renderer.sprite = _bonusSprite;
        }
    }

    private void ConvertToRegularPeg()
    {
        if (_renderer != null && pegType == PegType.REGULAR && !IsDisabled())
        {
            _renderer.sprite = _cleared ? _previouslyClearedSprite : _regularSprite;
        }
    }

    public override void RemoveIfCleared()
    {
        if (pegType == PegType.DESTROYED || _renderer == null)
        {
            return;
        }

        // Pegs that are cleared, have no coins and are not protected by slime fade out at end of
        // battle; Disable then deactivates them.
        if (_cleared && !IndestructibleFromSlime() && NumCoins() <= 0)
        {
            _collider.enabled = false;
            _specialPegCollider.enabled = false;
            _renderer.DOFade(0, _endBattleFadeTime).onComplete += Disable;
            if (_pegText != null)
            {
                if (_pegText.enabled)
                {
                    // The text fade is 0.01 s shorter, so it finishes before the renderer fade
                    // deactivates the object.
                    _pegText.DOFade(0, _endBattleFadeTime - 0.01f);
                }
            }

            if (PegCoinOverlayInstance)
            {
                PegCoinOverlayInstance.EndBattleFadeOut(_endBattleFadeTime);
            }
        }
        else if (pegType != PegType.REGULAR && pegType != PegType.DULL &&  pegType != PegType.BOUNCER)
        {
            pegType = PegType.REGULAR;
            _renderer.sprite = _regularSprite;
        }
    }
    
    private void ResetRendererStatus()
    {
        if (_destructionSequence != null && _destructionSequence.active)
        {
            // DOTween's default Kill does not complete the tween, so OnDestroyAnimationEnded will
            // not run for an interrupted squash.
            _destructionSequence.Kill();
        }
        
        if (_renderer != null)
        {
            if (GetComponent<FlickeringPeg>() == null || slimeType != SlimeType.None) //If this is a flickering special peg, leave the renderer alone
            {
                // Pegs with InvisibleOnAwake stay fully transparent.
                float alpha = _invis != null ? 0 : 1;
                _renderer.color = new Color(1f, 1f, 1f, alpha);
            }
        }
        transform.localScale = _initialVector;
    }

    private void OnDestroyAnimationEnded()
    {
        //Necessary to do things properly in case we requested a re-arrange in the middle of the destruction animation:

        if (pegType == PegType.DESTROYED)
        {
            transform.localScale = Vector3.one;
            return;
        }
        
        // The popped colliders turn on only after the tween, so a ball hitting them can start a
        // revive through _revivedPegThisFrame.
        EnablePoppedColliders();
        
        if (_renderer == null)
        {
            return;
        }
        
        ResetRendererStatus();
        
        _renderer.sprite = _destroyedSprite;
    }

    protected override void HidePeg()
    {
        base.HidePeg();

        if (slimeType != SlimeType.None && _slimeBehaviour != null)
        {
            _slimeBehaviour.StartSlimeDestruction();
        }
        
        // _collider is disabled here without a null check, so a hidden peg also reports
        // IsDisabled.
        _collider.enabled = false;
        _specialPegCollider.enabled = false;
        
        if (_renderer != null)
        {
            _renderer.enabled = false;
        }

        if (_pegText != null)
        {
            if (_pegText.enabled)
            {
                _pegText.enabled = false;
            }
        }
    }

    /// <summary>
    /// Used as the fade callback in RemoveIfCleared.
    /// </summary>
    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public override bool IsDelayedDeath()
    {
        return false;
    }

    public override bool SupportsPegType(PegType pType, SlimeType sType=SlimeType.None)
    {
        // BOUNCER pegs accept no conversion of any kind.
        if (pegType == PegType.BOUNCER)
        {
            return false;
        }
        
        if (pegType == PegType.DULL)
        {
            if (pType == PegType.SLIME_ONLY)
            {
                // Slimes compare by enum order. Example: a DULL peg with slime None accepts
                // HealSlime only if HealSlime's value is greater than None's.
                return sType > slimeType;
            }

            if (pType == PegType.BOMB)
            {
                return true;
            }

            return false;
        }

        if (specialPegBlocker)
        {
            if (pType == PegType.RESET || pType == PegType.CRIT)
            {
                return false;
            }
        }
        
        switch (pType)
        {
            case PegType.BOMB:
                // Bombs are refused on shielded pegs and on reset pegs.
                return !_shielded && !(pegType == PegType.RESET);
            case PegType.CRIT:
                return !(pegType == PegType.RESET);                
            case PegType.REGULAR:
            case PegType.RESET:
            case PegType.DULL:
                return true;
            case PegType.SLIME_ONLY:
                return sType > slimeType;
            default:
                return false;
        }
    }

    public override bool IsDisabled()
    {
        // A peg with no collider counts as enabled.
        return _collider != null && !_collider.enabled;
    }

    public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType=CollisionType.COLLIDER)
    {
        if (pachinko == null || pachinko.IsDummy)
        {
            return;
        }

        // _slimedThisHit still holds the previous hit's value here, because CheckAndApplySlime
        // runs later in this method.
        if (slimeType == SlimeType.FlameOverlay && !_slimedThisHit)
        {
            PlayerHealthController.OnExternalDamageRequested?.Invoke(2f);
            RemoveSlime();
        }
        
        DontPopSpecialPegsOnHit prot = pachinko.GetComponent<DontPopSpecialPegsOnHit>();
        if (prot != null && prot.completelyIgnore)
        {
            // Balls that ignore listed types or coin-holding regular pegs only add a bounce. They
            // can still pop the peg by count, with no activation and no events.
            if (prot.dontPopTheseTypes.HasFlag(pegType) ||
                (!IsSpecialPeg() && prot.ignorePegsWithCoins && NumCoins() > 0))
            {
                _numBounces++;

                if (_numBounces >= BouncesToPop - 1)
                {
                    PopPeg();
                }
                return;
            }
        }

        if (cType == CollisionType.COLLIDER && _poppedPegCollider.enabled)
        {
            // A hit on the popped collider swallows the next collision callback; see
            // OnCollisionEnter2D.
            _revivedPegThisFrame = true;
        }
        if (SupportsPegType(PegType.BOMB) &&
            relicManager.AttemptUseRelic(Relics.RelicEffect.SPAWN_BOMB_ON_PEG_HITS))
        {
            // The bomb relic replaces the whole hit, and the conversion waits in a coroutine.
            StartCoroutine(WaitAndConvertToBomb());
            return;
        }

        if (cType == CollisionType.COLLIDER)
        {
            CheckAndApplySlime(pachinko);
            CheckAndApplyShield(pachinko);
        }
        else
        {
            // Trigger hits clear the per-hit flags, so a value left from an earlier collision
            // cannot block popping.
            _slimedThisHit = false;
            _shieldedThisHit = false;
        }
        
        SetBlockPopping(pachinko);
        
        PegType cachedType = pegType;
        
        Multihit multihit = pachinko.gameObject.GetComponent<Multihit>();

        int multihitNum = 0;
        
        if (multihit != null && multihit.multihitLevel > 0)
        {
            multihitNum = multihit.multihitLevel;
            // Example: multihit level 3 with one shield absorbing gives _numBounces +3 (and +1
            // more in PegActivated), while OnPegMultihit reports 2.
            _numBounces += multihitNum;
            int shieldActs = 0;
            for (int i = 0; i < multihitNum; i++)
            {
                if (TestShieldPegsOnActivated())
                {
                    shieldActs++;
                }
            }

            multihitNum -= shieldActs;
        }

        if (pachinko.GetComponent<PierceBehavior>() && cType == CollisionType.TRIGGER)
        {
            // Setting the counter to BouncesToPop passes the threshold in ShouldPopPegOnHit, so a
            // piercing trigger pass always pops unless a hard block applies.
            _numBounces = BouncesToPop;
        }

        bool shieldDestructionShouldSkipActivationEvent = false;
        //Determine if ball is shield breaker:
        BreakPegShieldOnHit shieldBreaker = pachinko.GetComponent<BreakPegShieldOnHit>();
        if (_shielded && shieldBreaker != null)
        {
            // A shield broken by the ball uses up the hit: the peg is not activated, and the
            // peg-destroyer branch below is skipped.
            shieldDestructionShouldSkipActivationEvent = true;
            BreakShieldPegImmediately();
        }

        DestroyPegsOnHit pegDestroyer = pachinko.GetComponent<DestroyPegsOnHit>();
        if (_shielded && pegDestroyer)
        {
            shieldDestructionShouldSkipActivationEvent = true;
            BreakShieldPegImmediately();
        }
        
        if (!shieldDestructionShouldSkipActivationEvent)
        {
            PegActivated();
        }

        if (!pachinko.IsFiring())
        {
            // Balls that are not firing stop after activation, with no multihit event, fling,
            // destruction or buff.
            return;
        }

        if (multihit != null && multihitNum > 0)
        {
            OnPegMultihit.Invoke(cachedType, this, multihitNum);
        }

        if (cType == CollisionType.COLLIDER)
        {
            if (relicManager.AttemptUseRelic(Relics.RelicEffect.LEGACY_METEORITE))
            {
                // The push runs from the peg to the ball, normalized and scaled by 450. Example:
                // an offset of (1,1) gives a force of about (318,318).
                Vector2 dir = ((Vector2)(pachinko.transform.position - transform.position));
                pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(dir.normalized * BOMB_RELIC_FLING_FORCE);
            }
            else if (pachinko.meteoriteEnabled && relicManager.AttemptUseRelic(Relics.RelicEffect.BOMB_FORCE_ALWAYS)) //Special case for fly flamebait
            {
                Vector2 dir = ((Vector2)(pachinko.transform.position - transform.position));
                pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(dir.normalized * BOMB_RELIC_FLING_FORCE);
            }
        }
        
        if (!shieldDestructionShouldSkipActivationEvent)
        {
            if (pegDestroyer != null)
            {
                DestroyPeg();
                return;
            }
        }

        if (_renderer == null)
        {
            return;
        }

        CheckForPachinkoBuff(pachinko);
    }

    private void CheckAndApplySlime(PachinkoBall pachinko)
    {
        // The ball's own slimer takes priority; the healing-slime relic is tried only when the
        // ball's slime is not applied.
        PachinkoPegSlimer slimer = pachinko.GetComponent<PachinkoPegSlimer>();
        if (slimer == null)
        {
            _slimedThisHit = false;
            return;
        }

        if (SupportsPegType(PegType.SLIME_ONLY, slimer.slimeType) && slimer.ShouldSlimeCurrentPeg(this))
        {
            _slimedThisHit = true;
            ApplySlimeToPeg(slimer.slimeType);
        }
        else if (SupportsPegType(PegType.SLIME_ONLY, SlimeType.HealSlime) &&
                 relicManager.AttemptUseRelic(Relics.RelicEffect.APPLIES_HEALING_SLIME))
        {
            _slimedThisHit = true;
            ApplySlimeToPeg(SlimeType.HealSlime);
        }
        else
        {
            _slimedThisHit = false;
        }
    }

    private void CheckAndApplyShield(PachinkoBall pachinko)
    {
        CreateShieldPegsOnPegHits shieldMaker = pachinko.GetComponent<CreateShieldPegsOnPegHits>();
        // False when the ball has no shield maker, which also clears the value from the previous
        // hit.
        _shieldedThisHit = shieldMaker != null && shieldMaker.ShouldShieldCurrentPeg(this);

        if (_shieldedThisHit)
        {
            ApplyShielding(false, false);
        }
    }

    public override float GetMagnetForce()
    {
        if (pegType != PegType.RESET && pegType != PegType.CRIT)
        {
            // Crit and reset pegs pull with 6, others with 1.1.
            return 1.1f;
        }
        
        return 6f;
    }

    public override void ResetHitCount()
    {
        _numBounces = 0;
    }
}
