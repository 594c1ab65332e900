using System;
using System.IO;

namespace NationalInstruments.HelpViewer.Constants
{
    public static class CommonConstants
    {
        /// <summary>
        /// The viewer's folder under the common documents folder, created if missing.
        /// </summary>
        public static string HelpViewerPublicDirectory =>
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Help Viewer")).FullName;
    }
}
