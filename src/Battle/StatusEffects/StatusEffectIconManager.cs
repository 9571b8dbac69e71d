/*
 * Keeps one icon object per active status effect type under this transform, and creates, updates
 * or destroys icons as intensities change. EffectData must be assigned before any icon is created,
 * because it supplies the sprites. OnStatusEffectCreated fires for each new icon. AddComponentToUI
 * attaches an extra component to an existing icon.
 */
using System.Collections.Generic;
using Battle.Enemies;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;

namespace Battle.StatusEffects
{
    public class StatusEffectIconManager : MonoBehaviour
    {
        [SerializeField] private GameObject _statusEffectIconPrefab;

        /// <summary>
        /// The dictionary is keyed by effect type, so each type has at most one icon.
        /// </summary>
        private Dictionary<StatusEffectType, StatusEffectIcon> _iconDictionary = new Dictionary<StatusEffectType, StatusEffectIcon>();
        public StatusEffectData EffectData { get; set; }

        public delegate void StatusEffectEvent(StatusEffectIcon icon);
        public StatusEffectEvent OnStatusEffectCreated;

        private void Awake()
        {
            // Clears any child objects on Awake so the empty dictionary matches what is on screen.
            transform.MMDestroyAllChildren();
        }

        public void UpdateStatusEffects(StatusEffect[] statusEffects)
        {
            Enemy enemy = GetComponent<Enemy>();
            // The guard only applies when this object has an Enemy component; others go on to
            // update normally.
            if (EffectData == null && enemy != null)
            {
                Debug.LogWarning("Attempting to assign status effect to Enemy with no access to EffectData. Enemy: " + GetComponentInParent<Enemy>().gameObject.name);
                return;
            }

            foreach (var statusEffect in statusEffects)
            {
                UpdateStatusEffect(statusEffect);
            }
        }

        public void UpdateStatusEffect(StatusEffect effect)
        {
            if (_iconDictionary.ContainsKey(effect.EffectType))
            {
                StatusEffectIcon icon = _iconDictionary[effect.EffectType];
                // Zero or negative intensity removes both the icon and its dictionary entry.
                if (effect.Intensity <= 0) // Remove
                {
                    Destroy(icon.gameObject);
                    _iconDictionary.Remove(effect.EffectType);
                    return;
                }
                icon.SetData(effect.Intensity);
            }
            else if (effect.Intensity > 0) // Add
            {
                StatusEffectIcon icon = Instantiate(_statusEffectIconPrefab, transform).GetComponent<StatusEffectIcon>();
                icon.SetData(EffectData.GetStatusEffectIcon(effect.EffectType), effect.Intensity, effect.EffectType);
                
                Canvas.ForceUpdateCanvases(); // Updates container layout by one frame

                _iconDictionary.Add(effect.EffectType, icon);

                // Listeners can use this to add behaviour, for example through AddComponentToUI
                // with the icon's effectType.
                OnStatusEffectCreated?.Invoke(icon);
            }
        }

        public void AddComponentToUI(System.Type type, StatusEffectType effectType)
        {
            // The dictionary indexer throws KeyNotFoundException if the type has no icon, so call
            // this only after that effect has been added.
            _iconDictionary[effectType].gameObject.AddComponent(type);
        }
    }
}
