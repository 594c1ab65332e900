using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.HelpViewer.HelpWebServer
{
    /// <summary>
    /// Keeps the help files the viewer has opened and tells which of them is active for the
    /// preferred language. Serving the documentation URLs over HTTP, and the search behind
    /// /nisearch, are the host program's part. Safe to call from several threads: the browser
    /// calls the request handlers on its own threads.
    /// </summary>
    public static class WebServer
    {
        private static readonly object SyncLock = new object();

        /// <summary>
        /// Windows paths ignore case, so one file is one entry however its path is written.
        /// </summary>
        private static readonly Dictionary<string, NiHelpFile> HelpFilesByPath =
            new Dictionary<string, NiHelpFile>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The local port the documentation is served on.
        /// </summary>
        public static int Port { get; set; } = 8080;

        /// <summary>
        /// The local port of the browser's remote debugger.
        /// </summary>
        public static int DebuggerPort { get; set; } = 8088;

        public static NiLanguage PreferredLanguage { get; set; } = NiLanguage.English;

        /// <summary>
        /// Returns the help file at <paramref name="fullPath"/>, reading and keeping it the first
        /// time it is asked for.
        /// </summary>
        public static NiHelpFile GetOrAddPath(string fullPath, out bool wasAdded)
        {
            lock (SyncLock)
            {
                wasAdded = !HelpFilesByPath.TryGetValue(fullPath, out var helpFile);
                if (wasAdded)
                {
                    helpFile = NiHelpFile.Read(fullPath);
                    HelpFilesByPath.Add(fullPath, helpFile);
                }

                return helpFile;
            }
        }

        /// <summary>
        /// Returns the help file of this namespace and version in the preferred language, else in
        /// English, else null.
        /// </summary>
        public static NiHelpFile GetActiveNiHelpFile(string namespaceName, string version)
        {
            lock (SyncLock)
            {
                var helpFiles = HelpFilesByPath.Values
                    .Where(file => file.NamespaceName == namespaceName && file.Version == version)
                    .ToList();
                var preferredLanguage = PreferredLanguage;

                return helpFiles.FirstOrDefault(file => file.Language == preferredLanguage)
                    ?? helpFiles.FirstOrDefault(file => file.Language == NiLanguage.English);
            }
        }

        /// <summary>
        /// Returns the active help file of every namespace and version that has one.
        /// </summary>
        public static IEnumerable<NiHelpFile> GetAllActiveNiHelpFiles()
        {
            List<NiHelpFile> helpFiles;
            lock (SyncLock)
            {
                helpFiles = HelpFilesByPath.Values.ToList();
            }

            return helpFiles
                .Select(file => Tuple.Create(file.NamespaceName, file.Version))
                .Distinct()
                .Select(product => GetActiveNiHelpFile(product.Item1, product.Item2))
                .Where(file => file != null)
                .ToList();
        }

        /// <summary>
        /// Documentation and search URLs are those of this server; anything else is external.
        /// </summary>
        public static DocumentationUrlType GetDocumentationUrlType(Uri uri)
        {
            if (!uri.IsAbsoluteUri || uri.Host != "localhost" || uri.Port != Port)
            {
                return DocumentationUrlType.ExternalUrl;
            }

            var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length >= 4 && segments[0] == "docs")
            {
                return DocumentationUrlType.TechnicalDocumentation;
            }

            return segments.Length > 0 && segments[0] == "nisearch"
                ? DocumentationUrlType.SearchTab
                : DocumentationUrlType.ExternalUrl;
        }
    }
}
