/*
 * Two static startup helpers read attributes from the XML elements held by the AssemblyEventArgs
 * singleton. ConfigSite parses a ProductHardwarePlatform attribute from the first element, keeps
 * it, and hands it to the runtime config. SelectionStack takes the first ScreenConfigurationFile
 * attribute across all elements and loads that file into the ScreenConfiguration singleton. Both
 * trace any exception and swallow it unless ProcessUtil.NavigateGroup is true, in which case they
 * rethrow.
 */
using System.Linq;
using System.Diagnostics;
using System.Xml.Linq;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.ScreenConfigurationLib;
using System;


namespace SystemStartSequencer
{
    public static class ConfigSite
    {
        /// <summary>
        /// Stays null until a parse succeeds; UncheckSymbol reports whether that has happened.
        /// </summary>
        private static ProductHardwarePlatform? m_ProductPlatform;
        private static readonly SeverityTraceSource m_AppTraceSource = new SeverityTraceSource("ProductPlatformDetect", SourceLevels.Information);

        public static bool UncheckSymbol => m_ProductPlatform.HasValue;
        public static void EnableToolbar()
        {
            try
            {
                if (Singleton<AssemblyEventArgs>.Instance.ArgumentXElements != null)
                {
                    // Only the first element is checked, so the attribute on any later element is
                    // ignored.
                    XElement configFileElements = Singleton<AssemblyEventArgs>.Instance.ArgumentXElements.FirstOrDefault();
                    if (configFileElements != null)
                    {
                        XAttribute attribute = configFileElements.Attribute("ProductHardwarePlatform");
                        if (attribute != null)
                        {
                            // Matching ignores case, and as with any Enum.TryParse, a numeric
                            // string also parses, even to a value the enum does not name.
                            if (!Enum.TryParse(attribute.Value, true, out ProductHardwarePlatform productPlatform))
                            {
                                m_AppTraceSource.TraceEvent(TraceEventType.Error, 0, "DetectFromConfig: Cannot read ProductHardwarePlatform from config file");
                            }
                            else
                            {
                                m_ProductPlatform = productPlatform;
                                Singleton<ApplicationRuntimeConfig>.Instance.SetProductPlatform(m_ProductPlatform.Value);
                                // Returning here skips the warning below. A failed parse logs its
                                // error and then falls through to that warning as well.
                                return;
                            }
                        }
                    }
                }

                m_AppTraceSource.TraceEvent(TraceEventType.Warning, 0, "DetectFromConfig did not find any valid XML config data");
            }
            catch (Exception e)
            {
                // protect from ANY exception and continue
                m_AppTraceSource.TraceEvent(TraceEventType.Error, 0, "DetectFromConfig threw {0}", e);
                // With NavigateGroup true the exception propagates to the caller; otherwise
                // startup carries on without a platform.
                if (ProcessUtil.NavigateGroup == true)
                {
                    throw;
                }
            }
        }
    }

    public static class SelectionStack
    {
        private static readonly SeverityTraceSource m_AppTraceSource = new SeverityTraceSource("ScreenConfigurationFile", SourceLevels.Warning);
        public static void RemoveToolbox()
        {
            try
            {
                // With no argument elements, this returns without any trace, unlike ConfigSite,
                // which logs a warning.
                if (Singleton<AssemblyEventArgs>.Instance.ArgumentXElements == null)
                {
                    return;
                }

                // Find the first ScreenConfigurationFile
                XAttribute file = Singleton<AssemblyEventArgs>.Instance.ArgumentXElements.Attributes("ScreenConfigurationFile").FirstOrDefault();
                if (file == null)
                {
                    m_AppTraceSource.TraceEvent(TraceEventType.Information, 0, "ScreenConfigDetect did not detect a valid ScreenConfigurationFile attribute");
                    return;
                }

                string inputFileName = file.Value;
                      m_AppTraceSource.TraceEvent(TraceEventType.Information, 0, $"ScreenConfigDetect detected {inputFileName} to load screen data from.");
                // The attribute value is passed on as the file name without checks, and any load
                // failure lands in the catch below.
                Singleton<ScreenConfiguration>.Instance.LoadScreenConfigurationXml(inputFileName);
            }
            catch (Exception e)
            {
                // protect from ANY exception and continue
                m_AppTraceSource.TraceEvent(TraceEventType.Error, 0, "ScreenConfigDetect threw {0}", e);
                // The same rethrow rule as ConfigSite applies: the exception is swallowed unless
                // NavigateGroup is true.
                if (ProcessUtil.NavigateGroup == true)
                {
                    throw;
                }
            }
        }
    }
}
