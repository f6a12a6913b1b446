/*
 * Reads the ScreenConfigurationFile attribute from the command-line XML elements held by the
 * DialogService singleton, traces whether one was found, and constructs a ScreenConfiguration from
 * its value. Exceptions are traced, then rethrown only when
 * ProcessUtil.UnhandledExceptionsTerminateProcess is set; otherwise they are swallowed.
 */
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;

namespace SystemStartSequencer
{
    public static class DomainAttribute
    {
        // tracing
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("ScreenConfigurationFile", SourceLevels.Warning);

        public static void ExitDatabase()
        {
            try
            {
                // With no XML arguments, it returns without tracing and without building a
                // ScreenConfiguration.
                if (Singleton<DialogService>.Instance.ArgumentXElements == null) return;

                // Attributes() flattens the attributes of every element in order, so the first
                // matching attribute across all elements wins.
                var screenConfigFileAttribute = Singleton<DialogService>.Instance.ArgumentXElements.Attributes().FirstOrDefault(o => o.Name == "ScreenConfigurationFile");

                string screenConfigFile = screenConfigFileAttribute?.Value;

                if (screenConfigFileAttribute == null)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "ScreenConfigDetect did not detect a valid ScreenConfigurationFile attribute");
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "ScreenConfigDetect detected " + screenConfigFile + " to load screen data from.");
                }

                // This runs even when the attribute is missing, in which case the path passed is
                // null.
                var screenConfig = new ScreenConfiguration(screenConfigFile);

            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, @"ScreenConfigDetect threw {0}", ex);
                // A bare throw keeps the original stack trace.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw /* let it hit gui handler */;
            }
        }
    }
}
