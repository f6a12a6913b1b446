using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;

namespace SystemStartSequencer
{
    /// <summary>
    /// Performs detection on command line and constructs objects that are dependent on it.
    /// </summary>
    public static class ContextService
    {
        // tracing
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("ProductPlatformDetect", SourceLevels.Information);

        /// <summary>
        /// Detect based on command-line
        /// </summary>
        public static void ExitDatabase()
        {
            try
            {
                // Only the first argument element is checked for ProductHardwarePlatform. A
                // successful init returns early, so the error trace means no element or no
                // attribute was found.
                if (Singleton<DialogService>.Instance.ArgumentXElements != null)
                {
                    var goodgui = Singleton<DialogService>.Instance.ArgumentXElements.FirstOrDefault();

                    if (goodgui != null)
                    {
                        var productHardwarePlatformAttribute = goodgui.Attribute("ProductHardwarePlatform");

                        if (productHardwarePlatformAttribute != null)
                        {
                            // Persistent settings are dependent on platform setting, so we need to set this first
                            PRIRORA.TalbeVik.ProcessUtil.InitFromProductHardwarePlatform(productHardwarePlatformAttribute.Value);
                            // Uses the same value as ProcessUtil, and must come after it.
                            SystemFilePaths.InitFromProductHardwarePlatform(productHardwarePlatformAttribute.Value);
                            return;
                        }
                    }
                }
                Trace.TraceEvent(TraceEventType.Error, 0, "DetectFromConfig did not find any valid XML config data");

            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, @"DetectFromConfig threw {0}", ex);
                // Rethrown only when the process is set to terminate on unhandled exceptions.
                // Otherwise the failure is only traced and startup goes on without a platform.
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) throw /* let it hit gui handler */;
            }
        }
    }
}
