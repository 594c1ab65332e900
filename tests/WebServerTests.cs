/*
 * Tests the help-file registry in WebServer against real .nihelp archives, and checks how
 * documentation URLs are classified and split. xunit builds a new instance for each test, so each
 * test gets a fresh temporary folder, and Dispose deletes it. Files stay in the static registry
 * after their folder is gone, so checks look only at the namespaces a test created itself.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NationalInstruments.HelpViewer.HelpWebServer;
using NationalInstruments.HelpViewer.HelpWebServer.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// WebServer is static, so its tests stay in this one class, which xunit runs one test at a
    /// time, and each test uses namespaces of its own.
    /// </summary>
    public class WebServerTests : IDisposable
    {
        /// <summary>
        /// Created when the instance is built, before the test runs, and named by a GUID.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            // Restored so that a test that changed the preferred language does not shift which
            // file later tests get as active.
            WebServer.PreferredLanguage = NiLanguage.English;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Each call writes to a new GUID-named path, so GetOrAddPath always reads it instead of
        /// returning a kept file.
        /// </summary>
        private string WriteHelpFile(string manifest)
        {
            var path = Path.Combine(folder, Guid.NewGuid() + ".nihelp");
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // A null manifest gives an archive that Read refuses for lacking manifest.xml.
                if (manifest != null)
                {
                    using (var writer = new StreamWriter(archive.CreateEntry("manifest.xml").Open()))
                    {
                        writer.Write(manifest);
                    }
                }

                archive.CreateEntry("index.html");
            }

            return path;
        }

        /// <summary>
        /// Builds a manifest with the three attributes Read uses, registers the file and ignores
        /// wasAdded.
        /// </summary>
        private NiHelpFile AddHelpFile(string namespaceName, string version, string language) =>
            WebServer.GetOrAddPath(WriteHelpFile($"<HelpFile Namespace=\"{namespaceName}\" Version=\"{version}\" Language=\"{language}\" />"), out _);

        [Fact]
        public void GetOrAddPath_ReadsTheManifestOnceAndKeepsOneFilePerPath()
        {
            var path = WriteHelpFile("<HelpFile Namespace=\"sample\" Version=\"2.0\" Language=\"zh-CN\" />");

            var added = WebServer.GetOrAddPath(path, out var wasAdded);
            var again = WebServer.GetOrAddPath(path, out var wasAddedAgain);

            Assert.True(wasAdded);
            Assert.False(wasAddedAgain);
            // The same instance shows that the second call returned the kept file without reading
            // it again.
            Assert.Same(added, again);
            Assert.Equal(("sample", "2.0", path), (added.NamespaceName, added.Version, added.Path));
            // Assert.Same holds because each language has a single NiLanguage instance.
            Assert.Same(NiLanguage.ChineseSimplified, added.Language);
        }

        [Fact]
        public void GetOrAddPath_RefusesAFileWithoutManifestOrWithAnUnknownLanguage()
        {
            var withoutManifest = WriteHelpFile(null);
            var unknownLanguage = WriteHelpFile("<HelpFile Namespace=\"sample\" Version=\"2.0\" Language=\"xx-XX\" />");

            Assert.Throws<InvalidDataException>(() => WebServer.GetOrAddPath(withoutManifest, out _));
            // xx-XX matches none of the six languages, so the lookup gives null and Read throws.
            Assert.Throws<InvalidDataException>(() => WebServer.GetOrAddPath(unknownLanguage, out _));
            // A refused file is not kept, so a later call reads it again.
            Assert.Throws<InvalidDataException>(() => WebServer.GetOrAddPath(unknownLanguage, out _));
        }

        [Fact]
        public void GetActiveNiHelpFile_TakesThePreferredLanguageThenEnglishElseNull()
        {
            // GUID namespaces keep these files apart from those earlier tests left in the
            // registry.
            var product = Guid.NewGuid().ToString();
            var germanOnly = Guid.NewGuid().ToString();
            var english = AddHelpFile(product, "1.0", "en-US");
            var german = AddHelpFile(product, "1.0", "de-DE");
            AddHelpFile(germanOnly, "1.0", "de-DE");

            WebServer.PreferredLanguage = NiLanguage.German;
            Assert.Same(german, WebServer.GetActiveNiHelpFile(product, "1.0"));
            // No file has version 2.0, so the filtered list is empty and both fallbacks give null.
            Assert.Null(WebServer.GetActiveNiHelpFile(product, "2.0"));

            WebServer.PreferredLanguage = NiLanguage.French;
            // No French file exists, so the English one is taken.
            Assert.Same(english, WebServer.GetActiveNiHelpFile(product, "1.0"));
            // Neither French nor English is present, so the result is null although a German file
            // is kept.
            Assert.Null(WebServer.GetActiveNiHelpFile(germanOnly, "1.0"));
        }

        [Fact]
        public void GetAllActiveNiHelpFiles_GivesOneFilePerNamespaceAndVersionThatHasOne()
        {
            var product = Guid.NewGuid().ToString();
            var japaneseOnly = Guid.NewGuid().ToString();
            var english = AddHelpFile(product, "1.0", "en-US");
            AddHelpFile(product, "1.0", "ko-KR");
            var secondVersion = AddHelpFile(product, "2.0", "en-US");
            AddHelpFile(japaneseOnly, "1.0", "ja-JP");

            // The filter drops active files that other tests left behind.
            var active = WebServer.GetAllActiveNiHelpFiles().Where(file => file.NamespaceName == product || file.NamespaceName == japaneseOnly);

            // English is preferred here: product 1.0 has English and Korean, so English wins;
            // version 2.0 gives its own entry; japaneseOnly has no English file and drops out.
            Assert.Equal(new[] { english, secondVersion }, active.OrderBy(file => file.Version));
        }

        [Fact]
        public void GetDocumentationUrlType_TellsDocumentationSearchAndExternalUrls()
        {
            // Port is read, not fixed, since it can be set.
            var server = $"http://localhost:{WebServer.Port}";

            Assert.Equal(DocumentationUrlType.TechnicalDocumentation, WebServer.GetDocumentationUrlType(new Uri($"{server}/docs/en-US/sample/2.0/page.html")));
            Assert.Equal(DocumentationUrlType.SearchTab, WebServer.GetDocumentationUrlType(new Uri($"{server}/nisearch?q=x")));
            Assert.Equal(DocumentationUrlType.ExternalUrl, WebServer.GetDocumentationUrlType(new Uri($"{server}/help/en-US/")));
            // Only two segments, fewer than the four a documentation URL needs.
            Assert.Equal(DocumentationUrlType.ExternalUrl, WebServer.GetDocumentationUrlType(new Uri($"{server}/docs/en-US/")));
            // Host and port are checked before the path, so these stay external despite matching
            // paths.
            Assert.Equal(DocumentationUrlType.ExternalUrl, WebServer.GetDocumentationUrlType(new Uri("http://example.com/docs/en-US/sample/2.0/page.html")));
            Assert.Equal(DocumentationUrlType.ExternalUrl, WebServer.GetDocumentationUrlType(new Uri($"http://localhost:{WebServer.Port + 1}/nisearch")));
        }

        [Fact]
        public void DefaultProductUri_IsADocumentationUrlThatLeadsBackToItsFile()
        {
            // The space is escaped in DefaultProductUri and unescaped by UrlDocumentationParts, so
            // the lookup by namespace finds the file again.
            var helpFile = AddHelpFile("two words " + Guid.NewGuid(), "1.0", "en-US");

            var parts = new UrlDocumentationParts(helpFile.DefaultProductUri);

            Assert.Equal(DocumentationUrlType.TechnicalDocumentation, WebServer.GetDocumentationUrlType(helpFile.DefaultProductUri));
            Assert.Same(helpFile, WebServer.GetActiveNiHelpFile(parts.NamespaceName, parts.Version));
            Assert.Same(NiLanguage.English, NiLanguage.GetLanguageForNiRepresentation(parts.Language));
        }

        [Fact]
        public void UrlDocumentationParts_GetUriForLanguage_SwapsOnlyTheLanguage()
        {
            // en-US appears twice; IndexOf finds the one after /docs/, so the later one must stay.
            var uri = new Uri($"http://localhost:{WebServer.Port}/docs/en-US/my%20manual/2.0/en-US/page.html?q=1#top");

            var swapped = new UrlDocumentationParts(uri).GetUriForLanguage("zh-CN");

            // The escaped namespace, query and fragment survive the rebuild through UriBuilder.
            Assert.Equal($"http://localhost:{WebServer.Port}/docs/zh-CN/my%20manual/2.0/en-US/page.html?q=1#top", swapped.OriginalString);
        }
    }
}
