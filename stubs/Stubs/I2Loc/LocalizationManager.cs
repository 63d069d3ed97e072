// Stand-in for I2 Localization's LocalizationManager (I2.Loc): a small working replacement that
// reads the project's own language data, Languages.csv (header "Term,<language>,...", one row
// per term, RFC 4180 quoting). A term without text in the current language falls back to English;
// an unknown term gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private const string DataFileName = "Languages.csv";
        private const string FallbackLanguage = "English";

        private static List<string> _languages;
        private static Dictionary<string, string[]> _terms;
        private static string _currentLanguage = FallbackLanguage;

        // Setting a language the data holds (matched as HasLanguage does) selects it under the
        // data's own name; any other name leaves the current language as it was.
        public static string CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                string name = FindLanguage(value, true);
                if (name != null)
                {
                    _currentLanguage = name;
                }
            }
        }

        // Names match without regard to case; with AllowDiscartingRegion "English (Canada)" or
        // "en-CA" style suffixes are dropped before matching. No language is ever disabled and the
        // data loads on first use, so Initialize and SkipDisabled change nothing.
        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            return FindLanguage(Language, AllowDiscartingRegion) != null;
        }

        // No language of the data is written right to left and no term has parameters, so only
        // Term and overrideLanguage matter here.
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            Load();
            string[] row;
            if (Term == null || !_terms.TryGetValue(Term, out row))
            {
                return null;
            }

            string language = overrideLanguage != null ? FindLanguage(overrideLanguage, true) : _currentLanguage;
            string text = Cell(row, language);
            if (string.IsNullOrEmpty(text))
            {
                text = Cell(row, FallbackLanguage);
            }

            return text;
        }

        private static string Cell(string[] row, string language)
        {
            int index = language == null ? -1 : _languages.IndexOf(language);
            return index >= 0 && index < row.Length ? row[index] : null;
        }

        private static string FindLanguage(string name, bool allowDiscardingRegion)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            Load();
            foreach (string language in _languages)
            {
                if (string.Equals(language, name, StringComparison.OrdinalIgnoreCase))
                {
                    return language;
                }
            }

            if (allowDiscardingRegion)
            {
                string bare = WithoutRegion(name);
                foreach (string language in _languages)
                {
                    if (string.Equals(WithoutRegion(language), bare, StringComparison.OrdinalIgnoreCase))
                    {
                        return language;
                    }
                }
            }

            return null;
        }

        private static string WithoutRegion(string name)
        {
            int cut = name.IndexOfAny(new[] { '(', '-', '_' });
            return (cut >= 0 ? name.Substring(0, cut) : name).Trim();
        }

        private static void Load()
        {
            if (_terms != null)
            {
                return;
            }

            _languages = new List<string>();
            _terms = new Dictionary<string, string[]>();

            string path = FindDataFile();
            if (path == null)
            {
                Debug.LogWarning("I2.Loc: " + DataFileName + " not found; no translations are available.");
                return;
            }

            List<List<string>> rows = ParseCsv(File.ReadAllText(path, Encoding.UTF8));
            if (rows.Count == 0)
            {
                return;
            }

            // Column 0 is the term; the language columns follow.
            for (int i = 1; i < rows[0].Count; i++)
            {
                _languages.Add(rows[0][i].Trim());
            }

            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
                {
                    continue;
                }

                _terms[row[0]] = row.GetRange(1, row.Count - 1).ToArray();
            }
        }

        private static string FindDataFile()
        {
            var folders = new List<string> { AppContext.BaseDirectory };
            string stubsLocation = typeof(LocalizationManager).Assembly.Location;
            if (!string.IsNullOrEmpty(stubsLocation))
            {
                folders.Add(Path.GetDirectoryName(stubsLocation));
            }

            foreach (string folder in folders)
            {
                string path = Path.Combine(folder ?? "", DataFileName);
                if (File.Exists(path))
                {
                    return path;
                }
            }

            return null;
        }

        // RFC 4180: fields separated by commas, quoted fields may hold commas, newlines and "".
        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            bool rowHasData = false;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                    rowHasData = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                    rowHasData = true;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }

                    if (rowHasData || field.Length > 0)
                    {
                        row.Add(field.ToString());
                        rows.Add(row);
                    }

                    row = new List<string>();
                    field.Clear();
                    rowHasData = false;
                }
                else if (c != '\uFEFF' || i != 0)
                {
                    field.Append(c);
                    rowHasData = true;
                }
            }

            if (rowHasData || field.Length > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }

            return rows;
        }
    }
}
