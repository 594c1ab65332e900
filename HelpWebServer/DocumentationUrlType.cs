namespace NationalInstruments.HelpViewer.HelpWebServer
{
    /// <summary>
    /// What a URL asks the help web server for.
    /// </summary>
    public enum DocumentationUrlType
    {
        /// <summary>
        /// The search page, /nisearch.
        /// </summary>
        SearchTab,

        /// <summary>
        /// A page of a help file, /docs/{language}/{namespace}/{version}/{page}.
        /// </summary>
        TechnicalDocumentation,

        /// <summary>
        /// Anything else.
        /// </summary>
        ExternalUrl
    }
}
