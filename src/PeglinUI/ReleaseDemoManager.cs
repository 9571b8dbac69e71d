/*
 * Flips the static ReleaseDemoActive flag on every F7 press, then raises ReleaseDemoToggled so
 * listeners can read the new value.
 */
using System;
using UnityEngine;

namespace PeglinUI
{
    public class ReleaseDemoManager : MonoBehaviour
    {
        public static Action ReleaseDemoToggled;

        public static bool ReleaseDemoActive;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.F7))
            {
                ReleaseDemoActive = !ReleaseDemoActive;
                ReleaseDemoToggled?.Invoke();
            }
        }        
    }
}
