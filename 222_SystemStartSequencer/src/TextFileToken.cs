namespace SystemStartSequencer
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Linq;
    using PRIRORA.TalbeVik;
    using PRIRORA.UtilsLib;
    using PRIRORA.Severity;

    /// <summary>
    /// The class which handles processing the command line args and other config data for figuring out what
    /// type of platform we're running on.
    /// </summary>
    public static class TextFileToken
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProductPlatformDetect", SourceLevels.Information);

        /// <summary>
        /// Helper method that tries to get info on what hardware platform we're running on from internal XML
        /// config files, and manual config.
        /// </summary>
        public static void DetachMemory()
        {
            try
            {
                // Only the first argument element is read. When it is null, empty or has no
                // ProductHardwarePlatform attribute, the method logs an error and returns without
                // initialising the platform.
                if (Singleton<DriveStream>.Instance.ArgumentXElements != null)
                {
                    XElement applicationXElement = Singleton<DriveStream>.Instance.ArgumentXElements.FirstOrDefault();

                    if (applicationXElement != null)
                    {
                        XAttribute productHardwarePlatform = applicationXElement.Attribute("ProductHardwarePlatform");
                        if (productHardwarePlatform != null)
                        {
                            // ProcessUtil is set up before SystemFilePaths, both from the same
                            // attribute value.
                            PRIRORA.UtilsLib.ProcessUtil.InitFromProductHardwarePlatform(productHardwarePlatform.Value);
                            SystemFilePaths.InitFromProductHardwarePlatform(productHardwarePlatform.Value);
                            return;
                        }
                    }
                }

                // Lint -e{705} // (Info -- Constant expression in operator)
                traceSource.TraceEvent(TraceEventType.Error, 0, "{0} did not find any valid XML config data", "DetectFromConfig");
            }
            catch (Exception e)
            {
                // Lint -e{705} // (Info -- Constant expression in operator)
                traceSource.TraceEvent(TraceEventType.Error, 0, "{0} threw {1}", "DetectFromConfig", e);
                // The exception is thrown again only when the process is set to end on unhandled
                // exceptions; otherwise it is logged and startup goes on.
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }
}
