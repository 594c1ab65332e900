using System;
using System.Linq;

namespace NationalInstruments.HelpViewer.HelpWebServer
{
    /// <summary>
    /// A language a help file may be written in. There is one instance per language, so instances
    /// can be compared by reference.
    /// </summary>
    public sealed class NiLanguage
    {
        public static readonly NiLanguage English = new NiLanguage("en-US", "English");
        public static readonly NiLanguage ChineseSimplified = new NiLanguage("zh-CN", "Chinese (Simplified)");
        public static readonly NiLanguage German = new NiLanguage("de-DE", "German");
        public static readonly NiLanguage French = new NiLanguage("fr-FR", "French");
        public static readonly NiLanguage Japanese = new NiLanguage("ja-JP", "Japanese");
        public static readonly NiLanguage Korean = new NiLanguage("ko-KR", "Korean");

        private static readonly NiLanguage[] AllLanguages = { English, ChineseSimplified, German, French, Japanese, Korean };

        private NiLanguage(string niLanguageRepresentation, string name)
        {
            NiLanguageRepresentation = niLanguageRepresentation;
            SortableName = name;
        }

        /// <summary>
        /// The language as help files and documentation URLs write it, for example "en-US".
        /// </summary>
        public string NiLanguageRepresentation { get; }

        /// <summary>
        /// The name language lists are sorted by.
        /// </summary>
        public string SortableName { get; }

        /// <summary>
        /// Returns the language written as <paramref name="niLanguageRepresentation"/>, or null for
        /// an unknown one.
        /// </summary>
        public static NiLanguage GetLanguageForNiRepresentation(string niLanguageRepresentation) =>
            AllLanguages.FirstOrDefault(language =>
                string.Equals(language.NiLanguageRepresentation, niLanguageRepresentation, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The name shown to the user.
        /// </summary>
        public override string ToString() => SortableName;
    }
}
