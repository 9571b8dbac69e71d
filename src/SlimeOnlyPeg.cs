/*
 * A RegularPeg drawn as a slime blob that slows balls touching it and pops from trigger contacts
 * as well as collider hits. Two animators, one for the slime and one for its shine, are driven
 * through pre-hashed keys. A contact runs DoPegCollision and then PegActivated, which marks the
 * peg cleared, plays the slime-off animation and swaps to the popped colliders after 0.25 seconds;
 * Reset returns it to REGULAR. Of the conversions, only BOMB has an effect: it spawns a bomb and
 * destroys the slime peg.
 */
using System.Collections;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using DG.Tweening;
using UnityEngine;

public class SlimeOnlyPeg : RegularPeg
{
    /// <summary>
    /// Hashing the parameter names once lets the animator calls avoid string lookups.
    /// </summary>
    private static readonly int SlimeOffAnimKey = Animator.StringToHash("SlimeOff");
    private static readonly int CritActiveAnimKey = Animator.StringToHash("CritActive");
    private static readonly int ResetAnimKey = Animator.StringToHash("Reset");

    [Header("Slime Only Component Refs")]
    [SerializeField]
    private SpriteRenderer _slimeRenderer;
    [SerializeField]
    private SpriteRenderer _slimeShineRenderer;
    [SerializeField]
    private Animator _slimeAnimator;
    [SerializeField]
    private Animator _slimeShineAnimator;

    [Header("Slime Only Properties")]
    [SerializeField]
    private float _pachinkoBallVelocityReduction = 0.65f;

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Trigger contacts are ignored while _revivedPegThisFrame is set. The contact is passed as
        // COLLIDER, so it also slows the ball.
        if (!_revivedPegThisFrame)
        {
            DoPegCollision(collider.gameObject.GetComponent<PachinkoBall>(), Peg.CollisionType.COLLIDER);
        }
    }

    /// <summary>
    /// A destroyed peg stays destroyed. The text here shows whenever the buff is nonzero, without
    /// the coin or battle-state checks in CheckPegTextEnabled.
    /// </summary>
    public override void Reset(bool criticalHitActive = false)
    {
        if (pegType == PegType.DESTROYED)
            return;

        pegType = PegType.REGULAR;
        SwitchToRegularColliders();

        if (_pegText != null)
        {
            _pegText.text = buffAmount.ToString();
            _pegText.enabled = buffAmount != 0;
        }

        if (_slimeRenderer == null)
            return;

        transform.localScale = _initialVector;

        _slimeShineRenderer.enabled = true;

        _slimeAnimator.SetBool(CritActiveAnimKey, criticalHitActive);
        _slimeAnimator.SetTrigger(ResetAnimKey);
        _slimeShineAnimator.SetTrigger(ResetAnimKey);
    }

    public override void ConvertToBonusPeg()
    {
        // Sets only the animator's CritActive flag; pegType stays REGULAR.
        if (_slimeRenderer != null && pegType == PegType.REGULAR && !IsDisabled())
        {
            _slimeAnimator.SetBool(CritActiveAnimKey, true);
        }
    }

    public override void ConvertPegToType(PegType type)
    {
        if (!SupportsPegType(type))
            return;

        // REGULAR passes SupportsPegType but needs no change here, so BOMB is the only conversion
        // that acts.
        if (type == PegType.BOMB)
        {
            Instantiate(_bombPrefab, transform);
            pegType = PegType.DESTROYED;
            HidePeg();
        }
    }

    public override void RemoveIfCleared()
    {
        if (pegType == PegType.DESTROYED)
            return;

        if (_slimeRenderer == null)
        {
            return;
        }

        // Fades out only a cleared peg with no coins left. Disable runs when the slime fade
        // completes, and the shine and text fade 0.01 seconds sooner.
        if (_cleared && NumCoins() <= 0)
        {
            _slimeRenderer.DOFade(0, _endBattleFadeTime).onComplete += Disable;
            _slimeShineRenderer.DOFade(0, _endBattleFadeTime - 0.01f);
            if (_pegText != null && _pegText.enabled)
            {
                _pegText.DOFade(0, _endBattleFadeTime - 0.01f);
            }

            if (PegCoinOverlayInstance)
            {
                PegCoinOverlayInstance.EndBattleFadeOut(_endBattleFadeTime);
            }
        }
    }

    /// <summary>
    /// Declared without override, so calls from this class's own methods bind here, while
    /// Peg.DestroyPeg's virtual call does not reach it. This version also leaves the shield overlay
    /// alone.
    /// </summary>
    void HidePeg()
    {
        _collider.enabled = false;
        if (_slimeRenderer != null)
        {
            _slimeRenderer.DOKill();
            _slimeRenderer.enabled = false;
            if (_slimeShineRenderer != null)
            {
                _slimeShineRenderer.enabled = false;
            }
        }

        if (_pegText != null && _pegText.enabled)
        {
            _pegText.enabled = false;
        }
    }

    public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None)
    {
        switch (pType)
        {
            case PegType.REGULAR:
            case PegType.BOMB:
                return true;
            case PegType.CRIT:
            case PegType.RESET:
            case PegType.SLIME_ONLY:
                return false;
            default:
                return false;
        }
    }

    public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
    {
        if (pachinko == null)
        {
            return;
        }

        // The slowdown is applied before any ignore or dummy check, so even ignored or dummy balls
        // lose speed.
        ApplySlimeVelocityReduction(pachinko, cType);

        var ballChecks = pachinko.GetComponent<DontPopSpecialPegsOnHit>();
        if (ballChecks != null)
        {
            if (ballChecks.completelyIgnore)
            {
                if (ballChecks.dontPopTheseTypes.HasFlag(this.pegType) ||
                    (ballChecks.ignorePegsWithCoins && this.NumCoins() > 0))
                {
                    return;
                }
            }
        }

        // The revive flag is set before the dummy check, so a dummy ball with ResetPegOnCollision
        // still sets it.
        if (IsDisabled() && pachinko.GetComponent<ResetPegOnCollision>())
        {
            _revivedPegThisFrame = true;
        }

        if (pachinko.IsDummy)
        {
            return;
        }

        PegActivated();

        if (pachinko.gameObject.TryGetComponent(out Multihit hit))
        {
            OnPegMultihit(pegType, this, hit.multihitLevel);
        }

        if (_slimeRenderer == null)
            return;

        CheckForPachinkoBuff(pachinko);
    }

    public void ApplySlimeVelocityReduction(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
    {
        PierceBehavior pierceBehavior = pachinko.GetComponent<PierceBehavior>();

        if (cType == CollisionType.COLLIDER)
        {
            if (pierceBehavior == null || !pierceBehavior.CanPierce)
            {
                pachinko.GetComponent<Rigidbody2D>().velocity *= _pachinkoBallVelocityReduction;
            }
        }
    }

    /// <summary>
    /// Returning false lets piercing balls keep piercing through slime.
    /// </summary>
    public override bool ShouldEndPierce()
    {
        return false;
    }

    public override void PegActivated(bool playAudio = true)
    {
        // The peg is marked cleared and the event is raised even when it is already disabled; the
        // collider swap and animation happen only when it is not disabled.
        _cleared = true;
        OnPegActivated(pegType, this);
        if (playAudio)
        {
            OnPegAudioRequest?.Invoke(pegType);
        }

        if (_feedbacks != null)
            _feedbacks.PlayFeedbacks();

        if (!IsDisabled())
        {
            DisableRegularColliders();
            StartCoroutine(WaitAndEnablePoppedColliders());
            if (!_revivedPegThisFrame)
            {
                PlayDestructionAnimation();
            }
        }

        // CollectCoins drains the coin overlay without checking the per-hit coin block.
        CollectCoins();

        CheckForRelicBuff();
    }

    void PlayDestructionAnimation()
    {
        _slimeAnimator.SetTrigger(SlimeOffAnimKey);
        _slimeShineAnimator.SetTrigger(SlimeOffAnimKey);
    }

    private IEnumerator WaitAndEnablePoppedColliders()
    {
        yield return new WaitForSeconds(0.25f);
        EnablePoppedColliders();
    }

    public override bool AddCoin()
    {
        bool coinAdded = base.AddCoin();
        if (PegCoinOverlayInstance)
        {
            // The overlay alpha is set to 0.78 when more than one coin is shown and to 1
            // otherwise, and it is applied even when the base class refused the coin.
            float coinOverlayAlpha = PegCoinOverlayInstance.NumCoins > 1 ? .78f : 1f;
            PegCoinOverlayInstance.UpdateAlpha(coinOverlayAlpha);
        }

        return coinAdded;
    }
}
