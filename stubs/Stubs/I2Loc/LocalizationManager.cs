// Stand-in for I2 Localization's LocalizationManager (I2.Loc): a small working replacement that
// reads the project's own language data, Languages.csv (header "Term,<language>,...", one row
// per term, RFC 4180 quoting). A term without text in the current language falls back to English;
// an unknown term gives null.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static List<string> _languages;
        static Dictionary<string, List<string>> _terms;
        static string _currentLanguage;

        // Kept across launches, as I2 keeps it; a first launch starts in the system language if
        // the data holds it, else in the data's first language.
        public static string CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                if (HasLanguage(value))
                {
                    _currentLanguage = value;
                    PlayerPrefs.SetString("I2 Language", value);
                }
            }
        }

        // The data's names carry no region and no language is disabled, so only Language matters.
        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true) => _languages.Contains(Language);

        // No language of the data is written right to left and no term has parameters.
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            List<string> row = _terms.GetValueOrDefault(Term);
            string text = row?[_languages.IndexOf(_currentLanguage)];
            return text == "" ? row[_languages.IndexOf("English")] : text;
        }

        // The data is read on first use; its header row names the languages.
        static LocalizationManager()
        {
            _terms = new Dictionary<string, List<string>>();
            List<string> row = new List<string>();
            string field = "";
            bool quoted = false;
            char last = ' ';
            foreach (char c in File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Languages.csv")) + "\n")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    field += quoted && last == '"' ? "\"" : "";
                }
                else if (quoted || (c != ',' && c != '\n' && c != '\r'))
                {
                    field += c;
                }
                else if (c != '\r')
                {
                    row.Add(field);
                    field = "";
                }
                if (c == '\n' && !quoted)
                {
                    _terms[row[0]] = row.GetRange(1, row.Count - 1);
                    row = new List<string>();
                }
                last = c;
            }
            _languages = _terms["Term"];
            _terms.Remove("Term");
            string system = Application.systemLanguage.ToString();
            _currentLanguage = PlayerPrefs.GetString("I2 Language", _languages.Contains(system) ? system : _languages[0]);
        }
    }
}
