// Stand-in for the post-processing stack (UnityEngine.Rendering.PostProcessing): a volume's profile
// holds effect settings (a vignette with its intensity) as values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public partial class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile;
    }

    public partial class PostProcessProfile : ScriptableObject
    {
        [SerializeField] private List<PostProcessEffectSettings> _settings = new List<PostProcessEffectSettings>();

        /// <summary>Adds a new effect of the type to the profile (the host builds profiles this way).</summary>
        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            T effect = ScriptableObject.CreateInstance<T>();
            _settings.Add(effect);
            return effect;
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings effect in _settings)
            {
                if (effect is T found)
                {
                    outSetting = found;
                    return true;
                }
            }
            outSetting = null;
            return false;
        }
    }

    public partial class PostProcessEffectSettings : ScriptableObject
    {
    }

    public partial class Vignette : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
    }

    [Serializable]
    public partial class FloatParameter
    {
        public float value;
    }
}
