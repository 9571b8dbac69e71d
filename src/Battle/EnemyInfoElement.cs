using Battle.Enemies;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Battle
{
    public class EnemyInfoElement : MonoBehaviour, IPointerClickHandler
    {
        public delegate void EnemyInfoElementClicked(Enemy enemy);
        public static EnemyInfoElementClicked OnEnemyInfoElementClicked;
        
        [SerializeField]
        private Image _enemyImage;

        private Enemy _enemy;
        
        /// <summary>
        /// Mirrors the icon when the enemy sprite is flipped, so the preview faces the same way as
        /// the enemy.
        /// </summary>
        public void SetEnemy(Enemy enemy)
        {
            _enemy = enemy;
            _enemyImage.sprite = _enemy.DefaultInfoSprite;
            _enemyImage.color = _enemy.DefaultInfoSpriteColor;
            
            if (_enemy.GetComponent<SpriteRenderer>().flipX)
            {
                GetComponentInChildren<RectTransform>().localScale = new Vector3(-1,1,1);
            }
        }

        /// <summary>
        /// Asks for the shown enemy to be targeted; only an enemy on the field can be, a preview of
        /// one still to come names its prefab.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            EnemyManager enemyManager = FindObjectOfType<EnemyManager>();
            if (_enemy != null && enemyManager != null && enemyManager.Enemies.Contains(_enemy))
            {
                OnEnemyInfoElementClicked?.Invoke(_enemy);
            }
        }
    }
}
