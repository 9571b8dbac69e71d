// Stand-in for the Dialogue System's Lua variables (PixelCrushers.DialogueSystem.DialogueLua, Lua.Result):
// a table of named values that conversations read in their conditions and [var=NAME] text.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueLua
    {
        private static readonly Dictionary<string, object> _variables = new Dictionary<string, object>();

        static DialogueLua()
        {
            EngineLoop.ResetAll += () => _variables.Clear();
        }

        public static void SetVariable(string variable, object value) => _variables[variable] = value;

        /// <summary>The variable's value; an unset one is nil.</summary>
        public static Lua.Result GetVariable(string variable) =>
            new Lua.Result(_variables.TryGetValue(variable, out object value) ? value : null);
    }

    public static class Lua
    {
        public struct Result
        {
            private readonly object _value;

            public Result(object value) { _value = value; }

            /// <summary>The value as text; nil reads "nil", numbers use the invariant culture.</summary>
            public string asString => _value == null ? "nil" : Convert.ToString(_value, CultureInfo.InvariantCulture);

            public float asFloat
            {
                get
                {
                    if (_value is bool b) return b ? 1f : 0f;
                    if (_value is string s) return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;
                    return _value == null ? 0f : Convert.ToSingle(_value, CultureInfo.InvariantCulture);
                }
            }

            public int asInt => (int)asFloat;

            public bool asBool => _value is bool b ? b : _value is string s ? string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) : _value != null && asFloat != 0f;
        }
    }
}
