using UnityEngine;
using TMPro;
using DG.Tweening;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using Battle.PegBehaviour;
using System;


    /// <summary>
    /// Long peg on the pachinko board. Tracks its own hit, bounce and fade state on top of Peg, and
    /// listens to battle events while it is enabled.
    /// </summary>
    public class LongPeg : Peg, IDummiablePegTypeChanger
    {
        #region Public Data Members
        [HideInInspector] public string id = "";
        #endregion Public Data Members

        #region Inspector references
        public float TimeToDisappear = 0.5f;

        [Header("Long Peg Properties")]
        [SerializeField] private float _endBattleFadeTime = 1f;
        #endregion Inspector references


        #region Serialized Private Data Members
        [SerializeField]
        protected GameObject _bombPrefab;

        [SerializeField]
        protected float _bombRelicFlingForce = 450;
        #endregion Serialized Private Data Members

        #region Private Data Members
        // sprites
        private Sprite _resetSprite;
        private Sprite _critSprite;

        // renderer
        private MeshRenderer _renderer;

        // colors
        private LongPegColors _colors;
        private Material _activeMaterial;
        private Material _refreshMaterial;
        private Material _critMaterial;
        private Material _destroyedMaterial;

        // sprite display data
        private GameObject _resetAndCritSpriteHolder;
        private SpriteRenderer _resetOrCritSprite;

        // slime
        private LongPegSlimeBehaviour _slimeBehaviour;
        private PhysicsMaterial2D _defaultPhysicsMat;

        // life cycling
        private bool _slimedThisHit = false;
        private bool _shieldedThisHit = false;
        private bool _hit = false;
        private bool _beingHit = false;
        private float _timeHit = 0;
        private bool _skipDelayedDeath = false;
        /// <summary>
        /// A cleared peg that takes this many further bounces is set inactive on the fifth one.
        /// </summary>
        private int _maxNumBouncesCleared = 5;
        private int _numBouncesCleared = 0;

        private Mesh _mesh;

        private bool _isDummy = false;

        [Serializable] public struct LongPegColors
        {
            public Color Regular;
            public Color Bonus;
            public Color Hit;
            public Color Cleared;
        }
        #endregion Private Data Members

        #region Public Properties
        /// <summary>
        /// If the pachinko ball has hit this peg.
        /// </summary>
        public bool hit
        {
            get { return _hit; }
        }
        #endregion Public Properties

        #region Public Functions

        /// <summary>
        /// Initializes the long peg. Must be called before any functions get called.
        /// </summary>
        /// <param name="timeToDisappear">Time for this peg to visually disappear after being hit.</param>
        /// <param name="colors">The material colors for the peg.</param>
        /// <param name="resetSprite">Sprite to be used when this peg refreshes others.</param>
        /// <param name="critSprite">Sprite to be used when this peg reverses crits.</param>
        public void Initialize(float timeToDisappear, LongPegColors colors, Sprite resetSprite, Sprite critSprite)
        {
            InitializeComponents();

            // save input
            TimeToDisappear = timeToDisappear;
            _colors = colors;
            _resetSprite = resetSprite;
            _critSprite = critSprite;
        }

        /// <summary>
        /// Sets the materials for this peg.
        /// </summary>
        /// <param name="activeMaterial">The material for a non-special peg.</param>
        /// <param name="refreshMaterial">The material for a refresh peg.</param>
        /// <param name="critMaterial">The material for a crit peg.</param>
        /// <param name="destroyedMaterial">The material for a destroyed peg.</param>
        public void SetMaterials(Material activeMaterial, Material refreshMaterial, Material critMaterial, Material destroyedMaterial)
        {
            _activeMaterial = activeMaterial;
            _refreshMaterial = refreshMaterial;
            _critMaterial = critMaterial;
            _destroyedMaterial = destroyedMaterial;

            // whenever this function is called in normal flow, the peg renderer will already be initialized
            // this check is for safety
            if (_renderer != null)
            {
                _renderer.material = _activeMaterial;
            }
        }
        #endregion Public Functions

        #region Monobehaviour Functions

        /// <summary>
        /// Components are fetched before base.OnEnable so the pooling logic in the base class sees
        /// a valid collider and renderer.
        /// </summary>
        protected override void OnEnable()
        {
            InitializeComponents();

            // handles peg manager pooling
            base.OnEnable();

            // do not listen for events if peg was destroyed
            if (pegType == PegType.DESTROYED) return;

            // listen for events
            _hit = false;
            _beingHit = false;
            _numBounces = 0;
            pegType = PegType.REGULAR;

            // Every subscription here must be matched in OnDisable, otherwise a pooled peg would
            // receive events more than once.
            BattleController.onCriticalHitActivated += ConvertToBonusPeg;
            BattleController.onCriticalHitDeactivated += ConvertToRegularPeg;

            BattleController.OnTurnComplete += SoftReset;
        }

        private void InitializeComponents()
        {
            // Passing true also finds the slime child when it is inactive, which it is until slime
            // is first applied.
            _slimeBehaviour = GetComponentInChildren<LongPegSlimeBehaviour>(true);

            _collider = GetComponent<Collider2D>();
            if (_collider != null && _defaultPhysicsMat == null)
            {
                // Remembered once, before any slime, so that clearing non-persistent slime can put
                // the original physics material back.
                _defaultPhysicsMat = _collider.sharedMaterial;
            }

            if (_renderer == null) _renderer = GetComponent<MeshRenderer>();
            // MeshFilter.mesh gives this object its own mesh instance, so changes to it stay on
            // this peg.
            if (_mesh == null) _mesh = GetComponent<MeshFilter>().mesh;
        }

        private void OnDisable()
        {
            // stop listening for notifications
            BattleController.onCriticalHitActivated -= ConvertToBonusPeg;
            BattleController.onCriticalHitDeactivated -= ConvertToRegularPeg;
            BattleController.OnTurnComplete -= SoftReset;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            DoPegCollision(collision.collider.GetComponent<PachinkoBall>(), CollisionType.COLLIDER);
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            if (collision.collider.GetComponent<PachinkoBall>() != null && _beingHit)
            {
                _beingHit = false;
            }
        }

        /// <summary>
        /// While a ball is in contact, the peg fades out once contact has lasted longer than the
        /// disappear time.
        /// </summary>
        private void Update()
        {
            if (_beingHit)
            {
                // check if peg should disappear
                _timeHit += Time.deltaTime;
                float fadeTime = TimeToDisappear;
                // When popping is blocked, the peg gets an extra 0.5 s of contact for each hit
                // that is still short of BouncesToPop. With TimeToDisappear 0.5 the peg then waits
                // 1.0 s.
                if (relicManager.RelicEffectActive(Relics.RelicEffect.UNPOPPABLE_PEGS) || _blockPoppingFromThisHit)
                {
                    if (_numBounces < BouncesToPop)
                    {
                        // required for each peg to be "popped" by the ball
                        fadeTime += 0.5f;
                    }
                }

                if (_timeHit > fadeTime)
                {
                    SetActiveStatus(false);
                    _beingHit = false;
                    _timeHit = 0;
                }
            }
        }

        /// <summary>
        /// Manually ends the peg hit. Only use this if you need the peg to fade before pierce ends.
        /// </summary>
        public void ManuallyEndHit()
        {
            _beingHit = false;
        }
        #endregion Monobehaviour Functions

        #region Peg Functions

        /// <summary>
        /// Switches between the normal colliders and the popped ones. Both pairs are set in one
        /// call, so only one pair is ever enabled at a time.
        /// </summary>
        public void SetActiveStatus(bool active)
        {
            // safety for if this peg was destroyed by the white bomb AND isn't supposed to fade
            if (pegType == PegType.DESTROYED) return;

            if (_collider != null)
                _collider.enabled = active;

            if (_trigger != null)
                _trigger.enabled = active;

            if (_poppedPegTrigger != null)
                _poppedPegTrigger.enabled = !active;

            if (_poppedPegCollider != null)
                _poppedPegCollider.enabled = !active;

            // The special collider is disabled in both directions; only ConvertPegToType turns it
            // back on.
            if (_specialPegCollider != null)
                _specialPegCollider.enabled = false;

            // this bit checks for if not active and if the renderer was active.
            // If not active and the renderer was active, the renderer is hidden.
            if (_resetOrCritSprite != null)
            {  // crit handling
                if (_resetOrCritSprite.enabled && !active)
                {
                    _resetOrCritSprite.enabled = false;
                }
            }

            if (active)
            {
                // reenable slime if active
                if (SlimeTypeIsPersistent(slimeType))
                {
                    _slimeBehaviour.ApplySlime(slimeType);
                }
                else
                {
                    slimeType = SlimeType.None;
                }

                SetActiveMaterial();
                _hit = false;
            }
            else
            {
                // clean up slime when peg gets hit
                _slimeBehaviour.StartSlimeDestruction();

                // conditions for a peg being destroyed
                if (_shielded)
                {
                    BreakShieldPegImmediately();
                }

                CollectCoins();

                if (_renderer != null)
                {
                    _renderer.material = _destroyedMaterial;
                    _renderer.material.color = _colors.Cleared;
                }

                if (_hit)
                {
                    _hit = false;
                }

                _numBouncesCleared = 0;
            }
        }
        /// <summary>
        /// The text is parented to the sprite holder so it shares the holder's centred position and
        /// base-aligned rotation.
        /// </summary>
        protected override void InitPegText()
        {
            if (_pegText == null && _renderer != null)
            {
                CreateChildSpriteHolder();

                GameObject pegTextObject = Instantiate(pegTextPrefab, _resetAndCritSpriteHolder.transform, false);
                
                _pegText = pegTextObject.GetComponentInChildren<TMP_Text>();
            }
        }

        /// <summary>
        /// Chooses the material from pegType alone. Colour is set by the callers afterwards,
        /// because assigning material replaces the instance.
        /// </summary>
        private void SetActiveMaterial()
        {
            if (_renderer == null) return;

            switch (pegType)
            {
                case PegType.CRIT:
                    _renderer.material = _critMaterial;
                    break;
                case PegType.RESET:
                    _renderer.material = _refreshMaterial;
                    break;
                default:
                    _renderer.material = _activeMaterial;
                    break;
            }
        }

        /// <summary>
        /// Registers one hit. An already-hit peg, or one whose shield absorbs the activation,
        /// returns before the bounce count or any events.
        /// </summary>
        public override void PegActivated(bool playAudio = true)
        {
            if (_hit || TestShieldPegsOnActivated()) return;

            _numBounces += 1;

            if (playAudio)
            {
                OnPegAudioRequest?.Invoke(pegType);
            }

            OnPegHit(pegType, this);
            OnPegActivated(pegType, this);

            // A reset peg goes back to REGULAR before the pop check, so it refreshes others only
            // on this single hit.
            if (pegType == PegType.RESET)
            {
                // determines if reset peg will refresh the other pegs
                if (relicManager.AttemptUseRelic(Relics.RelicEffect.REFRESH_PEGS_SPLASH))
                {
                    StartCoroutine(RefreshSplash());
                }
                pegType = PegType.REGULAR;
            }

            // The pop logic below works on the renderer, so a peg with no renderer only raises the
            // events.
            if (_renderer == null)
                return;

            CollectCoin();

            // Popping sets _cleared and _hit together. _hit makes further activations no-ops until
            // a reset clears it.
            if (ShouldPopPegOnHit()) {
                _cleared = true;
                _hit = true;

                ResetShieldOverlay();

                // set the cleared color based on if this peg collider is enabled
                // the trigger and collider components are meant to only be enabled if that peg is the "unpopped" variant
                if (!_poppedPegTrigger.enabled)
                {
                    _renderer.material = _activeMaterial;
                }
                else
                {
                    _renderer.material = _destroyedMaterial;
                }


                // Accessing .material creates a per-renderer instance, so the colour change does
                // not spread to other pegs.
                _renderer.material.color = _colors.Hit;

                // change back to non-special peg here
                pegType = PegType.REGULAR;
                SetSpriteCentered(null);

                // clean up peg status effects
                if (slimeType != SlimeType.None)
                {
                    _slimeBehaviour.StartSlimeDestruction();

                    if (!SlimeTypeIsPersistent(slimeType))
                    {
                        ResetSlimeType();
                    }
                }
            } else if (_slimedThisHit || _shieldedThisHit) {
                Reset(BattleController.criticalActive);
                SetActiveStatus(true); // re-enable the peg so it can take a potential collision
            }

            CheckForRelicBuff();
        }

        private void ResetSlimeType()
        {
            slimeType = SlimeType.None;

            if (_collider != null)
            {
                _collider.sharedMaterial = _defaultPhysicsMat;
            }
        }

        /// <summary>
        /// The order matters. Blocking, and slime or shield from this hit, come before fragile
        /// slime, and fragile slime wins over unpoppable effects.
        /// </summary>
        public override bool ShouldPopPegOnHit()
        {
            if (_blockPoppingFromThisHit)
                return false;

            if (_slimedThisHit || _shieldedThisHit)
                return false;

            if (FragileFromSlime())
                return true;

            // With pegs unpoppable from a relic or from slime, the peg pops only after
            // BouncesToPop hits.
            if (relicManager.RelicEffectActive(Relics.RelicEffect.UNPOPPABLE_PEGS) || IndestructibleFromSlime())
            {
                // required for each peg to be "popped" by the ball
                if (_numBounces >= BouncesToPop)
                {
                    return true;
                }
            }

            return !IndestructibleFromSlime() 
                && !relicManager.RelicEffectActive(Relics.RelicEffect.UNPOPPABLE_PEGS);
        }

        /// <summary>
        /// Returns the peg to a regular, unhit look. Destroyed, dull and bouncer pegs keep their
        /// state.
        /// </summary>
        public override void Reset(bool criticalHitActive = false)
        {
            // no need to reset this peg
            if (pegType == PegType.DESTROYED || pegType == PegType.DULL || pegType == PegType.BOUNCER) return;

            _timeHit = 0;
            pegType = PegType.REGULAR;
            isBonusSpecialPeg = false;

            if (PegCoinOverlayInstance)
            {
                PegCoinOverlayInstance.ToggleGuardingSpecialPeg(false);
            }
            
            // hide special collider
            _specialPegCollider.enabled = false;
            SetActiveMaterial();

            // make sure peg is not disabled!
            if (IsDisabled())
            {
                SetActiveStatus(true);
            }

            // reset the hit count text
            if (_pegText != null)
            {
                _pegText.text = buffAmount.ToString();
                CheckPegTextEnabled();
            }

            if (_renderer == null)
                return;

            // reset color of peg
            if (!_hit)
            {
                Color okColor = _colors.Regular;
                if (criticalHitActive)
                {
                    okColor = _colors.Bonus;
                }
                else if (_cleared)
                {
                    okColor = _colors.Cleared;
                }

                _renderer.material.color = okColor;
                SetSpriteCentered(null);
            }
            else
            {
                // A peg that was hit keeps the hit colour for this reset, and its hit flag is
                // cleared so the next reset restores the normal colour.
                _renderer.material.color = _colors.Hit;
                SetSpriteCentered(null);
                _hit = false;
            }
        }

        /// <summary>
        /// Clears every counter, re-enables the peg and re-applies its current type, so a special
        /// peg gets its sprite and collider back.
        /// </summary>
        public void HardReset()
        {
            // do not reset a destroyed peg
            if (pegType == PegType.DESTROYED)
                return;

            _hit = false;
            _numBounces = 0;
            _numBouncesCleared = 0;
            _timeHit = 0;
            SetActiveStatus(true);
            ConvertPegToType(pegType);
        }

        /// <summary>
        /// A peg made indestructible by slime is never a delayed death. The skip flag covers only
        /// the first check after a reset hit.
        /// </summary>
        public override bool IsDelayedDeath()
        {
            // skip next check for delayed death after a peg reset
            if (_skipDelayedDeath)
            {
                _skipDelayedDeath = false;
                return false;
            }

            if (IndestructibleFromSlime())
            {
                return false;
            }

            return true;
        }
        

        /// <summary>
        /// Changes the peg type and its visuals. A destroyed peg, or a peg with no renderer, stays
        /// unchanged.
        /// </summary>
        public override void ConvertPegToType(PegType type)
        {
            if (pegType == PegType.DESTROYED)
                return;

            var originalType = pegType;

            // clobber case; stop us from getting a refresh potion when we already have a crit potion active
            if (originalType == PegType.RESET && type == PegType.CRIT)
            {
                Debug.LogWarning("Crit potion is attempting to clobber a reset potion!");
                return;
            }

            if (_renderer == null)
                return;

            if (PegCoinOverlayInstance != null)
            {
                // The coin overlay is told whether it now covers a special peg, so it can change
                // how it shows.
                PegCoinOverlayInstance.ToggleGuardingSpecialPeg(type == PegType.CRIT || type == PegType.RESET);
            }
            
            pegType = type;
            SetActiveMaterial();
            switch (type)
            {
                case PegType.CRIT:
                    SetPegTextVisible(false);

                    // set the sprite and set the active status
                    SetSpriteCentered(_critSprite);
                    _specialPegCollider.enabled = true;
                    break;
                case PegType.RESET:
                    SetPegTextVisible(false);

                    SetSpriteCentered(_resetSprite);
                    _specialPegCollider.enabled = true;

                    if (_shielded)
                    {
                        BreakShieldPegImmediately();
                    }
                    break;
                case PegType.BOMB:
                    // The bomb is placed at the peg's centre and reported through OnPegAdded, and
                    // then this peg is removed.
                    var bomb = Instantiate(_bombPrefab, transform);
                    bomb.transform.position = GetCenterOfPeg();
                    OnPegAdded?.Invoke(bomb);

                    // destroy this peg immediately since it doesn't serve a purpose anymore
                    DestroyPeg();
                    break;   
                case PegType.REGULAR:
                    SetPegTextVisible(true);

                    SetSpriteCentered(null);
                    if (BattleController.criticalActive)
                    {
                        ConvertToBonusPeg();
                    }
                    break;
                // For an unsupported type, pegType goes back to its old value. The material was
                // already switched above.
                default:
                    Debug.LogWarning("Attempted to turn a peg into an unsupported peg type " + type);
                    pegType = originalType;
                    break;
            }
        }

        protected override void HidePeg()
        {
            base.HidePeg();

            if (slimeType != SlimeType.None && _slimeBehaviour != null)
            {
                _slimeBehaviour.StartSlimeDestruction();
            }

            // The collider component itself is removed, so IsDisabled reports true from then on.
            Destroy(_collider);

            if (_renderer != null)
            {
                _renderer.enabled = false;
            }

            if (_resetAndCritSpriteHolder != null)
            {
                _resetAndCritSpriteHolder.SetActive(false);
            }
        }

        private void SetPegTextVisible(bool visible)
        {
            if (_pegText == null) 
                return;

            // Alpha is used instead of enabled, so CheckPegTextEnabled still controls whether the
            // text exists at all.
            _pegText.alpha = visible ? 1 : 0;
        }

        public override bool IsWaitingForDeath()
        {
            return _hit;
        }

        /// <summary>
        /// Slime is applied only when it ranks above the current slime, so a weaker or equal slime
        /// never replaces a stronger one.
        /// </summary>
        public override void ApplySlimeToPeg(SlimeType sType)
        {
            // check if we need to update the slime
            if (SupportsPegType(PegType.SLIME_ONLY, sType)
                && sType != slimeType)
            {
                _slimeBehaviour.gameObject.SetActive(true);
                slimeType = sType;
                _slimeBehaviour.ApplySlime(sType);

                if (_collider != null)
                {
                    // Each slime type gives the collider its own bounce material.
                    _collider.sharedMaterial = _slimeBehaviour.GetMaterialForSlimeType(sType);
                }
            }
        }

        private void ConvertToBonusPeg()
        {
            if (_renderer == null)
                return;

            // Only a regular, enabled, unhit peg is recoloured when a crit starts or ends, so
            // special and hit colours are kept.
            if (pegType == PegType.REGULAR && !IsDisabled() && !_hit)
            {
                _renderer.material.color = _colors.Bonus;
            }
        }

        private void ConvertToRegularPeg()
        {
            if (_renderer == null)
                return;

            if (pegType == PegType.REGULAR && !IsDisabled() && !_hit)
            {
                _renderer.material.color = _cleared ? _colors.Cleared : _colors.Regular;
            }
        }

        /// <summary>
        /// Runs at the end of each turn. Regular pegs reset. Crit pegs reset only if they are not a
        /// bonus peg and the duplicate-special relic is off, so they persist otherwise.
        /// </summary>
        private void SoftReset()
        {
            _timeHit = 0;

            // checks if special peg is a duplicate
            if (!IsDisabled() && (pegType == PegType.REGULAR || (pegType == PegType.CRIT && !isBonusSpecialPeg && !relicManager.RelicEffectActive(Relics.RelicEffect.DUPLICATE_SPECIAL_PEGS))))
            {
                Reset();
            }
        }

        /// <summary>
        /// Reports which conversions this peg accepts given its shield and current type.
        /// </summary>
        public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None)
        {
            switch (pType)
            {
                case PegType.BOMB:
                    return !_shielded;
                case PegType.CRIT:
                    return pegType != PegType.RESET;
                case PegType.REGULAR:
                    return true;
                case PegType.RESET:
                    return true;
                case PegType.SLIME_ONLY:
                    // test to see if the plinko supports this slime type
                    return sType > slimeType;
            }
            return false;
        }

        /// <summary>
        /// At the end of a battle, cleared pegs with no coins left fade out and deactivate. Other
        /// special pegs go back to regular.
        /// </summary>
        public override void RemoveIfCleared()
        {
            if (_renderer == null)
                return;

            // fade out and remove the peg if it has been cleared
            if (_cleared && NumCoins() <= 0)
            {
                if (_collider != null)
                {
                    _collider.enabled = false;
                }

                if (_poppedPegTrigger != null)
                {
                    _poppedPegTrigger.enabled = true;
                }

                if (_poppedPegCollider != null)
                {
                    _poppedPegCollider.enabled = true;
                }

                if (_specialPegCollider != null)
                {
                    _specialPegCollider.enabled = false;
                }

                if (_resetOrCritSprite != null)
                {
                    // The sprite and the text finish fading 0.01 s before the material, so they
                    // are gone before the object is deactivated.
                    _resetOrCritSprite.DOFade(0, _endBattleFadeTime - .01f);
                }

                if (_pegText != null && _pegText.enabled)
                {
                    _pegText.DOFade(0, _endBattleFadeTime - .01f);
                }

                var newMaterial = GetComponent<MeshRenderer>().material;
                // The object is deactivated only when the fade completes; DOTween.Clear before
                // that point stops the callback from running.
                newMaterial.DOFade(0, _endBattleFadeTime).onComplete += () => gameObject.SetActive(false);
            }
            else if (pegType != PegType.REGULAR)
            {
                // if peg isn't cleared, then do nothing except change peg color back to regular
                pegType = PegType.REGULAR;
                _renderer.material.color = _colors.Regular;
            }
        }

        /// <summary>
        /// A missing collider counts as disabled; HidePeg destroys it.
        /// </summary>
        public override bool IsDisabled()
        {
            return _collider == null || !_collider.enabled;
        }

        /// <summary>
        /// Passing null hides the sprite without creating a holder. Any non-null sprite creates the
        /// holder if needed and fades it in.
        /// </summary>
        private void SetSpriteCentered(Sprite sprite)
        {
            if (_resetAndCritSpriteHolder == null && sprite == null)
                return;

            if (sprite == null && _resetOrCritSprite != null)
            {
                _resetOrCritSprite.enabled = false;
                return;
            }

            CreateChildSpriteHolder();

            _resetAndCritSpriteHolder.SetActive(true);
            _resetOrCritSprite.enabled = true;
            _resetOrCritSprite.sprite = sprite;
            _resetOrCritSprite.DOFade(1, 0.05f);
        }

        private void CreateChildSpriteHolder()
        {
            // The holder is created once and is shared by the crit and reset sprites, the peg text
            // and the coin and shield overlays.
            if (_resetAndCritSpriteHolder == null && _renderer != null)
            {
                _resetAndCritSpriteHolder = new GameObject("Sprites", typeof(SpriteRenderer));
                _resetOrCritSprite = _resetAndCritSpriteHolder.GetComponent<SpriteRenderer>();
                _resetOrCritSprite.sortingLayerName = "PegBoardMain";
                _resetOrCritSprite.sortingOrder = 1;
                _resetAndCritSpriteHolder.transform.parent = transform;

                // align with center of object
                _resetAndCritSpriteHolder.transform.position = _renderer.bounds.center;

                // calculate angle of rotation based on bottom edge
                _resetAndCritSpriteHolder.transform.rotation = Quaternion.Euler(0, 0, AlignWithBase(_resetAndCritSpriteHolder.transform.up).eulerAngles.y);
            }
        }

        /// <summary>
        /// Takes vertices 0 and 2 as the base edge and measures the angle from up to that edge's
        /// normal. The result is folded into [-90, 90] so sprites never appear upside down; for
        /// example, 120 becomes -60.
        /// </summary>
        private Quaternion AlignWithBase(Vector2 up)
        {
            Mesh mesh = GetComponent<MeshFilter>().mesh;
            Vector2 p1 = mesh.vertices[0];
            Vector2 p2 = mesh.vertices[2];
            Vector2 perpendicularLine = Vector2.Perpendicular(p2 - p1);
            float sign = p2.y > p1.y ? 1 : -1;
            float angle = Vector2.Angle(up, perpendicularLine) * sign;
            if (angle > 90)
                angle -= 180;
            else if (angle < -90)
                angle += 180;
            return Quaternion.AngleAxis(angle, up);
        }

        /// <summary>
        /// Handles a ball collision. Slime, shield and block state are refreshed before the hit
        /// logic so that PegActivated sees this hit's flags.
        /// </summary>
        public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
        {
            // triggers on trigger or on collider
            if (pachinko == null || pachinko.IsDummy) return;

            CheckAndApplySlime(pachinko);
            CheckAndApplyShield(pachinko);
            SetBlockPopping(pachinko);

            // a piercing ball passing through the trigger pops the peg right away
            if (pachinko.GetComponent<PierceBehavior>() && cType == CollisionType.TRIGGER)
            {
                _numBounces = BouncesToPop;
            }

            bool notHitBefore = !_hit;
            bool changedColor = false;

            // The _beingHit flag stops a ball that is still touching the peg from counting as
            // several hits.
            if (pachinko != null && !_beingHit && !pachinko.IsDummy)
            {
                _beingHit = true;

                DestroyPegsOnHit behaviorDestroyPegsOnHit = pachinko.GetComponent<DestroyPegsOnHit>();

                if (!_hit)
                {
                    bool resetPegOnCollision = pachinko.GetComponent<ResetPegOnCollision>();
                    PegType pegTypeOnHit = pegType;

                    // just do a hard reset instead of a soft reset, so prevent delayed death:
                    if (resetPegOnCollision)
                    {
                        _skipDelayedDeath = true;
                    }

                    // handle on hit type behaviors
                    Multihit multihit = pachinko.gameObject.GetComponent<Multihit>();
                    int addtlMultihits = 0;
                    if (multihit != null && multihit.multihitLevel > 0)
                    {
                        int numResets = 0;
                        addtlMultihits = multihit.multihitLevel;
                        for (int i = 0; i < addtlMultihits; i++)
                        {
                            // this is only done to stop the additional multihit ticks if a reset peg is hit by the multihit
                            if (TestShieldPegsOnActivated()) numResets++;
                        }

                        addtlMultihits -= numResets;
                    }

                    var breakPegShieldOnHit = pachinko.GetComponent<BreakPegShieldOnHit>();

                    if (_shielded && breakPegShieldOnHit != null)
                    {
                        changedColor = true;
                        BreakShieldPegImmediately();
                    }

                    if (_shielded && behaviorDestroyPegsOnHit)
                    {
                        changedColor = true;
                        BreakShieldPegImmediately();
                    }

                    // When a shield was broken or popping is blocked, this hit does not activate
                    // the peg.
                    if (!changedColor && !_blockPoppingFromThisHit)
                    {
                        PegActivated();
                    }

                    if (resetPegOnCollision)
                    {
                        // _beingHit is cleared first so the reset peg can be hit again straight
                        // away.
                        _beingHit = false;
                        HardReset();
                    }

                    if (multihit != null && addtlMultihits > 0)
                    {
                        OnPegMultihit(pegTypeOnHit, this, addtlMultihits);
                    }

                    // apply force based on relics
                    if (relicManager.AttemptUseRelic(Relics.RelicEffect.LEGACY_METEORITE))
                    {
                        // This fling pushes away from the transform's pivot, while the bomb-force
                        // relic below pushes away from the mesh centre.
                        Vector2 flingDirection = pachinko.transform.position - transform.position;
                        pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(flingDirection.normalized * _bombRelicFlingForce);
                    }
                    else if (pachinko.meteoriteEnabled && relicManager.AttemptUseRelic(Relics.RelicEffect.BOMB_FORCE_ALWAYS))
                    {
                        Vector2 flingDirection = pachinko.transform.position - GetCenterOfPeg();
                        pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(flingDirection.normalized * _bombRelicFlingForce);
                    }
                }
                else
                {
                    // An already-hit peg that keeps being struck is set inactive after a number of
                    // bounces, so balls do not stay stuck on it.
                    _numBouncesCleared++;
                    if (_numBouncesCleared >= _maxNumBouncesCleared)
                    {
                        SetActiveStatus(false);
                    }
                }

                // A destroying ball removes the peg unless it spent the hit on breaking a shield.
                if (!changedColor && behaviorDestroyPegsOnHit != null)
                {
                    DestroyPeg();
                    return;
                }
            }

            // The buff check uses the hit state from before this collision, so a ball can apply it
            // only once per peg.
            if (notHitBefore)
            {
                CheckForPachinkoBuff(pachinko);
            }
        }

        private void CheckAndApplyShield(PachinkoBall pachinko)
        {
            // update shield status on hit
            CreateShieldPegsOnPegHits behaviourShieldPegs = pachinko.GetComponent<CreateShieldPegsOnPegHits>();
            if (behaviourShieldPegs == null)
            {
                _shieldedThisHit = false;
                return;
            }

            // Recomputed on every hit, so a hit with no shielding clears the flag set by an
            // earlier one.
            _shieldedThisHit = behaviourShieldPegs.ShouldShieldCurrentPeg(this);

            // visually indicate that the peg has been shielded
            if (_shieldedThisHit)
            {
                ApplyShielding(false, false);
            }
        }

        /// <summary>
        /// Checks and applys slime effects from the plinko to the peg if valid.
        /// </summary>
        /// <param name="pachinko">The plinko ball.</param>
        private void CheckAndApplySlime(PachinkoBall pachinko)
        {
            // update slime type on hit
            PachinkoPegSlimer pegSlimer = pachinko.GetComponent<PachinkoPegSlimer>();

            // handle case where relic has a way to convert to bomb
            if (SupportsPegType(PegType.BOMB) && relicManager.AttemptUseRelic(Relics.RelicEffect.SPAWN_BOMB_ON_PEG_HITS))
            {
                StartCoroutine(WaitAndConvertToBomb());
            }
            // handle slime type hits
            else if (pegSlimer != null && !_hit && SupportsPegType(PegType.SLIME_ONLY, pegSlimer.slimeType) &&
                pegSlimer.ShouldSlimeCurrentPeg(this))
            {
                _slimedThisHit = true;
                ApplySlimeToPeg(pegSlimer.slimeType);
            }
            // handle relic that applies heal slime
            else if (SupportsPegType(PegType.SLIME_ONLY, SlimeType.HealSlime) && 
                relicManager.AttemptUseRelic(Relics.RelicEffect.APPLIES_HEALING_SLIME))
            {
                _slimedThisHit = true;
                ApplySlimeToPeg(SlimeType.HealSlime);
            }
            else
            {
                // Each hit that applies no slime clears the flag, so only the current hit can
                // prevent popping.
                _slimedThisHit = false;
            }
        }

        protected override void SetBlockPopping(PachinkoBall pachinko)
        {
            // update can pop status
            var behaviorDontPop = pachinko.GetComponent<DontPopSpecialPegsOnHit>();
            if (behaviorDontPop != null)
            {
                // The block flags are set only when the behaviour is present and matches; any other
                // hit clears them.
                _blockPoppingFromThisHit = false;
                _blockCoinCollectionFromThisHit = false;
                if (behaviorDontPop.dontPopTheseTypes.HasFlag(pegType) ||
                    (!IsSpecialPeg() && behaviorDontPop.ignorePegsWithCoins && NumCoins() > 0))
                {
                    _blockPoppingFromThisHit = true;
                }

                if (behaviorDontPop.dontPopPegsWithCoins)
                {
                    _blockCoinCollectionFromThisHit = true;
                }
            }
            else
            {
                _blockPoppingFromThisHit = false;
                _blockCoinCollectionFromThisHit = false;
            }
        }

        public override float GetMagnetForce()
        {
            // Special pegs pull balls far harder than regular ones.
            if (pegType == PegType.RESET || pegType == PegType.CRIT)
            {
                return 6f;
            }

            return 0.9f;
        }

        protected override bool InitCoinPrefab()
        {
            if (pegCoinOverlayPrefab == null)
            {
                Debug.LogWarning("Peg Prefab has null coin overlay: " + gameObject.name);
                return false;
            }

            CreateChildSpriteHolder();
            if (PegCoinOverlayInstance == null)
            {
                PegCoinOverlayInstance = Instantiate(pegCoinOverlayPrefab, _resetAndCritSpriteHolder.transform);
            }
            else
            {
                PegCoinOverlayInstance.gameObject.SetActive(true);
            }


            return true;
        }

        protected override void InitShieldPrefab()
        {
            CreateChildSpriteHolder();
            if (PegShieldOverlayInstance == null)
            {
                PegShieldOverlayInstance = Instantiate(pegShieldOverlayPrefab, _resetAndCritSpriteHolder.transform);
            }
            else
            {
                PegShieldOverlayInstance.gameObject.SetActive(true);
            }
        }

        public void EndPierce()
        {
            _beingHit = false;
        }

        public override void ResetHitCount()
        {
            _numBounces = 0;
        }

        /// <summary>
        /// Gives this peg a unique identifier.
        /// </summary>
        public void GenerateId()
        {
            // A new GUID is made on every call, so calling this again replaces the peg's identity.
            id = Guid.NewGuid().ToString();
        }
        public string GetId()
        {
            return id;
        }

        /// <summary>
        /// Applies a dummy status to this peg. Dummy pegs do not apply special effects or count towards score.
        /// </summary>
        /// <param name="status">If this peg is a dummy.</param>
        public void SetDummyStatus(bool status)
        {
            _isDummy = status;
        }

        /// <summary>
        /// Gets the peg type of this peg.
        /// </summary>
        /// <returns>The peg type.</returns>
        public Peg.PegType GetPegType()
        {
            return pegType;
        }

        /// <summary>
        /// Sets the peg type of the peg, ONLY TO BE USED BY IDUMMIABLEPEGTYPECHANGER!!
        /// </summary>
        /// <param name="pType">The new peg type.</param>
        public void SetPegType(PegType pType)
        {
            // Sets the type directly, without changing visuals, colliders or overlays.
            pegType = pType;
        }

        #endregion Peg Functions
    }
