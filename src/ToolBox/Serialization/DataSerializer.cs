/*
 * Holds each store in memory as a dictionary from entry key to a JSON object, so callers read and
 * change saved data without touching disk until Write runs. Every accessor goes through Entries,
 * which calls EnsureLoaded first, so the files are read and migrated before the first lookup. Load
 * and FetchAllData build a fresh object from the stored JSON on each call, and Save replaces the
 * stored JSON for the object's Name. Serialize and Deserialize walk fields recursively through
 * FieldsToJson/ToJson and FieldsFromJson/FromJson, and a shared depth count cuts off deep nesting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Saving;
using UnityEngine;

namespace ToolBox.Serialization
{
    /// <summary>
    /// Keeps the two save stores, BASE (kept across runs) and RUN (the run in progress), each a
    /// file under Application.persistentDataPath holding a version and the saved entries by key.
    /// An entry records its type's name and its serialized fields, so it loads back as the
    /// subclass that saved it. Both files are read on first use; a file that cannot be read is
    /// backed up and the corruption flag is raised, and files of an older version are migrated.
    /// </summary>
    public static class DataSerializer
    {
        public enum SaveType
        {
            BASE,
            RUN
        }

        /// <summary>
        /// The version written into both files. A file without a version counts as 1.0.
        /// </summary>
        public static readonly Version CurrentVersion = new Version(1, 1);
        /// <summary>
        /// Given to a file that parses but has no "version" property, so it still counts as older
        /// than CurrentVersion and gets migrated.
        /// </summary>
        private static readonly Version UnversionedFile = new Version(1, 0);

        private const string BASE_FILE = "save_base.json";
        private const string RUN_FILE = "save_run.json";
        private const string BACKUP_EXTENSION = ".bak";
        /// <summary>
        /// Each field and each array or list element adds one level. A top-level field is at depth
        /// 1, and an element of an array field is at depth 2. Past 10, ToJson writes null and
        /// FromJson returns the type's default.
        /// </summary>
        private const int MAX_DEPTH = 10;

        /// <summary>
        /// AllowNamedFloatingPointLiterals lets NaN and Infinity floats be written and read back as
        /// the strings "NaN" and "Infinity". The relaxed encoder leaves non-ASCII text unescaped.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        /// <summary>
        /// The stores keep JSON, not live objects. Changing a loaded object therefore has no effect
        /// on the store until Save is called with it.
        /// </summary>
        private static Dictionary<string, JsonObject> _baseEntries;
        private static Dictionary<string, JsonObject> _runEntries;
        /// <summary>
        /// The persistentDataPath the stores were read from. It is null until the first read.
        /// </summary>
        private static string _loadedFrom;

        public static T Load<T>(string key, SaveType type) where T : SaveObjectData
        {
            // The key is missing, so the result is null.
            if (!Entries(type).TryGetValue(key, out JsonObject entry))
            {
                return null;
            }
            // This is also null when the entry's type no longer resolves or is not a T.
            return Deserialize(entry, type) as T;
        }

        public static T[] FetchAllData<T>(SaveType type) where T : SaveObjectData
        {
            List<T> found = new List<T>();
            // Entries that do not deserialize as T, including entries of unknown types, are
            // skipped.
            foreach (JsonObject entry in new List<JsonObject>(Entries(type).Values))
            {
                if (Deserialize(entry, type) is T data)
                {
                    found.Add(data);
                }
            }
            return found.ToArray();
        }

        public static bool HasKey(string key, SaveType type)
        {
            return Entries(type).ContainsKey(key);
        }

        /// <summary>
        /// Moves the base file aside and starts the base store empty, so the defaults saved next
        /// replace it.
        /// </summary>
        public static void BackupBaseFile()
        {
            // Loading first sets _loadedFrom, so no later first use reads the files again and
            // replaces the empty store set below.
            EnsureLoaded();
            // BackUp also raises the corruption flag, so the title screen's notice appears.
            BackUp(FilePath(SaveType.BASE));
            _baseEntries = new Dictionary<string, JsonObject>();
        }

        internal static void Save(SaveObjectData data)
        {
            // Only the in-memory store changes here. Nothing reaches disk until Write runs for
            // this SaveType.
            Entries(data.SaveType)[data.Name] = Serialize(data);
        }

        internal static void Delete(string key, SaveType type)
        {
            Entries(type).Remove(key);
        }

        internal static bool HasData(SaveType type)
        {
            return Entries(type).Count > 0;
        }

        /// <summary>
        /// Writes the store to its file with the current version.
        /// </summary>
        internal static void Write(SaveType type)
        {
            JsonObject entries = new JsonObject();
            foreach (KeyValuePair<string, JsonObject> pair in Entries(type))
            {
                // A JsonNode can belong to only one parent, so the stored entries are cloned and
                // the store keeps its own nodes.
                entries[pair.Key] = pair.Value.DeepClone();
            }
            JsonObject root = new JsonObject
            {
                ["version"] = CurrentVersion.ToString(),
                ["entries"] = entries
            };
            string path = FilePath(type);
            string temporary = path + ".tmp";
            // Writing to a .tmp file and then moving it over the target means a write that fails
            // partway leaves the previous file intact.
            File.WriteAllText(temporary, root.ToJsonString(Options));
            File.Move(temporary, path, true);
        }

        /// <summary>
        /// Empties the run store and removes its file.
        /// </summary>
        internal static void ClearRun()
        {
            Entries(SaveType.RUN).Clear();
            string path = FilePath(SaveType.RUN);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Reads the run store again from its file.
        /// </summary>
        internal static void ReloadRun()
        {
            EnsureLoaded();
            // EnsureLoaded runs first so that a later lookup does not reread both files over this
            // result. Read can still back up an unreadable run file and raise the flag, but no
            // migration runs here.
            _runEntries = Read(SaveType.RUN, out _);
        }

        /// <summary>
        /// Reads both files the first time they are needed (again when the save folder changes).
        /// When the older of them predates CurrentVersion, the migrations run once and both are
        /// written back with the current version.
        /// </summary>
        internal static void EnsureLoaded()
        {
            string folder = Application.persistentDataPath;
            // Read the files only once per folder.
            if (_loadedFrom == folder)
            {
                return;
            }
            _loadedFrom = folder;
            // The flag is cleared before reading, so it reports only this load. BackUp raises it
            // again if either file is unreadable.
            SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted = false;
            _baseEntries = Read(SaveType.BASE, out Version baseVersion);
            _runEntries = Read(SaveType.RUN, out Version runVersion);

            // Picks the older of the two versions and ignores any file that is missing or
            // unreadable. For example, base 1.1 with run 1.0 gives 1.0. A missing base file with
            // run 1.0 also gives 1.0. When both files are missing, the result is null.
            Version from = baseVersion;
            if (from == null || (runVersion != null && runVersion < from))
            {
                from = runVersion;
            }
            // When both files are already 1.1, or neither exists, nothing is migrated or
            // rewritten.
            if (from != null && from < CurrentVersion)
            {
                Debug.Log($"Save files are version {from}, migrating to {CurrentVersion}...");
                MigrationManager.CheckAndRunMigrations(from);
                // Only files that were read are written back, so migrating never creates a file
                // that was not there.
                if (baseVersion != null)
                {
                    Write(SaveType.BASE);
                }
                if (runVersion != null)
                {
                    Write(SaveType.RUN);
                }
            }
        }

        private static Dictionary<string, JsonObject> Entries(SaveType type)
        {
            EnsureLoaded();
            // Any access through here loads both stores first.
            return type == SaveType.BASE ? _baseEntries : _runEntries;
        }

        private static string FilePath(SaveType type)
        {
            return Path.Combine(Application.persistentDataPath, type == SaveType.BASE ? BASE_FILE : RUN_FILE);
        }

        /// <summary>
        /// The file's entries, and its version (null when there is no file). A file that cannot be
        /// read is backed up, flagged as corrupted and read as empty.
        /// </summary>
        private static Dictionary<string, JsonObject> Read(SaveType type, out Version version)
        {
            Dictionary<string, JsonObject> entries = new Dictionary<string, JsonObject>();
            version = null;
            string path = FilePath(type);
            if (!File.Exists(path))
            {
                return entries;
            }

            try
            {
                // A parse error throws JsonException. A root that is not an object becomes null
                // and fails the check below.
                JsonObject root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
                JsonObject saved = root?["entries"] as JsonObject;
                if (saved == null)
                {
                    throw new FormatException("no entries");
                }
                foreach (KeyValuePair<string, JsonNode> pair in saved)
                {
                    JsonObject entry = pair.Value as JsonObject;
                    // A single entry without a "type" value makes the whole file count as
                    // unreadable, not just that entry.
                    if (entry == null || !(entry["type"] is JsonValue))
                    {
                        throw new FormatException("entry " + pair.Key + " has no type");
                    }
                    // Cloning detaches each entry from the parsed document, so the stored node has
                    // no parent.
                    entries[pair.Key] = (JsonObject)entry.DeepClone();
                }
                // A version that is not a string, or not a valid version, throws
                // InvalidOperationException, FormatException, ArgumentException or
                // OverflowException. All of these are caught below.
                version = root["version"] != null ? Version.Parse(root["version"].GetValue<string>()) : UnversionedFile;
                return entries;
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException || e is ArgumentException || e is OverflowException)
            {
                Debug.LogError($"Save file {path} could not be read ({e.Message}), backing it up...");
                // With a null version, an unreadable file is neither a migration source nor
                // written back by EnsureLoaded.
                version = null;
                BackUp(path);
                return new Dictionary<string, JsonObject>();
            }
        }

        private static void BackUp(string path)
        {
            if (File.Exists(path))
            {
                // Overwrites any earlier backup, so only the most recent one is kept.
                File.Move(path, path + BACKUP_EXTENSION, true);
            }
            // The flag is raised even when no file existed to move.
            SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted = true;
        }

        #region Fields

        private static JsonObject Serialize(SaveObjectData data)
        {
            Type type = data.GetType();
            // The type is stored as its full name plus its assembly name, which Type.GetType can
            // resolve outside the calling assembly.
            return new JsonObject
            {
                ["type"] = type.FullName + ", " + type.Assembly.GetName().Name,
                ["fields"] = FieldsToJson(data, type, 0)
            };
        }

        /// <summary>
        /// Null when the saved type no longer exists.
        /// </summary>
        private static SaveObjectData Deserialize(JsonObject entry, SaveType store)
        {
            // Read guarantees that "type" is a JSON value. Entries written by Serialize store it
            // as a string.
            string typeName = entry["type"].GetValue<string>();
            Type type = Type.GetType(typeName, false);
            // Abstract types and types not derived from SaveObjectData are also skipped, and the
            // entry stays in the store untouched.
            if (type == null || type.IsAbstract || !typeof(SaveObjectData).IsAssignableFrom(type))
            {
                Debug.LogWarning("Save entry of unknown type " + typeName + " skipped.");
                return null;
            }
            SaveObjectData data = (SaveObjectData)Create(type);
            // A missing "fields" object reads as empty, which leaves every field as Create made
            // it.
            FieldsFromJson(data, type, entry["fields"] as JsonObject ?? new JsonObject(), 0);
            // The store the entry was read from decides the SaveType, so a later Save writes it
            // back to that same store.
            data.SaveType = store;
            return data;
        }

        /// <summary>
        /// The fields the engine would serialize: public or [SerializeField], not static, readonly
        /// or [NonSerialized], of a type that can be written to a file.
        /// </summary>
        private static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            // Walking up the base classes picks up inherited private [SerializeField] fields.
            // DeclaredOnly keeps public inherited fields from being listed twice.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // IsInitOnly marks readonly fields, and IsNotSerialized marks [NonSerialized]
                    // fields.
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!CanSerialize(f.FieldType)) continue;
                    fields.Add(f);
                }
            }
            return fields;
        }

        private static bool IsLeaf(Type t)
        {
            // Leaf values go straight through JsonSerializer. With these Options, enums are
            // written as their numbers.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool CanSerialize(Type t)
        {
            if (IsLeaf(t)) return true;
            // Only one-dimensional arrays qualify, so int[,] and similar types are left out.
            if (t.IsArray) return t.GetArrayRank() == 1 && CanSerialize(t.GetElementType());
            if (IsList(t)) return CanSerialize(t.GetGenericArguments()[0]);
            // Engine object references and delegates cannot be written to a file, so such fields
            // are left out.
            if (typeof(UnityEngine.Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsInterface || t.IsAbstract || t.IsPointer || t.IsGenericTypeDefinition) return false;
            if (typeof(IDictionary).IsAssignableFrom(t)) return false;
            // Structs are always accepted. Classes are accepted only when marked [Serializable].
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static JsonObject FieldsToJson(object obj, Type type, int depth)
        {
            JsonObject json = new JsonObject();
            foreach (FieldInfo f in SerializedFields(type))
            {
                // The field name is the JSON key. A renamed field finds no saved value on load and
                // keeps its default.
                json[f.Name] = ToJson(f.GetValue(obj), f.FieldType, depth + 1);
            }
            return json;
        }

        private static JsonNode ToJson(object value, Type type, int depth)
        {
            // A null value is written as JSON null and reads back as the type's default.
            if (value == null || depth > MAX_DEPTH)
            {
                return null;
            }
            if (IsLeaf(type))
            {
                return JsonSerializer.SerializeToNode(value, type, Options);
            }
            if (type.IsArray || IsList(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                JsonArray array = new JsonArray();
                // Arrays and List<T> both implement IList, so one loop handles both.
                foreach (object item in (IList)value)
                {
                    array.Add(ToJson(item, element, depth + 1));
                }
                return array;
            }
            // Depth is not raised here because FieldsToJson adds one for each field.
            return FieldsToJson(value, type, depth);
        }

        private static void FieldsFromJson(object obj, Type type, JsonObject json, int depth)
        {
            foreach (FieldInfo f in SerializedFields(type))
            {
                // Fields absent from the JSON are left as they are, keeping initializer values or
                // zeros.
                if (json.TryGetPropertyValue(f.Name, out JsonNode value))
                {
                    f.SetValue(obj, FromJson(value, f.FieldType, depth + 1));
                }
            }
        }

        private static object FromJson(JsonNode node, Type type, int depth)
        {
            if (node == null || depth > MAX_DEPTH)
            {
                // A value type gets its zero instance, so a null int reads as 0. A reference type
                // gets null.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (IsLeaf(type))
            {
                return node.Deserialize(type, Options);
            }
            if (type.IsArray)
            {
                JsonArray items = node.AsArray();
                Type element = type.GetElementType();
                // The array is sized from the saved element count, not from any declared length.
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(FromJson(items[i], element, depth + 1), i);
                }
                return array;
            }
            if (IsList(type))
            {
                Type element = type.GetGenericArguments()[0];
                // Creates an empty List<T> of the field's element type.
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonNode item in node.AsArray())
                {
                    list.Add(FromJson(item, element, depth + 1));
                }
                return list;
            }
            object obj = Create(type);
            FieldsFromJson(obj, type, node.AsObject(), depth);
            return obj;
        }

        /// <summary>
        /// Saved classes need no parameterless constructor: without one, the fields not in the
        /// file keep their zero values.
        /// </summary>
        private static object Create(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            // A parameterless constructor is used when one exists, public or not, so its field
            // initializers run before the file's values overwrite them.
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            // GetUninitializedObject runs no constructor and no field initializers, so every field
            // starts zeroed.
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        #endregion
    }
}
