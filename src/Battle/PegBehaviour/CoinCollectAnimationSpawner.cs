/*
 * Plays a short jump animation for each collected coin, reusing objects from a pool on the same
 * GameObject. The spawner only listens for coin events while it is enabled.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class CoinCollectAnimationSpawner : MonoBehaviour
    {
        private ObjectPool _animObjectPool;

        private void Awake()
        {
            _animObjectPool = GetComponent<ObjectPool>();
        }

        private void OnEnable()
        {
            PegCoinOverlay.OnCoinCollected += SpawnCoinCollectAnim;
        }

        private void OnDisable()
        {
            PegCoinOverlay.OnCoinCollected -= SpawnCoinCollectAnim;
        }

        public void SpawnCoinCollectAnim(Vector3 pos)
        {
            GameObject coin = _animObjectPool.GetPooledObject();
            if (coin != null)
            {
                // DOKill stops any tween still running on a reused coin, so an old jump does not
                // keep moving it.
                coin.transform.DOKill();
                coin.transform.position = pos;
                coin.SetActive(true);
                
                // The coin hops one unit toward the fixed point (14, 10). For example, from (14,
                // 0) the direction is (0, 1) and it lands at (14, 1).
                Vector3 dir = (new Vector3(14, 10) - pos).normalized;
                coin.transform.DOJump(pos + dir, 0.8f, 1, 0.65f);
            }
        }
    }
}
