using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PeglinUtils
{
    public static class SceneUtils
    {
        /// <summary>
        /// Every component of type T (an interface too) on the objects of the active scene,
        /// inactive ones included. Objects moved to another scene, such as the aim preview's
        /// copies, are left out.
        /// </summary>
        public static List<T> Find<T>()
        {
            var found = new List<T>();
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                found.AddRange(root.GetComponentsInChildren<T>(true));
            }

            return found;
        }
    }
}
