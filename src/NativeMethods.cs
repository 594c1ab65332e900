/*
 * Declares the user32 call that reports system metrics, with the one metric index used here.
 */
using System.Runtime.InteropServices;

namespace NationalInstruments.HelpViewer.Controls
{
    /// <summary>
    /// Win32 native declarations.
    /// </summary>
    internal static class NativeMethods
    {
        internal enum SystemMetric
        {
            /// <summary>
            /// Nonzero from GetSystemMetrics in a remote session.
            /// </summary>
            SM_REMOTESESSION = 0x1000
        }

        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(SystemMetric smIndex);
    }
}
