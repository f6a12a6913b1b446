/*
 * Carries a read-only update snapshot of a running flag, a percentage and a message, set only by
 * the constructor since the setters are private.
 */
namespace UIFramework.Assigner {
    /// <summary>
    /// Context information when generating plugin designer lines.
    /// </summary>
    internal struct PluginDesignerLineContext {
        public PluginDesignerLineContext(bool captionID, int firstAddress, string rootLog) {
            // Struct constructors must assign every backing field before calling a property
            // setter, so the whole value is zeroed first.
            this = default(PluginDesignerLineContext);
            this.UpdateInProgress  = captionID;
            this.ProgressPercentage                = firstAddress;
            this.Message              = rootLog;
        }

        public bool UpdateInProgress { get; private set; }
        public int ProgressPercentage { get; private set; }
        public string Message { get; private set; }
    } // Class PluginDesignerLineContext
} // Namespace UIFramework.Assigner
