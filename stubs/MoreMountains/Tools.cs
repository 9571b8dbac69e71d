// Stand-in for MoreMountains Tools (MoreMountains.Tools): the extension methods the code calls on
// transforms, vectors, lists and animators.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMTransformExtensions
    {
        /// <summary>Destroys every child of the transform (Object.Destroy, so at the end of the frame).</summary>
        public static void MMDestroyAllChildren(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(transform.GetChild(i).gameObject);
            }
        }
    }

    public static class MMVectorExtensions
    {
        /// <summary>Rotates the vector counterclockwise by the angle in degrees.</summary>
        public static Vector2 MMRotate(this Vector2 vector, float angleInDegrees)
        {
            float sin = Mathf.Sin(angleInDegrees * Mathf.Deg2Rad);
            float cos = Mathf.Cos(angleInDegrees * Mathf.Deg2Rad);
            return new Vector2(cos * vector.x - sin * vector.y, sin * vector.x + cos * vector.y);
        }
    }

    public static class MMListExtensions
    {
        /// <summary>Shuffles the list in place (Fisher-Yates with UnityEngine.Random).</summary>
        public static void MMShuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }

    public static class MMAnimatorExtensions
    {
        /// <summary>True when the animator has a parameter of that name and type.</summary>
        public static bool MMHasParameterOfType(this Animator self, string name, AnimatorControllerParameterType type)
        {
            if (self == null || string.IsNullOrEmpty(name))
            {
                return false;
            }

            foreach (AnimatorControllerParameter parameter in self.parameters)
            {
                if (parameter.type == type && parameter.name == name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
