using UnityEngine;

namespace Battle.Enemies
{
    public static class AnimatorUtils
    {
        /// <summary>Whether the animator's controller has a parameter of that name, of any type.</summary>
        public static bool HasParameter(Animator animator, string parameterName)
        {
            if (animator == null || string.IsNullOrEmpty(parameterName)) return false;
            foreach (AnimatorControllerParameter parameter in animator.parameters)
            {
                if (parameter.name == parameterName) return true;
            }
            return false;
        }
    }
}
