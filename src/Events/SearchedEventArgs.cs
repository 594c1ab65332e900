/*
 * Carries the search text and whether the search should cover all loaded manuals, raised through
 * SearchBox's bubbling Searched routed event.
 */
using System.Windows;

namespace NationalInstruments.HelpViewer.Controls.Events
{
    public class SearchedEventArgs : RoutedEventArgs
    {
        public SearchedEventArgs(RoutedEvent routedEvent, string query, bool searchAllManuals)
            : base(routedEvent)
        {
            Query = query;
            SearchAllManuals = searchAllManuals;
        }

        public string Query { get; }

        public bool SearchAllManuals { get; }
    }
}
