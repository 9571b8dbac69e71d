// Stand-in for I2 Localization (I2.Loc.LocalizationManager): terms from a CSV text the host loads
// (first row "Key" then one column per language, written "English" or "English [en]"), a
// switchable current language, and {[NAME]} parameters filled from LocalizationParamsManagers.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        // term -> (language -> translation)
        private static readonly Dictionary<string, Dictionary<string, string>> _terms = new Dictionary<string, Dictionary<string, string>>();
        private static readonly List<string> _languages = new List<string>();
        private static readonly Dictionary<string, string> _codes = new Dictionary<string, string>();
        private static string _currentLanguage;
        private static string _currentLanguageCode;

        internal static readonly List<LocalizationParamsManager> GlobalParamManagers = new List<LocalizationParamsManager>();

        static LocalizationManager()
        {
            // The loaded terms are assets and stay; the chosen language and global parameters are state.
            EngineLoop.ResetAll += () =>
            {
                _currentLanguage = null;
                _currentLanguageCode = null;
                GlobalParamManagers.Clear();
            };
        }

        /// <summary>The current language; the first language loaded until one is set.</summary>
        public static string CurrentLanguage
        {
            get
            {
                if (_currentLanguage == null && _languages.Count > 0) return _languages[0];
                return _currentLanguage;
            }
        }

        public static string CurrentLanguageCode => _currentLanguage != null ? _currentLanguageCode : GetLanguageCode(CurrentLanguage);

        /// <summary>Reads terms from CSV text; terms and languages already loaded are kept or overwritten.</summary>
        public static void LoadCsv(string csvText)
        {
            List<List<string>> rows = ParseCsv(csvText);
            if (rows.Count == 0) return;
            List<string> header = rows[0];
            var columnLanguages = new string[header.Count];
            for (int col = 1; col < header.Count; col++)
            {
                string cell = header[col].Trim();
                string name = cell, code = cell;
                int open = cell.IndexOf('[');
                int close = cell.IndexOf(']');
                if (open >= 0 && close > open)
                {
                    name = cell.Substring(0, open).Trim();
                    code = cell.Substring(open + 1, close - open - 1).Trim();
                }
                columnLanguages[col] = name;
                if (!_languages.Contains(name)) _languages.Add(name);
                _codes[name] = code;
            }
            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
                if (!_terms.TryGetValue(row[0], out Dictionary<string, string> byLanguage))
                {
                    byLanguage = new Dictionary<string, string>();
                    _terms[row[0]] = byLanguage;
                }
                for (int col = 1; col < row.Count && col < header.Count; col++)
                    byLanguage[columnLanguages[col]] = row[col];
            }
        }

        /// <summary>
        /// The term in the current (or given) language; null when the term or its translation is
        /// missing. With applyParameters, {[NAME]} is filled from the LocalizationParamsManagers on
        /// localParametersRoot, then from the global ones. The right-to-left options change nothing
        /// here: no right-to-left language is loaded.
        /// </summary>
        public static string GetTranslation(string term, bool fixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            string language = overrideLanguage ?? CurrentLanguage;
            if (term == null || language == null) return null;
            if (!_terms.TryGetValue(term, out Dictionary<string, string> byLanguage)) return null;
            if (!byLanguage.TryGetValue(language, out string translation) || string.IsNullOrEmpty(translation)) return null;
            if (applyParameters) ApplyParams(ref translation, localParametersRoot);
            return translation;
        }

        /// <summary>Fills {[NAME]} from the global LocalizationParamsManagers.</summary>
        public static void ApplyLocalizationParams(ref string translation) => ApplyParams(ref translation, null);

        internal static void ApplyParams(ref string translation, GameObject root)
        {
            if (string.IsNullOrEmpty(translation) || !translation.Contains("{[")) return;
            var sources = new List<LocalizationParamsManager>();
            if (root != null) sources.AddRange(root.GetComponents<LocalizationParamsManager>());
            sources.AddRange(GlobalParamManagers);
            var sb = new StringBuilder();
            int i = 0;
            while (i < translation.Length)
            {
                int start = translation.IndexOf("{[", i, StringComparison.Ordinal);
                int end = start < 0 ? -1 : translation.IndexOf("]}", start + 2, StringComparison.Ordinal);
                if (start < 0 || end < 0)
                {
                    sb.Append(translation, i, translation.Length - i);
                    break;
                }
                sb.Append(translation, i, start - i);
                string name = translation.Substring(start + 2, end - start - 2);
                string value = null;
                foreach (LocalizationParamsManager source in sources)
                    if (source != null && (value = source.GetParameterValue(name)) != null) break;
                sb.Append(value ?? translation.Substring(start, end + 2 - start));
                i = end + 2;
            }
            translation = sb.ToString();
        }

        public static List<string> GetAllLanguages() => new List<string>(_languages);

        public static string GetLanguageCode(string language) =>
            language != null && _codes.TryGetValue(language, out string code) ? code : null;

        /// <summary>Switches the language and re-localizes every active Localize component.</summary>
        public static void SetLanguageAndCode(string languageName, string languageCode)
        {
            _currentLanguage = languageName;
            _currentLanguageCode = languageCode;
            LocalizeAll();
        }

        public static void LocalizeAll()
        {
            foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>())
                localize.OnLocalize();
        }

        // Fields separated by commas; a quoted field may hold commas, newlines and doubled quotes.
        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                    continue;
                }
                if (c == '"') { quoted = true; any = true; }
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); any = true; }
                else if (c == '\r') { }
                else if (c == '\n')
                {
                    if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
                    row = new List<string>();
                    field.Clear();
                    any = false;
                }
                else { field.Append(c); any = true; }
            }
            if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
