using System.Collections.Generic;
using PeglinUI.OrbDisplay;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// This class populates the orb deck view on the right side of the screen with
/// a preview of the deck, plus adds scaling and position change visual effects
/// when a shot is fired.
/// </summary>
public class DeckInfoManager : MonoBehaviour
{
    //HARDCODED LOOKS OK - This is the scalar for how much one sprite's height affects the positioning of orb sprites
    private static float ORB_SPRITE_OFFSET = 0.875f; // Amount the plunger graphic moves per spawned orb sprite


    [SerializeField]
    private Sprite[] _orbLevelDisplaySprites;

    [Header("References")]
    [SerializeField]
    private GameObject _displayObjectPrefab;
    [SerializeField] 
    private Transform _topTransform;
    [SerializeField] 
    private Transform _plungerTransform;
    [SerializeField]
    private Transform _currentOrbDisplayPos;
    [SerializeField]
    private DeckManager _deckManager;
    [SerializeField]
    private Canvas _ballInfoCanvas;

    [SerializeField]
    private Transform _plungerGraphic;
    [SerializeField]
    private SpriteRenderer _currentOrbLevelRingRenderer;

    [Header("Variables")]
    public float plungeTargetY = -16;
    public float plungeDropTime = 1;
    public float plungePullTime = 0.8f;
    public float moveAndScaleActiveOrbTime = 0.6f;
    public float firedOrbScaleOutTime = 0.4f;

    public float upcomingDisplayOrbFudgeFactor = 0.005f;

    // This is the scale factor of the "active" ball display
    private static float ACTIVE_ORB_DISPLAY_HEIGHT = 0.85f;

    // Time in advance BattleController's ball draw animation finishes that we start positioning and scaling next orb
    private static float BALL_DRAW_ANIM_SHORTCUT = 0.1f;

    // Object pooler for orb display objects
    private ObjectPoolerDict _ballWidgetPool;
    
    // Object holding the "stack" of orb preview widgets that gets plunged and pulled on deck shuffle
    private Transform _plungerParent;

    public static bool available = false;

    public static bool animating = false;

    public static bool populatingDisplayOrb = false;

    // Stack of orb display objects, in order of ball currently firing -> 1st ball to draw ->  .... -> Nth ball in current deck
    private Stack<GameObject> _displayOrbs;

    // The ball currently active in the battle scene (Orb that just fired)
    private GameObject _currentOrb;

    //The ball that got drawn from the battle scene
    private GameObject _nextOrb;

    private Vector3 _startingPlungerGraphicPosition;

    public delegate void OrbInfoEvent(GameObject ball);
    public static OrbInfoEvent onActiveOrbScaleStarted = ball => { };
    
    public delegate void DeckInfoAnim();
    public static DeckInfoAnim onActiveOrbScaleCompleted = () => { };

    public delegate void ShuffleAnim();
    public static ShuffleAnim onShuffleAnimComplete = () => { };

    /// <summary>
    /// The plunger parent and the graphic's rest position are cached before any shuffle moves them.
    /// </summary>
    void Awake()
    {
        _plungerParent = _plungerTransform.parent;
        _startingPlungerGraphicPosition = _plungerGraphic.localPosition;
        available = true;
    }

    void Start()
    {
        _displayOrbs = new Stack<GameObject>();
    }

    /// <summary>
    /// The pool is created on enable and destroyed on disable, so each enable gets a fresh pool
    /// object.
    /// </summary>
    void OnEnable()
    {
        if (_ballWidgetPool == null)
        {
            var go = new GameObject();
            _ballWidgetPool = go.AddComponent<ObjectPoolerDict>();
        }

        DeckManager.onBallUsed += DrawNextOrb;
        DeckManager.onDeckShuffled += StartShuffleAnimation;
        BattleController.OnAttackStarted += HandleAttackStarted;
        BattleController.onOrbAttackEnded += UpdatePersistentInfo;
        BattleController.OnOrbDiscarded += HandleOrbDiscarded;
    }

    void OnDisable()
    {
        if (_ballWidgetPool != null)
        {
            Destroy(_ballWidgetPool.gameObject);
        }
        
        DeckManager.onBallUsed -= DrawNextOrb;
        DeckManager.onDeckShuffled -= StartShuffleAnimation;
        BattleController.OnAttackStarted -= HandleAttackStarted;
        BattleController.onOrbAttackEnded -= UpdatePersistentInfo;
        BattleController.OnOrbDiscarded -= HandleOrbDiscarded;
    }

    // Plunges and raises the deck of orbs to shuffle the orb deck
    void StartShuffleAnimation(int deckSize)
    {
        animating = true;

        _plungerParent.DOMoveY(plungeTargetY, plungeDropTime).SetEase(Ease.InCubic).onComplete += PlungerPlungeComplete;
    }

    // HandleAttackStarted tracks whether the player is using a persistent orb
    // If so, the ball will be contorted in place in BattleController's OrbPersistenceUpdate event, so we don't do anything here
    // If not, animate the current orb out of display
    void HandleAttackStarted()
    {
        // A negative persist level means the orb is not persistent and is scaled out.
        if (_currentOrb != null && BattleController.currentBallPersistLevel < 0)
        {
            _currentOrb.transform.DOScale(0, firedOrbScaleOutTime).onComplete += DisableCurrentOrb;
        }
    }

    void HandleOrbDiscarded()
    {
        if (_currentOrb != null)
        {
            _currentOrb.transform.DOKill();
            // DOKill first so the attack scale-out cannot also call DisableCurrentOrb on an orb
            // already destroyed; half time for discards.
            _currentOrb.transform.DOScale(0, firedOrbScaleOutTime / 2).onComplete += DisableCurrentOrb;
        }
    }

    // After plunger is plunged all the way down, pull it back up with a preview of the shuffled deck
    void PlungerPlungeComplete()
    {
        // Old preview widgets are destroyed rather than pooled; the stack is rebuilt from the
        // shuffled deck.
        foreach (var prevOrb in _displayOrbs)
        {
            Destroy(prevOrb);
        }
        _displayOrbs.Clear();
        
        var shuffledBalls = _deckManager.shuffledDeck.ToArray();

        // The graphic drops 0.875 units per orb; 10 orbs put it 8.75 below its rest position.
        var yBottom = shuffledBalls.Length * -ORB_SPRITE_OFFSET;
        _plungerGraphic.localPosition = new Vector3(_startingPlungerGraphicPosition.x, yBottom + _startingPlungerGraphicPosition.y);

        // Built from the last ball up so the first ball to draw is pushed last and sits on top of
        // the stack; z steps 0.01 per index so sprites layer consistently.
        for (int i = shuffledBalls.Length - 1; i >= 0; --i)
        {
            var nextBall = shuffledBalls[i];

            var orb = CreatePreviewSprite(nextBall, i * 0.01f);
            orb.transform.parent = _plungerParent;
            var size = orb.GetComponent<SpriteRenderer>().bounds.size;

            orb.transform.localPosition = Vector3.up * (yBottom + upcomingDisplayOrbFudgeFactor + size.y * 0.5f);
            yBottom += size.y;
            _displayOrbs.Push(orb);
        }

        // Tween the deck back up and finish shuffle anim
        _plungerParent.DOMoveY(_topTransform.position.y - yBottom, plungePullTime).SetEase(Ease.InCubic).onComplete += ShuffleAnimComplete;
    }

    void ShuffleAnimComplete()
    {
        animating = false;
        onShuffleAnimComplete.Invoke();
    }

    GameObject CreatePreviewSprite(GameObject ballPrefab, float zOffset = 0)
    {
        var go = Instantiate(_displayObjectPrefab);
        go.transform.position -= new Vector3(0, 0, zOffset);
        go.GetComponentInChildren<UpcomingOrbDisplay>().Initialize(ballPrefab, _ballWidgetPool, _ballInfoCanvas);
        return go;
    }

    // Called every time ball finishes attack, updates on whether it is persistent and, if so, how buffed it currently is
    void UpdatePersistentInfo(int persistLevel)
    {
        if (_currentOrb != null)
        {
            _currentOrb.GetComponentInChildren<UpcomingOrbDisplay>().UpdatePersistentOrb(persistLevel);
        }
    }

    // When a ball is drawn from battle controller... animate
    void DrawNextOrb(GameObject ball)
    {
        populatingDisplayOrb = true;

        // Throws if the stack is empty, so a draw must follow a completed shuffle.
        _nextOrb = _displayOrbs.Pop();
        var orbDisplay = _nextOrb.GetComponentInChildren<UpcomingOrbDisplay>();
        
        var maskLevel = 1;
        if (orbDisplay.attack != null)
        {
            // Level 1 to 3 maps to ring sprites 0 to 2, higher levels clamp; with no attack the
            // middle ring is used.
            maskLevel = Mathf.Clamp(orbDisplay.attack.Level - 1, 0, 2);
        }
        _currentOrbLevelRingRenderer.sprite = _orbLevelDisplaySprites[maskLevel];

        //Animate the entire stack moving down one
        var orbHeight = _nextOrb.GetComponent<SpriteRenderer>().bounds.size.y;
        // The stack rises one orb height and ends a bit before the battle draw animation, so the
        // next orb starts moving early.
        _plungerParent.DOMoveY(_plungerParent.position.y + orbHeight, BattleController.BALL_DRAW_ANIM_TIME - BALL_DRAW_ANIM_SHORTCUT).SetEase(Ease.InCubic).onComplete += BallDrawFinished;

        //Animate the new active orb stuff
        orbDisplay.mainOrbLevelFrameMask.gameObject.SetActive(true);
        var maskT = orbDisplay.mainOrbLevelFrameMask.transform;
        maskT.transform.DOScale(maskT.localScale, 0.35f).From(Vector3.zero);
    }

    //After draw animation is done, move ball to the active display and scale it
    void BallDrawFinished()
    {
        if (_nextOrb != null)
        {
            onActiveOrbScaleStarted(_nextOrb);

            var orbDisplayObj = _nextOrb.GetComponentInChildren<UpcomingOrbDisplay>();
            orbDisplayObj.StartTextCanvasFade(moveAndScaleActiveOrbTime * 0.5f);
            orbDisplayObj.PreSetActive();
            _nextOrb.transform.DOMove(_currentOrbDisplayPos.transform.position, moveAndScaleActiveOrbTime);
            _nextOrb.transform.DOScale(Vector3.one * ACTIVE_ORB_DISPLAY_HEIGHT, moveAndScaleActiveOrbTime).onComplete += EndCurrentOrbScale;
        }
    }
    
    //Then set the ball to be "active": add the physics components and begin scaling sizes if persistent
    void EndCurrentOrbScale()
    {
        if (_currentOrb != null)
        {
            // The previous active orb is killed and destroyed only once the new one has reached
            // its slot.
            _currentOrb.transform.DOKill();
            Destroy(_currentOrb);
            _currentOrb = null;
        }
            
        _currentOrb = _nextOrb;
        _currentOrb.GetComponentInChildren<UpcomingOrbDisplay>().SetActive();
        _currentOrb.GetComponentInChildren<Animator>().speed = 1;

        onActiveOrbScaleCompleted();

        populatingDisplayOrb = false;
    }

    // Helper function to disable just the top orb object
    void DisableCurrentOrb()
    {
        // Assumes an active orb exists; it is called only from tweens on the current orb.
        _currentOrb.GetComponentInChildren<Animator>().speed = 0;
        _currentOrb.transform.DOKill();
        Destroy(_currentOrb);
        _currentOrb = null;
    }
}
