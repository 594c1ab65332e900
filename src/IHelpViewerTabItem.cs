/*
 * Common command and state surface of a help viewer tab, implemented by DocumentationTabItem with
 * browser navigation and page-loading state.
 */
using Prism.Commands;
using System.Windows.Input;

namespace NationalInstruments.HelpViewer.Controls
{
    internal interface IHelpViewerTabItem
    {
        DelegateCommand GoBackCommand { get; }
        DelegateCommand GoForwardCommand { get; }
        DelegateCommand SaveAsPdfCommand { get; }
        ICommand ReloadCommand { get; }

        bool IsPageLoading { get; set; }
        bool CanSearch { get; }
    }
}
