using Battle.Pachinko.BallBehaviours;
using UnityEngine;

/// <summary>
/// A bomb on the board. The first hits light its fuse and the last of _hitsToExplode sets it off
/// (a ball with DetonateBomb sets it off at once). Going off is the bomb's activation: listeners
/// get OnPegActivated with BOMB, which the battle counts as a bomb to throw, the ball is flung away
/// and the bomb leaves the board. Once the turn's bombs are thrown, a bomb that went off may be
/// brought back by Reset (the respawning bombs relic).
/// </summary>
public class Bomb : Peg
{
    private static readonly int LitParam = Animator.StringToHash("Lit");
    private static readonly int ExplodeParam = Animator.StringToHash("Explode");

    [SerializeField] private int _hitsToExplode = 2;
    [SerializeField] private Sprite _bombSprite;
    [SerializeField] private Sprite _riggedBombSprite;

    /// <summary>
    /// Force with which a bomb going off throws the ball that set it off.
    /// </summary>
    public float bombFlingForce = 450f;

    /// <summary>
    /// A rigged bomb deals more damage when thrown but hurts the player too.
    /// </summary>
    public bool isRigged;

    private SpriteRenderer _renderer;
    private Animator _animator;
    private bool _exploded;
    private bool _thrown;

    protected override void Awake()
    {
        base.Awake();
        _renderer = GetComponent<SpriteRenderer>();
        _animator = GetComponent<Animator>();
        UpdateVisuals();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        DoPegCollision(collision.collider.GetComponent<PachinkoBall>());
    }

    public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
    {
        if (pachinko == null || pachinko.IsDummy || _exploded)
        {
            return;
        }

        if (pachinko.GetComponent<DetonateBomb>() != null)
        {
            _numBounces = Mathf.Max(_numBounces, _hitsToExplode - 1);
        }

        bool goesOff = ShouldExplode();
        PegActivated();

        if (goesOff && cType == CollisionType.COLLIDER && pachinko.IsFiring())
        {
            Vector2 dir = pachinko.transform.position - transform.position;
            pachinko.GetComponent<Rigidbody2D>().AddForce(dir.normalized * bombFlingForce);
        }
    }

    public override void PegActivated(bool playAudio = true)
    {
        if (!gameObject.activeInHierarchy || _exploded)
        {
            return;
        }

        _numBounces++;
        if (_numBounces < _hitsToExplode)
        {
            UpdateVisuals();
            return;
        }

        _exploded = true;
        _cleared = true;
        if (_collider != null)
        {
            _collider.enabled = false;
        }

        if (_animator != null)
        {
            _animator.SetTrigger(ExplodeParam);
        }

        if (_renderer != null)
        {
            _renderer.enabled = false;
        }

        OnPegHit.Invoke(PegType.BOMB, this);
        OnPegActivated.Invoke(PegType.BOMB, this);
        if (playAudio)
        {
            OnPegAudioRequest?.Invoke(PegType.BOMB);
        }
    }

    /// <summary>
    /// True when the hit being handled sets the bomb off. It holds from the hit before the last
    /// one needed, so the ball's collision handler gets the same answer whether it runs before or
    /// after the bomb's own.
    /// </summary>
    public bool ShouldExplode()
    {
        return _numBounces >= _hitsToExplode - 1;
    }

    public void ConvertToRigged()
    {
        isRigged = true;
        UpdateVisuals();
    }

    /// <summary>
    /// Called once the turn's bombs have been thrown: a bomb that went off has now done its
    /// damage and may be reset.
    /// </summary>
    public void BombsThrown()
    {
        if (_exploded)
        {
            _thrown = true;
        }
    }

    public bool CanResetBomb()
    {
        return _thrown && pegType != PegType.DESTROYED;
    }

    public override void Reset(bool criticalHitActive = false)
    {
        if (pegType == PegType.DESTROYED)
        {
            return;
        }

        _exploded = false;
        _thrown = false;
        _numBounces = 0;
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (_collider != null)
        {
            _collider.enabled = true;
        }

        if (_renderer != null)
        {
            _renderer.enabled = true;
        }

        UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        if (_renderer != null)
        {
            Sprite sprite = isRigged ? _riggedBombSprite : _bombSprite;
            if (sprite != null)
            {
                _renderer.sprite = sprite;
            }
        }

        if (_animator != null)
        {
            _animator.SetBool(LitParam, _numBounces > 0 && !_exploded);
        }
    }

    public override void ResetHitCount()
    {
        if (!_exploded)
        {
            _numBounces = 0;
            UpdateVisuals();
        }
    }

    public override void RemoveIfCleared()
    {
        if (_exploded)
        {
            gameObject.SetActive(false);
        }
    }

    public override bool IsDisabled()
    {
        return _collider != null && !_collider.enabled;
    }

    public override bool IsDelayedDeath()
    {
        return false;
    }

    /// <summary>
    /// A bomb stays a bomb: it takes no other type and no slime.
    /// </summary>
    public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None)
    {
        return false;
    }

    public override void ConvertPegToType(PegType type)
    {
        Debug.LogWarning($"Attempted to turn a bomb into {type}");
    }

    public override float GetMagnetForce()
    {
        return 1.1f;
    }
}
