using System;
using NationalInstruments.HelpViewer.HelpWebServer;

namespace NationalInstruments.HelpViewer.Controls.Exceptions
{
    /// <summary>
    /// Thrown when a help file can be shown neither in the preferred language nor in English.
    /// </summary>
    public class HelpFileNotAvailableInPreferredLanguageException : Exception
    {
        public HelpFileNotAvailableInPreferredLanguageException(string path, NiLanguage language)
            : base($"The help file {path} is not available in {language} or in English.")
        {
        }
    }
}
