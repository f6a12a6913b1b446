/*
 * Reads the product platform from the first XML element held by the ServerSite singleton and, if
 * it parses, caches it and hands it to the ApplicationRuntimeConfig singleton. QuoteControl is the
 * only writer of the cached value, and SortClient reports whether it has ever succeeded; every
 * failure path only traces and leaves the cache as it was.
 */
using System;
using System.Linq;

namespace SystemStartSequencer
{
    public static class FunctionSite
    {
        #region Fields

        private static readonly PRIRORA.Severity.SeverityTraceSource s_Trace = new PRIRORA.Severity.SeverityTraceSource("ProductPlatformDetect", System.Diagnostics.SourceLevels.Information, true, false);
        /// <summary>
        /// Null until QuoteControl parses a platform; a later failed call keeps an earlier value.
        /// </summary>
        private static PRIRORA.NetworkTypes.Enums.ProductPlatform? s_ProductPlatform;

        #endregion

        #region Properties

        public static bool SortClient => s_ProductPlatform.HasValue;

        #endregion

        #region Methods

        public static void QuoteControl()
        {
            try
            {
                if (PRIRORA.UtilsLib.Singleton<ServerSite>.Instance.ArgumentXElements != null)
                {
                    var element = PRIRORA.UtilsLib.Singleton<ServerSite>.Instance.ArgumentXElements.FirstOrDefault();
                    if (element != null)
                    {
                        var attribute = element.Attribute(@"ProductPlatform");

                        if (attribute != null)
                        {
                            PRIRORA.NetworkTypes.Enums.ProductPlatform readOut;
                            // Parsing ignores case; an unparsable value is traced as an error and
                            // then also falls through to the warning below.
                            if (!Enum.TryParse(attribute.Value, true, out readOut))
                            {
                                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                    "DetectFromConfig: Cannot read ProductPlatform from config file");
                            }
                            else
                            {
                                s_ProductPlatform = readOut;
                                PRIRORA.UtilsLib.Singleton<PRIRORA.TalbeVik.ApplicationRuntimeConfig>.Instance.SetProductPlatform(s_ProductPlatform.Value);
                                // Returning here is what keeps the warning below for the missing
                                // list, empty list, missing attribute and unparsable cases.
                                return;
                            }
                        }
                    }
                }

                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "DetectFromConfig did not find any valid XML config data");
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DetectFromConfig threw {0}", e);
            }
        }

        #endregion
    }
}
