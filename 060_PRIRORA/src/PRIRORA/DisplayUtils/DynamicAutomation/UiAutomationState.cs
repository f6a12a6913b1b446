namespace PRIRORA.DisplayUtils.DynamicAutomation
{
    /// <summary>
    /// Used to tell IUIAutomationAvailability and the UI about write protection
    /// state.
    /// </summary>
    public enum UiAutomationState
    {
        /// <summary>
        /// Automation does not exist
        /// </summary>
        Off,

        /// <summary>
        /// Automation does not handle Writing.  A write fence is unlikely in this state because
        /// it is in nearly all cases accompanied by InWrite which unlocks the Write.
        /// </summary>
        ReadyToWrite,

        /// <summary>
        /// Automation is in Write
        /// </summary>
        InWrite,

        /// <summary>
        /// Write protection in quiescent state - allows write even if the system has not passed time [+protect amount],
        /// returns to Safe when first change is written by application code via a call to <see cref="IUIAutomationAvailability.EnterWrite"/>
        /// Various user solutions are possible, but typically an app that took advantage of Protect would furnish
        /// an app wide UI for bulk-protecting thresholds in a view
        /// </summary>
        Protect,

        /// <summary>
        /// Write is considered safe - will send write if told to do so by app
        /// <see cref="IUIAutomationAvailability.EnterWrite"/>
        /// </summary>
        Safe,

        /// <summary>
        /// Will Protect but will not allow Write
        /// </summary>
        ProtectWithBlockedWrites
    }
}
