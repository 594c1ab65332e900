/*
 * Reports whether the process runs in a remote desktop session, using the Win32 SM_REMOTESESSION
 * system metric (nonzero means remote).
 */
namespace NationalInstruments.HelpViewer.Controls
{
    /// <summary>
    /// Win32 Native functions.
    /// </summary>
    public static class NativeMethodsWrap
    {
        public static bool IsRemoteSession()
        {
            return NativeMethods.GetSystemMetrics(NativeMethods.SystemMetric.SM_REMOTESESSION) != 0;
        }
    }
}
