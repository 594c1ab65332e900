// Stand-in for the CefSharp browser engine, which NuGet here does not serve: only the types and
// members this project calls. It renders nothing and fetches nothing.
using System;

namespace CefSharp
{
    public enum ResourceType
    {
        MainFrame
    }

    public enum CefReturnValue
    {
        Continue
    }

    public enum WindowOpenDisposition
    {
        NewPopup
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IPopupFeatures
    {
    }

    public interface IWindowInfo
    {
    }

    public interface IBrowserSettings
    {
    }

    public interface IRequest
    {
        string Url { get; set; }

        ResourceType ResourceType { get; }
    }

    public interface IRequestCallback : IDisposable
    {
    }

    public interface IWebBrowser
    {
        ILifeSpanHandler LifeSpanHandler { get; set; }

        /// <summary>
        /// Null until the browser is created.
        /// </summary>
        IBrowser GetBrowser();

        void Reload(bool ignoreCache = false);
    }

    public interface ILifeSpanHandler
    {
        void OnAfterCreated(IWebBrowser browserControl, IBrowser browser);

        bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName,
            WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo,
            IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);

        bool DoClose(IWebBrowser browserControl, IBrowser browser);

        void OnBeforeClose(IWebBrowser browserControl, IBrowser browser);
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; }
    }

    public class CefSettings
    {
        public int RemoteDebuggingPort { get; set; }

        public void DisableTouchpadAndWheelScrollLatching()
        {
        }
    }

    public static class Cef
    {
        private static bool isInitialized;

        /// <summary>
        /// The engine starts once per process; a second call throws.
        /// </summary>
        public static bool Initialize(CefSettings settings)
        {
            if (isInitialized)
            {
                throw new InvalidOperationException("Cef can only be initialized once per process.");
            }

            isInitialized = true;
            return true;
        }
    }
}

namespace CefSharp.Handler
{
    /// <summary>
    /// Lets every request through unchanged.
    /// </summary>
    public class DefaultRequestHandler
    {
        /// <summary>
        /// Returning true cancels the navigation.
        /// </summary>
        public virtual bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect)
        {
            return false;
        }

        public virtual CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            return CefReturnValue.Continue;
        }
    }
}
