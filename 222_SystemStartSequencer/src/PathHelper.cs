namespace SystemStartSequencer
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Linq;
    using PRIRORA.UtilsLib;
    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.Severity;

    /// <summary>
    /// The class which handles command line args and other config data for screen configuration startup.
    /// </summary>
    public static class PathHelper
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ScreenConfigurationFile", SourceLevels.Warning);

        /// <summary>
        /// Helper method that tries to get info on screen config parameters from internal XML
        /// config files, and manual config.
        /// </summary>
        public static void DetachMemory()
        {
            try
            {
                // Lint -e{1960} // ArgumentXElements is running in the same thread
                if (Singleton<DriveStream>.Instance.ArgumentXElements == null)
                {
                    return;
                }

                // Lint -e{1960} // ArgumentXElements is running in the same thread
                XAttribute screenConfigFilePath = Singleton<DriveStream>.Instance.ArgumentXElements.Attributes("ScreenConfigurationFile").FirstOrDefault();

                string screenConfigFile = screenConfigFilePath?.Value;

                if (screenConfigFilePath == null)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "ScreenConfigDetect did not detect a valid ScreenConfigurationFile attribute");
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "ScreenConfigDetect detected " + screenConfigFile + " to load screen data from.");
                }

                // A ScreenConfiguration is still built when no attribute is present, with a null
                // path. The object is not kept here, and the layout check goes through
                // ScreenConfiguration.Instance.
                new ScreenConfiguration(screenConfigFile);
                ScreenConfiguration.Instance.EnsureScreenLayoutIsCorrect();
            }
            catch (Exception e)
            {
                // Lint -e{705} // (Info -- Constant expression in operator)
                traceSource.TraceEvent(TraceEventType.Error, 0, "{0} threw {1}", "ScreenConfigDetect", e);
                // Rethrown only when unhandled exceptions are set to end the process; otherwise
                // screen setup failures are logged only.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }
}
