/*
 * On each enable, reads the current class from the CruciballManager asset and swaps this object's
 * sprite and animator controller to that class's pair, so one object can present any of the four
 * classes. It needs an Animator and a SpriteRenderer on the same GameObject and the manager
 * reference assigned in the inspector. Because the switch runs in OnEnable, a class change takes
 * effect only the next time the object is enabled.
 */
using System;
using UnityEngine;
using Peglin.ClassSystem;

namespace Peglin
{
    public class PeglinClassAnimationSwitcher : MonoBehaviour
    {
        [Header("Parameters")]
        public RuntimeAnimatorController peglinAnimationController;
        public RuntimeAnimatorController balladinAnimationController;
        public RuntimeAnimatorController roundrelAnimationController;
        public RuntimeAnimatorController spinventorAnimationController;
        public Sprite peglinBaseSprite;
        public Sprite balladinBaseSprite;
        public Sprite roundrelBaseSprite;
        public Sprite spinventorBaseSprite;

        [Header("Scriptable Object Refs")]
        public Cruciball.CruciballManager cruciballManager;

        private void OnEnable()
        {
            Animator animator = GetComponent<Animator>();            
            SpriteRenderer renderer = GetComponent<SpriteRenderer>();

            switch (cruciballManager.currentClass)
            {
                // Any class value without its own case falls through to the Peglin sprite and
                // controller.
                default:
                case Class.Peglin:
                    renderer.sprite = peglinBaseSprite;
                    animator.runtimeAnimatorController = peglinAnimationController;
                    break;

                case Class.Balladin:
                    renderer.sprite = balladinBaseSprite;
                    animator.runtimeAnimatorController = balladinAnimationController;
                    break;

                case Class.Roundrel:
                    renderer.sprite = roundrelBaseSprite;
                    animator.runtimeAnimatorController = roundrelAnimationController;
                    break;

                case Class.Spinventor:
                    renderer.sprite = spinventorBaseSprite;
                    animator.runtimeAnimatorController = spinventorAnimationController;
                    break;
            }
        }
    }
}
