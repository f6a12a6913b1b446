/*
 * Reads the argument XML held by the DriveStream singleton at startup and uses it to set up the
 * hardware platform and the screen configuration. WindowLoader takes the ProductHardwarePlatform
 * attribute of the first argument element only and passes it to both ProcessUtil and
 * SystemFilePaths. DialogList takes the first ScreenConfigurationFile attribute from any argument
 * element, constructs a ScreenConfiguration from it and then checks the layout through
 * ScreenConfiguration.Instance. Both log failures and rethrow only when
 * UnhandledExceptionsTerminateProcess is set. ReferenceScope carries the two tick counts that the
 * process monitor compares against its ping timeout.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SystemStartSequencer
{
    using PRIRORA.CmdInterp;
    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik;
    using PRIRORA.SystemStartSequencerLib.Properties;
    using PRIRORA.SystemStartSequencerService;
    using PRIRORA.SystemStartSequencerPelberia;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform;

    /// <summary>
    /// Initialises the product hardware platform from the argument XML config
    /// </summary>
    public static class WindowLoader
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ProductPlatformDetect", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Initialises the product hardware platform from the argument XML config
        /// </summary>
        public static void InsertAspect()
        {
            try
            {
                if (Singleton<DriveStream>.Instance.ArgumentXElements != null)
                {
                    // Only the first argument element is examined, so a platform attribute on any
                    // later element is ignored.
                    XElement arguments = Singleton<DriveStream>.Instance.ArgumentXElements.FirstOrDefault();
                    if (arguments != null)
                    {
                        XAttribute productHardwarePlatformAttribute = arguments.Attribute("ProductHardwarePlatform");
                        if (productHardwarePlatformAttribute != null)
                        {
                            PRIRORA.TalbeVik.ProcessUtil.InitFromProductHardwarePlatform(productHardwarePlatformAttribute.Value);
                            SystemFilePaths.InitFromProductHardwarePlatform(productHardwarePlatformAttribute.Value);

                            // Returning here skips the error below, which is logged whenever the
                            // arguments, the first element or the attribute are missing.
                            return;
                        }
                    }
                }
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DetectFromConfig did not find any valid XML config data");
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DetectFromConfig threw {0}", exception);
                // When the flag is off, the exception is logged and swallowed, and startup carries
                // on with the platform not initialised.
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }

    public static class DialogList
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ScreenConfigurationFile", System.Diagnostics.SourceLevels.Warning);

        public static void InsertAspect()
        {
            try
            {
                // Unlike WindowLoader, missing arguments end this method silently, without a log
                // entry and without building a screen configuration.
                if (Singleton<DriveStream>.Instance.ArgumentXElements == null)
                {
                    return;
                }

                XAttribute configFile = Singleton<DriveStream>.Instance.ArgumentXElements.Attributes("ScreenConfigurationFile").FirstOrDefault();
                string screenConfigFile = (configFile != null) ? configFile.Value : null;
                if (configFile == null)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ScreenConfigDetect did not detect a valid ScreenConfigurationFile attribute");
                }
                else
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ScreenConfigDetect detected " + screenConfigFile + " to load screen data from.");
                }

                // This runs even when no attribute was found, in which case the file name passed
                // in is null.
                new ScreenConfiguration(screenConfigFile);

                ScreenConfiguration.Instance.EnsureScreenLayoutIsCorrect();
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ScreenConfigDetect threw {0}", exception);
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// The process monitor reads both values as ticks: it shows them in seconds via
    /// TimeSpan.FromTicks and restarts the app when either exceeds PingTimeoutMS * 10000.
    /// </summary>
    public struct ReferenceScope
    {
        private long requestClock;
        private long responseClock;

        public long Timestamp
        {
            get { return this.requestClock; }

            // The internal setter means only code in this assembly can update the request tick
            // count.
            internal set { this.requestClock = value; }
        }

        public long TimestampGui
        {
            get { return this.responseClock; }

            internal set { this.responseClock = value; }
        }
    }
}
