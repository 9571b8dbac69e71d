using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// The sounds of one kind of enemy. The random getters give null when the list is empty.
    /// </summary>
    [CreateAssetMenu(menuName = "Battle/Enemy Sfx")]
    public class EnemySfx : ScriptableObject
    {
        public AudioClip MeleeAttackClip;
        public AudioClip RangedAttackClip;
        public AudioClip[] DamagedClips = new AudioClip[0];
        public AudioClip[] DeadClips = new AudioClip[0];
        public AudioClip[] SpecialClips = new AudioClip[0];

        public AudioClip GetRandomEnemyDamagedClip() => Pick(DamagedClips);
        public AudioClip GetRandomEnemyDeadClip() => Pick(DeadClips);
        public AudioClip GetRandomEnemySpecialClip() => Pick(SpecialClips);

        private static AudioClip Pick(AudioClip[] clips)
        {
            if (clips == null || clips.Length == 0) return null;
            return clips[Random.Range(0, clips.Length)];
        }
    }
}
