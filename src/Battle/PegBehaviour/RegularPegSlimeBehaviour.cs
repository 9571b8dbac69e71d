using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// Shows slime on a round peg as a sprite over it and maps slime types to sprites and physics
    /// materials. It sits on an inactive child of the peg until slime is applied.
    /// </summary>
    public class RegularPegSlimeBehaviour : MonoBehaviour
    {
        public Sprite slowSprite;
        public Sprite webSprite;
        public Sprite yolkSprite;
        public Sprite bouncySprite;
        public Sprite healSprite;
        public Sprite flameSprite;
        public PhysicsMaterial2D slowMaterial;
        public PhysicsMaterial2D yolkMaterial;
        public PhysicsMaterial2D bouncyMaterial;
        private PhysicsMaterial2D _defaultMaterial;
        private bool _defaultMaterialRead;
        private SpriteRenderer _renderer;

        private void Awake()
        {
            _renderer = GetComponent<SpriteRenderer>();
            ReadDefaultMaterial();
        }

        /// <summary>
        /// The peg's own material is read before any slime material replaces it: on waking, which
        /// the peg causes by activating this child before it sets a slime material, or on the
        /// first material request if that comes first.
        /// </summary>
        private void ReadDefaultMaterial()
        {
            if (_defaultMaterialRead)
            {
                return;
            }

            _defaultMaterialRead = true;
            foreach (Collider2D parentCollider in GetComponentsInParent<Collider2D>(true))
            {
                if (!parentCollider.isTrigger)
                {
                    _defaultMaterial = parentCollider.sharedMaterial;
                    return;
                }
            }
        }

        public void ApplySlime(Peg.SlimeType slimeType)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            if (_renderer != null)
            {
                _renderer.sprite = GetSpriteForSlimeType(slimeType);
                _renderer.enabled = true;
            }
        }

        public void StartSlimeDestruction()
        {
            gameObject.SetActive(false);
        }

        private Sprite GetSpriteForSlimeType(Peg.SlimeType slimeType)
        {
            switch (slimeType)
            {
                case Peg.SlimeType.Slow:
                    return slowSprite;
                case Peg.SlimeType.Web:
                    return webSprite;
                case Peg.SlimeType.Yolk:
                    return yolkSprite;
                case Peg.SlimeType.BouncySlime:
                    return bouncySprite;
                case Peg.SlimeType.HealSlime:
                    return healSprite;
                case Peg.SlimeType.FlameOverlay:
                    return flameSprite;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Web, heal and flame slime keep the peg's own material: web slows the ball in the ball's
        /// own code, and the other two do not change the bounce.
        /// </summary>
        public PhysicsMaterial2D GetMaterialForSlimeType(Peg.SlimeType slimeType)
        {
            ReadDefaultMaterial();
            switch (slimeType)
            {
                case Peg.SlimeType.Slow:
                    return slowMaterial != null ? slowMaterial : _defaultMaterial;
                case Peg.SlimeType.Yolk:
                    return yolkMaterial != null ? yolkMaterial : _defaultMaterial;
                case Peg.SlimeType.BouncySlime:
                    return bouncyMaterial != null ? bouncyMaterial : _defaultMaterial;
                default:
                    return _defaultMaterial;
            }
        }
    }
}
