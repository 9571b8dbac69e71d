// The host: does the engine's part for the game's scripts. It registers the scenes that the code
// loads by name, builds the first one, runs the frame loop and carries out typed commands that stand
// in for the mouse, keyboard and controller.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// One instance remembers the scenes loaded since the last report, the last dialogue line it
    /// printed and how many logged errors it has reported, so that each output lists only what
    /// changed.
    /// </summary>
    public class GameHost
    {
        /// <summary>
        /// The default scene for Boot; Boot leaves its load out of the first report.
        /// </summary>
        public const string FirstScene = "Init";

        /// <summary>
        /// Filled by the sceneLoaded handler and emptied by Changes.
        /// </summary>
        private readonly List<string> _scenesLoaded = new List<string>();

        // The game's static state is recorded before any of its code runs.
        static GameHost() => StaticState.Restore();
        /// <summary>
        /// The last "actor: line" that was printed, or null when none was printed.
        /// </summary>
        private string _lastLine;
        /// <summary>
        /// Index into Debug.Errors of the next error to report.
        /// </summary>
        private int _errorsShown;

        /// <summary>Resets the engine, registers the scenes and builds the first scene (or the one named).</summary>
        public string Boot(string scene = null)
        {
            // The engine is reset and static state restored before the scenes are registered, so
            // nothing from an earlier boot carries into the load.
            EngineLoop.Reset();
            StaticState.Restore();
            HostScenes.Register();
            SceneManager.sceneLoaded += (loaded, mode) => _scenesLoaded.Add(loaded.name);
            SceneManager.LoadNow(scene ?? FirstScene);
            // One frame runs after the load, so the report already reflects the new scene.
            EngineLoop.Step();
            // Removes only the first occurrence of the first scene's name; a different scene named
            // in the call stays in the report.
            _scenesLoaded.Remove(FirstScene);
            return Changes();
        }

        /// <summary>Carries out one typed command and returns what it printed.</summary>
        public string Execute(string line)
        {
            // Splitting with a null separator splits on whitespace. arg is the rest of the trimmed
            // line, so "click Canvas/Play Button" keeps its inner space.
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            string arg = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
            var output = new StringBuilder();
            switch (words[0])
            {
                case "wait":
                    // "wait 1.5" passes 1.5 to EngineLoop.Run; the invariant culture makes the
                    // decimal point parse the same way on every machine.
                    EngineLoop.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                    break;
                case "click":
                case "select":
                {
                    GameObject target = FindAny(arg);
                    if (target == null) return "no object " + arg + "\n";
                    // "select" only moves the event system's selection; "click" also triggers the
                    // object.
                    if (words[0] == "select") HostEvents.Select(target);
                    else if (!Click(target)) output.AppendLine("not reachable: " + arg);
                    EngineLoop.Step();
                    break;
                }
                case "aim":
                    // "aim 3 -2" reads the second and third words as x and y.
                    HostInput.Pointer = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                    HostEvents.Aim();
                    EngineLoop.Step();
                    break;
                // A press is a down and an up with a frame after each, so code that polls input
                // sees the press and the release in separate frames.
                case "press":
                    Down(arg);
                    EngineLoop.Step();
                    Up(arg);
                    EngineLoop.Step();
                    break;
                case "hold":
                    Down(arg);
                    EngineLoop.Step();
                    break;
                case "release":
                    Up(arg);
                    EngineLoop.Step();
                    break;
                case "choose":
                    // A response index out of range returns early, without a frame and without the
                    // changes report.
                    try { DialogueManager.Choose(int.Parse(arg, CultureInfo.InvariantCulture)); }
                    catch (ArgumentOutOfRangeException) { return "no response " + arg + "\n"; }
                    EngineLoop.Step();
                    break;
                case "scene":
                    output.AppendLine("scene " + SceneManager.GetActiveScene().name);
                    break;
                case "show":
                    output.Append(Show(arg));
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    output.AppendLine("unknown command: " + words[0]);
                    // Returns before Changes, so pending scene, line and error reports are held
                    // until the next command.
                    return output.ToString();
            }
            output.Append(Changes());
            return output.ToString();
        }

        public bool Quit => Application.QuitRequested;

        /// <summary>A UI object gets the event system's click; a world object gets the mouse messages.</summary>
        private static bool Click(GameObject target)
        {
            // Anything under a Canvas goes through the event system. Only world objects are turned
            // away when inactive.
            if (target.GetComponentInParent<Canvas>() != null) return HostEvents.Click(target);
            if (!target.activeInHierarchy) return false;
            // The three messages are sent in the order a real click produces them;
            // DontRequireReceiver lets objects without these handlers pass quietly.
            foreach (string message in new[] { "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" })
                target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            return true;
        }

        // "mouse" is the pointer's button; any other name is an action or a key.
        private static void Down(string name)
        {
            if (name != "mouse") { HostInput.Press(name); return; }
            // PointerDown marks the frame of the press, and PointerHeld stays set until Up.
            HostInput.PointerDown = HostInput.PointerHeld = true;
        }

        private static void Up(string name)
        {
            if (name != "mouse") { HostInput.Release(name); return; }
            HostInput.PointerHeld = false;
            HostInput.PointerUp = true;
        }

        private string Changes()
        {
            var output = new StringBuilder();
            // Each scene loaded since the last command, a scene loaded again (a restart) too.
            foreach (string name in _scenesLoaded) output.AppendLine("scene " + name);
            _scenesLoaded.Clear();
            // null when no conversation is running. Comparing with _lastLine prints each line
            // once, and a change to null, when a conversation ends, prints nothing but resets the
            // record.
            string line = DialogueManager.isConversationActive ? DialogueManager.CurrentActor + ": " + DialogueManager.CurrentLine : null;
            if (line != _lastLine)
            {
                if (line != null)
                {
                    output.AppendLine("say " + line);
                    for (int i = 0; i < DialogueManager.CurrentResponses.Count; i++)
                        output.AppendLine("  " + (i + 1) + ". " + DialogueManager.CurrentResponses[i]);
                }
                _lastLine = line;
            }
            // Reports each error logged since the last call, using only its first line.
            for (; _errorsShown < Debug.Errors.Count; _errorsShown++)
                output.AppendLine("error " + Debug.Errors[_errorsShown].Split('\n')[0]);
            return output.ToString();
        }

        /// <summary>Finds an object by name or path, an active one first.</summary>
        public static GameObject FindAny(string name)
        {
            GameObject go = GameObject.Find(name);
            if (go != null) return go;
            // Falls back to every Transform, inactive ones included. A plain name or a path ending
            // matches, so "Panel/Button" finds "Canvas/Panel/Button". The first match found wins.
            foreach (Transform t in Object.FindObjectsOfType<Transform>(true))
                if (t.gameObject.name == name || Path(t).EndsWith("/" + name)) return t.gameObject;
            return null;
        }

        /// <summary>
        /// The full path from the root, for example Canvas/Panel/Button.
        /// </summary>
        private static string Path(Transform t) => t.parent == null ? t.gameObject.name : Path(t.parent) + "/" + t.gameObject.name;

        /// <summary>The object's active state, texts and the public state of its components.</summary>
        public static string Show(string name)
        {
            GameObject go = FindAny(name);
            if (go == null) return "no object " + name + "\n";
            var sb = new StringBuilder();
            sb.AppendLine(go.name + (go.activeInHierarchy ? " active" : " inactive"));
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is Transform) continue;
                Type type = c.GetType();
                foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.Name == "text" && p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0)
                        sb.AppendLine("  " + type.Name + ".text: " + p.GetValue(c));
                if (c is EventSystem eventSystem) sb.AppendLine("  selected: " + Format(eventSystem.currentSelectedGameObject));
                // Engine components report only their text; the game's own components also list
                // their public fields and their declared properties.
                if (type.Assembly == typeof(Object).Assembly) continue;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    sb.AppendLine("  " + type.Name + "." + f.Name + ": " + Format(f.GetValue(c)));
                foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (!p.CanRead || p.GetIndexParameters().Length > 0) continue;
                    object value;
                    // A getter that throws is skipped, so one bad property does not stop the rest.
                    try { value = p.GetValue(c); } catch (Exception) { continue; }
                    sb.AppendLine("  " + type.Name + "." + p.Name + ": " + Format(value));
                }
            }
            // The texts shown under it (a list's rows, a panel's labels), by their path from it.
            foreach (TMPro.TMP_Text text in go.GetComponentsInChildren<TMPro.TMP_Text>())
                if (text.gameObject != go && text.text.Length > 0)
                    sb.AppendLine("  " + Path(text.transform).Substring(Path(go.transform).Length + 1) + ": " + text.text);
            return sb.ToString();
        }

        private static string Format(object value)
        {
            if (value == null) return "null";
            // Uses Unity's overloaded bool test, so a destroyed object prints as null.
            if (value is Object o) return o ? o.name : "null";
            if (value is string s) return s;
            if (value is IEnumerable e)
            {
                var parts = new List<string>();
                // The check comes after the add, so at most 21 items are printed.
                foreach (object item in e) { parts.Add(Format(item)); if (parts.Count > 20) break; }
                return "[" + string.Join(", ", parts) + "]";
            }
            // Numbers use the invariant culture, so 1.5 prints the same on every machine.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
