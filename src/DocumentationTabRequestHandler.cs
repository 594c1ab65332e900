/*
 * A CefSharp request handler that keeps a documentation tab on the local help server's landing
 * page for the preferred language. Top-level navigations, and any resource request to a host other
 * than localhost, have their URL rewritten to that page, built from WebServer.Port and the
 * language's representation.
 */
using CefSharp;
using CefSharp.Handler;
using NationalInstruments.HelpViewer.HelpWebServer;

namespace NationalInstruments.HelpViewer.Controls
{
  public class DocumentationTabRequestHandler : DefaultRequestHandler
  {
    public override bool OnBeforeBrowse(IWebBrowser browserControl,
        IBrowser browser,
        IFrame frame,
        IRequest request,
        bool isRedirect)
    {
      if (request.ResourceType == ResourceType.MainFrame)
      {
        request.Url = $"http://localhost:{WebServer.Port}/help/{WebServer.PreferredLanguage.NiLanguageRepresentation}/";
      }

      return base.OnBeforeBrowse(browserControl, browser, frame, request, isRedirect);
    }

    public override CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest irequest, IRequestCallback callback)
    {
      var uri = new System.Uri(irequest.Url);

      bool isLocalhost = uri.Host.Equals("localhost");

      if (irequest.ResourceType == ResourceType.MainFrame || !isLocalhost)
      {
        irequest.Url = $"http://localhost:{WebServer.Port}/help/{WebServer.PreferredLanguage.NiLanguageRepresentation}/";
      }

      // Continue is returned synchronously, so the callback is disposed rather than kept.
      callback.Dispose();

      return CefReturnValue.Continue;
    }
  }
}
