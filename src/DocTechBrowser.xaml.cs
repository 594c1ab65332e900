/*
 * Hosts the help viewer's tab control of embedded Chromium browsers: one tab per opened help file,
 * a shared search tab and a documentation tab. OpenFile and redirected browser requests reach
 * AddTab or ShowSearchTab, and Tabs maps each help file to its tab so later requests for the same
 * file reuse that tab. Selecting a tab rebinds the shared toolbar's commands to it, and a toolbar
 * search builds a query URL for the local web server and loads it into the search tab. Setting
 * PreferredLanguage pushes the language to WebServer, then moves each open tab to the file
 * WebServer now reports as active.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Xml;
using CefSharp;
using log4net;
using NationalInstruments.HelpViewer.Controls.Events;
using NationalInstruments.HelpViewer.Constants;
using NationalInstruments.HelpViewer.HelpWebServer;
using NationalInstruments.HelpViewer.Localization.Properties;
using Prism.Commands;

namespace NationalInstruments.HelpViewer.Controls
{
    /// <summary>
    /// DocTechBrowser for displaying books and help files inside the HelpViewer
    /// </summary>
    public partial class DocTechBrowser
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DocTechBrowser));

        /// <summary>
        /// Marker file in the public help viewer directory; its content is not read here, only
        /// whether it exists (see ShownHelpTab and AddTab).
        /// </summary>
        private static string ShownHelpFilePath => Path.Combine(CommonConstants.HelpViewerPublicDirectory, "launched");

        /// <summary>
        /// Checked on disk at each read, so once AddTab creates the marker, later tab openings in
        /// this or any later run skip showing the documentation tab first.
        /// </summary>
        private static bool ShownHelpTab => File.Exists(ShownHelpFilePath);

        private NiHelpFileTabItem SearchTab { get; }
        private DocumentationTabItem DocumentationTab { get; }
        /// <summary>
        /// Holds at most one tab per help file: AddTab registers only the first tab opened for a
        /// file, so a second tab for the same file is shown but not indexed.
        /// </summary>
        private TabsDictionary Tabs { get; }

        #region PreferredLanguage Dependency Property
        public NiLanguage PreferredLanguage
        {
            get => (NiLanguage)GetValue(PreferredLanguageProperty);
            set => SetValue(PreferredLanguageProperty, value);
        }

        private static PropertyChangedCallback PreferredLanguageChangedCallback = OnPreferredLanguageChanged;
        /// <summary>
        /// Two-way binding with a PropertyChanged trigger means a bound source sees a new language
        /// as soon as it is set.
        /// </summary>
        private static FrameworkPropertyMetadata PreferredLanguagePropertyMetadata = new FrameworkPropertyMetadata(PreferredLanguageChangedCallback)
        {
            BindsTwoWayByDefault = true,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };

        public static readonly DependencyProperty PreferredLanguageProperty = DependencyProperty.Register(
            "PreferredLanguage",
            typeof(NiLanguage),
            typeof(DocTechBrowser),
            PreferredLanguagePropertyMetadata);

        private static void OnPreferredLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DocTechBrowser)d).OnPreferredLanguageChanged((NiLanguage)e.NewValue);
        }

        /// <summary>
        /// The web server's language is set before reloading, because
        /// ReloadTabsWithNewPreferredLanguage asks WebServer for active files and compares against
        /// WebServer.PreferredLanguage.
        /// </summary>
        private void OnPreferredLanguageChanged(NiLanguage language)
        {
            WebServer.PreferredLanguage = language;
            ReloadTabsWithNewPreferredLanguage();
        }

        /// <summary>
        /// Languages seen among opened help files; OpenFile adds each new one, and the constructor
        /// sorts its default view by SortableName, so bound lists show that order.
        /// </summary>
        public ObservableCollection<NiLanguage> CurrentAvailableLanguages { get; }

        #endregion

        /// <summary>
        /// Looked up in the tab control's template on each access, so it yields null until the
        /// template is applied; the constructor applies it before wiring events.
        /// </summary>
        private BrowserToolBar MainToolBar => (BrowserToolBar)BrowserTabControl.Template.FindName("MainToolBar", BrowserTabControl);

        #region IsDebugging Dependency Property

        public bool IsDebugging
        {
            get => (bool)GetValue(IsDebuggingProperty);
            set => SetValue(IsDebuggingProperty, value);
        }

        private static PropertyChangedCallback IsDebuggingChangedCallback = OnIsDebuggingChanged;
        private static FrameworkPropertyMetadata IsDebuggingPropertyMetadata =
            new FrameworkPropertyMetadata(IsDebuggingChangedCallback)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

        public static readonly DependencyProperty IsDebuggingProperty = DependencyProperty.Register(
            "IsDebugging",
            typeof(bool),
            typeof(DocTechBrowser),
            IsDebuggingPropertyMetadata);

        private static void OnIsDebuggingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((DocTechBrowser)d).OnIsDebuggingChanged((bool)e.NewValue);
        #endregion

        #region Debug configurations
        /// <summary>
        /// The Conditional attribute removes the call in the constructor outside DEBUG builds, so
        /// no remote debugging port is set there.
        /// </summary>
        [Conditional("DEBUG")]
        private static void EnableDebugging(CefSettings settings)
        {
            settings.RemoteDebuggingPort = WebServer.DebuggerPort;
        }

        private void OnIsDebuggingChanged(bool newValue)
        {

        }
        #endregion

        /// <summary>
        /// Both read the search tab's browser, not the selected tab's.
        /// </summary>
        public bool CanGoBack => SearchTab.Browser.CanGoBack;
        public bool CanGoForward => SearchTab.Browser.CanGoForward;
        /// <summary>
        /// Read once in the constructor from settings.xml; a later change to the file needs a new
        /// instance.
        /// </summary>
        public bool ForceSoftwareRendering { get; }


        /// <summary>
        /// Order matters: Cef is configured and initialized before the search and documentation
        /// tabs are created, and the toolbar template is applied before its events are wired.
        /// </summary>
        public DocTechBrowser()
        {
            InitializeComponent();

            var settings = new CefSettings();
            settings.DisableTouchpadAndWheelScrollLatching();
            EnableDebugging(settings);
            Cef.Initialize(settings);

            Tabs = new TabsDictionary();
            CurrentAvailableLanguages = new ObservableCollection<NiLanguage>();

            // The sort is put on the default view that WPF bindings to this collection use, so the
            // collection itself stays in insertion order.
            var availableLanguages = CollectionViewSource.GetDefaultView(CurrentAvailableLanguages);
            availableLanguages.SortDescriptions.Clear();
            availableLanguages.SortDescriptions.Add(new System.ComponentModel.SortDescription("SortableName", ListSortDirection.Ascending));
            // The XAML compiler leaves unwired the events of this assembly's own controls inside a
            // template, so the toolbar's template is applied and its events are wired here.
            BrowserTabControl.ApplyTemplate();
            MainToolBar.Loaded += MainToolBar_Loaded;
            MainToolBar.Searched += MainToolBar_Searched;

            ForceSoftwareRendering = ReadForceSoftwareRenderingSetting();
            SearchTab = new NiHelpFileTabItem(this);
            DocumentationTab = new DocumentationTabItem(this);
        }
        
        /// <summary>
        /// Returns true when settings.xml exists and has a ForceSoftwareRendering element under a
        /// Settings root; the element's value is ignored, so one holding false still gives true. A
        /// missing file gives false, while a malformed file makes Load throw out of the
        /// constructor.
        /// </summary>
        private bool ReadForceSoftwareRenderingSetting()
        {
            string settingsFilepath = Path.Combine(CommonConstants.HelpViewerPublicDirectory, "settings.xml");
            if (File.Exists(settingsFilepath))
            {
                var settingsFile = new XmlDocument();
                // A null resolver keeps Load from fetching external DTDs or entities the file
                // refers to.
                settingsFile.XmlResolver = null;
                settingsFile.Load(settingsFilepath);

                return settingsFile.SelectSingleNode("Settings/ForceSoftwareRendering") != null;
            }

            return false;
        }

        /// <summary>
        /// Points the shared toolbar at the selected tab's commands so back, forward, reload, PDF
        /// export and search act on that tab; with no selection the toolbar keeps the previous
        /// tab's commands.
        /// </summary>
        private void BrowserTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BrowserTabControl.SelectedItem != null)
            {
                var browserTabItem = (IHelpViewerTabItem)BrowserTabControl.SelectedItem;

                MainToolBar.BackCommand = browserTabItem.GoBackCommand;
                MainToolBar.ForwardCommand = browserTabItem.GoForwardCommand;
                MainToolBar.SaveAsPdfCommand = browserTabItem.SaveAsPdfCommand;
                MainToolBar.ReloadCommand = browserTabItem.ReloadCommand;
                MainToolBar.CanSearch = browserTabItem.CanSearch;
            }
        }

        /// <summary>
        /// RedirectUriRequest needs to be run in the thread that is the parent of DocTechBrowser
        /// </summary>
        /// <param name="niHelpFile"></param>
        /// <param name="uri"></param>
        internal void DispatchRedirectAction(NiHelpFile niHelpFile, Uri uri)
        {
            // Queued at Background priority on the control's dispatcher, after pending input and
            // rendering work; the caller returns without waiting for the redirect.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => RedirectUriRequest(niHelpFile, uri)));
        }

        /// <summary>
        /// Picks the target for a request a browser tab declined, in this order: the existing tab
        /// for an indexed help file, a new tab for another known file, the search tab for search
        /// URLs, a new process for other hosts, or an error box for local URLs nothing handles.
        /// </summary>
        internal void RedirectUriRequest(NiHelpFile niHelpFile, Uri uri)
        {
            var documentationUrlType = WebServer.GetDocumentationUrlType(uri);
            if (niHelpFile != null && Tabs.ContainsHelpFile(niHelpFile))
            {
                NiHelpFileTabItem tabItemForHelpFile = Tabs[niHelpFile];
                logger.Debug($"Redirecting request for {uri} to existing tab {tabItemForHelpFile.Header}");
                tabItemForHelpFile.Load(uri);
                BrowserTabControl.SelectedItem = tabItemForHelpFile;
            }
            else if (niHelpFile != null)
            {
                logger.Debug($"Redirecting request for {uri} to new tab for {niHelpFile}");
                AddTab(niHelpFile, uri.ToString());
            }
            else if (documentationUrlType == DocumentationUrlType.SearchTab)
            {
                logger.Debug($"Redirecting request for {uri} to search tab");
                // A search tied to no file takes the selected manual tab's file, keeping the
                // search tab tied to the manual being read; with another kind of tab selected,
                // null is kept.
                if (BrowserTabControl.SelectedItem is NiHelpFileTabItem niHelpFileTabItem)
                {
                    niHelpFile = niHelpFileTabItem.NiHelpFile;
                }
                ShowSearchTab(niHelpFile, uri);
            }
            else
            {
                if (!uri.Host.Equals("localhost"))
                {
                    logger.Debug($"Opening new process to handle request to {uri}");
                    Process.Start(uri.ToString());
                }
                else
                {
                    MessageBox.Show(Window.GetWindow(this),
                        string.Format(Localization.Properties.Resources.ContentRequestNotHandledError, uri.AbsolutePath));
                }
            }
        }

        /// <summary>
        /// Re-inserts the search tab at the front if it was closed, then sets its file before
        /// loading so the tab's file matches the query it shows.
        /// </summary>
        private void ShowSearchTab(NiHelpFile niHelpFile, Uri uri)
        {
            if (!BrowserTabControl.Items.Contains(SearchTab))
            {
                BrowserTabControl.Items.Insert(0, SearchTab);
            }

            SearchTab.NiHelpFile = niHelpFile;
            SearchTab.Load(uri);
            BrowserTabControl.SelectedItem = SearchTab;
        }

        /// <summary>
        /// The first time the marker file is missing, the documentation tab is added and selected
        /// ahead of the new manual tab, and the marker is created so later calls select the new tab
        /// directly.
        /// </summary>
        internal void AddTab(NiHelpFile niHelpFile, string initialUrl)
        {
            var newBrowserTab = new NiHelpFileTabItem(this, niHelpFile, initialUrl);

            var helpTabHasBeenShown = ShownHelpTab;
            if (!helpTabHasBeenShown)
            {
                BrowserTabControl.Items.Add(DocumentationTab);
            }

            if (!Tabs.ContainsHelpFile(niHelpFile))
            {
                Tabs.Add(niHelpFile, newBrowserTab);
            }

            BrowserTabControl.Items.Add(newBrowserTab);
            if (!helpTabHasBeenShown)
            {
                // Show the documentation tab with the request redirected
                File.Create(ShownHelpFilePath).Close();
                BrowserTabControl.SelectedItem = DocumentationTab;
            }
            else
            {
                BrowserTabControl.SelectedItem = newBrowserTab;
            }
        }

        [Conditional("DEBUG")]
        void ValidateTabs()
        {
            var tabCount = (from object item in BrowserTabControl.Items select item as NiHelpFileTabItem into browserTabItem where browserTabItem != null where !browserTabItem.IsSearchTab select browserTabItem).Count();
        }

        internal void ReloadHelpTab()
        {
            DocumentationTab.OnReload();
        }

        /// <summary>
        /// Registers the file with WebServer and records its language, then opens a tab for the
        /// file WebServer reports active for that namespace and version, which may differ from
        /// fileName. Throws when no file is active, after the language has already joined
        /// CurrentAvailableLanguages.
        /// </summary>
        public void OpenFile(string fileName, string documentationURL)
        {
            var fullPath = Path.GetFullPath(fileName);

            var wasAdded = false;
            var newHelpFile = WebServer.GetOrAddPath(fullPath, out wasAdded);

            var languageForNewHelpFile = newHelpFile.Language;
            AddAvailablePreferredLanguageIfNeeded(languageForNewHelpFile);

            var activeHelpFile = WebServer.GetActiveNiHelpFile(newHelpFile.NamespaceName, newHelpFile.Version);

            if (activeHelpFile == null)
            {
                logger.DebugFormat("The file {0} is not available in the preferred language {1}", fullPath, PreferredLanguage);
                throw new Exceptions.HelpFileNotAvailableInPreferredLanguageException(fullPath, PreferredLanguage);
            }

            AddTab(activeHelpFile, documentationURL);

            logger.InfoFormat("A new tab with the documentation {0} {1} {2} was added", activeHelpFile.NamespaceName, activeHelpFile.Language, activeHelpFile.Version);
        }

        private void AddAvailablePreferredLanguageIfNeeded(NiLanguage language)
        {
            if (!CurrentAvailableLanguages.Contains(language))
            {
                CurrentAvailableLanguages.Add(language);
            }
        }

        /// <summary>
        /// Closing the last remaining tab asks the application to shut down.
        /// </summary>
        internal void RemoveTab(IHelpViewerTabItem browserTabItem)
        {
            if (BrowserTabControl.Items.Count == 1)
            {
                Application.Current.Shutdown();
            }

            var helpFileTabItem = browserTabItem as NiHelpFileTabItem;

            // Tabs of other types are just removed; Tabs is left untouched for them.
            if (helpFileTabItem != null)
            {
                BrowserTabControl.Items.Remove(browserTabItem);

                // Compares by reference; Tabs is only cleared when no other manual tab, the search
                // tab aside, shows this manual.
                var stillHasAnotherTabForThisHelpFile = BrowserTabControl.Items.OfType<NiHelpFileTabItem>().Where(item => !item.IsSearchTab && item.NiHelpFile == helpFileTabItem.NiHelpFile).Any();
                if (!helpFileTabItem.IsSearchTab &&
                    !stillHasAnotherTabForThisHelpFile)
                {
                    Tabs.Remove(helpFileTabItem.NiHelpFile);
                }
            }
            else
            {
                BrowserTabControl.Items.Remove(browserTabItem);
            }
        }

        /// <summary>
        /// Starts Debugger.exe from a debugger folder resolved against the process's current
        /// directory, and only while some tab is selected.
        /// </summary>
        private void OnShowDeveloperTools()
        {
            if (BrowserTabControl.SelectedItem != null)
            {
                var debuggerDirectory = Path.GetFullPath("debugger");
                var startInfo = new ProcessStartInfo(Path.Combine(debuggerDirectory, "Debugger.exe"))
                {
                    WorkingDirectory = debuggerDirectory
                };
                Process.Start(startInfo);
            }
        }

        /// <summary>
        /// Switches the open tabs to the documentation that is active for the new preferred language
        /// and reloads the search and documentation tabs.
        /// </summary>
        private void ReloadTabsWithNewPreferredLanguage()
        {
            // Iterates a copy because Tabs.Replace changes the dictionaries, which would break an
            // enumerator over Tabs itself.
            var tabFilesCopy = new List<NiHelpFile>(Tabs);
            foreach (var niHelpFile in tabFilesCopy)
            {
                var tab = Tabs[niHelpFile];

                var activeNiHelpFile = WebServer.GetActiveNiHelpFile(niHelpFile.NamespaceName, niHelpFile.Version);
                var isHelpFileAvailableInPreferredLanguage = activeNiHelpFile != null;

                // When WebServer reports a different file active for the same namespace and
                // version, the tab and its index entry move to it; when none is active, the tab
                // keeps its old file and is flagged unavailable below.
                if (isHelpFileAvailableInPreferredLanguage && niHelpFile != activeNiHelpFile)
                {
                    tab.NiHelpFile = activeNiHelpFile;
                    Tabs.Replace(oldFile: niHelpFile, newFile: activeNiHelpFile);
                }

                // Update tab properties related to unavailable language content
                tab.IsHelpFileAvailableInPreferredLanguage = isHelpFileAvailableInPreferredLanguage;
                // True when content is available but the active file's language differs from
                // WebServer.PreferredLanguage.
                tab.ContentFellBackToEnglish = isHelpFileAvailableInPreferredLanguage &&
                                               !activeNiHelpFile.Language.Equals(WebServer.PreferredLanguage);

                // Compared against the old file, so the search tab is matched before it is pointed
                // at the replacement.
                if (SearchTab.NiHelpFile == niHelpFile)
                {
                    if (isHelpFileAvailableInPreferredLanguage)
                    {
                        SearchTab.NiHelpFile = activeNiHelpFile;
                    }

                    // We need to update the search tab even if no active file is available, not just if
                    // the preferred language has changed, because we may be searching all manuals and the
                    // Content Fell Back To English icon state needs to change.
                    SearchTab.IsHelpFileAvailableInPreferredLanguage = isHelpFileAvailableInPreferredLanguage;
                    SearchTab.ContentFellBackToEnglish = GetContentFellBackToEnglishForSearchTab(activeNiHelpFile);
                    SearchTab.OnReload();
                }
            }

            // The documentation tab is reloaded once, after all manual tabs, whatever they held.
            DocumentationTab.OnReload();
        }

        /// <summary>
        /// When searching all manuals, reports fallback if any active file's language differs from
        /// the preferred one; otherwise only the given file counts, and null gives false.
        /// </summary>
        private bool GetContentFellBackToEnglishForSearchTab(NiHelpFile newNiHelpFile)
        {
            if (SearchTab.IsSearchingAllManuals)
            {
                return WebServer.GetAllActiveNiHelpFiles().Any(file => !file.Language.Equals(WebServer.PreferredLanguage));
            }

            return newNiHelpFile != null && !newNiHelpFile.Language.Equals(WebServer.PreferredLanguage);
        }

        /// <summary>
        /// Expects the selected tab to be a manual or search tab. Example: query "a b" on an
        /// available manual with namespace N and version V gives
        /// nisearch?q=a+b&amp;fil=AND(nigen3:N, nigen4:V), as UrlEncode turns a space into a plus
        /// sign.
        /// </summary>
        private void MainToolBar_Searched(object sender, RoutedEventArgs e)
        {
            var searchedEvent = (SearchedEventArgs)e;
            var selectedBrowserTabItem = (NiHelpFileTabItem)BrowserTabControl.SelectedItem;
            selectedBrowserTabItem.SetFocus();

            var encodedQuery = HttpUtility.UrlEncode(searchedEvent.Query);
            var urlSearchQuery = $"http://localhost:{WebServer.Port}/nisearch?q={encodedQuery}";

            var selectedHelpFile = selectedBrowserTabItem.NiHelpFile;

            // With search-all on, neither branch adds a filter, so every manual is searched.
            if (!searchedEvent.SearchAllManuals && HelpFileIsAvailable(selectedHelpFile))
            {
                var encodedNamespaceName = HttpUtility.UrlEncode(selectedHelpFile.NamespaceName);
                var encodedHelpFileVersion = HttpUtility.UrlEncode(selectedHelpFile.Version);
                urlSearchQuery += $"&fil=AND(nigen3:{encodedNamespaceName}, nigen4:{encodedHelpFileVersion})";
            }
            else if (!searchedEvent.SearchAllManuals && !HelpFileIsAvailable(selectedHelpFile))
            {
                // Force a search that doesn't pick any manual when a manual isn't available in the preferred language 
                urlSearchQuery += $"&fil=AND(nigen3:namespace-not-found, nigen4:1.0)";
            }

            // The search-all flag is set before the fallback state is computed, because
            // GetContentFellBackToEnglishForSearchTab reads that flag.
            ShowSearchTab(selectedBrowserTabItem.NiHelpFile, new Uri(urlSearchQuery));

            SearchTab.IsSearchingAllManuals = searchedEvent.SearchAllManuals;
            SearchTab.ContentFellBackToEnglish = GetContentFellBackToEnglishForSearchTab(selectedHelpFile);
        }

        /// <summary>
        /// A file counts as available when its language is the preferred one or English; null is
        /// unavailable.
        /// </summary>
        private static bool HelpFileIsAvailable(NiHelpFile selectedHelpFile) =>
            selectedHelpFile != null &&
            (
                selectedHelpFile.Language.Equals(WebServer.PreferredLanguage) ||
                selectedHelpFile.Language.Equals(NiLanguage.English))
            ;

        /// <summary>
        /// The commands are created on Loaded, once the toolbar from the applied template is in
        /// place.
        /// </summary>
        private void MainToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            MainToolBar.ShowHelpCommand = new DelegateCommand(OnShowHelp);
            MainToolBar.ShowDeveloperToolsCommand = new DelegateCommand(OnShowDeveloperTools);
        }

        /// <summary>
        /// Re-adds the documentation tab if it was closed, then selects it.
        /// </summary>
        private void OnShowHelp()
        {
            if (!BrowserTabControl.Items.Contains(DocumentationTab))
            {
                BrowserTabControl.Items.Add(DocumentationTab);
            }

            BrowserTabControl.SelectedItem = DocumentationTab;
        }

    }
}
