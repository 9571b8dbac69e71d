/*
 * While enabled, counts consecutive hits on pegs whose slimeType is not None, restarting the count
 * on an unslimed hit or when an attack starts, and unlocks the slime-bounce achievement when the
 * streak reaches five.
 */
using Peglin.Achievements;
using UnityEngine;

namespace Achievements
{
    public class SlimeHitsAchievementChecker : MonoBehaviour
    {
        private static readonly int SLIME_HITS_IN_A_ROW_FOR_ACHIEVEMENT = 5;

        private int _slimeCounter;

        private void OnEnable()
        {
            Peg.OnPegHit += CountUp;
            BattleController.OnAttackStarted += Reset;
        }

        private void OnDisable()
        {
            Peg.OnPegHit -= CountUp;
            BattleController.OnAttackStarted -= Reset;
        }

        private void CountUp(Peg.PegType pegType, Peg peg)
        {
            if(peg.slimeType == Peg.SlimeType.None){
                _slimeCounter = 0;
                return;
            }

            _slimeCounter++;
            // Equality rather than >= unlocks once per streak, on its fifth hit; later hits in the
            // same streak pass by.
            if(_slimeCounter == SLIME_HITS_IN_A_ROW_FOR_ACHIEVEMENT){
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementData.AchievementId.MULTIPLE_SLIME_BOUNCES]);
            }
        }

        private void Reset(){
            _slimeCounter = 0;
        }
    }
}
