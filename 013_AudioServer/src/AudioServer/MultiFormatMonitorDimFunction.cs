namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Utils.Assigner;

    /// <summary>
    /// The alternate monitoring downmix function.
    /// </summary>
    internal class MultiFormatMonitorDimFunction : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.False;

        private static readonly string[] s_legends = { "DMix", "Alt D-Mix" };

        /// <summary>
        /// The parent alternate monitor section.
        /// </summary>
        private readonly AltMonitorSection altMonitorSection;

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiFormatMonitorDimFunction"/> class.
        /// </summary>
        public MultiFormatMonitorDimFunction(
            string name, 
            AssignerRegularity surface,
            int backGroup,
            int member,
            AltMonitorSection altMonitorSection)
            : base(s_defaultValue, false)
        {
            this.altMonitorSection = altMonitorSection;

            // Downmix is a plain switch, stored in the showfile and never grouped.
            this.SetFunctions(
                new SwitchGenericAssignerFunction(name, surface, backGroup, member, s_legends, this),
                new ShowfileStorageGenericStorage(
                                    this,
                                    GenericStorageProjectItemType.AltMonitor),
                new NoGenericGrouping(this));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the value has been updated.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The section reads the downmix state itself.
            this.altMonitorSection.UpdateAltDownmix();
        }
        #endregion
    }
}
