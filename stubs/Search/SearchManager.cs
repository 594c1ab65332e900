// Stand-in for the search indexer behind the help web server's search, which is not part of
// this code. It never indexes: IsIndexing stays false and neither event is raised.
using System;

namespace NationalInstruments.HelpViewer.HelpWebServer.Search
{
    public class SearchManager
    {
        public static SearchManager Instance { get; } = new SearchManager();

        public bool IsIndexing => false;

#pragma warning disable 67
        public event EventHandler StartedIndexing;

        public event EventHandler DoneIndexing;
#pragma warning restore 67
    }
}
