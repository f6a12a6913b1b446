using PRIRORA.Severity;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Holds the single trace source, named "GpiIO", that the plugin's diagnostics are written
    /// through.
    /// </summary>
    internal static class DialogServiceDirectoryManager
    {
        /// <summary>        
        ///    Источник трассировки API плагина к PRIRORA
        /// </summary>
        public static readonly SeverityTraceSource captionID = new SeverityTraceSource("GpiIO");
    }
}
