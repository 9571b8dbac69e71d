/*
 * Runs one orb through a four-step state machine: WAITING, AIMING once Arm is called, FIRING once
 * Fire or SetFiring is called, and AWAITING_RESULTS once StartDestroy hides it. Each LateUpdate
 * while aiming turns confusion, the aim-limiter relic, mouse or controller input into _aimVector
 * and transform.right, feeds the prediction manager, and fires on a click or confirm. While
 * firing, it caps speed and retires the ball when it leaves the vertical bounds or stays slow too
 * long. Collisions raise static and per-instance events and spawn multiball copies. Dummy balls
 * skip aiming and most events, and report through HasDummyCollided instead.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using Battle;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using Battle.StatusEffects;
using MoreMountains.Tools;
using Unity.Mathematics;
using UnityEngine;
using Rewired;
using Relics;
using UI;
using PeglinUI;

[RequireComponent(typeof(AudioSource))]
public class PachinkoBall : MonoBehaviour
{
    /// <summary>
    /// available is true only in WAITING and AIMING, and DoLateUpdate does nothing in WAITING or
    /// AWAITING_RESULTS.
    /// </summary>
    public enum FireballState
    {
        WAITING,
        AIMING,
        FIRING,
        AWAITING_RESULTS
    }

    public delegate void PachinkoBallGameObjectEvent(GameObject obj);
    public delegate void PachinkoBallDummyBounce(Vector3 collisionPoint, Vector3 collisionOrbPosition);
    public delegate void PachinkoBallPegHit(Peg peg);
    public delegate void PachinkoBallArmed();
    public delegate void PachinkoBallFired(Vector2 aimVector);
    public delegate void PachinkoBallWallBounce(Vector3 pos);
    public delegate void PachinkoBallBouncerBounce(Vector3 pos);
    public delegate void PachinkoWallBounceAudio(float volume);
    public delegate void PachinkoBallCreated();
    public delegate void PachinkoBallDestroyed(PachinkoBall pBall);

    /// <summary>
    /// Every event starts with an empty lambda, so invoking it with no subscribers does not throw.
    /// </summary>
    public static PachinkoBallGameObjectEvent OnPachinkoBallPermanentDestruction =  ( GameObject obj) => { };
    public static PachinkoBallFired OnShotFired = (Vector2 a) => { };
    public static PachinkoBallWallBounce OnPachinkoBallWallBounce = (Vector3 a) => { };
    public static PachinkoBallBouncerBounce OnPachinkoBallBouncerBounce = (Vector3 a) => { };
    public static PachinkoWallBounceAudio OnPachinkoWallBounceAudio = (float a) => { };
    /// <summary>
    /// These events are per instance, so a subscriber hears only the ball it attached to; the
    /// static ones above cover every ball.
    /// </summary>
    public PachinkoBallDummyBounce OnPachinkoBallDummyBounce = (Vector3 a, Vector3 b) => { };
    public PachinkoBallPegHit OnPachinkoBallPegHit = (Peg a) => { };
    public PachinkoBallPegHit OnPachinkoBallSlimeOnlyPegHit = (Peg peg) => { };
    public PachinkoBallArmed OnPachinkoBallArmed = () => { };
    public static PachinkoBallCreated OnAdditionalPachinkoBallCreated = () => { };
    public static PachinkoBallDestroyed OnPachinkoBallDestroyed = (PachinkoBall a) => { };

    /// <summary>
    /// A dummy forces itself into FIRING every frame, is never destroyed for leaving the board or
    /// stalling, and reports hits through HasDummyCollided.
    /// </summary>
    public bool IsDummy = false;
    /// <summary>
    /// Set by a Destroyer trigger, by reaching MaxBounceCount, or by an egg collision; nothing here
    /// clears it.
    /// </summary>
    public bool HasDummyCollided = false;
    public FireballState CurrentState { get; private set; }
    private TrajectorySimulation _trajectorySimulation;

    private const float MaxSpeed = 50f;

    public Sprite sprite { get { return _renderer.sprite; } }
    public Color color { get { return _renderer.color; } }
    /// <summary>
    /// World-space radius, computed in OnEnable from the collider radius times the x scale, and
    /// used by ClearOverlappingPegs.
    /// </summary>
    private float _radius;
    private Rigidbody2D _rigid;
    [SerializeField]
    private SpriteRenderer _renderer;
    private AudioSource _wallbounceAudioSource;

    private Vector2 _aimVector = Vector2.zero;
    public Vector2 aimVector => _aimVector;

    /// <summary>
    /// A non-dummy ball moving slower than 0.25 units per second for more than 2.5 seconds in total
    /// is destroyed; any faster frame resets the timer.
    /// </summary>
    private const float STUCK_KILL_TIME = 2.5f;
    private float _stuckTimer;
    private const float STUCK_BALL_SPEED_THRESHOLD = 0.25f;
    private Camera _mainCamera;
    private Player _player;
    private RelicManager _relicManager;
    private PlayerStatusEffectController _playerStatusEffectController;
    private TrailRenderer _trailRenderer;

    /// <summary>
    /// A battle orb below y -15 or above y 5.5 counts as lost.
    /// </summary>
    private const float LOST_BALL_Y_THRESHOLD = -15f;
    private const float LOST_BALL_Y_THRESHOLD_POS = 5.5f;

    /// <summary>
    /// Rotation speeds are in degrees per second of unscaled time. The controller ramp climbs from
    /// 160 to 225 at 30 per second, so it takes about 2.2 seconds of held input to reach full
    /// speed.
    /// </summary>
    public float confusionRotateSpeed = 375f;
    public float controllerRotateSpeedBase = 160f;
    public float controllerRotateSpeedMax = 225f;
    public float controllerRotateRampSpeed = 30f;
    public float smallMovementForce = 4f;
    private float _currentControllerRotateSpeed = 160f;
    private bool _mouseDownOnPlayfield = false;
    private bool _fireButtonPressed = false;
    public bool faceVelocity = true;

    [Header("Physics")]
    public float FireForce = 400f;
    public float GravityScale = 1.2f;
    /// <summary>
    /// Scales the impact-derived force pushed into each spawned multiball copy.
    /// </summary>
    public float MultiballForceMod = 0.65f;
    [HideInInspector]
    public int MaxBounceCount = 1;

    /// <summary>
    /// Splits left. Each peg or bomb hit decrements it and spawns one copy that inherits the
    /// decremented level. Level 2 gives three extra balls: two from this ball and one from its
    /// first child.
    /// </summary>
    public int multiballLevel = 0;
    /// <summary>
    /// Holds direct children only; DestroyMultiballs recurses to reach deeper copies.
    /// </summary>
    private List<PachinkoBall> _childMultiballs;

    [SerializeField]
    protected string[] _layerMasksToClearWhenPoppingPegs = new string[]{ "PegCollider", "Bombs"};

    /// <summary>
    /// Wall and bouncer volume is speed / 17.5 clamped to 0.05..0.65. A speed of 7 gives 0.4, and a
    /// speed of 20 gives 1.14, clamped to 0.65.
    /// </summary>
    private const float WALL_BOUNCE_AUDIO_MAX_VELO = 17.5f;
    private Vector2 _previousAimVector = Vector2.zero;
    /// <summary>
    /// Accumulates scaled time while FIRING and is reset to zero by Fire and FireDummy.
    /// </summary>
    private float _shotTime = 0f;
    public float shotTime => _shotTime;
    private static readonly int Crack = Animator.StringToHash("Crack");
    public AudioClip _launchSound = null;
    public bool isBattleOrb = true;
    private PredictionManager _predictionManager;

    public enum OrbRarity
    {
        NOT_PRESENT,
        COMMON,
        UNCOMMON,
        RARE,
        SPECIAL
    }

    public OrbRarity orbRarity = OrbRarity.COMMON;

    /// <summary>
    /// Becomes false once a board refresh happens while this ball is firing; Init clears it again.
    /// </summary>
    public bool meteoriteEnabled => !_refreshPegHitThisTurn;

    public bool available { get => CurrentState == FireballState.WAITING || CurrentState == FireballState.AIMING; }
    private int _bounceCount;
    /// <summary>
    /// Only dummies use this. It is set on collision enter and cleared on exit, so a long contact
    /// counts as one bounce.
    /// </summary>
    private bool _isColliding = false;

    private void Awake()
    {
        _trailRenderer = GetComponentInChildren<TrailRenderer>();
    }

    private void OnEnable()
    {
        // OnDisable mirrors these subscriptions. StartDestroy drops the refresh handler early, so
        // a retired ball ignores later refreshes.
        BattleController.OnBattleEnded += StartDestroy;
        BattleController.onRefreshPotionActivated += HandleBoardRefresh;
        PlayfieldMouseDetector.OnMouseClicked += MouseDownOnPlayfield;
        PlayfieldMouseDetector.OnMouseDragged += MouseDraggedOnPlayfield;
        PachinkoFireButton.OnFireButtonPressed += FireButtonPressed;
        // Uses only the x scale, so it assumes uniform scaling.
        _radius = GetComponent<CircleCollider2D>().radius * transform.localScale.x;
    }

    private void OnDisable()
    {
        BattleController.OnBattleEnded -= StartDestroy;
        BattleController.onRefreshPotionActivated -= HandleBoardRefresh;
        PachinkoFireButton.OnFireButtonPressed -= FireButtonPressed;
        PlayfieldMouseDetector.OnMouseClicked -= MouseDownOnPlayfield;
        PlayfieldMouseDetector.OnMouseDragged -= MouseDraggedOnPlayfield;
    }

    /// <summary>
    /// Called right after Instantiate, so it runs before this ball's Start. InitializeMembers then
    /// reads the relic manager, status controller and previous aim stored here.
    /// </summary>
    public void Init(RelicManager relicManager, Vector2 previousAimDir, PredictionManager predictionManager, PlayerStatusEffectController playerStatusEffectController = null )
    {
        _relicManager = relicManager;
        _previousAimVector = previousAimDir;
        _predictionManager = predictionManager;
        _playerStatusEffectController = playerStatusEffectController;

        _refreshPegHitThisTurn = false;

        // With no usable previous aim (magnitude below 0.01), aiming starts on the down-right
        // diagonal rotated by the current _aimLimiterOffsetAngle. An offset from
        // InitAimLimiterValues therefore applies only if that call came first.
        if( _relicManager != null && _relicManager.AttemptUseRelic( RelicEffect.AIM_LIMITER ))
        {
            float dirMagnitude = previousAimDir.magnitude;
            if( dirMagnitude < 0.01f )
            {
                _preRotatedAimVector = new Vector2(0.5f, -0.5f).MMRotate( _aimLimiterOffsetAngle ); // Set to diagonal down right
                _aimVector = _preRotatedAimVector;
            }
        }

        // The component check stops a second MorbidPachinkoBehaviour being added when a clone
        // already carries one or carries ResetPegOnCollision.
        if( _relicManager != null && _relicManager.RelicEffectActive( RelicEffect.ALL_ORBS_MORBID ) && GetComponent<MorbidPachinkoBehaviour>() == null && GetComponent<ResetPegOnCollision>() == null )
        {
            gameObject.AddComponent<MorbidPachinkoBehaviour>();
        }
    }

    /// <summary>
    /// A near-zero previous aim keeps the existing pre-rotated vector; only the offset angle is
    /// always replaced.
    /// </summary>
    public void InitAimLimiterValues( Vector2 previousPreModAim, float currentRotation )
    {
        _aimLimiterOffsetAngle = currentRotation;
        if( previousPreModAim.magnitude > 0.01f )
        {
            _preRotatedAimVector = previousPreModAim;
        }
    }

    public void SetRelicManager(RelicManager relicManager)
    {
        _relicManager = relicManager;
    }

    public void ResetBounces()
    {
        _bounceCount = 0;
    }

    private void Start()
    {
        InitializeMembers();
    }

    /// <summary>
    /// A non-dummy ball that is still waiting or aiming has its physics switched off, so it hangs
    /// at the launch point until Fire turns simulation back on.
    /// </summary>
    public void InitializeMembers()
    {
        _mainCamera = Camera.main;
        _player = ReInput.players.GetPlayer(0);
        _rigid = GetComponent<Rigidbody2D>();
        if (CurrentState == FireballState.WAITING || CurrentState == FireballState.AIMING)
        {
            if(!IsDummy) 
                _rigid.simulated = false;

        }

        _trajectorySimulation = GetComponent<TrajectorySimulation>();
        _wallbounceAudioSource = GetComponent<AudioSource>();

        _circleCastLayerMask = LayerMask.GetMask(_layerMasksToClearWhenPoppingPegs);

        if (!IsDummy)
        {
            // If the relic use succeeds, the force doubles. Otherwise, if the effect is merely
            // active, it halves. The change is made to the field itself.
            if (_relicManager != null && _relicManager.AttemptUseRelic(RelicEffect.ALTERNATE_SHOT_POWER))
            {
                FireForce *= 2f;
            }
            else if(_relicManager != null && _relicManager.RelicEffectActive(RelicEffect.ALTERNATE_SHOT_POWER))
            {
                FireForce *= 0.5f;
            }
        }

        // Copied after the relic change so the trajectory preview uses the same force, mass and
        // gravity as the real launch.
        _trajectorySimulation.fireForce = FireForce;
        _trajectorySimulation.mass = _rigid.mass;
        _trajectorySimulation.gravityMod = GravityScale;

        _childMultiballs = new List<PachinkoBall>();

        var position = transform.position;
        position.x -= 0.0005f; //go ahead an ruin your Pachinko PONG strats.
        transform.position = position;

        // Confusion randomizes the starting aim; with no previous aim, the ball points straight
        // down.
        if ( _playerStatusEffectController != null && _playerStatusEffectController.HasEffect(StatusEffectType.Confusion))
        {
            _previousAimVector = UnityEngine.Random.insideUnitCircle.normalized;
        } 
        else if (_previousAimVector == Vector2.zero)
        {
            _previousAimVector = Vector2.down;
        }

        // Pointer input without fire confirmation aims at the cursor at once; otherwise the last
        // aim is restored.
        if( ControllerInputManager.IsPointerBased && !ControllerInputManager.RequireConfirmationToFire)
        {
            _aimVector = transform.right = (Vector2)(_mainCamera.ScreenToWorldPoint(Input.mousePosition) - transform.position).normalized;
        }
        else
        {
            _aimVector = transform.right = _previousAimVector;
        }

        _currentControllerRotateSpeed = controllerRotateSpeedBase;
    }

    public void SetTrajectorySimulationRadius()
    {
        _trajectorySimulation.radius = transform.localScale.x * GetComponent<CircleCollider2D>().radius;
    }

    private void LateUpdate()
    {
        DoLateUpdate();
    }

    /// <summary>
    /// A paused or blocked frame skips everything, including the stuck timer and the speed cap.
    /// </summary>
    public void DoLateUpdate()
    {
        if (PauseMenu.WasPausedAtStartOfFrame || GameBlockingWindow.windowOpen)
        {
            return;
        }

        if (IsDummy && CurrentState != FireballState.FIRING)
        {
            SetFiring();
        }

        switch (CurrentState)
        {
            case FireballState.AIMING:
                // While confused, input is ignored and the aim spins at 375 degrees per second,
                // one full turn in about 0.96 seconds.
                bool isConfused = _playerStatusEffectController != null && _playerStatusEffectController.HasEffect(StatusEffectType.Confusion);
                if ( isConfused )
                {
                    transform.Rotate(0f, 0f, confusionRotateSpeed * Time.unscaledDeltaTime);
                    _aimVector = transform.right;
                }
                else if( _relicManager != null && _relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER))
                {
                    float newRotX = _preRotatedAimVector.x;
                    float newRotY = _preRotatedAimVector.y;

                    bool aimSet = false;
                    if (ControllerInputManager.primaryInputType == InputType.Mouse || ControllerInputManager.primaryInputType == InputType.Touch)
                    {
                        if (Mathf.Abs(_player.GetAxis("MouseMove")) > 0f)
                        {
                            Vector2 mouseAim = (_mainCamera.ScreenToWorldPoint(Input.mousePosition) - transform.position).normalized;

                            // A cursor exactly level or exactly vertical with the ball counts as
                            // right and down.
                            newRotX = mouseAim.x < 0f ? -0.5f : 0.5f;
                            newRotY = mouseAim.y > 0f ? 0.5f : -0.5f;

                            aimSet = true;

                        }
                    }

                    // Each stick axis flips only its own component, so pushing only left keeps the
                    // current up or down choice.
                    if (!aimSet && !GameBlockingWindow.windowOpen)
                    {
                        float axis = _player.GetAxis("Horizontal");
                        if (Mathf.Abs(axis) >= 0.01f)
                        {
                            newRotX = axis < 0f ? -0.5f : 0.5f;
                        }

                        float vertAxis = _player.GetAxis("Vertical");
                        if (Mathf.Abs(vertAxis) >= 0.01f)
                        {
                            newRotY = vertAxis < 0f ? -0.5f : 0.5f;
                        }
                    }

                    _preRotatedAimVector = new Vector2(newRotX, newRotY);

                    _aimVector = _preRotatedAimVector.MMRotate(_aimLimiterOffsetAngle);
                    _trajectorySimulation.enabled = true;
                    transform.right = _aimVector;
                }
                else if (ControllerInputManager.primaryInputType == InputType.Mouse && Mathf.Abs(_player.GetAxis("MouseMove")) > 0f && (!ControllerInputManager.RequireConfirmationToFire || PlayfieldMouseDetector.IsMouseDown))
                {
                    _aimVector = (_mainCamera.ScreenToWorldPoint(Input.mousePosition) - transform.position).normalized;
                    _trajectorySimulation.enabled = true;
                    transform.right = _aimVector;
                }
                else if (!GameBlockingWindow.windowOpen)
                {
                    float axis = _player.GetAxis("Horizontal");
                    float slowVertAxis = _player.GetAxis("VerticalSlow");
                    float slowAxis = _player.GetAxis("HorizontalSlow"); 

                    //change in input from negative to positive or vice versa
                    if (Math.Abs(Mathf.Sign(_player.GetAxisPrev("Horizontal")) - Mathf.Sign(axis)) > 0.02f)
                    {
                        _currentControllerRotateSpeed = 0f;
                    }

                    // Fine vertical input takes priority, then full horizontal, then fine
                    // horizontal.
                    if (Mathf.Abs(slowVertAxis) > 0.065f)
                    {
                        var rot = transform.localRotation.eulerAngles.z;
                        float multiplyAmount = 1;
                        // Between 90 and 270 degrees the aim points left, where a positive z
                        // rotation lowers it, so the input is negated to keep up meaning up on
                        // both sides.
                        if (rot > 90 && rot < 270)
                        {
                            multiplyAmount = -1;
                        }

                        // At full axis this turns 4 degrees per second and zeroes the ramp speed.
                        ApplyRotationToAimer(slowVertAxis * multiplyAmount * smallMovementForce, false);
                    }
                    else if (Mathf.Abs(axis) > 0.065f)
                    {
                        // After a reversal the ramp restarts from 0 rather than from the base
                        // speed.
                        _currentControllerRotateSpeed = Mathf.MoveTowards(_currentControllerRotateSpeed, controllerRotateSpeedMax, controllerRotateRampSpeed * Time.unscaledDeltaTime);
                        ApplyRotationToAimer((axis) * _currentControllerRotateSpeed, true);
                    }
                    
                    else if(Mathf.Abs(slowAxis) > 0.065f)
                    {
                        ApplyRotationToAimer(slowAxis * smallMovementForce, false);
                    }
                    else
                    { 
                        // With no stick input the ramp returns to its base speed.
                        _currentControllerRotateSpeed = controllerRotateSpeedBase;
                    }
                }

                // Prediction is initialized once after each Arm, then rerun every aiming frame
                // with the launch velocity Fire would use.
                if (!IsDummy && _predictionManager != null)
                {
                    if (_shouldInitPrediction)
                    {
                        _predictionManager.InitializePachinko(gameObject);
                        _shouldInitPrediction = false;
                    }

                    _predictionManager.Predict(gameObject, transform.position, _aimVector.normalized * FireForce);
                }

                // Confirm is ignored on a frame where a blocking window was open or a pause
                // started.
                if (_player.GetButtonDown("Confirm"))
                {
                    if (!GameBlockingWindow.wasOpenThisFrame && !PauseMenu.WasPausedAtStartOfFrame)
                    {
                        _fireButtonPressed = true;
                    }
                }

                // A click is handled before a pending fire button in the same frame; that button
                // flag stays set and fires on the next aiming frame.
                if (_mouseDownOnPlayfield)
                {
                    // Without confirmation, a click fires at once, but only if there is a nonzero
                    // aim.
                    if (!ControllerInputManager.RequireConfirmationToFire)
                    {
                        if (_aimVector.magnitude > 0.01f)
                        {
                            Fire();
                        }
                    }
                    else if( !isConfused )
                    {
                        // Only rotate on ending drag if aiming not confused
                        _aimVector = (_mainCamera.ScreenToWorldPoint(Input.mousePosition) - transform.position).normalized;
                        _trajectorySimulation.enabled = true;
                        transform.right = _aimVector;
                    }
                    _mouseDownOnPlayfield = false;
                }
                else if (_fireButtonPressed)
                {
                    Fire();
                }
                break;

            case FireballState.FIRING:
                // Hides the preview line while in flight and turns the sprite to face its motion
                // when faceVelocity is set.
                _trajectorySimulation.enabled = false;
                _shotTime += Time.deltaTime;
                if (faceVelocity)
                    transform.right = _rigid.velocity.normalized;

                if (isBattleOrb)
                {
                    // Travelled off the board?
                    if (transform.position.y < LOST_BALL_Y_THRESHOLD || transform.position.y > LOST_BALL_Y_THRESHOLD_POS)
                    {
                        if (!IsDummy)
                        {
                            Debug.LogWarning($"Lost a ball of type: {gameObject.name}. Destroying from height: {transform.position.y}");

                            StartDestroy();
                            return;
                        }
                    }
                }

                // Stuck?
                if (_rigid.velocity.magnitude < STUCK_BALL_SPEED_THRESHOLD && !IsDummy)
                {
                    _stuckTimer += Time.deltaTime;
                    if (_stuckTimer > STUCK_KILL_TIME)
                    {
                        Debug.LogWarning($"Killing stuck pachinko ball! Stuck for {_stuckTimer} seconds.");
                        StartDestroy();

                        return;
                    }
                }
                else
                {
                    _stuckTimer = 0f;

                    // Only a moving ball is capped; a velocity of 60 becomes 50 in the same
                    // direction.
                    if (_rigid.velocity.magnitude > MaxSpeed)
                    {
                        _rigid.velocity = _rigid.velocity.normalized * MaxSpeed;
                    }
                }
                break;
            case FireballState.WAITING:
                break;
            case FireballState.AWAITING_RESULTS:
            default:
                break;
        }
    }

    /// <summary>
    /// Passing keepAccel false zeroes the ramp speed, so a later horizontal push ramps up from 0.
    /// </summary>
    private void ApplyRotationToAimer(float zRotate, bool keepAccel)
    {
        if(!keepAccel)
        {
            _currentControllerRotateSpeed = 0f;
        }
        transform.Rotate(0f, 0f, zRotate * Time.unscaledDeltaTime);
        _aimVector = transform.right;
        _trajectorySimulation.enabled = true;
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, and Fire is called without checking the state.
    /// </summary>
    public void WaitAndFire( float seconds = 0.1f )
    {
        StartCoroutine( DelayedFire( seconds ) );
    }

    private IEnumerator DelayedFire( float seconds )
    {
        yield return new WaitForSeconds( seconds );

        Fire();
    }

    /// <summary>
    /// Needs _rigid from InitializeMembers. It stores the aim, clears both input flags so a stale
    /// click cannot refire, then switches on physics and gravity before pushing.
    /// </summary>
    public void Fire()
    {
        _previousAimVector = _aimVector;
        _currentControllerRotateSpeed = 0f;

        _mouseDownOnPlayfield = false;
        _fireButtonPressed = false;

        CurrentState = FireballState.FIRING;
        _rigid.simulated = true;
        _rigid.gravityScale = GravityScale;
        _rigid.AddForce(_aimVector.normalized*FireForce);
        _shotTime = 0f;

        if (_launchSound != null)
        {
            _wallbounceAudioSource.PlayOneShot(_launchSound);

        }

        // Dummies and balls without a prediction manager skip the prediction handoff but still
        // raise OnShotFired.
        if (!IsDummy && _predictionManager != null)
        {
            _predictionManager.PlayerFired();
        }

        OnShotFired.Invoke(_aimVector);
    }
    /// <summary>
    /// Pushes the ball only; it does not change state, enable simulation, play sound or raise
    /// events.
    /// </summary>
    public void FireDummy()
    {
        _rigid.gravityScale = GravityScale;
        _rigid.AddForce(_aimVector.normalized * FireForce);
        _shotTime = 0f;

    }
    private void MouseDownOnPlayfield()
    {
        _mouseDownOnPlayfield = true;
    }

    /// <summary>
    /// A drag counts as a click only when confirmation is required, where a click just re-aims.
    /// </summary>
    private void MouseDraggedOnPlayfield()
    {
        if( ControllerInputManager.RequireConfirmationToFire )
        {
            _mouseDownOnPlayfield = true;
        }
    }

    public void FireButtonPressed()
    {
        _fireButtonPressed = true;
    }

    /// <summary>
    /// A Destroyer takes precedence: it retires a real ball and flags a dummy. Only real balls
    /// report slime-only pegs.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<Destroyer>() != null && !IsDummy)
        {
            StartDestroy();
        }
        else if (other.GetComponent<Destroyer>() != null && IsDummy)
        {
            HasDummyCollided = true;
        } 
        else if (other.GetComponent<SlimeOnlyPeg>() != null && !IsDummy)
        {
            OnPachinkoBallSlimeOnlyPegHit?.Invoke(other.GetComponent<SlimeOnlyPeg>());
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {

        // Dummy bounce counting runs in every state. With MaxBounceCount 1, the first contact sets
        // HasDummyCollided and resets the count.
        if (IsDummy)
        {
            if (_isColliding)
            {
                return;
            }
            
            _isColliding = true;

            OnPachinkoBallDummyBounce(collision.contacts[0].point, transform.position);

            _bounceCount++;
            if (_bounceCount >= MaxBounceCount)
            {
                _bounceCount = 0;
                HasDummyCollided = true;
            }
        }

        // All peg, wall, multiball and egg handling below runs only in flight.
        if (CurrentState != FireballState.FIRING)
        {
            return;
        }

        bool isThisOrbSlime = false;

        if (collision.collider.CompareTag("Wall") && !IsDummy)
        {
            float effectScalar = Mathf.Clamp(_rigid.velocity.magnitude / WALL_BOUNCE_AUDIO_MAX_VELO, 0.05f, 0.65f);
            OnPachinkoWallBounceAudio(effectScalar);
            OnPachinkoBallWallBounce(transform.position);
        }
        else if( collision.collider.CompareTag("Bouncer") && !IsDummy )
        {
            float effectScalar = Mathf.Clamp(_rigid.velocity.magnitude / WALL_BOUNCE_AUDIO_MAX_VELO, 0.05f, 0.65f);
            OnPachinkoWallBounceAudio(effectScalar);
            OnPachinkoBallBouncerBounce(transform.position);
        }
        else if ( collision.collider.CompareTag("Peg") || collision.collider.CompareTag("Bomb") )
        {
            // The peg and bomb are looked up on the collider's parents, so a hit on a child
            // collider still finds them.
            var peg = collision.collider.GetComponentInParent<Peg>();
            var bomb = collision.collider.GetComponentInParent<Bomb>();
            if (peg != null)
            {
                var longPeg = peg as LongPeg;
                // A long peg already marked hit ends the handler early, skipping multiball and egg
                // handling.
                if (longPeg != null && longPeg.hit)
                {
                    return;
                }
                if (!IsDummy)
                {
                    OnPachinkoBallPegHit?.Invoke(peg);
                }
                // Any slime marks the hit as slime, which spares an egg orb. Web slime cuts speed
                // to 40%, so 10 becomes 4.
                isThisOrbSlime = peg.slimeType != Peg.SlimeType.None;
                if (peg.slimeType == Peg.SlimeType.Web)
                {
                    _rigid.velocity *= 0.4f;
                }

                // With the crit-pit relic, a crit peg makes the ball heavy, draggy and
                // fast-falling, and drives it straight down at speed 2.
                if( peg.pegType == Peg.PegType.CRIT && _relicManager != null && _relicManager.RelicEffectActive(RelicEffect.CRIT_PIT))
                {
                    _rigid.mass = 20f;
                    _rigid.drag = 2f;
                    _rigid.gravityScale = 4.2f;
                    _rigid.velocity = Vector3.down * 2f;
                }
            }

            if (multiballLevel > 0 && collision.contacts.Length > 0 && !IsDummy)
            {
                multiballLevel--;
                // The spawn direction is perpendicular to the facing and flipped to point upward.
                // Facing (-1,0) gives (0,-1), which flips to (0,1).
                Vector3 multiballDirection = Vector2.Perpendicular(transform.right).normalized;
                if (multiballDirection.y < 0)
                    multiballDirection *= -1;
                // The copy appears 0.58 units from the contact. In battle, an x beyond the bounds
                // snaps to ±7.75 and a y above 4.5 becomes 4.
                Vector2 contactPoint = collision.contacts[0].point + (Vector2)multiballDirection * .58f;
                if (BattleController.BattleActive)
                {
                    if (contactPoint.x > StaticGameData.battleXBounds.y)
                        contactPoint.x = 7.75f;
                    else if (contactPoint.x < StaticGameData.battleXBounds.x)
                        contactPoint.x = -7.75f;
                    if (contactPoint.y > 4.5f)
                        contactPoint.y = 4f;
                }

                // Summed normal impulses divided by the fixed step give a force. Impulses
                // totalling 0.3 with a 0.02 step give 15, which MultiballForceMod 0.65 turns into
                // 9.75.
                float forceMagnitude = 0f;
                foreach (var contact in collision.contacts)
                {
                    forceMagnitude += contact.normalImpulse;
                }
                forceMagnitude /= Time.fixedDeltaTime;


                // Extra fling comes from a regular peg under BOMB_FORCE_ALWAYS when no refresh
                // happened this turn, otherwise from a bomb that will explode.
                if (peg is RegularPeg && !_refreshPegHitThisTurn && _relicManager != null && _relicManager.RelicEffectActive(RelicEffect.BOMB_FORCE_ALWAYS))
                {
                    var regularPeg = peg as RegularPeg;
                    forceMagnitude += regularPeg.bombRelicFlingForce;
                }
                else if(bomb != null && bomb.ShouldExplode())
                {
                    forceMagnitude += collision.collider.GetComponent<Bomb>().bombFlingForce;
                }

                // The clone copies this object's current state. SetFiring runs before the clone's
                // Start, so InitializeMembers leaves its physics on and it never aims.
                var spawnedMultiball = Instantiate(gameObject, contactPoint, transform.rotation);
                var pball = spawnedMultiball.GetComponent<PachinkoBall>();
                pball.Init(_relicManager, _aimVector, _predictionManager, _playerStatusEffectController);
                pball.multiballLevel = multiballLevel;
                pball.SetFiring();
                spawnedMultiball.GetComponent<Rigidbody2D>().AddForce(multiballDirection * forceMagnitude * MultiballForceMod);

                // A cloned ice orb has its IceOrbPachinko disabled and takes this ball's sprite.
                var iceOrb = spawnedMultiball.GetComponent<IceOrbPachinko>();
                if(iceOrb != null)
                {
                    iceOrb.enabled = false;
                    iceOrb.GetComponentInChildren<SpriteRenderer>().sprite = sprite;
                }

                _childMultiballs.Add(pball);
                OnAdditionalPachinkoBallCreated();
            }
        }

        // An egg orb cracks on any in-flight contact that is not a slime peg. StartDestroy hides
        // the renderer, so it is turned back on to show the crack animation, and the trail is
        // hidden 0.4 seconds later.
        if (GetComponent<EggPachinko>() && !isThisOrbSlime)
        {
            if (!IsDummy)
            {
                StartDestroy();
                _renderer.enabled = true;
                GetComponentInChildren<Animator>().SetTrigger(Crack);
                StartCoroutine(DisablePachinkoTrail());

                var lp = collision.collider.GetComponent<LongPeg>();
                // A long peg struck by the cracking egg has its hit ended at the end of the frame.
                if (lp != null) StartCoroutine(ManuallyDisableLongPegHit(lp));
                OnPachinkoBallPermanentDestruction?.Invoke(gameObject);
            }
            else
            {
                HasDummyCollided = true;
            }
        }
    }

    /// <summary>
    /// Destroys children depth first. The list itself is not cleared.
    /// </summary>
    public void DestroyMultiballs()
    {
        foreach (var multiball in _childMultiballs)
        {
            multiball.DestroyMultiballs();
            Destroy(multiball.gameObject);
        }
    }

    /// <summary>
    /// Activates each RegularPeg whose collider overlaps the ball's circle on the layers listed in
    /// _layerMasksToClearWhenPoppingPegs; dummies skip this.
    /// </summary>
    private void ClearOverlappingPegs()
    {
        if ( IsDummy )
        {
            return;
        }

        Collider2D[] otherColliders = Physics2D.OverlapCircleAll(transform.position, _radius, _circleCastLayerMask);

        for (int i = 0; i < otherColliders.Length; i++)
        {
            if (otherColliders[i] != null)
            {
                otherColliders[i].GetComponent<RegularPeg>()?.PegActivated(true);
            }
        }
    }

    /// <summary>
    /// Emission stops before the move and resumes a frame later, so the trail draws no streak from
    /// the old position.
    /// </summary>
    public void TeleportTo(Vector3 position)
    {
        _trailRenderer.emitting = false;
        transform.position = position;
        _trailRenderer.Clear();
        StartCoroutine(WaitAndEnablePachinkoTrailEmit());
    }

    private IEnumerator DisablePachinkoTrail()
    {
        yield return new WaitForSeconds(.4f);
        _trailRenderer.enabled = false;
    }

    private IEnumerator WaitAndEnablePachinkoTrailEmit()
    {
        yield return null;
        _trailRenderer.emitting = true;
    }

    private IEnumerator ManuallyDisableLongPegHit(LongPeg longpeg)
    {
        yield return new WaitForEndOfFrame();
        longpeg.ManuallyEndHit();
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if(_isColliding && IsDummy)
        {
            _isColliding = false;
        }
    }

    /// <summary>
    /// Retires the ball without destroying its GameObject. It is frozen, hidden and made
    /// non-colliding, and AWAITING_RESULTS stops all per-frame work. A real ball then raises
    /// OnPachinkoBallDestroyed and asks any RefreshBoardOnPachinkoExit for a refresh.
    /// </summary>
    private void StartDestroy()
    {
        _rigid.gravityScale = 0f;
        _rigid.velocity = Vector2.zero;
        CurrentState = FireballState.AWAITING_RESULTS;
        _renderer.enabled = false;
        GetComponent<Collider2D>().enabled = false;
        LineRenderer line = GetComponentInChildren<LineRenderer>();
        if(line != null)
        {
            line.gameObject.SetActive(false);
        }
        if(_trailRenderer != null)
        {
            _trailRenderer.enabled = false;
        }

        if (!IsDummy)
        {
            OnPachinkoBallDestroyed?.Invoke(this);
            
            var refresh = GetComponent<RefreshBoardOnPachinkoExit>();
            if( refresh != null )
            {
                refresh.RequestRefresh();
            }
        }
        BattleController.onRefreshPotionActivated -= HandleBoardRefresh;
    }

    /// <summary>
    /// Only a ball in flight reacts to a refresh: it loses meteoriteEnabled and pops pegs it now
    /// overlaps.
    /// </summary>
    private void HandleBoardRefresh()
    {
        if (IsFiring())
        {
            _refreshPegHitThisTurn = true;
            ClearOverlappingPegs();
        }
    }
    /// <summary>
    /// Works only from WAITING and needs a non-null prediction manager. Setting the flag makes the
    /// next aiming frame initialize prediction.
    /// </summary>
    public void Arm()
    {
        if (CurrentState == FireballState.WAITING)
        {
            OnPachinkoBallArmed?.Invoke();
            CurrentState = FireballState.AIMING;
            _predictionManager.CopyAllPegs();
            _predictionManager.SetLineRendererStatus(true);
            _shouldInitPrediction = true;
        }
    }

    /// <summary>
    /// Changes the state only; physics stays however it was set.
    /// </summary>
    public void SetFiring()
    {
        CurrentState = FireballState.FIRING;
    }

    public bool IsFiring()
    {
        return CurrentState == FireballState.FIRING;
    }

    public bool IsAiming()
    {
        return CurrentState == FireballState.AIMING;
    }

    public bool IsAwaitingResults()
    {
        return CurrentState == FireballState.AWAITING_RESULTS;
    }

    /// <summary>
    /// The unrotated quadrant choice of the aim limiter, suited for passing to the next ball's
    /// InitAimLimiterValues.
    /// </summary>
    public Vector2 preRotatedAimVector => _preRotatedAimVector;
    private Vector2 _preRotatedAimVector;
    private float _aimLimiterOffsetAngle;

    private LayerMask _circleCastLayerMask;
    private bool _refreshPegHitThisTurn = false;

    private bool _shouldInitPrediction = false;
}
