/*
 * Splits a documentation URL into its language, namespace and version, and rebuilds it with
 * another language. The namespace and version are unescaped; the language stays as written in the
 * path.
 */
using System;

namespace NationalInstruments.HelpViewer.HelpWebServer.Utils
{
    /// <summary>
    /// The parts of a documentation URL, http://localhost:{port}/docs/{language}/{namespace}/{version}/{page}.
    /// </summary>
    public class UrlDocumentationParts
    {
        private readonly Uri uri;

        public UrlDocumentationParts(Uri uri)
        {
            this.uri = uri;
            var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // Needs at least four path segments, as GetDocumentationUrlType requires of
            // documentation URLs; fewer throw IndexOutOfRangeException.
            Language = segments[1];
            NamespaceName = Uri.UnescapeDataString(segments[2]);
            Version = Uri.UnescapeDataString(segments[3]);
        }

        public string Language { get; }

        public string NamespaceName { get; }

        public string Version { get; }

        /// <summary>
        /// Returns the same URL with <paramref name="language"/> in place of its language.
        /// </summary>
        public Uri GetUriForLanguage(string language)
        {
            var builder = new UriBuilder(uri);
            // For /docs/en-US/my%20manual/2.0/page.html, IndexOf finds en-US at 6, so the end is
            // 11 and the kept tail is /my%20manual/2.0/page.html.
            var languageEnd = builder.Path.IndexOf(Language, StringComparison.Ordinal) + Language.Length;
            builder.Path = $"/docs/{language}{builder.Path.Substring(languageEnd)}";
            return builder.Uri;
        }
    }
}
