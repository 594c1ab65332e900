/*
 * Hosts an embedded CefSharp Chromium browser inside a WPF tab that shows either the local help
 * web server's search page or the pages of one help file. The private constructor does the shared
 * setup: request handler, life-span handler, and back, forward, PDF and reload commands. Each
 * public constructor then sets the header, copies it into the request handler and sets the start
 * address. Browser loading-state events are moved onto the dispatcher to refresh command state,
 * IsPageLoading and MyUri. The language and search-scope dependency properties all feed
 * UpdateWarningOverlayVisibility, which picks at most one warning for the overlay.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Wpf;
using log4net;
using Microsoft.Win32;
using NationalInstruments.HelpViewer.HelpWebServer;
using LocalizedResources = NationalInstruments.HelpViewer.Localization.Properties.Resources;
using Prism.Commands;

namespace NationalInstruments.HelpViewer.Controls
{
    internal partial class NiHelpFileTabItem : TabItem, IHelpViewerTabItem
    {
        #region fields

        private static readonly ILog logger = LogManager.GetLogger(typeof(NiHelpFileTabItem));

        #endregion

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="NiHelpFileTabItem"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="isSearchTab">if set to <c>true</c> [is search tab].</param>
        /// <exception cref="ArgumentNullException">owner</exception>
        private NiHelpFileTabItem(DocTechBrowser owner, bool isSearchTab)
        {
            // Shared setup that both public constructors run first, so TabRequestHandler and
            // Browser already exist when they set Header and Address.
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            // InitializeComponent must come before everything below because it creates the XAML
            // elements Browser and WarningOverlay that the rest of the class uses.
            InitializeComponent();
            Owner = owner;
            IsSearchTab = isSearchTab;
            // The header is not known yet, so the public constructors fill in
            // TabRequestHandler.TabHeader after this constructor returns.
            TabRequestHandler = new NIHelpFileRequestHandler(owner, isSearchTab);
            BrowserLifeSpanHandler = new BrowserLifeSpanHandler();

            NativeMethodsWrap.IsRemoteSession();

            // A new ChromiumWebBrowser is assigned to the Browser control, and one life-span
            // handler instance is set on both the inner browser and the Browser wrapper.
            Browser.WebBrowser = new ChromiumWebBrowser();
            Browser.WebBrowser.LifeSpanHandler = BrowserLifeSpanHandler;
            Browser.LifeSpanHandler = BrowserLifeSpanHandler;

            // Prism re-queries these can-execute predicates only when RaiseCanExecuteChanged is
            // called, which OnBrowserLoadingStateChanged does on every loading change.
            GoBackCommand = new DelegateCommand(OnGoBack, CanGoBack);
            GoForwardCommand = new DelegateCommand(OnGoForward, CanGoForward);
            SaveAsPdfCommand = new DelegateCommand(OnSaveAsPdf, CanSaveAsPdf);
            // Reload is bound to the Browser control's own command, not to OnReload.
            ReloadCommand = Browser.ReloadCommand;

            // The handler is set here, before either public constructor assigns Address, so the
            // first address the tab loads is already set with TabRequestHandler in place.
            Browser.RequestHandler = TabRequestHandler;
            Browser.LoadingStateChanged += OnBrowserLoadingStateChanged;
        }

        /// <summary>
        /// CefSharp may raise this event off the UI thread, so the work is queued with BeginInvoke
        /// at Background priority. This lets the code touch dependency properties and command
        /// events safely.
        /// </summary>
        private void OnBrowserLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Back and forward availability follows browser history, which can change with
                // each load, so both buttons are re-evaluated here.
                GoBackCommand.RaiseCanExecuteChanged();
                GoForwardCommand.RaiseCanExecuteChanged();

                IsPageLoading = e.IsLoading;
                // MyUri is rebuilt from the current address on every loading-state change, at both
                // the start and the end of a load.
                MyUri = new Uri(Browser.Address);
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NiHelpFileTabItem"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public NiHelpFileTabItem(DocTechBrowser owner)
            : this(owner, true)
        {
            // Search tab: the header text is taken from localized resources and handed to the
            // request handler as the same string.
            Header = LocalizedResources.SearchTabHeader;
            TabRequestHandler.TabHeader = (string)Header;
            Browser.Address =
                $"http://localhost:{HelpWebServer.WebServer.Port}/nisearch/";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NiHelpFileTabItem"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="niHelpFile">The ni help file.</param>
        /// <param name="initialUrl"></param>
        public NiHelpFileTabItem(DocTechBrowser owner, NiHelpFile niHelpFile, string initialUrl)
            : this(owner, false)
        {
            // This check runs after the private constructor, so the browser and handlers are
            // already created when a null file throws.
            if (niHelpFile == null)
            {
                throw new ArgumentNullException(nameof(niHelpFile));
            }

            // Setting this fires OnNiHelpFileChanged, which passes the file to TabRequestHandler
            // and calls OnReload. That reload happens only if the browser already returns a CEF
            // browser.
            NiHelpFile = niHelpFile;
            // This is true whenever the file's language differs from the server's preferred
            // language. Setting it triggers UpdateWarningOverlayVisibility.
            ContentFellBackToEnglish = !NiHelpFile.Language.Equals(HelpWebServer.WebServer.PreferredLanguage);

            // For example, namespace name "abc" and version "2.0" give the header "abc | 2.0".
            Header = $@"{NiHelpFile.NamespaceName} | {NiHelpFile.Version}";
            TabRequestHandler.TabHeader = (string)Header;
            // Only a null initialUrl falls back to the file's default URI; an empty string is
            // passed through as the address.
            Browser.Address = initialUrl ?? NiHelpFile.DefaultProductUri.ToString();
        }

        #endregion

        #region dep properties

        #region MyUri

        /// <summary>
        /// Each property below follows the same pattern: a callback field, metadata that binds
        /// two-way with a PropertyChanged trigger, the registration, a CLR wrapper, and a static
        /// callback that casts to the instance handler. Static initializers run in textual order,
        /// so the callback and metadata fields must stay above the Register call that reads them.
        /// </summary>
        private static PropertyChangedCallback MyUriChangedCallback = OnMyUriChanged;

        private static FrameworkPropertyMetadata MyUriPropertyMetadata =
            new FrameworkPropertyMetadata(MyUriChangedCallback)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

        public static readonly DependencyProperty MyUriProperty = DependencyProperty
            .Register("MyUri", typeof(Uri), typeof(NiHelpFileTabItem), MyUriPropertyMetadata);

        /// <summary>
        /// Written by OnBrowserLoadingStateChanged and read when suggesting a PDF file name and
        /// when copying the help path.
        /// </summary>
        public Uri MyUri
        {
            get { return (Uri)GetValue(MyUriProperty); }
            set { SetValue(MyUriProperty, value); }
        }

        private static void OnMyUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NiHelpFileTabItem)d).OnMyUriChanged((Uri)e.NewValue);
        }

        private void OnMyUriChanged(Uri newValue)
        {
        }

        #endregion

        #region IsPageLoading

        private static PropertyChangedCallback IsPageLoadingChangedCallback = OnIsPageLoadingChanged;

        private static FrameworkPropertyMetadata IsPageLoadingPropertyMetadata =
            new FrameworkPropertyMetadata(IsPageLoadingChangedCallback)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

        public static readonly DependencyProperty IsPageLoadingProperty = DependencyProperty
            .Register("IsPageLoading", typeof(bool), typeof(NiHelpFileTabItem), IsPageLoadingPropertyMetadata);

        /// <summary>
        /// Mirrors the browser's IsLoading flag, updated from loading-state events.
        /// </summary>
        public bool IsPageLoading
        {
            get { return (bool)GetValue(IsPageLoadingProperty); }
            set { SetValue(IsPageLoadingProperty, value); }
        }

        private static void OnIsPageLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NiHelpFileTabItem)d).OnIsPageLoadingChanged((bool)e.NewValue);
        }

        private void OnIsPageLoadingChanged(bool newValue)
        {
        }

        #endregion

        #region EnablePreferD3DImageBackingStore

        private static PropertyChangedCallback EnablePreferD3DImageBackingStoreChangedCallback = OnEnablePreferD3DImageBackingStoreChanged;

        private static FrameworkPropertyMetadata EnablePreferD3DImageBackingStorePropertyMetadata =
            new FrameworkPropertyMetadata(EnablePreferD3DImageBackingStoreChangedCallback)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

        /// <summary>
        /// Registered with RegisterAttached, yet the wrapper reads and writes the value on this
        /// instance like an ordinary dependency property.
        /// </summary>
        public static readonly DependencyProperty EnablePreferD3DImageBackingStoreProperty = DependencyProperty
            .RegisterAttached("EnablePreferD3DImageBackingStore", typeof(bool), typeof(NiHelpFileTabItem), EnablePreferD3DImageBackingStorePropertyMetadata);

        public bool EnablePreferD3DImageBackingStore
        {
            get { return (bool)GetValue(EnablePreferD3DImageBackingStoreProperty); }
            set { SetValue(EnablePreferD3DImageBackingStoreProperty, value); }
        }

        private static void OnEnablePreferD3DImageBackingStoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NiHelpFileTabItem)d).OnEnablePreferD3DImageBackingStoreChanged((bool)e.NewValue);
        }

        private void OnEnablePreferD3DImageBackingStoreChanged(bool newValue)
        {
        }

        #endregion

        #region NiHelpFile

        private static PropertyChangedCallback NiHelpFileChangedCallback = OnNiHelpFileChanged;

        private static FrameworkPropertyMetadata NiHelpFilePropertyMetadata =
            new FrameworkPropertyMetadata(NiHelpFileChangedCallback)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

        public static readonly DependencyProperty NiHelpFileProperty = DependencyProperty
            .Register("NiHelpFile", typeof(NiHelpFile), typeof(NiHelpFileTabItem), NiHelpFilePropertyMetadata);

        public NiHelpFile NiHelpFile
        {
            get { return (NiHelpFile)GetValue(NiHelpFileProperty); }
            set { SetValue(NiHelpFileProperty, value); }
        }

        private static void OnNiHelpFileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NiHelpFileTabItem)d).OnNiHelpFileChanged((NiHelpFile)e.NewValue);
        }

        /// <summary>
        /// The request handler gets the new file first, so the reload that follows is served with
        /// it. NiHelpFile and newValue hold the same value at this point.
        /// </summary>
        private void OnNiHelpFileChanged(NiHelpFile newValue)
        {
            TabRequestHandler.HelpFile = NiHelpFile;
            OnReload();
        }
        #endregion

        #region IsHelpFileAvailableInPreferredLanguage

        private static PropertyChangedCallback IsHelpFileAvailableInPreferredLanguageChangedCallback = OnIsHelpFileAvailableInPreferredLanguageChanged;

        /// <summary>
        /// Defaults to true, so a tab shows no language warning until something sets it to false;
        /// callbacks do not run for the default value.
        /// </summary>
        private static FrameworkPropertyMetadata IsHelpFileAvailableInPreferredLanguagePropertyMetadata =
            new FrameworkPropertyMetadata(true, IsHelpFileAvailableInPreferredLanguageChangedCallback)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

        public static readonly DependencyProperty IsHelpFileAvailableInPreferredLanguageProperty = DependencyProperty
            .Register("IsHelpFileAvailableInPreferredLanguage", typeof(bool), typeof(NiHelpFileTabItem), IsHelpFileAvailableInPreferredLanguagePropertyMetadata);

        public bool IsHelpFileAvailableInPreferredLanguage
        {
            get { return (bool)GetValue(IsHelpFileAvailableInPreferredLanguageProperty); }
            set { SetValue(IsHelpFileAvailableInPreferredLanguageProperty, value); }
        }

        private static void OnIsHelpFileAvailableInPreferredLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NiHelpFileTabItem)d).OnIsHelpFileAvailableInPreferredLanguageChanged((bool)e.NewValue);
        }

        /// <summary>
        /// This and the next two handlers recompute the overlay on every change, so it always
        /// reflects the current combination of the three flags.
        /// </summary>
        private void OnIsHelpFileAvailableInPreferredLanguageChanged(bool newValue)
        {
            UpdateWarningOverlayVisibility();
        }

        #endregion

        #region ContentFellBackToEnglish

        private static PropertyChangedCallback ContentFellBackToEnglishChangedCallback = OnContentFellBackToEnglishChanged;

        private static FrameworkPropertyMetadata ContentFellBackToEnglishPropertyMetadata =
            new FrameworkPropertyMetadata(ContentFellBackToEnglishChangedCallback)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

        public static readonly DependencyProperty ContentFellBackToEnglishProperty = DependencyProperty
            .Register("ContentFellBackToEnglish", typeof(bool), typeof(NiHelpFileTabItem), ContentFellBackToEnglishPropertyMetadata);

        public bool ContentFellBackToEnglish
        {
            get { return (bool)GetValue(ContentFellBackToEnglishProperty); }
            set { SetValue(ContentFellBackToEnglishProperty, value); }
        }

        private static void OnContentFellBackToEnglishChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NiHelpFileTabItem)d).OnContentFellBackToEnglishChanged((bool)e.NewValue);
        }

        /// <summary>
        /// ContentFellBackToEnglish defaults to false; the help-file constructor sets it, while the
        /// search tab relies on outside code.
        /// </summary>
        private void OnContentFellBackToEnglishChanged(bool newValue)
        {
            UpdateWarningOverlayVisibility();
        }

        #endregion

        #region IsSearchingAllManuals

        private static PropertyChangedCallback IsSearchingAllManualsChangedCallback = OnIsSearchingAllManualsChanged;

        private static FrameworkPropertyMetadata IsSearchingAllManualsPropertyMetadata =
            new FrameworkPropertyMetadata(IsSearchingAllManualsChangedCallback)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

        public static readonly DependencyProperty IsSearchingAllManualsProperty = DependencyProperty
            .Register("IsSearchingAllManuals", typeof(bool), typeof(NiHelpFileTabItem), IsSearchingAllManualsPropertyMetadata);

        public bool IsSearchingAllManuals
        {
            get { return (bool)GetValue(IsSearchingAllManualsProperty); }
            set { SetValue(IsSearchingAllManualsProperty, value); }
        }

        private static void OnIsSearchingAllManualsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NiHelpFileTabItem)d).OnIsSearchingAllManualsChanged((bool)e.NewValue);
        }

        private void OnIsSearchingAllManualsChanged(bool newValue)
        {
            // IsSearchingAllManuals is consulted only on the search tab, inside
            // UpdateWarningOverlayVisibility.
            UpdateWarningOverlayVisibility();
        }

        #endregion

        #endregion

        #region properties

        #region Common
        public DelegateCommand GoBackCommand { get; }

        public DelegateCommand GoForwardCommand { get; }

        public DelegateCommand SaveAsPdfCommand { get; }

        public ICommand ReloadCommand { get; }

        private DocTechBrowser Owner { get; }

        /// <summary>
        /// Fixed at construction. It disables back and forward and selects the search-specific
        /// warning texts.
        /// </summary>
        public bool IsSearchTab { get; }

        /// <summary>
        /// Whether the content can be searched by standard search box.
        /// </summary>
        public bool CanSearch { get => true; }
        #endregion

        #region Private properties
        /// <summary>
        /// Gets the browser life span handler.
        /// </summary>
        private BrowserLifeSpanHandler BrowserLifeSpanHandler { get; }

        /// <summary>
        /// Gets the tab request handler.
        /// </summary>
        private NIHelpFileRequestHandler TabRequestHandler { get; set; }

        /// <summary>
        /// Null-conditional, so it yields null while the XAML Browser element does not exist;
        /// Refresh relies on that.
        /// </summary>
        private IWebBrowser CefWebBrowser => Browser?.WebBrowser;
        #endregion
        #endregion

        #region IHelpViewerTabItem

        private bool CanSaveAsPdf()
        {
            // Saving as PDF is always enabled, including on the search tab.
            return true;
        }

        private void OnSaveAsPdf()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = @"PDF files (*.pdf)|*.pdf";

            // The search tab may have no help file, and then no name is suggested.
            if (MyUri != null && NiHelpFile != null)
            {
                // The suggested name joins namespace, version and last path segment. For example,
                // path /abc/2.0/page.html gives "abc=2.0=page.html.pdf".
                var uriParts = MyUri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                saveFileDialog.FileName = $@"{NiHelpFile.NamespaceName}={NiHelpFile.Version}={uriParts.Last()}.pdf";
            }

            // ShowDialog returns a nullable bool, and only an explicit true (OK) continues; Cancel
            // or closing the dialog gives false.
            var result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                var fileName = saveFileDialog.FileName;
                // Printing is queued at Background priority and runs after this handler returns.
                // The returned task is not awaited, so its outcome is not observed here.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Browser.PrintToPdfAsync(fileName);
                }), DispatcherPriority.Background);
            }
        }

        private bool CanGoBack()
        {
            // On the search tab back is always disabled, whatever the browser history holds.
            return Browser.CanGoBack && !IsSearchTab;
        }

        public void OnGoBack()
        {
            // Rechecks browser history but not IsSearchTab, so a direct call still navigates on
            // the search tab.
            if (Browser.CanGoBack)
            {
                Browser.Back();
            }
        }

        private bool CanGoForward()
        {
            // Same rule as CanGoBack: forward is disabled on the search tab.
            return Browser.CanGoForward && !IsSearchTab;
        }

        public void OnGoForward()
        {
            if (Browser.CanGoForward)
            {
                Browser.Forward();
            }
        }

        private bool CanReload()
        {
            return true;
        }

        public void OnReload()
        {
            // Reload(true) asks CEF to ignore the cache. Unlike Refresh, it dereferences
            // CefWebBrowser without a null check.
            if (CefWebBrowser.GetBrowser() != null)
            {
                CefWebBrowser.Reload(true);
            }
        }

        public void SetFocus()
        {
            // Focus is requested only after the browser has initialized.
            if (Browser.IsBrowserInitialized)
            {
                Browser.Focus();
            }
        }

        internal void Load(Uri uri)
        {
            // Queued at the dispatcher's default priority, so Load can be called from any thread;
            // the address changes when the queued action runs.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                Browser.Address = uri.ToString();
            }));
        }

        #endregion

        public void Refresh()
        {
            // A plain reload that may use cached content, and does nothing when CefWebBrowser is
            // null.
            CefWebBrowser?.Reload();
        }

        #region Event Handlers

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The owner removes this tab.
            Owner.RemoveTab(this);
        }

        private void CopyFullPath_Click(object sender, RoutedEventArgs e)
        {
            // Reads NiHelpFile.Path, so it depends on a help file being set; only the help-file
            // constructor sets one.
            Clipboard.SetText(NiHelpFile.Path);
        }

        private void OpenContainingFolder_Click(object sender, RoutedEventArgs e)
        {
            var path = NiHelpFile.Path;
            Process windowsExplorer = new Process();
            windowsExplorer.StartInfo.FileName = @"explorer.exe";

            // For an existing file, /select opens the parent folder with the file highlighted;
            // otherwise /root opens the path itself as the root. The quotes keep paths with spaces
            // intact.
            if (System.IO.File.Exists(path))
            {
                windowsExplorer.StartInfo.Arguments = $@"/select,""{path}""";
            }
            else
            {
                windowsExplorer.StartInfo.Arguments = $@"/root,""{path}""";
            }

            windowsExplorer.Start();
            // Dispose releases only the Process object's handle; the Explorer window it started
            // stays open.
            windowsExplorer.Dispose();
        }

        private void CopyPathInHelpFile_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText($@"nihelp:/{MyUri.AbsolutePath}");
        }

        #endregion

        /// <summary>
        /// At most one warning is shown, chosen in priority order; if none applies, the overlay is
        /// cleared and hidden.
        /// </summary>
        internal void UpdateWarningOverlayVisibility()
        {
            var warningShown = false;

            if (IsSearchTab)
            {
                // Search tab: the "no manual" message wins when the search is limited and the file
                // lacks the preferred language. For example, IsSearchingAllManuals false and
                // availability false show SearchHasNoManual filled with AllLoadedManuals;
                // otherwise a fallback shows the English notice.
                if (!IsSearchingAllManuals && !IsHelpFileAvailableInPreferredLanguage)
                {
                    WarningOverlay.Text = string.Format(LocalizedResources.SearchHasNoManual, LocalizedResources.AllLoadedManuals);
                    WarningOverlay.Visibility = Visibility.Visible;
                    warningShown = true;
                }
                else if (ContentFellBackToEnglish)
                {
                    WarningOverlay.Text = LocalizedResources.SearchFallBackToEnglish;
                    WarningOverlay.Visibility = Visibility.Visible;
                    warningShown = true;
                }
            }
            else if (!IsHelpFileAvailableInPreferredLanguage)
            {
                WarningOverlay.Text = LocalizedResources.DocumentationNotAvailableInPreferredLanguage;
                WarningOverlay.Visibility = Visibility.Visible;
                warningShown = true;
            }
            else if (ContentFellBackToEnglish)
            {
                WarningOverlay.Text = LocalizedResources.HelpFileFallBackToEnglish;
                WarningOverlay.Visibility = Visibility.Visible;
                warningShown = true;
            }

            // If no warning is active, hide the overlay.
            if (!warningShown)
            {
                WarningOverlay.Text = string.Empty;
                // Hidden rather than Collapsed, so the overlay keeps its layout space.
                WarningOverlay.Visibility = Visibility.Hidden;
            }
        }

        private void BrowserNotificationOverlay_Closed(object sender, RoutedEventArgs e)
        {
            // Closing only hides the overlay and keeps its text; the next property change can show
            // it again.
            WarningOverlay.Visibility = Visibility.Hidden;
        }
    }
}
