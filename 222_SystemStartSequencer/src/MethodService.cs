/*
 * Reads a ProductHardwarePlatform attribute from the first argument XML element and parses it,
 * ignoring case, into the enum. On success the value is stored in a static field and passed to
 * ApplicationRuntimeConfig. CloneServer reports whether any call has succeeded. Failures are
 * logged, and exceptions are rethrown only when ProcessUtil.HideEmulator is set.
 */
using System.Linq;
using System.Xml.Linq;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    public static class MethodService
    {
        /// <summary>
        /// Null until a parse succeeds. A later failing call keeps the earlier value.
        /// </summary>
        static ProductHardwarePlatform? sProductPlatform;
        static readonly SeverityTraceSource ScHandle = new SeverityTraceSource("ProductPlatformDetect", System.Diagnostics.SourceLevels.Information);

        public static bool CloneServer
        {
            get { return sProductPlatform.HasValue; }
        }

        public static void ProcessToolbar()
        {
            try
            {
                if (Singleton<FunctionSet>.Instance.ArgumentXElements != null)
                {
                    XElement element = Singleton<FunctionSet>.Instance.ArgumentXElements.FirstOrDefault();
                    if(element != null)
                    {
                        var attrib = element.Attribute("ProductHardwarePlatform");
                        if (attrib != null)
                        {
                            ProductHardwarePlatform productPlatform;
                            // Enum.TryParse also accepts numeric strings, including numbers that
                            // match no defined member.
                            if (!System.Enum.TryParse(attrib.Value, true, out productPlatform))
                            {
                                ScHandle.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DetectFromConfig: Cannot read ProductHardwarePlatform from config file");
                            }
                            else
                            {
                                sProductPlatform = productPlatform;

                                Singleton<ApplicationRuntimeConfig>.Instance.SetProductPlatform(sProductPlatform.Value);
                                // Returning here skips the warning below.
                                return;
                            }
                        }
                    }
                }
                // Reached when there are no elements or no attribute, or when parsing fails, in
                // which case both the error and this warning are logged.
                ScHandle.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "DetectFromConfig did not find any valid XML config data");
            }
            catch (System.Exception ex)
            {
                ScHandle.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DetectFromConfig threw {0}", ex);
                if (ProcessUtil.HideEmulator)
                {
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
        }
    }
}
