/*
 * Declares an empty class with no fields, methods or behavior.
 */
using UnityEngine;

namespace Achievements
{
    public class AchievementUnlockerProvider
    {
    }
}
