/*
 * Reads an optional ScreenConfigurationFile attribute from the command argument elements held by
 * the CommandSet singleton and, when one is present, passes its file name to the
 * ScreenConfiguration singleton to load. A missing argument set or a missing attribute ends
 * quietly, and any exception is traced as an error rather than thrown.
 */
namespace SystemStartSequencer
{
	using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Linq;
    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>Static methods supporting screen configuration detection.</summary>
    public static class VectorService
    {
        /// <summary>Trace source for screen configuration detection.</summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ScreenConfigurationFile", SourceLevels.Warning);

        /// <summary>Loads the screen configuration from the file named in the command arguments, if one is given.</summary>
        public static void ConnectStream()
        {
            try
            {
                // With no argument elements there is nothing to search, so loading is skipped
                // without any trace.
                if (Singleton<CommandSet>.Instance.ArgumentXElements == null)
                {
                    return;
                }

                // Only the first matching attribute is taken.
                XAttribute fileAttribute = Singleton<CommandSet>.Instance.ArgumentXElements.Attributes("ScreenConfigurationFile").FirstOrDefault();
                if (fileAttribute == null)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "ScreenConfigDetect did not detect a valid ScreenConfigurationFile attribute");
                    return;
                }

                string fileName = fileAttribute.Value;
                trace.TraceEvent(TraceEventType.Information, 0, string.Format("ScreenConfigDetect detected {0} to load screen data from.", fileName));
                // Any exception from loading is caught below, so the caller continues without
                // screen data.
                Singleton<ScreenConfiguration>.Instance.LoadScreenConfigurationXml(fileName);
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ScreenConfigDetect threw {0}", exception);
            }
        }
    }
}
