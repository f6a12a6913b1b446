/*
 * Searches the shared argument elements for a ScreenConfigurationFile attribute and constructs a
 * ScreenConfiguration from its value, tracing whether one was found. With no attribute, the
 * constructor receives null, while a null element list returns before any trace. The constructed
 * object is not kept, so any effect lies in its constructor. Exceptions are traced and rethrown
 * only when UnhandledExceptionsTerminateProcess is set.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    public static class PackageEditor
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ScreenConfigurationFile", SourceLevels.Warning);

        public static void ChangeLine()
        {
            try
            {
                if (Singleton<AssistantTree>.Instance.ArgumentXElements == null)
                {
                    return;
                }

                // The Attributes extension on the element sequence gathers that attribute from
                // every element in order, and the first match across them wins.
                var selfAttribute = Singleton<AssistantTree>.Instance.ArgumentXElements.Attributes("ScreenConfigurationFile").FirstOrDefault();
                var selfValue = selfAttribute?.Value;

                if (selfAttribute == null)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "ScreenConfigDetect did not detect a valid ScreenConfigurationFile attribute");
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "ScreenConfigDetect detected " + selfValue + " to load screen data from.");
                }
                var screenConfiguration = new ScreenConfiguration(selfValue);
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "ScreenConfigDetect threw {0}", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }
}
