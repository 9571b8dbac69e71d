// Stand-in for the Dialogue System's DialogueManager (PixelCrushers.DialogueSystem): runs
// conversations from a JSON database the host loads. A line runs its "call", is shown as the
// current subtitle, then the conversation goes on to the first linked entry whose condition holds;
// linked entries spoken by the "Player" actor are responses that wait for Choose(n).
//
// Database: {"conversations":[{"title":"Scenario/Name","entries":[
//   {"id":0,"actor":"Narrator","text":"Hello [var=orb0]","links":[1,2]},
//   {"id":1,"actor":"Player","text":"Take it","condition":"player_has_egg == true",
//    "call":"DialogueRemoveFirstEgg","arg":"1","waitFor":"MenuClosed","links":[3]}, ...]}]}
// The first entry starts the conversation; an entry with no text shows no subtitle.
// "call" names a public method of a MonoBehaviour on an active object or of a live
// ScriptableObject, called with no argument or with "arg" converted to its parameter type
// (a UnityEngine.Object parameter is loaded from Resources by that path).
// "condition" is "VAR OP VALUE" with OP one of == ~= != < > <= >=; VALUE a number, true, false,
// nil or a "quoted" string. "waitFor" holds the conversation until Sequencer.Message(waitFor).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueManager
    {
        private const string PlayerActor = "Player";

        private static readonly Dictionary<string, ConversationData> _conversations = new Dictionary<string, ConversationData>();
        private static readonly List<string> _messages = new List<string>();
        private static ConversationData _conversation;
        private static EntryData _current;
        private static string _waitingFor;
        private static readonly List<EntryData> _responses = new List<EntryData>();
        private static int _runCount;

        static DialogueManager()
        {
            EngineLoop.TweenStep += (dt, unscaledDt) => DeliverMessages();
            // The loaded database is an asset and stays; a running conversation is state.
            EngineLoop.ResetAll += () => { End(); _messages.Clear(); };
        }

        public static bool isConversationActive => _conversation != null;

        /// <summary>The speaker of the line shown now (null when no conversation runs).</summary>
        public static string CurrentActor { get; private set; }

        /// <summary>The text of the line shown now, variables filled in.</summary>
        public static string CurrentLine { get; private set; }

        /// <summary>The texts of the responses waiting for Choose; empty when none are offered.</summary>
        public static List<string> CurrentResponses
        {
            get
            {
                var texts = new List<string>();
                foreach (EntryData response in _responses) texts.Add(FormatText(response.text));
                return texts;
            }
        }

        /// <summary>Adds the conversations of a JSON database; a conversation with the same title is replaced.</summary>
        public static void LoadDatabase(string json)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true };
            DatabaseData database = JsonSerializer.Deserialize<DatabaseData>(json, options);
            if (database?.conversations == null) return;
            foreach (ConversationData conversation in database.conversations)
                _conversations[conversation.title] = conversation;
        }

        public static void StartConversation(string title)
        {
            if (!_conversations.TryGetValue(title, out ConversationData conversation) || conversation.entries == null || conversation.entries.Count == 0)
            {
                Debug.LogWarning("Dialogue System: no conversation titled '" + title + "'");
                return;
            }
            End();
            _conversation = conversation;
            Run(conversation.entries[0]);
        }

        public static void StopConversation() => End();

        /// <summary>Picks response n (1-based, as the host's "choose N") and goes on from it.</summary>
        public static void Choose(int n)
        {
            if (_conversation == null || n < 1 || n > _responses.Count)
                throw new ArgumentOutOfRangeException(nameof(n), "No response " + n + " is offered.");
            EntryData chosen = _responses[n - 1];
            _responses.Clear();
            Run(chosen);
        }

        /// <summary>Re-checks the conditions of the responses on offer (variables may have changed).</summary>
        public static void UpdateResponses()
        {
            if (_conversation == null || _current == null || _responses.Count == 0) return;
            _responses.Clear();
            foreach (EntryData link in ValidLinks(_current))
                if (link.actor == PlayerActor) _responses.Add(link);
        }

        internal static void QueueMessage(string message) => _messages.Add(message);

        // Messages are acted on in the frame after they were sent, as a sequencer would.
        private static void DeliverMessages()
        {
            if (_messages.Count == 0) return;
            bool resume = _waitingFor != null && _messages.Contains(_waitingFor);
            _messages.Clear();
            if (!resume) return;
            _waitingFor = null;
            Continue(_current);
        }

        // Shows entries one after another until one waits for a message or for a response, or none follows.
        private static void Run(EntryData entry)
        {
            int run = ++_runCount;
            for (int steps = 0; entry != null; steps++)
            {
                if (steps > 10000) throw new InvalidOperationException("Dialogue System: conversation '" + _conversation.title + "' loops without waiting.");
                _current = entry;
                if (!string.IsNullOrEmpty(entry.call)) Call(entry.call, entry.arg);
                // The call may have stopped this conversation or started another one.
                if (run != _runCount) return;
                if (!string.IsNullOrEmpty(entry.text)) ShowLine(entry);
                if (run != _runCount) return;
                if (!string.IsNullOrEmpty(entry.waitFor))
                {
                    _waitingFor = entry.waitFor;
                    return;
                }
                entry = Next(entry);
            }
            if (_responses.Count == 0) End();
        }

        // Goes on to the next line, or offers the responses, or ends the conversation when nothing follows.
        private static void Continue(EntryData from)
        {
            EntryData next = Next(from);
            if (next != null) Run(next);
            else if (_responses.Count == 0) End();
        }

        // The first valid line spoken by someone other than the player; failing that, the valid
        // responses are put on offer (and null returned).
        private static EntryData Next(EntryData entry)
        {
            _responses.Clear();
            foreach (EntryData link in ValidLinks(entry))
            {
                if (link.actor != PlayerActor) return link;
                _responses.Add(link);
            }
            return null;
        }

        private static List<EntryData> ValidLinks(EntryData entry)
        {
            var links = new List<EntryData>();
            if (entry.links == null) return links;
            foreach (int id in entry.links)
            {
                EntryData linked = _conversation.entries.Find(e => e.id == id);
                if (linked == null) throw new InvalidOperationException("Dialogue System: conversation '" + _conversation.title + "' links to missing entry " + id);
                if (ConditionHolds(linked.condition)) links.Add(linked);
            }
            return links;
        }

        private static void ShowLine(EntryData entry)
        {
            CurrentActor = entry.actor;
            CurrentLine = FormatText(entry.text);
            var subtitle = new Subtitle(entry.actor, CurrentLine);
            foreach (DialogueSystemEvents events in UnityEngine.Object.FindObjectsOfType<DialogueSystemEvents>())
                events.conversationEvents.onConversationLine.Invoke(subtitle);
        }

        private static void End()
        {
            _runCount++;
            _conversation = null;
            _current = null;
            _waitingFor = null;
            _responses.Clear();
            CurrentActor = null;
            CurrentLine = null;
        }

        // [var=NAME] becomes the variable's value.
        private static string FormatText(string text)
        {
            if (text == null) return string.Empty;
            var sb = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                int start = text.IndexOf("[var=", i, StringComparison.Ordinal);
                int end = start < 0 ? -1 : text.IndexOf(']', start);
                if (start < 0 || end < 0)
                {
                    sb.Append(text, i, text.Length - i);
                    break;
                }
                sb.Append(text, i, start - i);
                sb.Append(DialogueLua.GetVariable(text.Substring(start + 5, end - start - 5)).asString);
                i = end + 1;
            }
            return sb.ToString();
        }

        private static readonly string[] Operators = { "==", "~=", "!=", "<=", ">=", "<", ">" };

        private static bool ConditionHolds(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition)) return true;
            foreach (string op in Operators)
            {
                int at = condition.IndexOf(op, StringComparison.Ordinal);
                if (at < 0) continue;
                Lua.Result variable = DialogueLua.GetVariable(condition.Substring(0, at).Trim());
                string literal = condition.Substring(at + op.Length).Trim();
                if (literal.Length >= 2 && literal[0] == '"' && literal[literal.Length - 1] == '"') literal = literal.Substring(1, literal.Length - 2);
                string actual = variable.asString;
                if (actual == "True" || actual == "False") actual = actual.ToLowerInvariant();
                bool numeric = float.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out float number)
                               && float.TryParse(actual, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
                float value = variable.asFloat;
                switch (op)
                {
                    case "==": return numeric ? value == number : actual == literal;
                    case "~=":
                    case "!=": return numeric ? value != number : actual != literal;
                    case "<=": return value <= number;
                    case ">=": return value >= number;
                    case "<": return value < number;
                    default: return value > number;
                }
            }
            throw new FormatException("Dialogue System: condition '" + condition + "' is not VAR OP VALUE");
        }

        // Calls the named public method on the first active MonoBehaviour, else live ScriptableObject, that has it.
        private static void Call(string method, string arg)
        {
            var targets = new List<object>();
            targets.AddRange(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>());
            targets.AddRange(UnityEngine.Object.FindObjectsOfType<ScriptableObject>());
            foreach (object target in targets)
            {
                foreach (MethodInfo candidate in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (candidate.Name != method) continue;
                    object[] args = Arguments(candidate.GetParameters(), arg);
                    if (args == null) continue;
                    candidate.Invoke(target, args);
                    return;
                }
            }
            Debug.LogError("Dialogue System: no active object has a public method '" + method + "'");
        }

        // The arguments for the parameters from the optional text argument, or null when they do not fit.
        private static object[] Arguments(ParameterInfo[] parameters, string arg)
        {
            int needed = arg == null ? 0 : 1;
            if (parameters.Length < needed) return null;
            var args = new object[parameters.Length];
            for (int p = 0; p < parameters.Length; p++)
            {
                if (p < needed) args[p] = Convert(arg, parameters[p].ParameterType);
                else if (parameters[p].IsOptional) args[p] = parameters[p].DefaultValue;
                else return null;
            }
            return args;
        }

        private static object Convert(string arg, Type type)
        {
            if (type == typeof(string)) return arg;
            if (type.IsEnum) return Enum.Parse(type, arg);
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                UnityEngine.Object asset = Resources.Load(arg);
                if (asset == null || !type.IsInstanceOfType(asset))
                    throw new InvalidOperationException("Dialogue System: no " + type.Name + " in Resources at '" + arg + "'");
                return asset;
            }
            return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }

        private class DatabaseData
        {
            public List<ConversationData> conversations;
        }

        private class ConversationData
        {
            public string title;
            public List<EntryData> entries;
        }

        private class EntryData
        {
            public int id;
            public string actor;
            public string text;
            public List<int> links;
            public string condition;
            public string call;
            public string arg;
            public string waitFor;
        }
    }
}
