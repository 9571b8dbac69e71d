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
        private static List<(FieldInfo field, object value)> _snapshot;

        public static void Restore()
        {
            if (_snapshot == null)
            {
                Snapshot();
                return;
            }
            foreach ((FieldInfo field, object value) in _snapshot)
            {
                if (!field.IsInitOnly) field.SetValue(null, Copy(value));
                else if (field.GetValue(null) is Array array && value is Array savedArray) Array.Copy(savedArray, array, array.Length);
                else if (field.GetValue(null) is IList list && value is IList saved) { list.Clear(); foreach (object o in saved) list.Add(o); }
                else if (field.GetValue(null) is IDictionary dict && value is IDictionary savedDict) { dict.Clear(); foreach (DictionaryEntry e in savedDict) dict[e.Key] = e.Value; }
            }
        }

        private static void Snapshot()
        {
            _snapshot = new List<(FieldInfo, object)>();
            foreach (Type type in typeof(MainMenuInit).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition) continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsLiteral) continue;
                    object value;
                    try { value = field.GetValue(null); }
                    catch (Exception) { continue; }
                    _snapshot.Add((field, Copy(value)));
                }
            }
        }

        // Collections are copied so that a restored field starts from its first contents.
        private static object Copy(object value)
        {
            if (value is Array array) return array.Clone();
            if (value is ICollection && value.GetType().IsGenericType)
            {
                Type t = value.GetType();
                Type def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>) || def == typeof(Dictionary<,>) || def == typeof(HashSet<>) || def == typeof(Stack<>) || def == typeof(Queue<>))
                    return Activator.CreateInstance(t, value);
            }
            return value;
        }
    }
}
