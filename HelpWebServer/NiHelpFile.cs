using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace NationalInstruments.HelpViewer.HelpWebServer
{
    /// <summary>
    /// A help file (.nihelp): a zip archive with manifest.xml at its root, for example
    /// &lt;HelpFile Namespace="sample" Version="2.0" Language="en-US" /&gt;. The web server keeps
    /// one instance per path.
    /// </summary>
    public sealed class NiHelpFile
    {
        private NiHelpFile(string path, string namespaceName, string version, NiLanguage language)
        {
            Path = path;
            NamespaceName = namespaceName;
            Version = version;
            Language = language;
        }

        public string Path { get; }

        public string NamespaceName { get; }

        public string Version { get; }

        public NiLanguage Language { get; }

        /// <summary>
        /// The documentation URL of the file with no page.
        /// </summary>
        public Uri DefaultProductUri =>
            new Uri($"http://localhost:{WebServer.Port}/docs/{Language.NiLanguageRepresentation}/{NamespaceName}/{Version}/");

        /// <summary>
        /// Reads the manifest of the help file at <paramref name="path"/>.
        /// </summary>
        /// <exception cref="InvalidDataException">The manifest is missing or names an unknown language.</exception>
        internal static NiHelpFile Read(string path)
        {
            using (var archive = new ZipArchive(File.OpenRead(path)))
            {
                var manifestEntry = archive.GetEntry("manifest.xml")
                    ?? throw new InvalidDataException($"{path} has no manifest.xml");

                XElement manifest;
                using (var manifestStream = manifestEntry.Open())
                {
                    manifest = XDocument.Load(manifestStream).Root;
                }

                var languageRepresentation = (string)manifest.Attribute("Language");
                var language = NiLanguage.GetLanguageForNiRepresentation(languageRepresentation)
                    ?? throw new InvalidDataException($"{path} declares the unknown language '{languageRepresentation}'");

                return new NiHelpFile(path, (string)manifest.Attribute("Namespace"), (string)manifest.Attribute("Version"), language);
            }
        }

        public override string ToString() => $"{NamespaceName} {Version} {Language.NiLanguageRepresentation} ({Path})";
    }
}
