/*
 * Reads settings from the XML elements held by the AspectResolver singleton. ActivityQueue parses
 * the hardware platform from the first element, keeps it, and passes it to
 * ApplicationRuntimeConfig. FileService takes the screen configuration file name from the elements
 * and builds a ScreenConfiguration from it. Both trace failures and rethrow only when
 * ProcessUtil.ViewQueue is true. BitmapConverter holds two timestamps that only this assembly can
 * set.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    public static class ActivityQueue
    {
        /// <summary>
        /// Stays null until ExitContext parses a platform, and SaveStore reports on it.
        /// </summary>
        private static ProductHardwarePlatform? _mProductHardwarePlatform;
        private static readonly SeverityTraceSource m_ProductPlatformDetect = new SeverityTraceSource("ProductPlatformDetect", SourceLevels.Information);

        public static bool SaveStore => _mProductHardwarePlatform != null;  
        
        public static void ExitContext()
        {
            try
            {
                if (Singleton<AspectResolver>.Instance.ArgumentXElements != null)
                {
                    XElement clear = Singleton<AspectResolver>.Instance.ArgumentXElements.FirstOrDefault();
                    XAttribute store = clear?.Attribute("ProductHardwarePlatform");
                    if (store != null)
                    {
                        // The match ignores case, and a numeric string parses even when no enum
                        // member has that value.
                        if (!Enum.TryParse(store.Value, true, out ProductHardwarePlatform productHardwarePlatform))
                        {
                            m_ProductPlatformDetect.TraceEvent(TraceEventType.Error, 0, "DetectFromConfig: Cannot read ProductHardwarePlatform from config file");
                        }
                        else
                        {
                            _mProductHardwarePlatform = productHardwarePlatform;
                            Singleton<ApplicationRuntimeConfig>.Instance.SetProductPlatform(_mProductHardwarePlatform.Value);
                            // Leaving here skips the warning below, so that warning means no
                            // platform was stored.
                            return;
                        }
                    }
                }

                // Reached when the elements are null, the first element lacks the attribute, or
                // parsing failed after its error trace.
                m_ProductPlatformDetect.TraceEvent(TraceEventType.Warning, 0, "DetectFromConfig did not find any valid XML config data");
            }
            catch (Exception e)
            {
                m_ProductPlatformDetect.TraceEvent(TraceEventType.Error, 0, "DetectFromConfig threw {0}", e);
                // Otherwise the exception is only traced and startup goes on with no platform set.
                if (ProcessUtil.ViewQueue) throw;
            }
        }
    }
    
    public static class FileService
    {
        private static readonly SeverityTraceSource m_ScreenConfigurationFile = new SeverityTraceSource("ScreenConfigurationFile", SourceLevels.Warning);

        public static void ChangeCondition()
        {
            try
            {
                if (Singleton<AspectResolver>.Instance.ArgumentXElements != null)
                {
                    // Searches the attributes of every element, not just the first, and takes the
                    // first match.
                    XAttribute xAttribute = Singleton<AspectResolver>.Instance.ArgumentXElements.Attributes("ScreenConfigurationFile").FirstOrDefault();
                    string result = xAttribute?.Value;
                    // When the attribute is absent, result stays null and ScreenConfiguration is
                    // still constructed with null.
                    if (xAttribute == null)
                    {
                        m_ScreenConfigurationFile.TraceEvent(TraceEventType.Information, 0, "ScreenConfigDetect did not detect a valid ScreenConfigurationFile attribute");
                    }
                    else
                    {
                        m_ScreenConfigurationFile.TraceEvent(TraceEventType.Information, 0, "ScreenConfigDetect detected " + result + " to load screen data from.");
                    }

                    // Read screen config file
                    // ReSharper disable once ObjectCreationAsStatement
                    new ScreenConfiguration(result);
                }
            }
            catch (Exception e)
            {
                m_ScreenConfigurationFile.TraceEvent(TraceEventType.Error, 0, "ScreenConfigDetect threw {0}", e);
                // Without ViewQueue the failure is only traced and no screen configuration is
                // loaded.
                if (ProcessUtil.ViewQueue) throw;
            }
        }
    }
    
    public struct BitmapConverter
    {
        public long Timestamp { get; internal set; }
        public long TimestampGui { get; internal set; }
    }
}
