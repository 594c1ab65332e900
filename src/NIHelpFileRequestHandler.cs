using System;
using CefSharp;
using CefSharp.Handler;
using log4net;
using NationalInstruments.HelpViewer.Constants;
using NationalInstruments.HelpViewer.HelpWebServer;
using NationalInstruments.HelpViewer.HelpWebServer.Utils;
using NationalInstruments.HelpViewer.Localization.Properties;

namespace NationalInstruments.HelpViewer.Controls
{
    /// <summary>
    /// Overridden request handler that redirects to another HelpFileTab if needed
    /// </summary>
    public class NIHelpFileRequestHandler : DefaultRequestHandler
    {
        private DocTechBrowser ParentControl { get; }
        private bool IsRequestFromSearchTab { get; }

        internal NiHelpFile HelpFile { get; set; }
        internal string TabHeader { get; set; }

        private bool IsExternalDocumentationOrExternalUrl(NiHelpFile niHelpFile, DocumentationUrlType urlType)
        {
            if (urlType == DocumentationUrlType.ExternalUrl && niHelpFile is null)
            {
                return true;
            }

            // Throws if HelpFile is null; OnBeforeBrowse only calls this when HelpFile is set. A
            // null file for a documentation URL also counts as external, which sends the request
            // to RedirectUriRequest.
            if (!HelpFile.Equals(niHelpFile))
            {
                return true;
            }

            return false;
        }

        public override bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest irequest, bool isRedirect)
        {
            var requestUri = new Uri(irequest.Url);
            var documentationUrlType = WebServer.GetDocumentationUrlType(requestUri);
            var areWeOnLocalHost = requestUri.Host.Equals("localhost");

            // The search tab has no help file, so its main-frame navigations are never redirected.
            if (irequest.ResourceType == ResourceType.MainFrame && HelpFile is null)
            {
                // This is the search tab. It will handle everything fine. Allow it to go through.
            }
            else if (irequest.ResourceType == ResourceType.MainFrame && HelpFile != null)
            {   // There's no point in re-opening things in a new tab if we don't yet have an opened file in this tab
                Logger.Debug($"Tab {TabHeader} determining if {irequest.Url} needs to be redirected");
                NiHelpFile niHelpFileForUri = null;
                if (areWeOnLocalHost && documentationUrlType == DocumentationUrlType.TechnicalDocumentation)
                {

                    var urlParts = new UrlDocumentationParts(requestUri);

                    // Check if the redirect should fall back to the documentation's language
                    var languageToRequest = NiLanguage.GetLanguageForNiRepresentation(urlParts.Language);
                    // The request is rewritten to this tab's own language, so a link into an
                    // English fallback manual stays in English.
                    if (HelpFile.Language != languageToRequest)
                    {
                        // The redirect uri's language must be changed if it was requested in something else than the preferred language and the documentation does not exist in the preferred language
                        var newRequestUri = urlParts.GetUriForLanguage(HelpFile.Language.NiLanguageRepresentation);
                        Logger.Debug($"Tab {TabHeader} updated request {requestUri} to {newRequestUri}");
                        irequest.Url = newRequestUri.OriginalString;
                    }

                    // Check if the redirect should open a new tab
                    niHelpFileForUri = WebServer.GetActiveNiHelpFile(urlParts.NamespaceName, urlParts.Version);

                    // Localhost is already known to be true here, so the first test never fires, nor
                    // the last, as searches are sent on below; a request leaves this tab when it
                    // targets another manual or is documentation asked for by the search tab.
                    if (!areWeOnLocalHost || IsExternalDocumentationOrExternalUrl(niHelpFileForUri, documentationUrlType) ||
                        documentationUrlType == DocumentationUrlType.TechnicalDocumentation && IsRequestFromSearchTab ||
                        documentationUrlType == DocumentationUrlType.SearchTab && !IsRequestFromSearchTab
                    )
                    {
                        // CEF raises this handler on its own thread, so tab changes must be
                        // marshalled to the UI dispatcher.
                        if (ParentControl.CheckAccess())
                        {
                            ParentControl.RedirectUriRequest(niHelpFileForUri, requestUri);
                        }
                        else
                        {
                            // Needed when calling from another thread.
                            ParentControl.DispatchRedirectAction(niHelpFileForUri, requestUri);
                        }

                        Logger.Debug($"Tab {TabHeader} asked for different tab for: {requestUri}");
                        // Returning true cancels the navigation in this tab; the redirected load
                        // happens in the target tab instead.
                        return true;
                    }
                }
                else if (documentationUrlType == DocumentationUrlType.SearchTab && !IsRequestFromSearchTab)
                {
                    // A search asked for by a manual tab is shown in the search tab instead.
                    ParentControl.DispatchRedirectAction(null, requestUri);
                    return true;
                }
                else if (!areWeOnLocalHost)
                {
                    // Requests to other hosts are sent back to the local server.
                    var newUrl = $"http://localhost:{WebServer.Port}{requestUri.PathAndQuery}";
                    Logger.DebugFormat("Host changed from {0} to {1}", requestUri, newUrl);
                    irequest.Url = newUrl;
                }
            }
            return base.OnBeforeBrowse(browserControl, browser, frame, irequest, isRedirect);
        }

        public override CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest irequest, IRequestCallback callback)
        {
            var requestUri = new Uri(irequest.Url);

            // Every subresource is forced onto the local server, keeping pages from loading
            // anything off the machine.
            if (!requestUri.Host.Equals("localhost"))
            {
                var newUrl = $"http://localhost:{WebServer.Port}{requestUri.PathAndQuery}";
                Logger.DebugFormat("Host changed from {0} to {1}", requestUri, newUrl);
                irequest.Url = newUrl;
            }

            // The request is continued synchronously, so the callback is never needed.
            callback.Dispose();
            return CefReturnValue.Continue;
        }

        internal NIHelpFileRequestHandler(DocTechBrowser owner, bool isSearchTab)
        {
            ParentControl = owner;
            IsRequestFromSearchTab = isSearchTab;
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(NiHelpFileTabItem));
    }
}
