using System;
using System.Windows;
using NationalInstruments.HelpViewer.Controls;

namespace Viewer
{
    /// <summary>
    /// Example host: a window whose content is a DocTechBrowser, with a tab for each help file given
    /// on the command line.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var application = new Application();
            var browser = new DocTechBrowser();
            var window = new Window { Title = "Help Viewer", Width = 1024, Height = 768, Content = browser };

            // The help files are opened once the window has loaded, so the tabs and any message
            // about a file that cannot be opened appear over it.
            window.Loaded += (sender, e) =>
            {
                foreach (var path in args)
                {
                    try
                    {
                        browser.OpenFile(path, null);
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(window, exception.Message);
                    }
                }
            };

            application.Run(window);
        }
    }
}
