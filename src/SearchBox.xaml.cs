/*
 * A search input control. Pressing Enter or clicking the search button raises a bubbling Searched
 * routed event that carries the query text and the chosen scope. IsIndexing follows the
 * SearchManager singleton through weak event subscriptions. Updates arriving off the UI thread are
 * marshalled to the dispatcher. The scope combo box is filled and sized once it loads.
 */
using NationalInstruments.HelpViewer.Controls.Events;
using NationalInstruments.HelpViewer.HelpWebServer.Search;
using LocalizedResources = NationalInstruments.HelpViewer.Localization.Properties.Resources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NationalInstruments.HelpViewer.Controls
{
    /// <summary>
    /// Interaction logic for SearchBox.xaml
    /// </summary>
    public partial class SearchBox : UserControl
    {
        /// <summary>
        /// Bubbling lets ancestors handle searches. The handler type is RoutedEventHandler, so
        /// listeners must cast the args to SearchedEventArgs to read Query and SearchAllManuals.
        /// </summary>
        public static readonly RoutedEvent SearchedEvent = EventManager.RegisterRoutedEvent("SearchedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchBox));

        public event RoutedEventHandler Searched
        {
            add { AddHandler(SearchedEvent, value); }
            remove { RemoveHandler(SearchedEvent, value); }
        }

        private void RaiseSearched(string query, bool searchAllManuals)
        {
            var args = new SearchedEventArgs(SearchedEvent, query, searchAllManuals);
            RaiseEvent(args);
        }

        #region DependencyProperty callbacks
        /// <summary>
        /// These fields must precede the Register call below, since static initializers run in
        /// textual order and Register would otherwise get null metadata.
        /// </summary>
        private static PropertyChangedCallback IsIndexingChangedCallback = OnIsIndexingChanged;
        private static FrameworkPropertyMetadata IsIndexingPropertyMetadata = new FrameworkPropertyMetadata(IsIndexingChangedCallback)
        {
            BindsTwoWayByDefault = true,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
        public static readonly DependencyProperty IsIndexingProperty =
            DependencyProperty.Register("IsIndexing", typeof(bool), typeof(SearchBox), IsIndexingPropertyMetadata);

        private static void OnIsIndexingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SearchBox).OnIsIndexingChanged((bool)e.NewValue);
        }

        private void OnIsIndexingChanged(bool newValue)
        {
        }
        #endregion
        #region Properties
        public bool IsIndexing
        {
            get { return (bool)GetValue(IsIndexingProperty); }
            set { SetValue(IsIndexingProperty, value); }
        }
        #endregion

        /// <summary>
        /// Subscribes weakly to the singleton manager, so the manager keeps no SearchBox alive. The
        /// initial value is read after subscribing so an indexing run that starts in between is not
        /// missed.
        /// </summary>
        public SearchBox()
        {
            InitializeComponent();

            // These handlers may run on whichever thread SearchManager raises its events from, so
            // they go through SetIsIndexing instead of setting the property directly.
            WeakEventManager<SearchManager, EventArgs>.AddHandler(SearchManager.Instance, nameof(SearchManager.StartedIndexing), (sender, e) =>
            {
                SetIsIndexing(true);
            });
            WeakEventManager<SearchManager, EventArgs>.AddHandler(SearchManager.Instance, nameof(SearchManager.DoneIndexing), (sender, e) =>
            {
                SetIsIndexing(false);
            });

            IsIndexing = SearchManager.Instance.IsIndexing;
        }

        private void SetIsIndexing(bool isIndexing)
        {
            // Off the UI thread, the method requeues itself through BeginInvoke; on the second
            // pass CheckAccess is true and the property is set. Same-priority posts run in order,
            // so a start followed by a done ends as false.
            if (Dispatcher.CheckAccess())
            {
                IsIndexing = isIndexing;
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetIsIndexing(isIndexing);
                }));

            }
        }

        private void SearchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            // Marking the key handled keeps the KeyUp from bubbling on. An empty box still raises
            // a search with an empty Query.
            e.Handled = true;

            // Index 1 is the second item added in SearchScopeComboBox_Loaded (all loaded manuals).
            // Index 0 or no selection (-1) gives false.
            RaiseSearched(SearchTextBox.Text, SearchScopeComboBox.SelectedIndex == 1);
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            RaiseSearched(SearchTextBox.Text, SearchScopeComboBox.SelectedIndex == 1);
        }

        private void SearchScopeComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Captured before any items are added, so this is the width of the empty combo box.
            var normalWidth = SearchScopeComboBox.ActualWidth;

            SearchScopeComboBox.Items.Add(LocalizedResources.ThisManual);
            SearchScopeComboBox.Items.Add(LocalizedResources.AllLoadedManuals);

            // The template's popup child is measured with unbounded size to get the natural width
            // of the item list. MinWidth becomes that plus the empty width; for example, 120 + 20
            // gives 140.
            var popup = SearchScopeComboBox.Template.FindName("PART_Popup", SearchScopeComboBox) as System.Windows.Controls.Primitives.Popup;

            var child = popup.Child as FrameworkElement;

            child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            SearchScopeComboBox.MinWidth = child.DesiredSize.Width + normalWidth;
            // Selects the first item, this manual, as the default scope.
            SearchScopeComboBox.SelectedIndex = 0;
        }
    }
}
