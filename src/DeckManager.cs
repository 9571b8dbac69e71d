/*
 * Keeps the orb deck that lasts for a whole run and the draw pile used in battle. The run deck is
 * a static list of orb instances, parented to a container that survives scene loads.
 * ShuffleCompleteDeck clones that list into a battle container and battleDeck, then pushes the
 * clones in random order onto the shuffledDeck stack. DrawBall takes orbs from that stack and
 * fires the draw, use and empty events. Add, remove and upgrade calls edit the run deck. Dialogue
 * methods pick orbs into a key-to-orb map and publish their names as Lua variables, so a later
 * call can act on the chosen key. InstantiateDeck must create the run-deck container before any
 * orb can be added.
 */
using System;
using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using Battle.Attacks.Interfaces;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using ClassSystem;
using Data;
using Data.Deck;
using MoreMountains.Tools;
using NaughtyAttributes;
using Peglin.ClassSystem;
using PeglinUI;
using PixelCrushers.DialogueSystem;
using Relics;
using Saving;
using ToolBox.Serialization;
using UnityEngine;

/// <summary>
/// As a ScriptableObject its instance fields live in an asset, while completeDeck and the events
/// are static and so are shared by every instance.
/// </summary>
public class DeckManager : ScriptableObject
{
    // The deck that the player ALWAYS has.
    // Leftover copies from upgrades are added back to this deck.
    // The next battle always uses the contents of this deck for its DeckManager.shuffledDeck.
    public static List<GameObject> completeDeck = null;
    // The battle deck. Populated from completeDeck at the start of battle.
    // Is reset at the end of every turn.
    [NonSerialized]
    public Stack<GameObject> shuffledDeck = new Stack<GameObject>();

    /// <summary>
    /// Raised by AddOrbToDeck and the remove methods, but not by InstantiateDeck,
    /// AddOrbToDeckSilent or DialogueRemoveFirstEgg.
    /// </summary>
    public static System.Action onDeckSizeChanged = () => { };

    [Header("References")]
    [SerializeField] private RelicManager _relicManager;
    /// <summary>
    /// Instantiated once, on the first InstantiateDeck, and kept across scenes; its children are
    /// the complete deck's orb instances.
    /// </summary>
    public CompleteDeckOrbContainer completeDeckOrbContainerPrefab;
    private CompleteDeckOrbContainer completeDeckOrbContainerInstance;
    /// <summary>
    /// Created lazily by ShuffleCompleteDeck; it holds the battle clones and any copies made for
    /// CopyOrbOnReload orbs.
    /// </summary>
    public BattleDeckOrbContainer battleDeckOrbContainerPrefab;
    private BattleDeckOrbContainer battleDeckOrbContainerInstance;
    /// <summary>
    /// Source of every orb that PopulateOrbPools sorts into the rarity pools.
    /// </summary>
    public OrbPool OrbPool;

    /// <summary>
    /// Recorded by SetupClassOrbPools and written into the save data by SaveDeckData.
    /// </summary>
    private Class _selectedClass;


    [Header("Debug Fields")]
    [SerializeField] private DeckData _debugDeck;

    [Header("Runtime Values")]
    [ReadOnly]
    public List<GameObject> battleDeck;
    /// <summary>
    /// Reports zero when the complete deck has never been created.
    /// </summary>
    public static int DeckSize => completeDeck?.Count ?? 0;

    /// <summary>
    /// The four pools are null until the first SetupClassOrbPools call; GetOrbPrefabs and
    /// GetRandomOrbPool read them.
    /// </summary>
    public List<GameObject> CommonOrbPool { get; protected set; }
    public List<GameObject> UncommonOrbPool { get; protected set; }
    public List<GameObject> RareOrbPool { get; protected set; }
    public List<GameObject> SpecialOrbPool { get; protected set; }

    /// <summary>
    /// Maps keys such as randomOrb0 or orb1 to orb objects. The populate methods fill it, and the
    /// keyed DialogueUpgradeOrb, DialogueRemoveOrb and DialogueDuplicateOrb read it, so one
    /// populate call must run before them.
    /// </summary>
    private Dictionary<string, GameObject> _dialogueOrbMapping;

    #region Events

    public delegate void BallDrawn(GameObject ball);

    /// <summary>
    /// Initialised with empty lambdas so they can be invoked with no subscribers.
    /// </summary>
    public static BallDrawn onBallDrawn = (a) => { };
    /// <summary>
    /// For a persistent orb this fires only on the draw made at full persistence, not on its repeat
    /// draws.
    /// </summary>
    public static BallDrawn onBallUsed = (ball) => { };
    
    public delegate void BallUpgraded(GameObject previous, GameObject post);

    public static BallUpgraded onBallUpgraded = (a, b) => { };

    public delegate void DeckEmpty();

    /// <summary>
    /// Raised by DrawBall as soon as a draw leaves the stack empty.
    /// </summary>
    public static DeckEmpty onDeckEmpty = () => { };

    public delegate void Shuffled(int deckSize);

    /// <summary>
    /// Receives the stack size after a shuffle, which can be smaller than the deck when a
    /// CopyOrbOnReload orb finds nothing to copy.
    /// </summary>
    public static Shuffled onDeckShuffled = (a) => { };

    #endregion

    #region Deck Instantiation

    /// <summary>
    /// Existing lists are reused rather than replaced, so callers holding a pool reference see the
    /// new contents. Clearing them before populating means repeated calls do not duplicate entries.
    /// </summary>
    public void SetupClassOrbPools(Class cl)
    {
        CommonOrbPool = CommonOrbPool ?? new List<GameObject>();
        UncommonOrbPool = UncommonOrbPool ?? new List<GameObject>();
        RareOrbPool = RareOrbPool ?? new List<GameObject>();
        SpecialOrbPool = SpecialOrbPool ?? new List<GameObject>();

        CommonOrbPool.Clear();
        UncommonOrbPool.Clear();
        RareOrbPool.Clear();
        SpecialOrbPool.Clear();
        
        PopulateOrbPools(cl);

        _selectedClass = cl;
    }


    // Populate the `completeDeck` for the next battle.
    public void InstantiateDeck(List<GameObject> orbs = null)
    {
        // Ensure the persistent deck list exists.
        completeDeck = completeDeck ?? new List<GameObject>();
        // Clearing drops only the references; the old orb GameObjects are destroyed with the
        // container's children below.
        completeDeck.Clear();

        // Ensure the battle deck exists.
        battleDeck = battleDeck ?? new List<GameObject>();
        battleDeck.Clear();

        // Ensure the container for the complete deck exists.
        if (completeDeckOrbContainerInstance == null)
        {
            completeDeckOrbContainerInstance = Instantiate(completeDeckOrbContainerPrefab);
            // The static completeDeck points at these children, so the container must outlive
            // scene changes or the list would hold destroyed objects.
            DontDestroyOnLoad(completeDeckOrbContainerInstance);
        }
        else
        {
            completeDeckOrbContainerInstance.transform.MMDestroyAllChildren();
        }

        // Use a provided deck.
        if (orbs != null)
        {
            foreach (GameObject orb in orbs)
            {
                // The silent add skips the relic upgrade and the size event; it needs the
                // container that was ensured just above.
                AddOrbToDeckSilent(orb);
            }
        }
    }

    /// <summary>
    /// An existing run deck is kept and only a missing one is replaced by the debug deck, while the
    /// pools are rebuilt on every call.
    /// </summary>
    public void SafeDebugInstantiateDeck(Class cl)
    {
        if (completeDeck == null)
        {
            InstantiateDeck(_debugDeck.Balls);
        }

        if (battleDeck == null)
        {
            battleDeck = new List<GameObject>();
        }

        SetupClassOrbPools(cl);
    }

    #endregion

    #region Battle Deck Management
    /// <summary>
    /// With fromComplete true, every run-deck orb is cloned into the battle container and
    /// battleDeck before being pushed. With false, the existing battle instances are reshuffled and
    /// pushed again, so changes made to them during battle carry over.
    /// </summary>
    public void ShuffleCompleteDeck(bool fromComplete = true)
    {
        if (completeDeck == null || completeDeck.Count == 0)
        {
            // Only debug builds fall back to the debug deck.
            if (Debug.isDebugBuild)
            {
                Debug.Log("ShuffleCompleteDeck called without any deck information. Using DebugDeck. " + completeDeck?.ToString() + " len: " + completeDeck?.Count);
                InstantiateDeck(_debugDeck.Balls);
            }
        }

        // Populate a temporary list which we can shuffle.
        GameObject[] deckToShuffle = fromComplete ? completeDeck.ToArray() : battleDeck.ToArray();
        // Fisher-Yates shuffle: each position i swaps with a random j in [i, len), since the
        // integer Random.Range excludes its maximum. For len 3, i=0 picks from 0..2 and i=1 from
        // 1..2, and the last slot needs no swap, so all six orders are equally likely.
        for (int i = 0, len = deckToShuffle.Length; i < len - 1; i++)
        {
            var j = UnityEngine.Random.Range(i, len);
            (deckToShuffle[j], deckToShuffle[i]) = (deckToShuffle[i], deckToShuffle[j]);
        }

        // Reset the deck. Because of 'PersistentOrb' inheritance, it cannot simply be popped off.
        shuffledDeck.Clear();

        // Because shuffledDeck is a stack, the last orb pushed is drawn first; the draw order is
        // the reverse of deckToShuffle, which is still random.
        if (fromComplete)
        {
            // Ensure the battle deck exists.
            if (battleDeck == null)
            {
                battleDeck = new List<GameObject>();
            }

            // Ensure the battle deck container exists.
            if (battleDeckOrbContainerInstance == null)
            {
                battleDeckOrbContainerInstance = Instantiate(battleDeckOrbContainerPrefab);
            }

            // Clear the battle deck container.
            Transform battleContainer = battleDeckOrbContainerInstance.transform;
            battleContainer.MMDestroyAllChildren();
            battleDeck.Clear();

            // Clone all the orbs to ensure battle instantiation does not affect the complete deck.
            foreach (GameObject orb in deckToShuffle)
            {
                // The clone lives under the battle container, so battle effects change it and not
                // the run-deck orb. ModifyStatsOnFire later matches the two by Attack id.
                GameObject battleInstance = Instantiate(orb, battleContainer);
                battleDeck.Add(battleInstance);
                PushOrbToShuffleDeck(battleInstance, fromComplete);
            }
        }
        else
        {
            // No new clones here; the same battle objects and any stat changes on them are pushed
            // again.
            foreach(GameObject orb in deckToShuffle)
            {
                PushOrbToShuffleDeck(orb, fromComplete);
            }
        }
        onDeckShuffled(shuffledDeck.Count);
    }

    /// <summary>
    /// An orb carrying CopyOrbOnReload is not pushed itself. A fresh copy of a randomly chosen orb
    /// without that component goes in its place. The copy gets its own id and sits in the battle
    /// container, but it is not added to battleDeck.
    /// </summary>
    private void PushOrbToShuffleDeck(GameObject orb, bool useCompleteDeck)
    {
        GameObject addToDeck = orb;
        if (orb.GetComponent<CopyOrbOnReload>() != null)
        {
            // We need to copy a random other orb. Do not copy another Mirrorball.
            GameObject orbToCopy = null;

            // A bit of a hacky way to avoid nasty while loops, but limits the tries for getting another orb to copy.
            for (int attempts = 20; orbToCopy == null && attempts > 0; attempts--)
            {
                // Picks are uniform and with replacement. In a deck of ten with one copy orb, each
                // pick has a 9 in 10 chance of success, and after 20 failed picks nothing is
                // pushed.
                GameObject candidateToCopy = useCompleteDeck
                        ? completeDeck[UnityEngine.Random.Range(0, completeDeck.Count)]
                        : battleDeck[UnityEngine.Random.Range(0, battleDeck.Count)];

                if (candidateToCopy.GetComponent<CopyOrbOnReload>() == null)
                {
                    orbToCopy = candidateToCopy;
                }
            }

            if (orbToCopy == null)
            {
                Debug.LogWarning("Unable to copy an orb, maybe the user has only Mirrorbs?");
                return;
            }

            // The battle container must already exist; on the reshuffle path it was created by an
            // earlier full shuffle.
            addToDeck = Instantiate(orbToCopy, battleDeckOrbContainerInstance.transform);
            addToDeck.GetComponent<Attack>().SetId();
        }

        PersistentOrb persistentOrb = addToDeck.GetComponent<PersistentOrb>();
        if (persistentOrb != null)
        {
            // Resetting here makes an orb pushed again start at full persistence, which DrawBall
            // compares against to decide when onBallUsed fires.
            persistentOrb.ResetPersistenceLevel();
        }

        shuffledDeck.Push(addToDeck);
    }

    public void ShuffleBattleDeck()
    {
        // Reshuffles the current battle instances instead of cloning the complete deck again.
        ShuffleCompleteDeck(false);
    }

    // Special watch out for Persistent orbs
    // We need to clear out future copies from the deck to accurately shown in the Deck View
    // Eg: Only show the remaining Persistent orb on peg hit remaining persistence
    public void ClearCurrentPersistCharges(PersistentOrb currentPersist)
    {
        // This pops one entry only when the current orb has already spent some charge. The popped
        // orb's persistence is reset, so it shows as unused if drawn again. An orb that does not
        // persist (null) has nothing to clear.
        if (shuffledDeck.Count > 0 && currentPersist != null && currentPersist.remainingPersistence >= 0 && currentPersist.remainingPersistence < currentPersist.modifiedPersistLevel)
        {
            // DrawBall leaves a persistent orb on top while it still has charges, so this Pop
            // removes exactly that partly used orb.
            shuffledDeck.Pop().GetComponent<PersistentOrb>().ResetPersistenceLevel();
        }
    }

    /// <summary>
    /// Returns null when the stack is empty or missing. The orb is peeked first because a
    /// persistent orb stays on top across several draws.
    /// </summary>
    public GameObject DrawBall()
    {
        if ((shuffledDeck == null || shuffledDeck.Count == 0))
        {
            return null;
        }

        GameObject drawnBall = shuffledDeck.Peek();
        PersistentOrb persistentOrb = drawnBall.GetComponent<PersistentOrb>();
        // A persistent orb stays on top and is returned by the following draws until its
        // remainingPersistence drops below zero, and only then is it popped. A persistent orb
        // already below zero takes the else branch and is popped at once.
        if (persistentOrb != null && persistentOrb.remainingPersistence >= 0)
        {
            if (persistentOrb.remainingPersistence == persistentOrb.modifiedPersistLevel)
            {
                onBallUsed?.Invoke(drawnBall);
            }
            persistentOrb.DecreasePersistenceLevel();
            if (persistentOrb.remainingPersistence < 0)
            {
                shuffledDeck.Pop();
            }
        }
        else
        {
            onBallUsed?.Invoke(drawnBall);
            shuffledDeck.Pop();
        }

        // Fires on every draw, including the repeat draws of a persistent orb.
        onBallDrawn?.Invoke(drawnBall);
        if (shuffledDeck.Count == 0)
        {
            // The empty event fires before the caller receives this last orb.
            onDeckEmpty();
        }
        return drawnBall;
    }
    
    #endregion

    /// <summary>
    /// When AttemptUseRelic returns true for UPGRADE_ADDED_ORBS and the orb has a next level, the
    /// next-level prefab is added instead and an external damage request of 4 is sent. An orb with
    /// no next level is added unchanged.
    /// </summary>
    public void AddOrbToDeck(GameObject orbPrefab)
    {
        if (_relicManager.AttemptUseRelic(RelicEffect.UPGRADE_ADDED_ORBS))
        {
            Attack attack = orbPrefab.GetComponent<Attack>();
            if (attack.NextLevelPrefab != null)
            {
                orbPrefab = attack.NextLevelPrefab;
                PlayerHealthController.OnExternalDamageRequested?.Invoke(4);
            }
        }

        AddOrbToDeckSilent(orbPrefab);
        onDeckSizeChanged?.Invoke();
    }
    
    /// <summary>
    /// Marks the orb unlocked by its locNameString, then adds a new instance with a fresh id so
    /// each copy is distinct. If the container does not exist yet, the orb is still marked unlocked
    /// but nothing is added.
    /// </summary>
    private void AddOrbToDeckSilent(GameObject orbPrefab)
    {
        PersistentPlayerData.Instance.SetOrbUnlocked(orbPrefab.GetComponent<Attack>().locNameString);
        if (completeDeckOrbContainerInstance != null)
        {
            GameObject completeInstance = Instantiate(orbPrefab, completeDeckOrbContainerInstance.transform);
            completeInstance.GetComponent<Attack>().SetId();
            completeDeck.Add(completeInstance);
        }
    }

    #region Remove Functions

    private void CheckBattleDeckEmpty()
    {
        // Maybe at some point we'll want this for endless mode.
        // Currently, not doing it, so we soft lock the player with no orbs.
    }

    private void CheckCompleteDeckEmpty()
    {
        // Maybe at some point we'll want this for endless mode.
        // Currently, not doing it, so we soft lock the player with no orbs.
    }


    /// <summary>
    /// The index is uniform over 0 to Count-1. Only the reference is removed; the instance stays
    /// under the container until the next InstantiateDeck.
    /// </summary>
    public void RemoveRandomOrbFromDeck()
    {
        int randomIndex = UnityEngine.Random.Range(0, completeDeck.Count);
        completeDeck.RemoveAt(randomIndex);
        CheckCompleteDeckEmpty();
        onDeckSizeChanged?.Invoke();
    }

    // This one removes only the first instance.
    public void SoftRemoveSpecifiedOrbFromDeck(GameObject orb, bool deepRemove = false)
    {
        // A deep remove falls back to removing an equivalent orb when the exact instance is
        // absent.
        if (deepRemove)
        {
            RemoveSpecifiedOrbFromDeck(orb);
            return;
        }

        // List.Remove compares references, so only this exact instance is removed, and the event
        // fires only when it was found.
        if (completeDeck.Remove(orb))
        {
            CheckCompleteDeckEmpty();
            onDeckSizeChanged?.Invoke();
        }
    }
    
    // Removes the given orb, or otherwise the first orb of the same type and the same level.
    // Allows for removal of Persistent orb from the deck
    public void RemoveSpecifiedOrbFromDeck(GameObject orb)
    {
        // The exact instance is tried first, then the first orb that Attack.IsEquivalent says
        // matches. This fallback is what lets battle clones and dialogue picks, which are not
        // run-deck objects, remove their run-deck counterpart.
        if (!completeDeck.Remove(orb))
        {
            var provided = orb.GetComponent<Attack>();
            foreach (GameObject deckCandidateOrb in completeDeck)
            {
                if (Attack.IsEquivalent(deckCandidateOrb.GetComponent<Attack>(), provided))
                {
                    // Returning right after Remove keeps the foreach from continuing over the
                    // changed list; this path skips CheckCompleteDeckEmpty.
                    completeDeck.Remove(deckCandidateOrb);
                    onDeckSizeChanged?.Invoke();
                    return;
                }
            }
            // The size-changed event below still fires after this warning.
            Debug.LogWarning("Attempt to remove " + provided.GetNameWithLevel() + " from completeDeck failed.");
        }

        CheckCompleteDeckEmpty();
        onDeckSizeChanged?.Invoke();
    }

    /// <summary>
    /// Removes the first equivalent battle instance, or nothing if none matches; shuffledDeck is
    /// not touched. Returning right after Remove keeps the enumeration valid.
    /// </summary>
    public void RemoveOrbFromBattleDeck(GameObject orb)
    {
        foreach (GameObject battleOrb in battleDeck)
        {
            var b = battleOrb.GetComponent<Attack>();
            var o = orb.GetComponent<Attack>();
            if (Attack.IsEquivalent(b, o))
            {
                battleDeck.Remove(battleOrb);
                CheckBattleDeckEmpty();
                return;
            }
        }
    }

    #endregion
    
    /// <summary>
    /// Matches the fired orb by Attack id. The battle clone gets its battle-stat modifiers applied,
    /// including those on child objects. The run-deck orb with that id gets its permanent-stat
    /// modifiers applied, so those changes reach later battles. In each deck only the first match
    /// is used.
    /// </summary>
    public void ModifyStatsOnFire(GameObject ballFired)
    {
        var orb = ballFired.GetComponent<Attack>();

        GameObject ballAssociatedWithFiredOrb = null;
        foreach (GameObject candidateOrb in battleDeck)
        {
            var candidateAttack = candidateOrb.GetComponent<Attack>();
            if (orb.id == candidateAttack.id)
            {
                ballAssociatedWithFiredOrb = candidateOrb;
                break;
            }
        }
        if (ballAssociatedWithFiredOrb != null)
        {
            ApplyAllFireStatModsToOrb(ballAssociatedWithFiredOrb);
        }

        // Also compare to CompleteDeck - the orbs should be the same in that deck.
        ballAssociatedWithFiredOrb = null;
        foreach (GameObject orbInCompleteDeck in completeDeck)
        {
            var completeDeckOrb = orbInCompleteDeck.GetComponent<Attack>();
            if (orb.id == completeDeckOrb.id)
            {
                ballAssociatedWithFiredOrb = orbInCompleteDeck;
                break;
            }
        }
        if (ballAssociatedWithFiredOrb != null)
        {
            // GetComponents reads the root object only, unlike the child search in
            // ApplyAllFireStatModsToOrb.
            var statModifiers = ballAssociatedWithFiredOrb.GetComponents<IModifiesPermanentStats>();
            if (statModifiers != null && statModifiers.Length != 0)
            {
                foreach (IModifiesPermanentStats statModifier in statModifiers)
                {
                    statModifier.ModifyStatsOnFire();
                }
            }
        }
    }

    private void ApplyAllFireStatModsToOrb(GameObject orb)
    {
        IModifiesBattleStats[] modifyAttackStats = orb.GetComponentsInChildren<IModifiesBattleStats>();
        if (modifyAttackStats != null && modifyAttackStats.Length != 0)
        {
            foreach (IModifiesBattleStats statModifier in modifyAttackStats)
            {
                statModifier.ModifyStatsOnFire();
            }
        }
    }

    /// <summary>
    /// Returns a new list of run-deck instances that have a next level; the null-conditional skips
    /// orbs without an Attack.
    /// </summary>
    public List<GameObject> GetUpgradeableOrbs() // To be Shop ready.
    {
        List<GameObject> orbsList = new List<GameObject>();
        foreach (GameObject orb in completeDeck)
        {
            if (orb.GetComponent<Attack>()?.NextLevelPrefab != null)
            {
                orbsList.Add(orb);
            }
        }
        return orbsList;
    }

    /// <summary>
    /// Enumerating a stack yields top first, so after a shuffle this list is in random draw order.
    /// Its entries are battle clones, not run-deck instances.
    /// </summary>
    public List<GameObject> GetShuffledUpgradeableOrbs() // For dialogues
    {
        List<GameObject> orbsList = new List<GameObject>();
        foreach (GameObject orb in shuffledDeck)
        {
            if (orb.GetComponent<Attack>()?.NextLevelPrefab != null)
            {
                orbsList.Add(orb);
            }
        }
        return orbsList;
    }

    /// <summary>
    /// Exact level match over the run deck.
    /// </summary>
    public List<GameObject> GetOrbsForParticularLevel(int level)
    {
        List<GameObject> orbsList = new List<GameObject>();
        foreach (GameObject orb in completeDeck)
        {
            if (orb.GetComponent<Attack>().Level == level)
            {
                orbsList.Add(orb);
            }
        }
        return orbsList;
    }

    #region Upgrade Orbs
    /// <summary>
    /// Returns null when no orb can be upgraded; otherwise returns what UpgradeSpecificOrb returns.
    /// </summary>
    public GameObject UpgradeRandomOrb()
    {
        // Choose a random orb that can be upgraded (one where NextLevelPrefab != null)
        var upgradeableOrbs = GetUpgradeableOrbs();
        if (upgradeableOrbs.Count > 0)
        {
            GameObject toUpgrade = upgradeableOrbs[UnityEngine.Random.Range(0, upgradeableOrbs.Count)];
            return UpgradeSpecificOrb(toUpgrade);
        }
        return null;
    }

    /// <summary>
    /// Adds an instance of the next-level prefab with a fresh id, then removes toUpgrade or an
    /// equivalent orb. It returns the prefab, not the new instance. It needs a non-null
    /// NextLevelPrefab and an existing run-deck container.
    /// </summary>
    public GameObject UpgradeSpecificOrb(GameObject toUpgrade)
    {
        GameObject upgradeOrbPrefab = toUpgrade.GetComponent<Attack>().NextLevelPrefab; // + 1 = upgrade
        GameObject upgraded = Instantiate(upgradeOrbPrefab, completeDeckOrbContainerInstance.transform);
        upgraded.GetComponent<Attack>().SetId();

        // Added directly rather than through AddOrbToDeck, so no relic upgrade and no unlock
        // marking; the remove call then raises onDeckSizeChanged.
        completeDeck.Add(upgraded);
        RemoveSpecifiedOrbFromDeck(toUpgrade);
        return upgradeOrbPrefab;
    }

    #endregion

#region Feature Flags

    public void DuplicateAllOrbs()
    {
        // ToArray below snapshots the list because AddOrbToDeck appends to completeDeck during the
        // loop. Five orbs become ten, and each copy can still be upgraded by the relic.
        ShuffleCompleteDeck(true); // Will clear and reset the BattleContainer, and repopulate the BattleDeck - so the DeckView shows the new duplicates
        foreach (GameObject orb in completeDeck.ToArray())
        {
            AddOrbToDeck(orb);
        }
    }


    public void RemoveHalfOrbs()
    {
        // The count is fixed before any removal. For 7 orbs, floor(3.5) = 3 are removed, leaving
        // 4.
        int halfDeck = Mathf.FloorToInt(completeDeck.Count * 0.5f);
        for (int i = 0; i < halfDeck; i++)
        {
            RemoveRandomOrbFromDeck();
        }
    }
#endregion

    /// <summary>
    /// Orbs without an Attack are not counted.
    /// </summary>
    public int GetNumberOfStonesInDeck()
    {
        int numStones = 0;
        foreach (GameObject orb in completeDeck)
        {
            Attack a = orb.GetComponent<Attack>();
            if (a == null || !a.IsStone)
            {
                continue;
            }

            numStones++;
        }

        return numStones;
    }

    #region Dialogue Functions
    /// <summary>
    /// Created on first use, cleared otherwise, so keys from an earlier event do not carry over.
    /// </summary>
    private void ClearDialogueOrbMapping()
    {
        if (_dialogueOrbMapping == null)
        {
            _dialogueOrbMapping = new Dictionary<string, GameObject>();
            return;
        }

        _dialogueOrbMapping.Clear();
    }

    public void DialoguePopulatePlayerOwnsEgg()
    {
        bool playerHasEgg = false;
        foreach (GameObject orb in completeDeck)
        {
            if (orb.GetComponent<Attack>().IsEgg)
            {
                playerHasEgg = true;
                break;
            }
        }

        // Publishes the result as a Lua boolean for dialogue conditions.
        DialogueLua.SetVariable("player_has_egg", playerHasEgg);
    }

    /// <summary>
    /// Removes the first egg in list order. The break is needed because the list changed during the
    /// foreach, and no size event is raised.
    /// </summary>
    public void DialogueRemoveFirstEgg()
    {
        foreach (GameObject orb in completeDeck)
        {
            if (orb.GetComponent<Attack>().IsEgg)
            {
                completeDeck.Remove(orb);
                break;
            }
        }
    }

    // Used to find the lowest tier stones to upgrade. Need to make sure the IDs and OrbNames
    // match the prefab names, otherwise things could break badly.
    public void DialoguePopulateLowestStones(int numChosen)
    {
        // Maps keys randomOrb0 onward to stones of level 1 first, then level 2, then level 3, in
        // run-deck order; stones at other levels are ignored. With numChosen 3, two level-1 stones
        // and one level-2 stone, the keys are randomOrb0 and randomOrb1 for level 1 and randomOrb2
        // for level 2. If there are fewer stones than requested, all of them are mapped.
        ClearDialogueOrbMapping();
        // The shuffle rebuilds the battle deck but does not reorder completeDeck itself.
        ShuffleCompleteDeck(true); // Keeping consistent with other functions. Maybe shouldn't do this for ALL of them though.

        List<GameObject> levelOneStones = new List<GameObject>();
        List<GameObject> levelTwoStones = new List<GameObject>();
        List<GameObject> levelThreeStones = new List<GameObject>();
        foreach (GameObject orb in completeDeck)
        {
            Attack attack = orb.GetComponent<Attack>();
            if (attack == null || !attack.IsStone)
            {
                continue;
            }

            switch (attack.Level)
            {
                case 1:
                    levelOneStones.Add(orb);
                    break;
                case 2:
                    levelTwoStones.Add(orb);
                    break;
                case 3:
                    levelThreeStones.Add(orb);
                    break;
            }
        }

        int stonesAdded = 0;
        foreach (GameObject levelOneStone in levelOneStones)
        {
            string key = "randomOrb" + stonesAdded;
            _dialogueOrbMapping[key] = levelOneStone;
            DialogueLua.SetVariable(key, levelOneStone.GetComponent<Attack>().GetNameWithLevel());
            stonesAdded++;
            if (stonesAdded >= numChosen)
            {
                return;
            }
        }

        foreach (GameObject levelTwoStone in levelTwoStones)
        {
            string key = "randomOrb" + stonesAdded;
            _dialogueOrbMapping[key] = levelTwoStone;
            DialogueLua.SetVariable(key, levelTwoStone.GetComponent<Attack>().GetNameWithLevel());
            stonesAdded++;
            if (stonesAdded >= numChosen)
            {
                return;
            }
        }

        foreach (GameObject levelThreeStone in levelThreeStones)
        {
            string key = "randomOrb" + stonesAdded;
            _dialogueOrbMapping[key] = levelThreeStone;
            DialogueLua.SetVariable(key, levelThreeStone.GetComponent<Attack>().GetNameWithLevel());
            stonesAdded++;
            if (stonesAdded >= numChosen)
            {
                return;
            }
        }
    }
    
    public void DialogueUpgradeAllStones()
    {
        // Stones are collected first because UpgradeSpecificOrb adds to and removes from
        // completeDeck, which cannot happen inside its foreach. This also means each stone rises
        // by exactly one level per call.
        List<GameObject> stones = new List<GameObject>();
        foreach (GameObject orb in completeDeck)
        {
            Attack attack = orb.GetComponent<Attack>();
            if (attack.IsStone && attack.NextLevelPrefab != null)
            {
                stones.Add(orb);
            }
        }

        foreach (GameObject stone in stones)
        {
            UpgradeSpecificOrb(stone);
        }
    }
    
    /// <summary>
    /// Every pool orb whose level equals a stone's level is queued for that stone, so one stone can
    /// bring in zero, one or several orbs. Removals and additions run after the scan, and the
    /// additions pass through the relic upgrade check.
    /// </summary>
    public void DialogueConvertStonesToOrbelisks(OrbPool orbeliskPool)
    {
        List<GameObject> stonesToRemove = new List<GameObject>();
        List<GameObject> orbelisksToAdd = new List<GameObject>();
        foreach (GameObject orb in completeDeck)
        {
            Attack attack = orb.GetComponent<Attack>();
            if (attack.IsStone)
            {
                stonesToRemove.Add(orb);
                foreach (GameObject candidateOrbelisk in orbeliskPool.AvailableOrbs)
                {
                    if (attack.Level == candidateOrbelisk.GetComponent<Attack>().Level)
                    {
                        orbelisksToAdd.Add(candidateOrbelisk);
                    }
                }
            }
        }

        foreach (GameObject stone in stonesToRemove)
        {
            RemoveSpecifiedOrbFromDeck(stone);
        }
        foreach (GameObject orbelisk in orbelisksToAdd)
        {
            AddOrbToDeck(orbelisk);
        }
    }

    public void DialogueDuplicateRandomOrb()
    {
        ClearDialogueOrbMapping();
        ShuffleCompleteDeck(true); // Keeping consistent with other functions. Maybe shouldn't do this for ALL of them though.

        // The top of a fresh shuffle is a battle clone, so the new run-deck orb is instantiated
        // from that clone in its current state.
        GameObject toAdd = shuffledDeck.Peek(); // Peek to ensure we get the same one we duplicate.
        DialogueLua.SetVariable("orb" + 0, toAdd.GetComponent<Attack>().GetNameWithLevel());

        AddOrbToDeck(shuffledDeck.Peek());
    }

    public void DialogueRemoveAllOrbsAndAddNew(OrbPool orbPool)
    {
        ClearDialogueOrbMapping();
        // Drops every reference without destroying the instances. The Lua names below come from
        // the pool prefab, even if the relic added an upgraded version.
        completeDeck.Clear();

        int i = 0;
        foreach (GameObject orb in orbPool.AvailableOrbs)
        {
            AddOrbToDeck(orb);
            DialogueLua.SetVariable("orb" + i, orb.GetComponent<Attack>().GetNameWithLevel());
            i++;
        }
    }

    public void DialogueAddOrb(GameObject orbToAdd)
    {
        AddOrbToDeck(orbToAdd);
        // The name is read from the argument, not from the possibly upgraded orb that was added.
        DialogueLua.SetVariable("addedOrb", orbToAdd.GetComponent<Attack>().GetNameWithLevel());
    }

    public void DialogueRemoveOrb(GameObject orbToRemove)
    {
        RemoveSpecifiedOrbFromDeck(orbToRemove);
        // The passed object is still readable after removal, so its name can be published
        // afterwards.
        DialogueLua.SetVariable("lostOrb", orbToRemove.GetComponent<Attack>().GetNameWithLevel());
    }

    public void DialogueAddMultipleOrbs(OrbPool orbPool)
    {
        ClearDialogueOrbMapping();
        int i = 0;
        // Keys orb0 onward follow the pool's order.
        foreach (GameObject orb in orbPool.AvailableOrbs)
        {
            AddOrbToDeck(orb);
            DialogueLua.SetVariable("orb" + i, orb.GetComponent<Attack>().GetNameWithLevel());
            i++;
        }

    }

    public void AddRandomOrbFromPool(OrbPool orbPool)
    {
        ClearDialogueOrbMapping();
        // The integer Random.Range excludes its maximum, so every pool index can be picked.
        GameObject orb = orbPool.AvailableOrbs[UnityEngine.Random.Range(0, orbPool.AvailableOrbs.Length)];
        AddOrbToDeck(orb);
        DialogueLua.SetVariable("orb0", orb.GetComponent<Attack>().GetNameWithLevel()); // One orb to use in dialogue
    }

    public void AddThreeRandomOrbsFromPool(OrbPool orbPool)
    {
        ClearDialogueOrbMapping();
        // Three independent picks, so the same orb can be added more than once.
        for (int i = 0; i < 3; i++)
        {
            GameObject orb = orbPool.AvailableOrbs[UnityEngine.Random.Range(0, orbPool.AvailableOrbs.Length)];
            AddOrbToDeck(orb);
            DialogueLua.SetVariable("orb" + i, orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }
    
    // Shuffles the remaining upgradeable orbs in the shuffled deck(not discard pile) and takes the first few - ensuring that they won't be same the orb in dialogue
    public void DialoguePopulateUpgradableOrbs(int numChosen)
    {
        ClearDialogueOrbMapping();
        ShuffleCompleteDeck(true); // Keeping consistent with other functions. Maybe shouldn't do this for ALL of them though.

        // These are battle clones in draw order; numChosen is clamped so a small deck never
        // indexes past the list.
        List<GameObject> upgradables = GetShuffledUpgradeableOrbs();
        numChosen = Mathf.Min(numChosen, upgradables.Count); // Safety for low numbers of Orbs.
        for (int i = 0; i < numChosen; i++)
        {
            string key = "randomOrb" + i;
            GameObject orb = upgradables[i];
            _dialogueOrbMapping[key] = orb;
            DialogueLua.SetVariable(key, orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    public void DialoguePopulateRandomOrbs(int numChosen)
    {
        ClearDialogueOrbMapping();
        ShuffleCompleteDeck(true); // Keeping consistent with other functions. Maybe shouldn't do this for ALL of them though.

        // Pops the top numChosen battle clones, shrinking the stack. Acting on them later relies
        // on the equivalence fallback when removing, or on instantiating from them when
        // duplicating.
        numChosen = Mathf.Min(numChosen, shuffledDeck.Count); // Safety for low numbers of Orbs.
        for (int i = 0; i < numChosen; i++)
        {
            string key = "randomOrb" + i;
            GameObject orb = shuffledDeck.Pop();
            _dialogueOrbMapping[key] = orb;
            DialogueLua.SetVariable(key, orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    /// <summary>
    /// An unknown key does nothing. The Lua values come from the returned next-level prefab.
    /// </summary>
    public void DialogueUpgradeOrb(string orbKey)
    {
        // Really, this could just accept an orb to upgrade - but wanting to support multiple event actions.
        if (_dialogueOrbMapping.ContainsKey(orbKey))
        {
            GameObject orb = _dialogueOrbMapping[orbKey];
            orb = UpgradeSpecificOrb(orb);
            var upgradedAttack = orb.GetComponent<Attack>();
            DialogueLua.SetVariable("upgradedOrb", upgradedAttack.Name);
            DialogueLua.SetVariable("upgradedOrbVerbose", upgradedAttack.GetNameWithLevel());
            DialogueLua.SetVariable("upgradedLevel", upgradedAttack.Level);
        }
    }

    public void DialogueUpgradeRandomOrb()
    {
        ClearDialogueOrbMapping();
        ShuffleCompleteDeck(true); // Keeping consistent with other functions. Maybe shouldn't do this for ALL of them though.
        // Takes the first upgradeable orb in draw order and needs at least one. orb0 holds the old
        // name and orb1 the upgraded name.
        GameObject orb = GetShuffledUpgradeableOrbs()[0];
        DialogueLua.SetVariable("orb0", orb.GetComponent<Attack>().GetNameWithLevel());
        DialogueLua.SetVariable("orb1", UpgradeSpecificOrb(orb).GetComponent<Attack>().GetNameWithLevel()); // Upgrade and set the new upgraded orb name
    }

    public void DialogueRemoveOrb(string orbKey)
    {
        // An unknown key does nothing.
        if (_dialogueOrbMapping.ContainsKey(orbKey))
        {
            GameObject orb = _dialogueOrbMapping[orbKey];
            RemoveSpecifiedOrbFromDeck(orb);
            DialogueLua.SetVariable("lostOrb", orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    public void DialogueDuplicateOrb(string orbKey)
    {
        // The duplicate is instantiated from the mapped object through AddOrbToDeck, so the relic
        // upgrade can apply.
        if (_dialogueOrbMapping.ContainsKey(orbKey))
        {
            GameObject orb = _dialogueOrbMapping[orbKey];
            AddOrbToDeck(orb);
            DialogueLua.SetVariable("dupeOrb", orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    public void DialoguePopulateNumberOfUpgradeableOrbs()
    {
        // Counts run-deck orbs that have a next level.
        DialogueLua.SetVariable("num_upgrades", GetUpgradeableOrbs().Count);
    }

    public void DialoguePopulateHelpfulSpiritsEvent()
    {
        ClearDialogueOrbMapping();
        ShuffleCompleteDeck(true); // Keeping consistent with other functions. Maybe shouldn't do this for ALL of them though.

        Attack firstLvlOne = null;
        Attack firstLvlTwo = null;
        Attack firstLvlThree = null;
        // Takes the first orb of each level 1, 2 and 3 in draw order. The else-if chain lets one
        // orb fill at most one slot.
        foreach (GameObject orb in shuffledDeck)
        {
            Attack attack = orb.GetComponent<Attack>();
            if (attack.Level == 1 && firstLvlOne == null)
            {
                firstLvlOne = attack;
            }
            else if (attack.Level == 2 && firstLvlTwo == null)
            {
                firstLvlTwo = attack;
            }
            else if (attack.Level == 3 && firstLvlThree == null)
            {
                firstLvlThree = attack;
            }
        }

        // All three levels are required; otherwise the error is logged and the mapping stays empty
        // after the clear above.
        if (firstLvlOne == null || firstLvlTwo == null || firstLvlThree == null)
        {
            Debug.LogError("Error! HelpfulSpirits event has populated incorrectly!(Mirrorb was incorrectly allowing the Pre Reqs before v0.8.5).");
            return;
        }

        DialogueLua.SetVariable("orb1Name", firstLvlOne.GetNameWithLevel());
        _dialogueOrbMapping["orb1"] = firstLvlOne.gameObject;

        DialogueLua.SetVariable("orb2Name", firstLvlTwo.GetNameWithLevel());
        _dialogueOrbMapping["orb2"] = firstLvlTwo.gameObject;

        DialogueLua.SetVariable("orb3Name", firstLvlThree.GetNameWithLevel());
        _dialogueOrbMapping["orb3"] = firstLvlThree.gameObject;
    }

    #endregion

    #region Save/Load

    /// <summary>
    /// Holds the run deck's prefab names, the starting orbs' names and the class, which is stored
    /// as an int. It is saved and loaded under DeckManagerSaveData.KEY with the RUN save type.
    /// </summary>
    private class DeckManagerSaveData : SaveObjectData
    {
        public static readonly string KEY = "DeckManager";

        [SerializeField] private string[] _prefabNames;
        [SerializeField] private string[] _startingDeck;
        [SerializeField] private int _class;

        public override string Name => KEY;
        public string[] PrefabNames { get => _prefabNames; set => _prefabNames = value; }
        public string[] StartingOrbs { get => _startingDeck; set => _startingDeck = value; }
        public Class Class { get => (Class)_class; set => _class = (int)value; }

        
        public DeckManagerSaveData(string[] prefabNames, string[] startingDeck, Class cl) : base(true, DataSerializer.SaveType.RUN)
        {
            _prefabNames = prefabNames;
            _startingDeck = startingDeck;
            this.Class = cl;
        }
    }

    /// <summary>
    /// Saves names rather than objects. Instance names lose their "(Clone)" text so they match the
    /// Prefabs/Orbs resource names that LoadDeckData loads; an instance named Foo(Clone) is saved
    /// as Foo.
    /// </summary>
    public void SaveDeckData()
    {
        if (completeDeck == null)
        {
            Debug.LogError("DeckManager::SaveDeckData(): Attempted to save a deck, but completeDeck was null. Bailing.");
            return;
        }

        string[] names = new string[completeDeck.Count];
        // The starting names are an empty array when no starting orbs are set.
        string[] startingDeck = StaticGameData.StartingOrbs != null ? new string[StaticGameData.StartingOrbs.Length] : Array.Empty<string>();

        for (int i = 0; i < completeDeck.Count; i++)
        {
            names[i] = completeDeck[i].name;
            // https://docs.unity3d.com/ScriptReference/Object-name.html
            if (names[i].EndsWith("(Clone)"))
            {
                // Replace removes every occurrence of the text, not only the trailing one.
                names[i] = names[i].Replace("(Clone)", "");
            }
        }

        if (StaticGameData.StartingOrbs != null && StaticGameData.StartingOrbs.Length > 0)
        {
            for (int i = 0; i < StaticGameData.StartingOrbs.Length; i++)
            {
                startingDeck[i] = StaticGameData.StartingOrbs[i].name;
                if (startingDeck[i].EndsWith("(Clone)"))
                {
                    startingDeck[i] = startingDeck[i].Replace("(Clone)", "");
                }
            }
        }

        var deckSaveData = new DeckManagerSaveData(names, startingDeck, _selectedClass);
        deckSaveData.Save();
    }
    
    public void LoadDeckData()
    {
        if (completeDeck == null)
        {
            Debug.LogError("DeckManager::LoadDeckData(): Attempted to load a deck, but completeDeck was null. Bailing.");
            return;
        }

        // Reads back the record that SaveDeckData wrote under the same key and RUN save type.
        var deckData = (DeckManagerSaveData)DataSerializer.Load<SaveObjectData>(DeckManagerSaveData.KEY, DataSerializer.SaveType.RUN);

        List<GameObject> orbs = new List<GameObject>();
        // Prefabs are loaded by saved name, and a missing one is skipped with an error, so the
        // rest still loads.
        foreach (string name in deckData.PrefabNames)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/Orbs/" + name);
            // A missing prefab is left out, so the rest of the deck still loads.
            if (prefab == null)
            {
                Debug.LogError("Prefab/Orbs/" + name + ".prefab not found when loading deck!");
                continue;
            }
            orbs.Add(prefab);
        }

        List<GameObject> startingOrbs = new List<GameObject>();
        foreach (string name in deckData.StartingOrbs)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/Orbs/" + name);
            if (prefab == null)
            {
                Debug.LogError("Prefab/Orbs/" + name + ".prefab not found when loading deck!");
                continue;
            }
            startingOrbs.Add(prefab);
        }
        // Replaces the starting orbs with the prefabs found, in saved order.
        StaticGameData.StartingOrbs = startingOrbs.ToArray();

        // SetupClassOrbPools runs once per loadout matching the saved class. If none match, the
        // pools stay as they were; if there are no loadouts at all, the fixed class below is used.
        if (StaticGameData.classLoadouts != null)
        {
            foreach (var loadout in StaticGameData.classLoadouts)
            {
                if (loadout.Class == deckData.Class)
                {
                    SetupClassOrbPools(deckData.Class);
                }
            }
        }
        else
        {
            SetupClassOrbPools(Class.Peglin);
        }

        // Goes through the silent add path, so no relic upgrade or size event, and every orb gets
        // a fresh id.
        InstantiateDeck(orbs);
    }
    #endregion Save/Load

    /// <summary>
    /// Acts only on ADD_ORBS_AND_UPGRADE. It adds two orbs from randomly chosen pools, each of
    /// which can be relic-upgraded, then runs four random upgrades. Each upgrade picks again, so
    /// one orb line can rise twice, and an upgrade with nothing left to upgrade returns null and
    /// changes nothing.
    /// </summary>
    public void RelicModifyDeck(Relic relic)
    {
        if (completeDeck == null)
        {
            return;
        }
        if (relic.effect == RelicEffect.ADD_ORBS_AND_UPGRADE)
        {
            for (int i = 0; i < 2; i++)
            {
                var orbPool = GetRandomOrbPool();
                GameObject orbPrefab = orbPool[UnityEngine.Random.Range(0, orbPool.Count)];
                AddOrbToDeck(orbPrefab);
            }

            for (int i = 0; i < 4; i++)
            {
                UpgradeRandomOrb();
            }
        }
    }

    /// <summary>
    /// Builds a lookup from locNameString across all four pools. Dictionary.Add throws on a
    /// repeated key, so those names must be unique across the pools. Unknown names are skipped, and
    /// the result follows the order of attackNames, repeats included.
    /// </summary>
    public List<GameObject> GetOrbPrefabs(List<string> attackNames)
    {
        List<GameObject> retVal = new List<GameObject>();
        if (attackNames == null || attackNames.Count == 0)
        {
            return retVal;
        }

        Dictionary<string, GameObject> orbDict = new Dictionary<string, GameObject>();

        foreach (GameObject orbPrefab in CommonOrbPool)
        {
            orbDict.Add(orbPrefab.GetComponent<Attack>().locNameString, orbPrefab);
        }

        foreach (GameObject orbPrefab in UncommonOrbPool)
        {
            orbDict.Add(orbPrefab.GetComponent<Attack>().locNameString, orbPrefab);
        }
        
        foreach (GameObject orbPrefab in RareOrbPool)
        {
            orbDict.Add(orbPrefab.GetComponent<Attack>().locNameString, orbPrefab);
        }
        
        foreach (GameObject orbPrefab in SpecialOrbPool)
        {
            orbDict.Add(orbPrefab.GetComponent<Attack>().locNameString, orbPrefab);
        }

        foreach (string name in attackNames)
        {
            if (orbDict.ContainsKey(name))
            {
                retVal.Add(orbDict[name]);
            }
        }

        return retVal;
    }
    
    public List<GameObject> GetRandomOrbPool()
    {
        // Random.value lies in [0, 1]. Values up to 0.6 give the common pool (about 60%), up to
        // 0.9 the uncommon pool (about 30%), and the rest the rare pool (about 10%). For example,
        // 0.75 returns the uncommon pool. The special pool is never returned.
        float lorvenex = UnityEngine.Random.value;
        if (lorvenex <= 0.6f)
        {
            return CommonOrbPool;
        }
        else if (lorvenex <= 0.9f)
        {
            return UncommonOrbPool;
        }
        else
        {
            return RareOrbPool;
        }
    }

    private void PopulateOrbPools(Class cl)
    {
        // An orb whose final rarity is not one of the four listed cases is left out of every pool.
        foreach (GameObject orb in OrbPool.AvailableOrbs)
        {
            PachinkoBall.OrbRarity orb_rarity = GetFinalRarityForOrb(orb, cl);
            switch (orb_rarity)
            {
                case PachinkoBall.OrbRarity.COMMON:
                    CommonOrbPool.Add(orb);
                    break;
                case PachinkoBall.OrbRarity.UNCOMMON:
                    UncommonOrbPool.Add(orb);
                    break;
                case PachinkoBall.OrbRarity.RARE:
                    RareOrbPool.Add(orb);
                    break;
                case PachinkoBall.OrbRarity.SPECIAL:
                    SpecialOrbPool.Add(orb);
                    break;
            }
        }
    }

    /// <summary>
    /// The first ClassOrbRarityOverride whose _class matches wins. Overrides for other classes are
    /// ignored, and the PachinkoBall rarity is used when none match.
    /// </summary>
    private PachinkoBall.OrbRarity GetFinalRarityForOrb(GameObject orbPrefab, Class cl)
    {
        var overrides = orbPrefab.GetComponents<ClassOrbRarityOverride>();
        if (overrides == null || overrides.Length == 0)
        {
            return orbPrefab.GetComponent<PachinkoBall>().orbRarity;
        }

        for (int i = 0; i < overrides.Length; i++)
        {
            if (overrides[i]._class == cl)
            {
                return overrides[i].orbRarityOverride;
            }
        }
        return orbPrefab.GetComponent<PachinkoBall>().orbRarity;
    }
}
