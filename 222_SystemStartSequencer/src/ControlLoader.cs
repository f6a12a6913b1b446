/*
 * Reads the ProductHardwarePlatform attribute from the first element of the shared AssistantTree
 * argument elements and passes its value to both the TalbeVik ProcessUtil and SystemFilePaths
 * initializers. A missing list, element or attribute is logged as an error and nothing is
 * initialized. Exceptions are logged and rethrown only when the UtilsLib ProcessUtil says
 * unhandled exceptions terminate the process.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    public static class ControlLoader
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ProductPlatformDetect", SourceLevels.Information);

        public static void ChangeLine()
        {
            try
            {
                if (Singleton<AssistantTree>.Instance.ArgumentXElements != null)
                {
                    // Only the first element is examined; the attribute on any later element is
                    // ignored.
                    var configElement = Singleton<AssistantTree>.Instance.ArgumentXElements.FirstOrDefault();
                    if (configElement != null)
                    {
                        var platformConfigAttribute = configElement.Attribute("ProductHardwarePlatform");
                        if (platformConfigAttribute != null)
                        {
                            // Extract the platform part from config and use it to initialize the global instances of ProcessUtil and SystemFilePaths.
                            PRIRORA.TalbeVik.ProcessUtil.InitFromProductHardwarePlatform(platformConfigAttribute.Value);
                            SystemFilePaths.InitFromProductHardwarePlatform(platformConfigAttribute.Value);

                            // Returning here skips the trace below, which is reached only when
                            // some part of the config is absent.
                            return;
                        }
                    }
                }

                Trace.TraceEvent(TraceEventType.Error, 0, "DetectFromConfig did not find any valid XML config data");
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "DetectFromConfig threw {0}", ex);
                // This flag comes from the UtilsLib ProcessUtil, a different type from the
                // TalbeVik one initialized above.
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }
}
