// Stand-in for I2 Localization (I2.Loc.LocalizationManager, ScriptLocalization): reads the game's
// terms file Resources/I2Languages.csv (a Key column, then one column per language) and answers
// terms in the current language, which is kept in PlayerPrefs.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        const string LanguageKey = "I2 Language";
        static List<string> languages;
        static Dictionary<string, List<string>> terms;

        /// <summary>
        /// Reads the terms file again.
        /// </summary>
        public static void UpdateSources()
        {
            List<List<string>> rows = ParseCsv(Resources.Load<TextAsset>("I2Languages").text);
            languages = rows[0].GetRange(1, rows[0].Count - 1);
            terms = new Dictionary<string, List<string>>();
            for (int i = 1; i < rows.Count; i++)
            {
                if (rows[i][0].Length > 0)
                    terms[rows[i][0]] = rows[i];
            }
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            Load();
            return new List<string>(languages);
        }

        /// <summary>
        /// The chosen language, or the file's first one; only a language of the file can be set.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                Load();
                string language = PlayerPrefs.GetString(LanguageKey);
                return languages.Contains(language) ? language : languages[0];
            }
            set
            {
                Load();
                if (languages.Contains(value))
                    PlayerPrefs.SetString(LanguageKey, value);
            }
        }

        /// <summary>
        /// The term's text in the current language; empty for an unknown term.
        /// </summary>
        internal static string GetTranslation(string term)
        {
            Load();
            List<string> row;
            if (term == null || !terms.TryGetValue(term, out row))
                return string.Empty;
            int column = languages.IndexOf(CurrentLanguage) + 1;
            return column < row.Count ? row[column] : string.Empty;
        }

        static void Load()
        {
            if (terms == null)
                UpdateSources();
        }

        /// <summary>
        /// Splits CSV text into rows of cells; quoted cells may hold commas, line breaks and "".
        /// </summary>
        static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"')
                        cell.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        cell.Append(text[++i]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',')
                {
                    row.Add(cell.ToString());
                    cell.Clear();
                }
                else if (c == '\n')
                {
                    row.Add(cell.ToString());
                    cell.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else if (c != '\r')
                    cell.Append(c);
            }
            if (cell.Length > 0 || row.Count > 0)
            {
                row.Add(cell.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTranslation(Term);
        }
    }
}
