// Stand-in for the CefSharp browser engine's WPF control, which NuGet here does not serve. It
// renders and fetches nothing, but drives the project's code as the engine would: each load is a
// main-frame request that the request handler may cancel or rewrite, kept in a history, and
// announced by LoadingStateChanged, loading then loaded.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using CefSharp.Handler;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly IBrowser browser = new Browser();
        private readonly List<string> history = new List<string>();
        private int historyIndex = -1;
        private string address;

        /// <summary>
        /// The browser is created once the control is loaded, as the engine creates it once the
        /// control has a window.
        /// </summary>
        public ChromiumWebBrowser()
        {
            ReloadCommand = new BrowserReloadCommand(this);
            Loaded += (sender, e) => CreateBrowser();
        }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public DefaultRequestHandler RequestHandler { get; set; }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        /// <summary>
        /// Null until the browser is created, then the control itself.
        /// </summary>
        public IWebBrowser WebBrowser { get; set; }

        public ICommand ReloadCommand { get; }

        public bool IsBrowserInitialized { get; private set; }

        public bool CanGoBack => historyIndex > 0;

        public bool CanGoForward => historyIndex < history.Count - 1;

        /// <summary>
        /// An address set before the browser is created is loaded when it is created.
        /// </summary>
        public string Address
        {
            get => address;
            set
            {
                if (IsBrowserInitialized)
                {
                    Load(value, -1);
                }
                else
                {
                    address = value;
                }
            }
        }

        public IBrowser GetBrowser() => IsBrowserInitialized ? browser : null;

        public void Back()
        {
            if (CanGoBack)
            {
                Load(history[historyIndex - 1], historyIndex - 1);
            }
        }

        public void Forward()
        {
            if (CanGoForward)
            {
                Load(history[historyIndex + 1], historyIndex + 1);
            }
        }

        public void Reload(bool ignoreCache = false)
        {
            if (historyIndex >= 0)
            {
                Load(address, historyIndex);
            }
        }

        /// <summary>
        /// Nothing is rendered, so no file is written.
        /// </summary>
        public Task<bool> PrintToPdfAsync(string path) => Task.FromResult(false);

        private void CreateBrowser()
        {
            if (IsBrowserInitialized)
            {
                return;
            }

            IsBrowserInitialized = true;
            WebBrowser = this;
            LifeSpanHandler?.OnAfterCreated(this, browser);
            if (address != null)
            {
                Load(address, -1);
            }
        }

        /// <summary>
        /// Loads <paramref name="url"/> into history entry <paramref name="index"/>, or into a new
        /// entry after the current one when it is -1.
        /// </summary>
        private void Load(string url, int index)
        {
            var request = new Request { Url = url };
            if (RequestHandler != null)
            {
                if (RequestHandler.OnBeforeBrowse(this, browser, null, request, false))
                {
                    return;
                }

                RequestHandler.OnBeforeResourceLoad(this, browser, null, request, new RequestCallback());
            }

            if (index < 0)
            {
                index = historyIndex + 1;
                history.RemoveRange(index, history.Count - index);
                history.Add(null);
            }

            history[index] = request.Url;
            historyIndex = index;
            address = request.Url;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
        }

        private sealed class Browser : IBrowser
        {
        }

        private sealed class Request : IRequest
        {
            public string Url { get; set; }

            public ResourceType ResourceType => ResourceType.MainFrame;
        }

        private sealed class RequestCallback : IRequestCallback
        {
            public void Dispose()
            {
            }
        }

        private sealed class BrowserReloadCommand : ICommand
        {
            private readonly ChromiumWebBrowser owner;

            public BrowserReloadCommand(ChromiumWebBrowser owner)
            {
                this.owner = owner;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => owner.Reload();
        }
    }
}
