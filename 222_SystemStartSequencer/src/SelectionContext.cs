/*
 * Reads the ProductHardwarePlatform attribute from the first command-line XML element and uses its
 * value to set up both the TalbeVik process settings and the system file paths. If there is no
 * XML, no element or no such attribute, it logs an error and returns without setting anything up.
 * Exceptions are logged, then rethrown only when the UtilsLib ProcessUtil says unhandled
 * exceptions terminate the process; otherwise they are swallowed.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>Detects which flavor of hardware the process is running on.</summary>
    public static class SelectionContext
    {
        private static readonly SeverityTraceSource m_Logger = new SeverityTraceSource("ProductPlatformDetect", System.Diagnostics.SourceLevels.Information);

        /// <summary>Detects the hardware platform from the command line XML.</summary>
        public static void ChangeCondition()
        {
            try
            {
                /* If command line XML exists try to detect based on its contents first. */
                if ( Singleton<DeviceDesigner>.Instance.ArgumentXElements != null )
                {
                    // Only the first element is examined; later elements are ignored even if they
                    // carry the attribute.
                    XElement ProductHardwarePlatformXmlElement = Singleton<DeviceDesigner>.Instance.ArgumentXElements.FirstOrDefault();
                    if ( ProductHardwarePlatformXmlElement != null )
                    {
                        XAttribute productHardwarePlatformAttr = ProductHardwarePlatformXmlElement.Attribute("ProductHardwarePlatform");
                        if ( productHardwarePlatformAttr != null )
                        {
                            PRIRORA.TalbeVik.ProcessUtil.InitFromProductHardwarePlatform( productHardwarePlatformAttr.Value );
                            SystemFilePaths.InitFromProductHardwarePlatform( productHardwarePlatformAttr.Value );
                            // Returning here skips the error trace below, which runs for every
                            // case that falls through.
                            return;
                        }
                    }
                }
                m_Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DetectFromConfig did not find any valid XML config data" );
            }
            catch ( Exception ex )
            {
                m_Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DetectFromConfig threw {0}", ex );
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }
}
