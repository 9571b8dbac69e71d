// Resets the game's static state between boots, as a new start of the program would: the static
// fields of the game's assembly get back the values they had before the first boot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Host
{
    public static class StaticState
    {
        /// <summary>
        /// Null until the first Restore; holds each static field with a copy of its value from
        /// before the first boot.
        /// </summary>
        private static List<(FieldInfo field, object value)> _snapshot;

        /// <summary>
        /// The first call only records the snapshot, so the first boot runs on the assembly's own
        /// initial values. Each later call hands out a fresh copy, so the snapshot itself is never
        /// changed by play.
        /// </summary>
        public static void Restore()
        {
            if (_snapshot == null)
            {
                Snapshot();
                return;
            }
            foreach ((FieldInfo field, object value) in _snapshot)
            {
                // Readonly fields are not reassigned; their existing array, list or dictionary is
                // refilled in place. Other readonly values stay as they are.
                if (!field.IsInitOnly) field.SetValue(null, Copy(value));
                else if (field.GetValue(null) is Array array && value is Array savedArray) Array.Copy(savedArray, array, array.Length);
                else if (field.GetValue(null) is IList list && value is IList saved) { list.Clear(); foreach (object o in saved) list.Add(CopyItem(o)); }
                else if (field.GetValue(null) is IDictionary dict && value is IDictionary savedDict) { dict.Clear(); foreach (DictionaryEntry e in savedDict) dict[e.Key] = CopyItem(e.Value); }
            }
        }

        private static void Snapshot()
        {
            _snapshot = new List<(FieldInfo, object)>();
            foreach (Type type in typeof(MainMenuInit).Assembly.GetTypes())
            {
                // Open generic types have no static storage that can be read.
                if (type.IsGenericTypeDefinition) continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Constants have no storage to read or set.
                    if (field.IsLiteral) continue;
                    object value;
                    // A field whose read throws is left out and never restored.
                    try { value = field.GetValue(null); }
                    catch (Exception) { continue; }
                    _snapshot.Add((field, Copy(value)));
                }
            }
        }

        /// <summary>
        /// MemberwiseClone is protected, so it is reached by reflection; it makes shallow copies.
        /// </summary>
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // Collections are copied so that a restored field starts from its first contents; the game's
        // own plain objects in them (an achievement and its unlocked flag) are copied too.
        private static object Copy(object value)
        {
            // Arrays are cloned shallowly; their elements are not copied.
            if (value is Array array) return array.Clone();
            // Only exact Dictionary<,> and List<> are rebuilt. Keys are kept as they are, and only
            // values go through CopyItem.
            if (value is IDictionary dict && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                foreach (DictionaryEntry e in dict) copy[e.Key] = CopyItem(e.Value);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object o in list) copy.Add(CopyItem(o));
                return copy;
            }
            if (value is ICollection && value.GetType().IsGenericType)
            {
                Type t = value.GetType();
                Type def = t.GetGenericTypeDefinition();
                // These are rebuilt through their copy constructors; their items are not copied.
                // Any other object is shared with the snapshot.
                if (def == typeof(HashSet<>) || def == typeof(Stack<>) || def == typeof(Queue<>))
                    return Activator.CreateInstance(t, value);
            }
            return value;
        }

        /// <summary>
        /// Only the game's own reference-type objects are cloned. Unity objects, delegates, value
        /// types and objects from other assemblies are kept as they are.
        /// </summary>
        private static object CopyItem(object o) =>
            o != null && !o.GetType().IsValueType && o.GetType().Assembly == typeof(MainMenuInit).Assembly && !(o is UnityEngine.Object) && !(o is Delegate)
                ? CloneMethod.Invoke(o, null)
                : o;
    }
}
