/*
 * Looks up a ScreenConfigurationFile attribute among the argument XML elements, logs whether one
 * was found, then constructs a ScreenConfiguration from that path. The object is discarded, so any
 * effect comes from the constructor itself. Exceptions are logged and rethrown only when
 * ProcessUtil.HideEmulator is set.
 */
using System.Linq;
using System.Xml.Linq;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    public static class RegistryContext
    {
        private static readonly SeverityTraceSource LogHdl = new SeverityTraceSource("ScreenConfigurationFile", System.Diagnostics.SourceLevels.Warning);

        public static void RemovePlugin()
        {
            try
            {
                if (Singleton<FunctionSet>.Instance.ArgumentXElements == null)
                {
                    return;
                }

                // Attributes over the element sequence collects this attribute from every element,
                // and the first one found wins.
                XAttribute attribute = Singleton<FunctionSet>.Instance.ArgumentXElements.Attributes("ScreenConfigurationFile").FirstOrDefault();
                string file = attribute?.Value;
                if (attribute == null)
                {
                    LogHdl.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                    "ScreenConfigDetect did not detect a valid ScreenConfigurationFile attribute");
                }
                else
                {
                    LogHdl.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                    "ScreenConfigDetect detected " + file + " to load screen data from.");
                }

                // This runs even when no attribute was found, in which case file is null and
                // ScreenConfiguration receives a null path.
                var screenConfig = new ScreenConfiguration(file);
            }
            catch (System.Exception ex)
            {
                LogHdl.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ScreenConfigDetect threw {0}", ex);
                if (ProcessUtil.HideEmulator)
                {
                    throw;
                }
            }
        }

    }
}
