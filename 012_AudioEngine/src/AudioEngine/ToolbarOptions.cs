namespace AudioEngine
{
    using PRIRORA.Blacklight;

    /// <summary>
    /// Holds the two card slots, master and twin, of one port. Both always exist, whatever hardware
    /// is fitted.
    /// </summary>
    internal class ToolbarOptions
    {
        /// <summary>
        /// Values start at 1 and are used as the card index in the assigner functions and in the
        /// firmware update.
        /// </summary>
        internal enum ActionList
        {
            External051CardMasterIndex = 1,

            External051TwinCardIndex,
        }

        /// <summary>
        /// Blacklight Port index.
        /// </summary>
        private int blacklightPortIndex;

        /// <summary>
        /// BL2 hardware options, one for each card on this port.
        /// </summary>
        internal TemplateDesigner[] BL2HardwareOptions;

        /// <summary>
        /// Initializes a new instance of the ToolbarOptions class.
        /// </summary>
        /// <param name="blacklightPortIndex">Blacklight port index.</param>
        public ToolbarOptions(int blacklightPortIndex)
        {
            this.BlacklightPortIndex = blacklightPortIndex;

            // Init. external 051 card status and device type.
            this.BL2HardwareOptions = new[]
                                             {
                                                 new TemplateDesigner(
                                                     this.BlacklightPortIndex,
                                                     ToolbarOptions.ActionList
                                                         .External051CardMasterIndex),
                                                 new TemplateDesigner(
                                                     this.BlacklightPortIndex,
                                                     ToolbarOptions.ActionList
                                                         .External051TwinCardIndex)
                                             };
        }

        /// <summary>
        /// Gets the Blacklight port index.
        /// </summary>
        public int BlacklightPortIndex
        {
            get
            {
                return this.blacklightPortIndex;
            }

            private set
            {
                this.blacklightPortIndex = value;
            }
        }

        /// <summary>
        /// Tell external 051 card object to show latest version data from Blacklight.
        /// </summary>
        /// <param name="blacklightDeviceStatus">Device status for given Blacklight port.</param>
        public void CheckComponent(BlacklightDeviceStatus blacklightDeviceStatus)
        {
            foreach (TemplateDesigner bl2HardwareOption in this.BL2HardwareOptions)
            {
                bl2HardwareOption.DeployCommand(blacklightDeviceStatus);
            }
        }

        /// <summary>
        /// Tell external card objects to Reset the current version they show.
        /// </summary>
        internal void CleanAspect()
        {
            foreach (TemplateDesigner bl2HardwareOption in this.BL2HardwareOptions)
            {
                bl2HardwareOption.BatchBuildEmulator();
            }
        }
    }
}
