/*
 * Predicts a ball's path by running a copy of the ball through copies of the pegboard and the peg
 * layout, inside a separate scene with its own 2D physics. Start sets 2D physics to script mode
 * and creates that prediction scene; from then on FixedUpdate must step the main scene by hand.
 * Initialize supplies the layout, and CopyAllPegs clones it and pairs each dummy behaviour with
 * its original by id. InitializePachinko clones the ball. Predict then steps the prediction scene,
 * copies the live peg state into the dummies on each step, writes the ball positions into the
 * LineRenderer, and afterwards resets the dummy ball for the next call.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using Battle.Pachinko.Obstacles;
using Battle.PegBehaviour;
using PeglinUtils;
using Relics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.U2D;
#pragma warning disable CS0109

[RequireComponent(typeof(LineRenderer))]
public class PredictionManager : MonoBehaviour
{
    /// <summary>
    /// Default number of simulated steps; Initialize doubles it when LONGER_AIMER is active.
    /// </summary>
    [SerializeField] private int _baseMaxIterations = 35;

    /// <summary>
    /// Added to an indicator's x scale to decide how far past the contact point the indicator sits;
    /// see CreateBounceIndicator.
    /// </summary>
    [SerializeField] private float _additionalBounceOffset = 0.15f;
    [SerializeField] private GameObject BounceIndicatorPrefab;
    private GameObject _pegLayout; 
    private GameObject _dummy;
    private List<GameObject> _dummyPegs = new();
    private List<GameObject> _bounceIndicatorList = new();
    /// <summary>
    /// Passed to the dummy ball as MaxBounceCount: 1 normally, 2 with LONGER_AIMER.
    /// </summary>
    private int _bounceCount = 1;
    private int _maxIterations; // Maximum iterations of movement for a pachinko ball before ending prediction 
    private LineRenderer _lineRenderer;
    private Scene _currentScene;
    private Scene _predictionScene;
    private PhysicsScene2D _currentPhysicsScene;
    private PhysicsScene2D _predictionPhysicsScene;
    private GameObject _pegBoard;
    private GameObject _fakePegboard;
    private ObjectPool _bounceIndicatorObjectPool;

    // The key here is the actual scene object - the value is the copy of the scene object; We want to update
    // our simulated object with the latest update from the actual scene object.
    private Dictionary<IDummiableMovingPeg, IDummiableMovingPeg> _movingPegs = new();
    /// <summary>
    /// Same original-to-copy pairing as _movingPegs, kept separately for collision toggles, layer
    /// changers and peg type changers; all are filled in CopyChildren.
    /// </summary>
    private Dictionary<IDummiableCollisionTogglePeg, IDummiableCollisionTogglePeg> _collisionTogglePegs = new();
    private Dictionary<IDummiableLayerChanger, IDummiableLayerChanger> _layerChangers = new();
    private Dictionary<IDummiablePegTypeChanger, IDummiablePegTypeChanger> _pegTypeChangers = new();
    /// <summary>
    /// Simulation-updateable objects from the latest layout copy; Predict steps them every
    /// iteration and PlayerFired disables them.
    /// </summary>
    private List<IUpdateableBySimulation> _updateableSceneObjs = new();

    /// <summary>
    /// The line renderer's own material, whose texture offset Update scrolls.
    /// </summary>
    private Material _scrollingMaterial;

    private RelicManager _relicManager;

    /// <summary>
    /// Static hook that lets other code ask for a fresh peg copy; OnEnable and OnDisable add and
    /// remove CopyAllPegs.
    /// </summary>
    public static System.Action RequestSimulationPegboardUpdate;

    /// <summary>
    /// Caches the dummy ball's components and the physics values it had when cloned, so each
    /// prediction can restore them.
    /// </summary>
    private class CurrentPachinkoInfo
    {
        public PachinkoBall pachinko;
        public Rigidbody2D rigidbody;
        public PierceBehavior pierce;
        public IUpdateableBySimulation[] updateableBySimulation;
        public float originalMass;
        public float originalDrag;
        public float originalGravityScale;
        public CurrentPachinkoInfo(PachinkoBall pachinko)
        {
            this.pachinko = pachinko; 
            this.rigidbody = pachinko.GetComponent<Rigidbody2D>();
            this.pierce = pachinko.GetComponent<PierceBehavior>();
            this.updateableBySimulation = pachinko.GetComponentsInChildren<IUpdateableBySimulation>();
            this.originalMass = rigidbody.mass;
            // The gravity to restore comes from PachinkoBall.GravityScale, not from the rigidbody.
            this.originalGravityScale = pachinko.GravityScale;
            this.originalDrag = rigidbody.drag;

        }

        public void ResetPhysicsAttributes()
        {
            this.rigidbody.mass = this.originalMass;
            this.rigidbody.gravityScale = this.originalGravityScale;
            this.rigidbody.drag = this.originalDrag;
        }
    }

    private CurrentPachinkoInfo currentPachinkoInfo; 

    private void Start()
    {
        // This setting is global. With script mode, Unity stops stepping 2D physics by itself, so
        // FixedUpdate steps the game scene and Predict steps the prediction scene.
        Physics2D.simulationMode = SimulationMode2D.Script;
        _currentScene = SceneManager.GetActiveScene();
        _currentPhysicsScene = _currentScene.GetPhysicsScene2D();

        // LocalPhysicsMode.Physics2D gives the new scene its own PhysicsScene2D, so the copies
        // never collide with the real board.
        CreateSceneParameters csp = new CreateSceneParameters(LocalPhysicsMode.Physics2D);
        _predictionScene = SceneManager.CreateScene("Prediction", csp);
        _predictionPhysicsScene = _predictionScene.GetPhysicsScene2D(); 
        _lineRenderer = GetComponent<LineRenderer>();

        // A copy is made only if Initialize has already set _pegBoard; otherwise
        // CreateFakePegboard returns without one.
        CreateFakePegboard();

        // The pool of 10 indicators is created only once.
        if (_bounceIndicatorObjectPool == null)
        {
            _bounceIndicatorObjectPool = gameObject.AddComponent<ObjectPool>();
            _bounceIndicatorObjectPool.CreatePool(10, BounceIndicatorPrefab);
        }

        _scrollingMaterial = _lineRenderer.material; 
    }

    private void OnEnable()
    {
        RequestSimulationPegboardUpdate += CopyAllPegs;
    }

    private void OnDisable()
    {
        RequestSimulationPegboardUpdate -= CopyAllPegs; 
    }

    public void Initialize(GameObject pegLayout, GameObject pegboard, RelicManager relicManager)
    {
        _pegLayout = pegLayout;
        _pegBoard = pegboard;

        _relicManager = relicManager;
        if (Application.isEditor) // DEBUG 
        {
            relicManager.AttemptUseRelic(RelicEffect.LONGER_AIMER);
        }
        // Example: with the relic, 35 base steps become 70 and the ball gets 2 bounces; without
        // it, 35 steps and 1 bounce.
        _maxIterations = relicManager.RelicEffectActive(RelicEffect.LONGER_AIMER) ? _baseMaxIterations * 2 : _baseMaxIterations;
        _bounceCount = relicManager.RelicEffectActive(RelicEffect.LONGER_AIMER) ? 2 : 1;
    }

    private void Update()
    {
        if (_lineRenderer.enabled && _scrollingMaterial != null)
        {
            // Mathf.Repeat(Time.time, 1) cycles from 0 to 1 every second, so the offset slides
            // from (0,0) toward (-1,-1) and wraps, and the line appears to scroll.
            _scrollingMaterial.mainTextureOffset = -Vector2.one * Mathf.Repeat(Time.time, 1);
        }
    }

    private void FixedUpdate()
    {
        if (_currentPhysicsScene.IsValid())
        {
            // Without this call, the real game's physics would not advance in script mode.
            _currentPhysicsScene.Simulate(Time.fixedDeltaTime); // Simulates the entire schene
        }
    }

    public void CopyAllPegs()
    {
        // Old copies are destroyed and their pairings cleared before cloning, so no pairing points
        // at a destroyed copy.
        KillAllPegs();
        CopyChildren(_pegLayout.transform);
    }

    private void CopyChildren(Transform trans)
    {
        // Cleared here because KillAllPegs does not clear the peg type changers.
        _pegTypeChangers.Clear();
        
        var originalIDummiablePegTypeChangers = SceneUtils.Find<IDummiablePegTypeChanger>();
        foreach (IDummiablePegTypeChanger t in originalIDummiablePegTypeChangers)
        {
            // Ids are set on the originals before the layout is cloned; the loops below match each
            // clone to an original by GetId.
            t.GenerateId();
        }
        
        // These originals are collected before Instantiate, so the clones are not in these lists.
        var originalMovingPegs = SceneUtils.Find<IDummiableMovingPeg>();
        var originalCollisionTogglePegs = SceneUtils.Find<IDummiableCollisionTogglePeg>();
        var originalLayerChangers = SceneUtils.Find<IDummiableLayerChanger>();
        
        // The clone starts in the active scene and is moved into the prediction scene further
        // down.
        GameObject dummy = GameObject.Instantiate(trans.gameObject, trans.position, trans.rotation);

        NonDummyPegboardBehaviour[] nonDummyComponents = dummy.GetComponentsInChildren<NonDummyPegboardBehaviour>();
        
        
        // Copy Data From Objects IDummiable
        // Pegs are in the main branch of dummy
        var dummiablePegTypeChangers = dummy.GetComponentsInChildren<IDummiablePegTypeChanger>();
        // For each clone, a linear search finds the first original with the same id. A clone with
        // no match is logged and skipped. If that original is already paired, the clone is
        // skipped, so the first clone keeps the pairing.
        foreach (IDummiablePegTypeChanger dummiablePegTypeChanger in dummiablePegTypeChangers)
        {
            IDummiablePegTypeChanger originalDummyablePegTypeChanger = null;
            
            foreach (IDummiablePegTypeChanger originalDummiablePegTypeChanger in originalIDummiablePegTypeChangers)
            {
                if (originalDummiablePegTypeChanger.GetId() != dummiablePegTypeChanger.GetId()) continue;
                originalDummyablePegTypeChanger = originalDummiablePegTypeChanger;
                break;
            }

            if (originalDummyablePegTypeChanger == null)
            {
                Debug.LogWarning("Did not find parent long peg in original set");
                continue;
            }

            if (_pegTypeChangers.ContainsKey(originalDummyablePegTypeChanger))
            {
                continue;
            }
            dummiablePegTypeChanger.SetDummyStatus(true);
            _pegTypeChangers.Add(originalDummyablePegTypeChanger, dummiablePegTypeChanger);
        }
        
        foreach (NonDummyPegboardBehaviour nonDummyComponent in nonDummyComponents)
        {
            nonDummyComponent.isDummy = true;
        }

        var dummiableMovingPegs = dummy.GetComponentsInChildren<IDummiableMovingPeg>();
        // Same id matching and skipping rules as for the peg type changers.
        foreach (IDummiableMovingPeg dummiableMovingPeg in dummiableMovingPegs)
        {
            IDummiableMovingPeg originalDummyableMovingPeg = null;
            
            foreach (var originalMovingPeg in originalMovingPegs)
            {
                if (originalMovingPeg.GetId() != dummiableMovingPeg.GetId()) continue;
                originalDummyableMovingPeg = originalMovingPeg;
                break;
            }

            if (originalDummyableMovingPeg == null)
            {
                Debug.LogWarning("Did not find parent game object for parametrized animation");
                continue;
            }

            if (_movingPegs.ContainsKey(originalDummyableMovingPeg))
            {
                continue;
            }
            dummiableMovingPeg.SetDummyStatus(true);
            _movingPegs.Add(originalDummyableMovingPeg, dummiableMovingPeg);
        }

        var dummiableTogglePegs = dummy.GetComponentsInChildren<IDummiableCollisionTogglePeg>();
        foreach (IDummiableCollisionTogglePeg dummiableCollisionTogglePeg in dummiableTogglePegs)
        {
            IDummiableCollisionTogglePeg originalDummiableCollisionToggle = null;
            
            foreach (IDummiableCollisionTogglePeg originalDummiableCollisionTogglePeg in originalCollisionTogglePegs)
            {
                if (originalDummiableCollisionTogglePeg.GetId() != dummiableCollisionTogglePeg.GetId()) continue;
                originalDummiableCollisionToggle = originalDummiableCollisionTogglePeg;
                break;
            }

            if (originalDummiableCollisionToggle == null)
            {
                Debug.LogWarning("Did not find parent game object for parametrized animation - Collision Toggles");
                continue;
            }

            if (_collisionTogglePegs.ContainsKey(originalDummiableCollisionToggle))
            {
                continue;
            }
            dummiableCollisionTogglePeg.SetDummyStatus(true);
            _collisionTogglePegs.Add(originalDummiableCollisionToggle, dummiableCollisionTogglePeg);
        }

        var dummiableLayerChanges = dummy.GetComponentsInChildren<IDummiableLayerChanger>();
        foreach (IDummiableLayerChanger dummiableLayerChanger in dummiableLayerChanges)
        {
            IDummiableLayerChanger originalDummiableLayerChanger = null;
            
            foreach (IDummiableLayerChanger originalLayerChanger in  originalLayerChangers)
            {
                if (originalLayerChanger.GetId() != dummiableLayerChanger.GetId()) continue;
                originalDummiableLayerChanger = originalLayerChanger;
                break;
            }

            if (originalDummiableLayerChanger == null)
            {
                Debug.LogWarning("Did not find parent game object for parametrized animation - Collision Toggles");
                continue;
            }

            if (_layerChangers.ContainsKey(originalDummiableLayerChanger))
            {
                continue;
            }
            dummiableLayerChanger.SetDummyStatus(true); 
            _layerChangers.Add(originalDummiableLayerChanger, dummiableLayerChanger);
        }
        
        _updateableSceneObjs.Clear();
        // Cleared first, so only this copy's objects get updated.
        _updateableSceneObjs.AddRange(dummy.GetComponentsInChildren<IUpdateableBySimulation>()); 
        
        // Copy Data From Objects

        // Brand new objects
        SceneManager.MoveGameObjectToScene(dummy, _predictionScene); 
        // Every copied renderer has its tweens stopped; SpriteShapeRenderers are only disabled,
        // and all other renderers are destroyed.
        foreach (var renderer in dummy.GetComponentsInChildren<Renderer>(includeInactive: true))
        {
            if (renderer is SpriteShapeRenderer)
            {
                renderer.DOKill();
                renderer.enabled = false;
            }
            else
            {
                renderer.DOKill();
                Destroy(renderer);
            }
        }
        
        // Objects marked DisableFromPrediction are removed from the copy entirely, inactive ones
        // included.
        foreach (DisableFromPrediction disableFromPrediction in dummy.GetComponentsInChildren<DisableFromPrediction>(true))
        {
            Destroy(disableFromPrediction.gameObject);
        }
        
        foreach (Graphic graphic in dummy.GetComponentsInChildren<Graphic>(true))
        {
            Destroy(graphic);
        }

        // Recorded so KillAllPegs can destroy the copy later.
        _dummyPegs.Add(dummy);
    }

    /*
     * Given a copy and a base transformation, this
     * method applies the transformation of the parent
     * to the copy recusively.
     */
    private void ApplyParentTransformationsRecursively(Transform copy, Transform original)
    {
        // The recursion ends at the root. Example: a copy scale of (1,1), a parent scale of (2,2)
        // and a grandparent scale of (0.5,1) give (2,2) and then (1,2).
        if (original.parent == null)
        {
            return;
        }
        copy.localScale = new Vector3(original.parent.localScale.x * copy.localScale.x, original.parent.localScale.y * copy.localScale.y);
        ApplyParentTransformationsRecursively(copy, original.parent);
    }

    /*
     * Creates a copy of the scene's pegboard in a prediction scene
     * The copy is NOT yet interactive - InitializePachinko has to be
     * called before the pegboard is made to be interactive 
     */
    public void CreateFakePegboard()
    {
        if (_pegBoard == null)
        {
            // The warning is left out on the MainMenu scene.
            if (SceneManager.GetActiveScene().name != "MainMenu")
            {
                Debug.LogWarning("AimSim Could not be created, pegboard is null!");
            }
            return;
        }

        _fakePegboard = Instantiate(_pegBoard.gameObject,
            _pegBoard.transform.position, _pegBoard.transform.rotation);
        // Iterating a Transform visits only its direct children, so only their renderers are
        // disabled.
        foreach (Transform child in _fakePegboard.transform)
        {
            Renderer childRenderer = child.GetComponent<Renderer>();
            if (childRenderer)
            {
                childRenderer.enabled = false;
            }
        }
        SceneManager.MoveGameObjectToScene(_fakePegboard, _predictionScene);
    }

    public void KillAllPegs()
    {
        foreach (var peg in _dummyPegs)
        {
            Destroy(peg);
        }
        _dummyPegs.Clear();
        
        this._movingPegs.Clear();
        this._collisionTogglePegs.Clear();
        this._layerChangers.Clear();
    }

    public void InitializePachinko(GameObject subject)
    {
        // Destroy is deferred until the end of the frame, so the old dummy lingers briefly beside
        // the new one.
        Destroy(this._dummy);
        this._dummy = Instantiate(subject);
        SceneManager.MoveGameObjectToScene(_dummy, _predictionScene);
        currentPachinkoInfo = new CurrentPachinkoInfo(_dummy.GetComponent<PachinkoBall>());
        
        currentPachinkoInfo.pachinko.InitializeMembers();
        currentPachinkoInfo.pachinko.MaxBounceCount = _bounceCount;
        currentPachinkoInfo.pachinko.IsDummy = true;
        // The dummy's bounce event places an indicator for each bounce during a prediction.
        currentPachinkoInfo.pachinko.OnPachinkoBallDummyBounce += CreateBounceIndicator;
        currentPachinkoInfo.pachinko.SetRelicManager(_relicManager);
        
        var sprite = currentPachinkoInfo.pachinko.GetComponentInChildren<SpriteRenderer>();
        sprite.enabled = false;
        
        
        currentPachinkoInfo.rigidbody.simulated = true;
        // The rigidbody takes its gravity from PachinkoBall.GravityScale.
        currentPachinkoInfo.rigidbody.gravityScale = currentPachinkoInfo.pachinko.GravityScale;
    }

    public void Predict(GameObject subject, Vector3 currentPosition, Vector3 force)
    {
        // InitializePachinko must have run first, because both _dummy and currentPachinkoInfo are
        // used below.
        if (_currentPhysicsScene.IsValid() && _predictionPhysicsScene.IsValid())
        {
            // Indicators from the previous prediction are hidden; this run's bounces show them
            // again through CreateBounceIndicator.
            foreach(GameObject bounceIndicator in _bounceIndicatorList)
            {
                bounceIndicator.SetActive(false);
            }

            _dummy.transform.position = currentPosition;

            // Add force to the rigidbody of the future
            currentPachinkoInfo.rigidbody.AddForce((Vector2)force); 

            // Reset the bounce count
            currentPachinkoInfo.pachinko.ResetBounces(); 
            
            // The line always has _maxIterations points; after a collision, the unused tail is
            // filled in below.
            _lineRenderer.positionCount = _maxIterations;
            int stopSimulationIndex = 0;

            // Initialize Simulation Peg Types
            foreach (var pegTypeChanger in _pegTypeChangers.Keys)
            {
                // Peg types are copied once per prediction, before stepping starts.
                _pegTypeChangers[pegTypeChanger].SetPegType(pegTypeChanger.GetPegType());
            }
            
            for (var i = 0; i < _maxIterations && !currentPachinkoInfo.pachinko.HasDummyCollided; i++)
            {

                // Update all the stuff that's not pegs. 
                // Ex: Trajectory Changers 
                foreach (var updateable in currentPachinkoInfo.updateableBySimulation)
                {
                    updateable.DoUpdate(_predictionPhysicsScene); 
                }

                foreach (IUpdateableBySimulation sceneObj in _updateableSceneObjs)
                {
                    sceneObj.DoUpdate(_predictionPhysicsScene);
                }

                UpdatePredictionPegs();

                // A point is written before each step, so point i is the ball's position after i
                // steps.
                if (!currentPachinkoInfo.pachinko.HasDummyCollided)
                {
                    _lineRenderer.SetPosition(i, new Vector3(
                        _dummy.transform.position.x, _dummy.transform.position.y, -1));
                }

                stopSimulationIndex = i;

                _predictionPhysicsScene.Simulate(Time.fixedDeltaTime);
            }

            // Points from stopSimulationIndex onward repeat point stopSimulationIndex-1, so the
            // line ends where the ball last was. Example: with 35 steps and a stop at 10, points
            // 10 to 34 all copy point 9. A stop at 0 would need index -1, so that case is skipped.
            if (currentPachinkoInfo.pachinko.HasDummyCollided && stopSimulationIndex > 0)
            {
                for (var i = 0; i < _maxIterations; i++)
                {
                    if (i + stopSimulationIndex >= _maxIterations)
                    {
                        break;
                    }
                    Vector3 positionCopy = _lineRenderer.GetPosition(stopSimulationIndex - 1);
                    _lineRenderer.SetPosition(i + stopSimulationIndex, positionCopy);
                }
            }
            
            if (_dummy != null)
            {
                // Moves the dummy back and clears its motion. One step is taken while the body is
                // kinematic, so the reset position settles in the prediction scene without gravity
                // or forces moving it.
                _dummy.transform.position = currentPosition;
                currentPachinkoInfo.rigidbody.velocity = Vector2.zero;
                currentPachinkoInfo.rigidbody.angularVelocity = 0f;
                currentPachinkoInfo.rigidbody.inertia = 0f;
                currentPachinkoInfo.rigidbody.isKinematic = true;
                _predictionPhysicsScene.Simulate(Time.fixedDeltaTime);
                currentPachinkoInfo.rigidbody.isKinematic = false;
                // Cleared so the next Predict loop can run.
                currentPachinkoInfo.pachinko.HasDummyCollided = false;
                
                currentPachinkoInfo.rigidbody.simulated = true;
                currentPachinkoInfo.pachinko.MaxBounceCount = _bounceCount;
                currentPachinkoInfo.pachinko.IsDummy = true;
                
                if (currentPachinkoInfo.pierce != null)
                {
                    // Re-enables the peg colliders disabled while piercing and restores the ball's
                    // starting layer.
                    currentPachinkoInfo.pierce.RestartPierceForSimulation();
                }
                
                // Mass, drag and gravity go back to the values captured when the ball was cloned.
                currentPachinkoInfo.ResetPhysicsAttributes();
            }
        }
    }

    public void StopPredictionDebug()
    {
        this.StopAllCoroutines(); 
    }
    private void UpdatePredictionPegs()
    {
        // Update all moving pegs 
        foreach (var movingPeg in _movingPegs.Keys)
        {
            // Each copy takes its original's current position, scale, collision state or layer on
            // every step.
            _movingPegs[movingPeg].SetPosition(movingPeg.GetPosition());
            _movingPegs[movingPeg].SetScale(movingPeg.GetScale());
        }

        // Update all toggle pegs 
        foreach (var toggleablePeg in _collisionTogglePegs.Keys)
        {
            _collisionTogglePegs[toggleablePeg].SetCollisionEnabled(toggleablePeg.GetCollisionEnabled());
        }

        // UPdate all layer changers 
        foreach (var layerChanger in _layerChangers.Keys)
        {
            _layerChangers[layerChanger].SetLayer(layerChanger.GetLayer());
        }
    }

    public void SetLineRendererStatus(bool status)
    {
        _lineRenderer.enabled = status;
        // Hiding the line also hides the indicators; showing it does not bring them back.
        if (status == false)
        {
            foreach(GameObject bounceIndicator in _bounceIndicatorList)
            {
                bounceIndicator.SetActive(false);
            }
        }
    }

    public void PlayerFired()
    {
        SetLineRendererStatus(false);
        // After a shot, the copied scene objects stop being updated.
        foreach (IUpdateableBySimulation sceneObj in _updateableSceneObjs)
        {
            sceneObj.Disable();
        }
    }

    void CreateBounceIndicator(Vector3 collisionPoint, Vector3 collisionOrbPosition)
    {
        GameObject bounceIndicator = _bounceIndicatorObjectPool.GetPooledObject();
        // Example: with an x scale of 1 and an offset of 0.15, bounceAmount is 1.15, so the
        // indicator sits 1.15 of the way from the contact point toward the orb's centre.
        float bounceAmount = bounceIndicator.transform.localScale.x + _additionalBounceOffset;
        bounceIndicator.transform.position = collisionPoint + (collisionOrbPosition - collisionPoint) * bounceAmount;
        bounceIndicator.SetActive(true);
        // The pool can hand back an object that is already listed, so each one is kept only once.
        if (!_bounceIndicatorList.Contains(bounceIndicator))
        {
            _bounceIndicatorList.Add(bounceIndicator);
        }
    }

    void OnDestroy()
    {
        // The copies are destroyed together with the manager.
        KillAllPegs();
    }
}
