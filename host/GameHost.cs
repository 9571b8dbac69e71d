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
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Host
{
    public class GameHost
    {
        public const string FirstScene = "Init";

        private string _lastScene;

        /// <summary>Resets the engine, registers the scenes and builds the first scene (or the one named).</summary>
        public string Boot(string scene = null)
        {
            EngineLoop.Reset();
            HostScenes.Register();
            SceneManager.LoadNow(scene ?? FirstScene);
            EngineLoop.Step();
            return Changes();
        }

        /// <summary>Carries out one typed command and returns what it printed.</summary>
        public string Execute(string line)
        {
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            string arg = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
            var output = new StringBuilder();
            switch (words[0])
            {
                case "wait":
                    EngineLoop.Run(float.Parse(arg, CultureInfo.InvariantCulture));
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
                    return output.ToString();
            }
            output.Append(Changes());
            return output.ToString();
        }

        public bool Quit => Application.QuitRequested;

        private string Changes()
        {
            var output = new StringBuilder();
            string scene = SceneManager.GetActiveScene().name;
            if (scene != _lastScene)
            {
                output.AppendLine("scene " + scene);
                _lastScene = scene;
            }
            return output.ToString();
        }

        /// <summary>Finds an object by name or path, active or not.</summary>
        public static GameObject FindAny(string name)
        {
            GameObject go = GameObject.Find(name);
            if (go != null) return go;
            foreach (Transform t in Object.FindObjectsOfType<Transform>(true))
                if (t.gameObject.name == name) return t.gameObject;
            return null;
        }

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
                if (type.Assembly == typeof(Object).Assembly) continue;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    sb.AppendLine("  " + type.Name + "." + f.Name + ": " + Format(f.GetValue(c)));
                foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (!p.CanRead || p.GetIndexParameters().Length > 0) continue;
                    object value;
                    try { value = p.GetValue(c); } catch (Exception) { continue; }
                    sb.AppendLine("  " + type.Name + "." + p.Name + ": " + Format(value));
                }
            }
            return sb.ToString();
        }

        private static string Format(object value)
        {
            if (value == null) return "null";
            if (value is Object o) return o ? o.name : "null";
            if (value is string s) return s;
            if (value is IEnumerable e)
            {
                var parts = new List<string>();
                foreach (object item in e) { parts.Add(Format(item)); if (parts.Count > 20) break; }
                return "[" + string.Join(", ", parts) + "]";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
