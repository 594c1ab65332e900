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

            // The browser's template, which holds its toolbar, is applied once the window has
            // loaded; tabs can only be added after that.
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
