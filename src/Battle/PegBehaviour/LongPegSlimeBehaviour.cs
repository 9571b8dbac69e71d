/*
 * Shows a coloured slime layer over a long peg and maps each slime type to a display colour and a
 * physics material. ApplySlime activates the object if needed and tints its mesh, and
 * StartSlimeDestruction simply hides it. The parent collider's material is read on Awake so that
 * heal slime can map back to it.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class LongPegSlimeBehaviour : MonoBehaviour
    {
        public PhysicsMaterial2D slowMaterial;
        public PhysicsMaterial2D yolkMaterial;
        public PhysicsMaterial2D bouncyMaterial;
        public PhysicsMaterial2D healMaterial;
        PhysicsMaterial2D _defaultMaterial;
        public Color enemyColor = Color.red;
        public Color yolkColor = Color.yellow;
        public Color bounceColor = Color.magenta;
        public Color healColor = Color.green;
        MeshRenderer _meshRenderer;
        public float scaleMod = 1.02f;

        private void Awake()
        {
            _meshRenderer = GetComponent<MeshRenderer>();
            // This is read once, so it holds whatever material the parent collider had at Awake.
            _defaultMaterial = GetComponentInParent<Collider2D>().sharedMaterial;
        }

        public void ApplySlime(Peg.SlimeType slimeType)
        {
            if(!gameObject.activeInHierarchy)
            {
                // Activation comes before tinting, so a hidden slime becomes visible again when
                // slime is applied.
                gameObject.SetActive(true);
            }

            // Reading .material gives this renderer its own material instance, so the tint does
            // not change other meshes that share the asset.
            _meshRenderer.material.color = GetColorForSlimeType(slimeType);
        }

        public void StartSlimeDestruction()
        {
            gameObject.SetActive(false);
        }

        public Color GetColorForSlimeType(Peg.SlimeType slimeType)
        {
            switch (slimeType)
            {
                case Peg.SlimeType.Slow:
                    // Slow slime uses the colour field named enemyColor.
                    return enemyColor;
                case Peg.SlimeType.Yolk:
                    return yolkColor;
                case Peg.SlimeType.BouncySlime:
                    return bounceColor;
                case Peg.SlimeType.HealSlime:
                    return healColor;
                default:
                    // Any other type, including None, is shown in white.
                    return Color.white;
            }
        }

        public PhysicsMaterial2D GetMaterialForSlimeType(Peg.SlimeType slimeType)
        {
            switch (slimeType)
            {
                case Peg.SlimeType.Slow:
                    return slowMaterial;
                case Peg.SlimeType.Yolk:
                    return yolkMaterial;
                case Peg.SlimeType.BouncySlime:
                    return bouncyMaterial;
                case Peg.SlimeType.HealSlime:
                    // HealSlime has no material of its own and returns the collider's original
                    // material.
                    return _defaultMaterial;
                default:
                    // Any other type logs a warning and returns null, so callers must cope with a
                    // missing material.
                    Debug.LogWarning("Material requested for unknown slime type: " + slimeType);
                    return null;
            }
        }
    }
}
