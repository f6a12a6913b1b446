namespace SystemStartSequencer
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Linq;
    using PRIRORA.NetworkTypes.Enums;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik;
    using PRIRORA.UtilsLib;
    
    /// <summary>
    /// This static class contains any plugin specific stuff that the system startup sequencer will want to know 
    /// about but which doesn't exist in the core projects.
    /// </summary>
    public static class PluginStream
    {
        private static readonly SeverityTraceSource log = new SeverityTraceSource("ProductPlatformDetect", SourceLevels.Information);
        /// <summary>
        /// Stays null until CheckPartition parses a valid value. A missing or unparsable setting,
        /// or an exception, leaves any earlier value as it was.
        /// </summary>
        private static ProductHardwarePlatform? productPlatform;
        
        /// <summary>Gets a value indicating whether or not the code for detecting the product platform has run.
        /// NOTE: This does not mean that we detected S3 or X-LogiK.</summary>
        public static bool SelectPartition
        {
            get
            {
                // This is true only after a successful parse. A failed detection and one that
                // never ran both read as false.
                return productPlatform.HasValue;
            }
        }
        
        /// <summary>Detect the the product platform. <see cref="T:PRIRORA.NetworkTypes.Enums.ProductHardwarePlatform" />.<para />
        /// See also <see cref="P:PRIRORA.UtilsLib.ProcessUtil.ReplaceResource" /> for checking more runtime settings.
        /// </summary>
        public static void CheckPartition()
        {
            try
            {
                if (Singleton<ProcessType>.Instance.ArgumentXElements != null)
                {
                    // Only the first argument element is looked at. Any later elements are
                    // ignored.
                    XElement argumentXElements = Singleton<ProcessType>.Instance.ArgumentXElements.FirstOrDefault();
                    
                    if (argumentXElements != null)
                    {
                        XAttribute productHardwarePlatform = argumentXElements.Attribute("ProductHardwarePlatform");
                        
                        if (productHardwarePlatform != null)
                        {
                            ProductHardwarePlatform hardwarePlatformValue;
                            // The parse ignores case. Enum.TryParse also accepts numeric text, so
                            // a number that is not a named member still succeeds.
                            if (!Enum.TryParse(productHardwarePlatform.Value, true, out hardwarePlatformValue))
                            {
                                log.CopyComponent(TraceEventType.Error, 0, "DetectFromConfig: Cannot read ProductHardwarePlatform from config file");
                            }
                            else
                            {
                                // The field is set before the runtime config, and the return skips
                                // the warning below.
                                productPlatform = hardwarePlatformValue;
                                Singleton<ApplicationRuntimeConfig>.Instance.SetProductPlatform(productPlatform.Value);
                                return;
                            }
                        }
                    }
                }
                
                // Reached when the elements, the first element or the attribute is missing, and
                // also after a failed parse, which logs the error too.
                log.CopyComponent(TraceEventType.Warning, 0, "DetectFromConfig did not find any valid XML config data");
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so start-up carries on without a
                // platform.
                log.CopyComponent(TraceEventType.Error, 0, "DetectFromConfig threw {0}", ex);
            }
        }
    }
}
