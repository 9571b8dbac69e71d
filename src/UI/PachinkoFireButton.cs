using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The on-screen fire button, shown when firing needs a confirmation: clicking it fires the
    /// ball being aimed.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class PachinkoFireButton : MonoBehaviour
    {
        public static Action OnFireButtonPressed = () => { };

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(FirePressed);
        }

        private void FirePressed()
        {
            OnFireButtonPressed?.Invoke();
        }
    }
}
