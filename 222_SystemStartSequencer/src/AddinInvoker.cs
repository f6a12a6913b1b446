using System;
using System.Linq;
using System.Xml.Linq;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>Finds the current screen configuration.</summary>
    public static class AddinInvoker
    {
        private static readonly SeverityTraceSource m_Logger = new SeverityTraceSource("ScreenConfigurationFile", System.Diagnostics.SourceLevels.Warning);

        /// <summary>Finds the ScreenConfigurationFile in the <see cref="XAttribute"/> and creates a <see cref="ScreenConfiguration"/> class.</summary>
        public static void ChangeCondition()
        {
            try
            {
                if (Singleton<DeviceDesigner>.Instance.ArgumentXElements == null)
                {
                    /* Delayed bootblock loading means that we cannot fail if this fails. */
                    return;
                }
                var Screenconfig = Singleton<DeviceDesigner>.Instance.ArgumentXElements?.Attributes("ScreenConfigurationFile").FirstOrDefault();
                string defaultScreenConfigurationFile = Screenconfig?.Value;

                if ( Screenconfig == null )
                {
                    m_Logger.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ScreenConfigDetect did not detect a valid ScreenConfigurationFile attribute");
                    /* Delayed bootblock loading means that we cannot fail if this fails. */
                }
                else
                {
                    m_Logger.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ScreenConfigDetect detected " + defaultScreenConfigurationFile + " to load screen data from.");
                }

                // The configuration is constructed even when no attribute was found, in which case
                // it gets a null file name. The instance itself is not kept.
                var _ = new ScreenConfiguration(defaultScreenConfigurationFile);
            }
            catch ( Exception ex )
            {
                m_Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ScreenConfigDetect threw {0}", ex);
                // The exception is rethrown only when unhandled exceptions are set to terminate
                // the process. Otherwise startup continues after logging.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }
}
