using System.Diagnostics;
using System.Windows;
using System;
using CefSharp;
using CefSharp.Wpf;

namespace NationalInstruments.HelpViewer.Controls
{
  /// <summary>
  /// Keeps every popup out of the embedded browser; accepted targets are handed to the system's
  /// default handler instead.
  /// </summary>
  public class BrowserLifeSpanHandler : ILifeSpanHandler
#region ILifeSpanHandler Interface
  {
    #region OnAfterCreated
    public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
    {
    }
    #endregion

    #region OnBeforePopup
    /// Called before a popup window is created. The |browser| and |frame|
    /// parameters represent the source of the popup request. The
    /// |target_url| and |target_frame_name| values represent the target
    /// URL and the target fram name of the popup window request. Set |
    /// |no_javascript_access| to true to disable JavaScript access to the
    /// opened window.
    public bool OnBeforePopup(
        IWebBrowser browserControl,
        IBrowser browser,
        IFrame frame,
        string targetUrl,
        string targetFrameName,
        WindowOpenDisposition targetDisposition,
        bool userGesture,
        IPopupFeatures popupFeatures,
        IWindowInfo windowInfo,
        IBrowserSettings browserSettings,
        ref bool noJavascriptAccess,
        out IWebBrowser newBrowser)
    {
      newBrowser = null;
      try
      {
        Uri uri;
        // Only absolute http, https and mailto URLs reach Process.Start; relative, unparsable or
        // other-scheme targets, and launches that the system refuses, show the message box.
        if (!Uri.TryCreate(targetUrl, UriKind.Absolute, out uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeMailto))
        {
          throw new InvalidOperationException();
        }

        Process.Start(targetUrl);
      }
      catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
      {
        string caption = "Unable to Open External URL";
        string messageBoxText = string.Format(
          "Attempted to open {0} in the default browser but was unable to do so.", targetUrl);
        MessageBoxButton button = MessageBoxButton.OK;

        MessageBox.Show(messageBoxText, caption, button);
      }

      // Returning true cancels the popup in every case, so no new browser window is ever created
      // from here.
      return true;
    }
    /// Called when the browser has received a request to close.
    public bool DoClose(IWebBrowser browserControl, IBrowser browser)
    {
      // False lets the close go ahead with default handling.
      return false;
    }

    /// Called just before the browser is destroyed.
    public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
    {
    }
    #endregion
  }
#endregion
}
