/*
 * Fires the animator's OrbAccepted trigger each time DialogueSystemScenario raises OnOrbAccepted,
 * subscribing only while the component is enabled.
 */
using MoreMountains.Tools;
using UnityEngine;
using LORVENEX.Scenarios;

namespace Scenarios.DoodadInteractions
{
    public class UpdateAnimatorFromScenarioEvent : MonoBehaviour
    {
        /// <summary>
        /// The hashed id is used to set the trigger, and the string form is used for the parameter
        /// check, which looks the parameter up by name.
        /// </summary>
        private static readonly int Accepted = Animator.StringToHash("OrbAccepted");
        private const string _orbAcceptedTrigger = "OrbAccepted";
        
        private Animator _animator;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        void OnEnable()
        {
            DialogueSystemScenario.OnOrbAccepted += OrbAccepted;
        }

        void OnDisable()
        {
            DialogueSystemScenario.OnOrbAccepted -= OrbAccepted;
        }

        void OrbAccepted()
        {
            // Animators without this trigger are skipped.
            if (_animator.MMHasParameterOfType(_orbAcceptedTrigger, AnimatorControllerParameterType.Trigger))
            {
                _animator.SetTrigger(Accepted);
            }
        }
    }
}
