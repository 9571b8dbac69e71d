using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using PeglinUtils;
using Peglin.Achievements;
using MoreMountains.Tools;

namespace Battle
{
    public class PegManager
    {

        //Events
        public RefreshedPegsEvent OnPegsRefreshed; //Event for when pegs are refreshed
        public delegate void RefreshedPegsEvent(int numPegs);

        protected List<Peg> _allPegs; //List of all Pegs on the Peg board

        public Peg lastHitResetPeg { get {  return _lastHitResetPeg; } }

        protected List<Bomb> _bombs; //List of Bombs on the Peg board

        protected List<Peg> _resetPegs = new List<Peg>(); //List of refresh Pegs;
        protected List<Peg> _critPegs = new List<Peg>(); //List of critical Pegs;
        /// <summary>
        /// This is the pool that special pegs and bombs are drawn from. It can hold disabled pegs,
        /// which are pruned lazily when a special peg is created.
        /// </summary>
        protected List<Peg> _nonSpecialPegs = new List<Peg>(); //Pegs that are currently regular Pegs and don't have a special Peg around them (as far as we know)
        private Cruciball.CruciballManager _cruciballManager; //To access cruci effects like CritPegs and RefreshPegs
        protected Relics.RelicManager _relicManager; //To access relic effects like AdditionalCrit(1-3)

        protected Peg _lastHitResetPeg; //Stores the last hit reset Peg for crit possibility

        private Achievement achClearPegboard = AchievementData.Achievements[AchievementData.AchievementId.CLEAR_PEGBOARD];
        private BattleController _battleController;

        public PegManager(List<Peg> allPegs, Bomb[] bombs, Relics.RelicManager relicManager, Cruciball.CruciballManager cruciballManager, BattleController battleController)
        {
            // The lists are copied, so later adds through this class do not change the caller's
            // collections. _nonSpecialPegs starts out as every peg, and CreateSpecialPeg removes
            // pegs from it as they are converted.
            _allPegs = new List<Peg>(allPegs);
            _bombs = new List<Bomb>(bombs);
            _cruciballManager = cruciballManager;
            _relicManager = relicManager;
            _battleController = battleController;
            _nonSpecialPegs.AddRange(allPegs);
            // This subscribes to a static event and nothing in this class unsubscribes. The
            // handler therefore keeps this instance reachable for as long as the event holds it.
            Peg.OnPegActivated += HandlePegActivated;
        }

        public void AddPeg(Peg peg)
        {
            _allPegs.Add(peg);
            _nonSpecialPegs.Add(peg);
        }

        public void AddPegs(List<Peg> newPegs)
        {
            _allPegs.AddRange(newPegs);
            _nonSpecialPegs.AddRange(newPegs);
        }

        public void AddBombs(List<Bomb> bombs)
        {
            _bombs.AddRange(bombs);
        }

        public void AddBomb(Bomb bomb)
        {
            _bombs.Add(bomb);
        }

        public void ShuffleSpecialPegs(bool forceRefresh = false)
        {
            // AttemptUseRelic is called separately for crit and for refresh. The duplicate relic
            // can therefore be used once for each shuffle step.
            ShufflePegs(_critPegs, Peg.PegType.CRIT, !_relicManager.AttemptUseRelic(Relics.RelicEffect.DUPLICATE_SPECIAL_PEGS));
            if (forceRefresh || _relicManager.RelicEffectActive(Relics.RelicEffect.SHUFFLE_REFRESH_PEG))
            {
                ShufflePegs(_resetPegs, Peg.PegType.RESET, !_relicManager.AttemptUseRelic(Relics.RelicEffect.DUPLICATE_SPECIAL_PEGS));
            }
        }
        public void ShuffleCritPegs()
        {
            ShufflePegs(_critPegs, Peg.PegType.CRIT, !_relicManager.AttemptUseRelic(Relics.RelicEffect.DUPLICATE_SPECIAL_PEGS));
        }

        public void CreateRefreshPegs()
        {
            CreateSpecialPegs(_resetPegs, Peg.PegType.RESET);

        }

        /// <summary>
        /// Turns the current pegs of the given type into a fresh random set. New pegs are chosen
        /// before the old ones are released, so a new pick never lands on a peg that was just given
        /// up. Old pegs that are destroyed, disabled or already back in the pool are dropped from
        /// the list.
        /// </summary>
        protected void ShufflePegs(List<Peg> pegsToShuffle, Peg.PegType type, bool resetPrevious = true)
        {
            List<Peg> tempPegs = new List<Peg>();
            tempPegs.AddRange(pegsToShuffle.ToArray()); //List of pegs that we want to shuffle around
            pegsToShuffle.Clear();
            // This runs while the old pegs are still out of _nonSpecialPegs. That means they
            // cannot be picked again in this shuffle.
            CreateSpecialPegs(pegsToShuffle, type); //Create brand new Pegs

            foreach (Peg peg in tempPegs) //Find all new valid regular Pegs that we want to convert into previous Peg type
            {
                if (peg.pegType != Peg.PegType.DESTROYED && !peg.IsDisabled() && !_nonSpecialPegs.Contains(peg))
                {
                    // When resetPrevious is false, the old peg stays as it is and is marked as a
                    // bonus special peg. It still goes back into the conversion pool, so later
                    // shuffles or conversions can take it over.
                    if (resetPrevious)
                    {
                        peg.Reset(BattleController.criticalActive);
                    }
                    else
                    {
                        //Single shot orb and Peg Amnesia will cause shuffle without resetting background color 
                        peg.isBonusSpecialPeg = true;
                    }
                    _nonSpecialPegs.Add(peg);
                }
                else if (pegsToShuffle.Contains(peg))
                {
                    pegsToShuffle.Remove(peg);
                }
            }
        }

        /// <summary>
        /// The first pass puts at most one coin on each enabled peg that has no coin yet, and only
        /// counts it when AddCoin succeeds. The second pass adds one more coin to each peg with
        /// fewer than 9, until the total is reached. Because of this, no more than one extra coin
        /// per peg is added in that pass.
        /// </summary>
        public void ApplyGoldToPegs(int numCoins) //Add coins to all pegs on the board with preference set to 1 coin per peg
        {
            // Shuffling the shared _allPegs list in place decides which pegs get coins first. It
            // also changes the order every other method iterates in.
            _allPegs.Shuffle();

            int numCoinsCreated = 0;

            foreach (Peg peg in _allPegs) //Create pegs until we've created the correct number of them or reached all of the pegs
            {
                if (numCoinsCreated >= numCoins) //Break condition; we've created all of the desired coins!
                {
                    break;
                }
                if (peg != null && !peg.IsDisabled() && peg.NumCoins() <= 0 && peg.AddCoin())
                {
                    numCoinsCreated++; //We created a peg
                }
            }

            if (numCoinsCreated >= numCoins)
            {
                return;
            }
            else
            {
                //Reaching this point means we didn't create enough coins, so we need to repeat the algorithm, but this time allow for coins on a peg that already has a coin

                foreach (Peg peg in _allPegs) //Create pegs until we've created the correct number of them or reached all of the pegs
                {
                    if (numCoinsCreated >= numCoins) //Break condition; we've created all of the desired coins!
                    {
                        return;
                    }
                    // As in the first pass, a refused coin does not count toward the total.
                    if (peg != null && !peg.IsDisabled() && peg.NumCoins() < 9 && peg.AddCoin())
                    {
                        numCoinsCreated++; //We created a peg
                    }
                }
            }
        }

        /// <summary>
        /// Pegs are checked in random order. A peg qualifies by supporting SLIME_ONLY with the Slow
        /// type, even when a different slimeType is applied. If numToSlime is 0 or less, one peg is
        /// still slimed before the check runs.
        /// </summary>
        public void ApplyEnemySlimeToPegs(Peg.SlimeType slimeType, int numToSlime)
        {
            List<Peg> pegsLeftToSlime = new List<Peg>(_allPegs);
            pegsLeftToSlime.MMShuffle(); //Shuffle the list to equalize the freak chance of a small related to enforcing vertical symmetry

            foreach (Peg p in pegsLeftToSlime)
            {
                if (!p.IsDisabled() && p.SupportsPegType(Peg.PegType.SLIME_ONLY, Peg.SlimeType.Slow))
                {
                    p.ApplySlimeToPeg(slimeType);
                    numToSlime--;
                    if (numToSlime <= 0) //Break condition; we've slimed all pegs that we need to!
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Goes through bombs in list order and converts only enabled bombs that are not yet
        /// rigged. Returns how many were actually converted, which may be fewer than asked.
        /// </summary>
        public int ConvertRegularBombsToRigged(int numToConvert) //Convert up to the specified number of regular bombs to their rigged variant
        {
            int numConverted = 0;
            for (int i = 0; i < _bombs.Count; i++)
            {
                if (numConverted >= numToConvert)
                {
                    return numConverted;
                }
                if (!_bombs[i].isRigged && !_bombs[i].IsDisabled())
                {
                    _bombs[i].ConvertToRigged();
                    numConverted++;
                }
            }
            return numConverted;
        }

        /// <summary>
        /// Shields up to numToConvert random pegs that support shielding, and returns the pegs that
        /// were shielded. It shuffles _allPegs in place.
        /// </summary>
        public List<Peg> ApplyShieldToRegularPegs(int numToConvert)
        {
            _allPegs.Shuffle();

            List<Peg> pegsForShielding = new List<Peg>(); //List of pegs to apply shields

            int numPegsShielded = 0;

            foreach (Peg peg in _allPegs) //Create shields until we've applied the correct number of them or reached all of the pegs
            {
                if (numPegsShielded >= numToConvert) //Break condition; we've converted all of the desired pegs!
                {
                    break;
                }
                if (peg != null && peg.SupportsShielding())
                {
                    peg.ApplyShielding(true);
                    pegsForShielding.Add(peg);
                    numPegsShielded++; //We shielded a peg
                }
            }
            return pegsForShielding;
        }

        /// <summary>
        /// When count is negative, the amount comes from GetPegCount. For RESET, refresh pegs still
        /// alive in the list count toward that target. For example, a target of 3 with 1 alive
        /// refresh peg creates 2 new ones. If the pool runs dry, fewer pegs are created, and there
        /// is no error.
        /// </summary>
        protected void CreateSpecialPegs(List<Peg> specialPegs, Peg.PegType type, int count = -1)
        {
            if (count < 0)
            {
                count = GetPegCount(type); //Get number of specified peg type
            }

            if (type == Peg.PegType.RESET) //Cruciball: Refresh cruciball check:
            {
                // This only subtracts from count. It never removes anything, so a negative result
                // just means the loop below creates nothing.
                foreach (Peg peg in specialPegs) //existing pegs of type will be created towards the target number
                {
                    if (!peg.IsDisabled()) //Only reduce our count if the reset peg still exists
                    {
                        count--;
                    }
                }
            }

            for (int i = 0; i < count; i++) //Create as many new pegs as we need of this type
            {
                Peg peg = CreateSpecialPeg(_nonSpecialPegs, type); //Create individual peg

                if (peg != null) //Sometimes we run out of pegs to convert; not creating all pegs in that situation
                {
                    specialPegs.Add(peg);
                }
            }
        }

        protected int GetPegCount(Peg.PegType type)
        {
            switch (type)
            {
                case Peg.PegType.CRIT: //Calculate Number of Crit pegs
                    int numCrit = _cruciballManager == null || !_cruciballManager.FewerCritPegs() ? 2 : 1; //Cruciball: Fewer crit pegs
                    if (_relicManager.RelicEffectActive(Relics.RelicEffect.ADDITIONAL_CRIT1)) //Relic: Additional Crit I
                    {
                        numCrit++;
                    }
                    if (_relicManager.RelicEffectActive(Relics.RelicEffect.ADDITIONAL_CRIT2)) //Relic: Additional Crit II 
                    {
                        numCrit += 2;
                    }
                    if (_relicManager.RelicEffectActive(Relics.RelicEffect.CRIT_PIT)) //Relic: Critpit
                    {
                        numCrit += 2;
                    }
                    if (_relicManager.RelicEffectActive(Relics.RelicEffect.ADDITIONAL_CRIT3)) //Relic: Additional Crit III
                    {
                        numCrit += 3;
                    }
                    if (_relicManager.RelicEffectActive(Relics.RelicEffect.REDUCE_CRIT)) //Relic: Reduce Crit
                    {
                        numCrit--;
                    }
                    return numCrit;
                case Peg.PegType.RESET: //Calculate Number of Refresh pegs
                    int numReset = _cruciballManager == null || !_cruciballManager.FewerRefreshPegs() ? 2 : 1; //Cruciball: Fewer refresh pegs
                    if (_relicManager.RelicEffectActive(Relics.RelicEffect.ADDITIONAL_REFRESH1)) //Relic: Additional Refresh I
                    {
                        numReset++;
                    }
                    if (_relicManager.RelicEffectActive(Relics.RelicEffect.ADDITIONAL_REFRESH2)) //Relic: Additional Refresh II
                    {
                        numReset += 2;
                    }
                    if (_relicManager.RelicEffectActive(Relics.RelicEffect.ADDITIONAL_REFRESH3)) //Relic: Additional Refresh III
                    {
                        numReset += 3;
                    }
                    if (_relicManager.RelicEffectActive(Relics.RelicEffect.REDUCE_REFRESH)) //Relic: Reduce Refresh
                    {
                        numReset--;
                    }
                    if (_relicManager.RelicEffectActive(Relics.RelicEffect.ALL_ORBS_MORBID)) //Relic: All orbs morbid
                    {
                        numReset--;
                    }
                    return numReset;
                default: //Any other type currently is singular
                    return 1;
            }
        }

        /// <summary>
        /// Removes disabled pegs and pegs that do not support the type from the shared pool. It
        /// then takes one at random and removes it from the pool. The caller's list is changed in
        /// place, and null means no peg was left to convert.
        /// </summary>
        protected static Peg CreateSpecialPeg(List<Peg> validPegs, Peg.PegType type)
        {
            ClearDeadPegsFromList(validPegs);
            ClearInvalidConversionsFromList(validPegs, type); // If we can't make all pegs into this peg type, then make sure we're not considering them

            if (validPegs.Count == 0) //If there's not any valid, alive pegs to convert, then return null
            {
                return null;
            }

            Peg newPeg = validPegs[UnityEngine.Random.Range(0, validPegs.Count)]; //Finally, set a new peg
            validPegs.Remove(newPeg);
            newPeg.ConvertPegToType(type); //New pegs can be converted without resetting
            return newPeg;
        }

        protected static void ClearDeadPegsFromList(List<Peg> pegs) //Remove any dead pegs from our peg lists
        {
            List<Peg> removalList = new List<Peg>();
            foreach (Peg peg in pegs)
            {
                if (peg.IsDisabled())
                {
                    removalList.Add(peg);
                }
            }
            foreach (Peg peg in removalList)
            {
                pegs.Remove(peg);
            }
        }

        protected static void ClearInvalidConversionsFromList(List<Peg> pegs, Peg.PegType type) //Remove any invalid pegs from our peg lists
        {
            List<Peg> removalList = new List<Peg>();
            foreach (Peg peg in pegs)
            {
                if (!peg.SupportsPegType(type))
                {
                    removalList.Add(peg);
                }
            }
            foreach (Peg peg in removalList)
            {
                pegs.Remove(peg);
            }
        }

        //Pegs
        public void ResetPegs(bool crit) //Prepare Pegs for the next turn
        {
            int numPegsReset = 0;

            foreach (Peg peg in _allPegs) //Reset all pegs
            {
                // The refresh peg hit this turn is skipped, so it keeps its state through the
                // reset. The field is cleared right after the loop, so the skip only ever lasts
                // for one call.
                if (peg == _lastHitResetPeg) //If this is the last hit reset, we don't want to do anything with it
                {
                    continue;
                }

                if (ResetPeg(peg, crit)) //Just track how many pegs were reset
                {
                    numPegsReset += 1;
                }

                // A peg that was converted back to REGULAR (for example by a shuffle with reset)
                // rejoins the conversion pool here. The Contains check keeps the pool free of
                // duplicates.
                if (peg.pegType == Peg.PegType.REGULAR && !_nonSpecialPegs.Contains(peg) && !peg.IsDisabled())
                {
                    _nonSpecialPegs.Add(peg); //Previous pegs could have been already converted, add them as valid
                }
            }

            _lastHitResetPeg = null; //Indicate all pegs done resetting

            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.BOMBS_RESPAWN))
            { //Relic that respawns any dead bombs
                foreach (Bomb bomb in _bombs)
                {
                    if (bomb.CanResetBomb())
                    {
                        bomb.Reset(false);
                        numPegsReset += 1;
                    }             
                }
            }

            // Revived bombs count toward numPegsReset together with pegs. When nothing came back,
            // the damage relic and OnPegsRefreshed do not fire at all.
            if (numPegsReset > 0)
            {
                if (_relicManager.AttemptUseRelic(Relics.RelicEffect.REFRESH_DAMAGES_PEG_COUNT))
                { //Relic that deals damage to a targeted enemy
                    TargetingManager.OnDamageTargetedEnemy?.Invoke(numPegsReset);
                }

                OnPegsRefreshed?.Invoke(numPegsReset);
            }

            // This runs whether or not any peg was refreshed. It shuffles _allPegs as a side
            // effect of ApplyGoldToPegs.
            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.CREATE_GOLD_ON_REFRESH))
            { //Relic that creates gold after each turn (every time pegs are refreshed)
                ApplyGoldToPegs(2);
            }
        }

        public void BombsThrown() //Alert all bombs in the scene that this turn has finished, some bombs may have additional behaviors to process
        {
            foreach (Bomb bomb in _bombs)
            {
                bomb.BombsThrown();
            }
        }
        
        /// <summary>
        /// Always clears the hit count, then returns true only when the peg really came back this
        /// turn. A disabled peg that is not DESTROYED is revived, or, with the peg-to-bomb relic,
        /// may become a bomb instead, which does not count. A delayed-death peg counts only if it
        /// is destructible and was waiting for death. Crit and refresh pegs never take the
        /// delayed-death branch.
        /// </summary>
        protected bool ResetPeg(Peg peg, bool crit) //Resets peg and returns true if it could be refreshed, otherwise returns false
        {
            peg.ResetHitCount(); // reset hit count no matter what state the peg is in.
            if (peg.IsDisabled() && peg.pegType != Peg.PegType.DESTROYED)
            { //Disabled pegs cannot be refreshed, if they're not destroyed

                if (_relicManager.RelicEffectActive(Relics.RelicEffect.PEG_TO_BOMB) && peg.SupportsPegType(Peg.PegType.BOMB))
                { //Relic that converts dead pegs into bombs when refreshed
                    if (UnityEngine.Random.value < _relicManager.PEG_TO_BOMB_CHANCE)
                    { //Chance of conversion to bomb is PEG_TO_BOMB_CHANCE
                        _relicManager.AttemptUseRelic(Relics.RelicEffect.PEG_TO_BOMB);
                        peg.ConvertPegToType(Peg.PegType.BOMB);
                    }
                    else
                    {
                        peg.Reset(crit);
                        return true;
                    }
                }
                else
                { //Fine, we'll bring it back...
                    if (!peg.gameObject.activeInHierarchy)
                    {
                        peg.gameObject.SetActive(true);
                    }
                    peg.Reset(crit);
                    return true;
                }
            }
            else if (peg.IsDelayedDeath() && peg.pegType != Peg.PegType.CRIT && peg.pegType != Peg.PegType.RESET)
            { //Wait our turn to get killed
                bool hitDelayedDeath = !Peg.PegTypeIndestructible(peg.pegType) && peg.IsWaitingForDeath(); // destructible peg types that are waiting for death
                peg.Reset(crit);
                return hitDelayedDeath;
            }
            return false; //We were not able to reset this peg
        }

        /// <summary>
        /// Takes pegs only from the non-special pool, up to the smaller of the request and the pool
        /// size. Pegs that do not support BOMB are skipped without counting, so fewer bombs may be
        /// created.
        /// </summary>
        public void ConvertPegsToBombs(int numToConvert, bool rigged = false) //Turn pegs into bombs post game start
        {
            int count = Mathf.Min(numToConvert, _nonSpecialPegs.Count);
            _nonSpecialPegs.Shuffle();

            List<Peg> cachedPegsForBombConversion = new List<Peg>(); //Cached in order to avoid mucking foreach

            foreach (Peg nonSpecialPeg in _nonSpecialPegs)
            {
                if (count <= 0) //Break condition; we've converted all of the desired pegs!
                {
                    break;
                }

                if (nonSpecialPeg.SupportsPegType(Peg.PegType.BOMB)) //Convert pegs to bomb, verifying that peg to bomb is valid
                {
                    nonSpecialPeg.ConvertPegToType(Peg.PegType.BOMB);
                    if (rigged)
                    {
                        // This assumes converting to BOMB leaves a Bomb component on the peg or
                        // one of its children.
                        nonSpecialPeg.GetComponentInChildren<Bomb>().ConvertToRigged();
                    }
                    cachedPegsForBombConversion.Add(nonSpecialPeg); //Save peg until the foreach is finished to remove from the nonSpecialPegs list
                    count--;
                }
            }

            // The converted pegs are removed only after the loop, because removing them while
            // iterating over _nonSpecialPegs would throw.
            foreach (Peg peg in cachedPegsForBombConversion)
            {
                _nonSpecialPegs.Remove(peg);
            }
        }

        public int CountSpecialPegsOnBoard(Peg.PegType pegType) //Check how many instances of this peg type still exist on the Peg board
        {
            int numPegs = 0;
            foreach (Peg peg in _allPegs)
            {
                if (peg.pegType == pegType && !peg.IsDisabled())
                {
                    numPegs++;
                }
            }
            return numPegs;
        }

        public int CountShieldPegsOnBoard() //Check how many shields still exist on the Peg board
        {
            int numPegs = 0;
            foreach (Peg peg in _allPegs)
            {
                if (!peg.IsDisabled() && peg.shielded)
                {
                    numPegs++;
                }
            }
            return numPegs;

        }

        public void BreakAllShieldPegs()
        {
            foreach (Peg peg in _allPegs)
            {
                peg.BreakShieldPegImmediately();
            }
        }

        public void ConvertAllPegsToSpecialPeg(Peg.PegType type)
        {
            foreach (Peg peg in _allPegs)
            {
                if (!peg.IsDisabled())
                {
                    peg.ConvertPegToType(type);
                }
            }
        }

        /// <summary>
        /// Keeps the tracking lists in line with hits. A hit regular peg leaves the conversion
        /// pool. A hit crit or refresh peg leaves its list, so the next shuffle does not carry it
        /// over. Refresh pegs, and crit pegs under the crit-also-refresh relic, become the peg that
        /// ResetPegs skips.
        /// </summary>
        protected void HandlePegActivated(Peg.PegType type, Peg peg)
        {
            switch (type)
            {
                case Peg.PegType.REGULAR:
                    if (_nonSpecialPegs.Contains(peg))
                    {
                        _nonSpecialPegs.Remove(peg);
                    }
                    break;
                case Peg.PegType.CRIT:
                    if (_relicManager.RelicEffectActive(Relics.RelicEffect.CRIT_ALSO_REFRESH))
                    { //Relic that makes crit pegs refresh as well
                        _lastHitResetPeg = peg;
                    }
                    if (_critPegs.Contains(peg))
                    {
                        _critPegs.Remove(peg);
                    }
                    break;
                case Peg.PegType.RESET:
                    _lastHitResetPeg = peg;
                    if (_resetPegs.Contains(peg))
                    {
                        _resetPegs.Remove(peg);
                    }
                    break;

            }
        }
    }
}
