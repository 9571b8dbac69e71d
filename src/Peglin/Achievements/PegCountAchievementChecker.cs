/*
 * Counts peg hits between attack starts. Each attack start first checks the previous shot's total
 * against 1000, unlocking the many-pegs achievement if the total reached it, and then zeroes the
 * count. So 1200 hits unlock when the following attack begins, while 999 are simply reset.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class PegCountAchievementChecker : MonoBehaviour
    {
        private static readonly int PEGS_FOR_ACHIEVEMENT = 1000;

        private int _pegCounter;
        
        void OnEnable()
        {
            Peg.OnPegHit += CountUp;
            BattleController.OnAttackStarted += Reset;
        }
        void OnDisable()
        {
            Peg.OnPegHit -= CountUp;
            BattleController.OnAttackStarted -= Reset;
        }

        void CountUp(Peg.PegType pegType, Peg peg)
        {
            _pegCounter++;
        }

        void Reset()
        {
            if(_pegCounter >= PEGS_FOR_ACHIEVEMENT)
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementData.AchievementId.HIT_X_PEGS_IN_ONE_SHOT]);
            }
            _pegCounter = 0;
        }
    }
}
