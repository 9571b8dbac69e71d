// Stand-in for Coffee UIEffect (Coffee.UIEffects): effect components on UI graphics. Nothing is
// drawn; they hold their values (effectFactor, 0 to 1) and their enabled state.
using UnityEngine;

namespace Coffee.UIEffects
{
    public class UIEffect : MonoBehaviour
    {
        [SerializeField] private float m_EffectFactor = 1f;

        public float effectFactor
        {
            get { return m_EffectFactor; }
            set { m_EffectFactor = Mathf.Clamp01(value); }
        }
    }

    public class UIShadow : MonoBehaviour
    {
    }

    public class UIFlip : MonoBehaviour
    {
    }
}
