/*
 * Hosts an embedded Chromium browser that opens the help root on the local help web server, and
 * exposes navigation commands and page state to bindings. Browser loading-state events are posted
 * to the dispatcher. There, back/forward command availability is refreshed and IsPageLoading and
 * MyUri are updated from the browser. The close button hands the tab back to its owning
 * DocTechBrowser for removal.
 */
using CefSharp;
using NationalInstruments.HelpViewer.HelpWebServer;
using System;
using System.Windows;
using System.Windows.Controls;
using LocalizedResources = NationalInstruments.HelpViewer.Localization.Properties.Resources;
using Prism.Commands;
using System.Windows.Input;
using SharpDX.Direct3D9;
using DeviceType = SharpDX.Direct3D9.DeviceType;
using log4net;
using System.Windows.Threading;
using System.Windows.Data;

namespace NationalInstruments.HelpViewer.Controls
{
    internal partial class DocumentationTabItem : TabItem, IHelpViewerTabItem
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DocumentationTabItem));

        #region Constructor
        public DocumentationTabItem(DocTechBrowser owner)
        {
            // The owner is needed later, both for its ForceSoftwareRendering setting below and for
            // removing the tab when it is closed.
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            InitializeComponent();

            // We don't want VisualStudio showing the auto-formatted resource file, so do it here.
            Header = LocalizedResources.ReadmeTabHeader;
            Owner = owner;
            TabRequestHandler = new DocumentationTabRequestHandler();

            // The port is read from WebServer once, when the tab is built, so the start address is
            // fixed for this tab.
            Browser.Address = $"http://localhost:{WebServer.Port}/help/";

            NativeMethodsWrap.IsRemoteSession();

            // Software rendering is forced if either the owner asks for it or no hardware Direct3D
            // 9 device is found; for example, owner false with no D3D9 hardware gives false ||
            // true = true.
            bool forceSoftware = owner.ForceSoftwareRendering || !SupportsDirect3DVersion9;
            logger.Info($"Force software rendering {owner.ForceSoftwareRendering} || {!SupportsDirect3DVersion9} = {forceSoftware}");

            // Each DelegateCommand pairs an action with a CanExecute predicate; back and forward
            // are re-queried only when Browser_LoadingStateChanged calls RaiseCanExecuteChanged.
            GoBackCommand = new DelegateCommand(OnGoBack, CanGoBack);
            GoForwardCommand = new DelegateCommand(OnGoForward, CanGoForward);
            SaveAsPdfCommand = new DelegateCommand(OnSaveAsPdf, CanSaveAsPdf);
            // Reload reuses the browser's own command, so its enabled state follows the browser
            // rather than a predicate here.
            ReloadCommand = Browser.ReloadCommand;
            Browser.RequestHandler = TabRequestHandler;
            // This subscription is what keeps the back/forward commands, IsPageLoading and MyUri
            // in step with the browser.
            Browser.LoadingStateChanged += Browser_LoadingStateChanged;
        }

        private void Browser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // The update runs through the dispatcher at Background priority, after input and
            // rendering work. Browser.Address is read when the queued action runs, not when the
            // event fired.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Updating CanExecute for commands.
                GoBackCommand.RaiseCanExecuteChanged();
                GoForwardCommand.RaiseCanExecuteChanged();

                IsPageLoading = e.IsLoading;
                // The Uri constructor throws if Address is not an absolute URI string.
                MyUri = new Uri(Browser.Address);
            }), DispatcherPriority.Background);
        }

        #region Save As Pdf.
        /// <summary>
        /// Always false, so SaveAsPdfCommand stays disabled and OnSaveAsPdf is never reached
        /// through the command.
        /// </summary>
        private bool CanSaveAsPdf()
        {
            return false;
        }

        private void OnSaveAsPdf()
        {
        }
        #endregion

        #region GoBack
        private bool CanGoBack()
        {
            return Browser.CanGoBack;
        }

        /// <summary>
        /// Public, so it can be called directly as well as through GoBackCommand; the guard keeps a
        /// direct call harmless when there is no history.
        /// </summary>
        public void OnGoBack()
        {
            if (Browser.CanGoBack)
            {
                Browser.Back();
            }
        }
        #endregion

        #region GoForward
        private bool CanGoForward()
        {
            return Browser.CanGoForward;
        }

        public void OnGoForward()
        {
            if (Browser.CanGoForward)
            {
                Browser.Forward();
            }
        }
        #endregion

        #region Reload
        private bool CanReload()
        {
            return true;
        }

        /// <summary>
        /// The argument true asks CefSharp to reload while ignoring the cache; nothing happens if
        /// there is no underlying browser yet.
        /// </summary>
        public void OnReload()
        {
            CefWebBrowser?.Reload(true);
        }
        #endregion
        #endregion

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Owner.RemoveTab(this);
        }

        /// <summary>
        /// Builds a Direct3D 9 object and checks that adapter 0 reports a hardware device. Any
        /// exception, such as a missing runtime or no device, yields false. The check runs again on
        /// every read, and the constructor reads it twice.
        /// </summary>
        private static bool SupportsDirect3DVersion9
        {
            get
            {
                try
                {
                    using (var direct3d = new Direct3D())
                    {
                        return direct3d.GetDeviceCaps(0, DeviceType.Hardware).DeviceType == DeviceType.Hardware;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        #region DependencyProperty callbacks
        /// <summary>
        /// The callback and metadata fields must stay above the Register call, because static
        /// initializers run in textual order. Moved below it, Register would receive null. The
        /// metadata makes bindings two-way and updates the source on every change.
        /// </summary>
        private static PropertyChangedCallback MyUriChangedCallback = OnMyUriChanged;
        private static FrameworkPropertyMetadata MyUriPropertyMetadata = new FrameworkPropertyMetadata(MyUriChangedCallback)
        {
            BindsTwoWayByDefault = true,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
        public static readonly DependencyProperty MyUriProperty =
            DependencyProperty.Register("MyUri", typeof(Uri), typeof(DocumentationTabItem), MyUriPropertyMetadata);

        /// <summary>
        /// The static callback only forwards the new value to the instance handler of the tab that
        /// changed.
        /// </summary>
        private static void OnMyUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DocumentationTabItem).OnMyUriChanged((Uri)e.NewValue);
        }

        private void OnMyUriChanged(Uri newValue)
        {
        }

        private static PropertyChangedCallback IsPageLoadingChangedCallback = OnIsPageLoadingChanged;
        private static FrameworkPropertyMetadata IsPageLoadingPropertyMetadata = new FrameworkPropertyMetadata(IsPageLoadingChangedCallback)
        {
            BindsTwoWayByDefault = true,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
        public static readonly DependencyProperty IsPageLoadingProperty =
            DependencyProperty.Register("IsPageLoading", typeof(bool), typeof(DocumentationTabItem), IsPageLoadingPropertyMetadata);

        private static void OnIsPageLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DocumentationTabItem).OnIsPageLoadingChanged((bool)e.NewValue);
        }

        private void OnIsPageLoadingChanged(bool newValue)
        {
        }

        private static PropertyChangedCallback EnablePreferD3DImageBackingStoreChangedCallback = OnEnablePreferD3DImageBackingStoreChanged;
        private static FrameworkPropertyMetadata EnablePreferD3DImageBackingStorePropertyMetadata = new FrameworkPropertyMetadata(EnablePreferD3DImageBackingStoreChangedCallback)
        {
            BindsTwoWayByDefault = true,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
        /// <summary>
        /// Registered as an attached property, so it can be set on other elements, yet the instance
        /// wrapper below also reads it from this tab.
        /// </summary>
        public static readonly DependencyProperty EnablePreferD3DImageBackingStoreProperty =
            DependencyProperty.RegisterAttached("EnablePreferD3DImageBackingStore", typeof(bool), typeof(DocumentationTabItem), EnablePreferD3DImageBackingStorePropertyMetadata);

        private static void OnEnablePreferD3DImageBackingStoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DocumentationTabItem).OnEnablePreferD3DImageBackingStoreChanged((bool)e.NewValue);
        }

        private void OnEnablePreferD3DImageBackingStoreChanged(bool newValue)
        {
        }

        #endregion
        #region Properties
        /// <summary>
        /// Bindings and the property system call GetValue/SetValue directly, so logic placed in
        /// these accessors would be skipped.
        /// </summary>
        public Uri MyUri
        {
            get { return (Uri)GetValue(MyUriProperty); }
            set { SetValue(MyUriProperty, value); }
        }
        public bool IsPageLoading
        {
            get { return (bool)GetValue(IsPageLoadingProperty); }
            set { SetValue(IsPageLoadingProperty, value); }
        }

        public bool EnablePreferD3DImageBackingStore
        {
            get { return (bool)GetValue(EnablePreferD3DImageBackingStoreProperty); }
            set { SetValue(EnablePreferD3DImageBackingStoreProperty, value); }
        }

        /// <summary>
        /// Null while Browser is null, so callers use null-conditional access.
        /// </summary>
        private IWebBrowser CefWebBrowser => Browser?.WebBrowser;
        public DelegateCommand GoBackCommand { get; }
        public DelegateCommand GoForwardCommand { get; }
        public DelegateCommand SaveAsPdfCommand { get; }
        public ICommand ReloadCommand { get; }
        private DocTechBrowser Owner { get; }

        /// <summary>
        /// Whether this tab can even support search.
        /// </summary>
        public bool CanSearch => false;
        /// <summary>
        /// Holds the handler that is also assigned as the browser's RequestHandler.
        /// </summary>
        private DocumentationTabRequestHandler TabRequestHandler { get; set; }
        #endregion
    }
}
