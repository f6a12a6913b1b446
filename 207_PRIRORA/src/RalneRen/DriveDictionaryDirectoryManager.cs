namespace PRIRORA.RalneRen
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Read-only LED function that presents the Hibernation Enabled status.
    /// </summary>
    internal class DriveDictionaryDirectoryManager : ReadonlyLedAssignerFunction
    {
        /// <summary>
        /// The LED starts in the Off state and is given no extra handler; it only shows the status
        /// and takes no input.
        /// </summary>
        public DriveDictionaryDirectoryManager(string captionID, AssignerRegularity firstAddress, int rootLog, int namesMap)
            : base(captionID, firstAddress, rootLog, namesMap, LedStatus.Off, null)
        {
            // Place the LED legends into their LED Legend display areas.
            this.AddLegends("Hibr", "HibEnb", "Hibernation Enabled");
        }
    }
}
