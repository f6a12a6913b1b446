namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Utils.Assigner;

    /// <summary>
    /// The alternate monitor cut state bool generic function.
    /// </summary>
    internal class BassAssignerFunction : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.False;

        private static readonly string[] s_legends = { "Cut", "Cut State" };

        /// <summary>
        /// The parent alternate monitor section.
        /// </summary>
        private readonly AltMonitorSection altMonitorSection;

        #region Constructors and Destructor

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="surface">
        /// The surface the function lives on.
        /// </param>
        /// <param name="backGroup">
        /// The back group number.
        /// </param>
        /// <param name="member">
        /// The back group member.
        /// </param>
        /// <param name="altMonitorSection">
        /// The parent alternate monitor section.
        /// </param>
        public BassAssignerFunction(
            string name, 
            AssignerRegularity surface,
            int backGroup,
            int member,
            AltMonitorSection altMonitorSection)
            : base(s_defaultValue, false)
        {
            this.altMonitorSection = altMonitorSection;

            // The cut state has no storage, so it always starts false and is not recalled with the
            // showfile.
            this.SetFunctions(
                new SwitchGenericAssignerFunction(
                                    name, 
                                    surface,
                                    backGroup,
                                    member,
                                    s_legends,
                                    this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        #endregion Constructors and Destructor

        #region Methods

        /// <summary>
        /// Called when the control value is updated, updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The section reads the cut state itself.
            this.altMonitorSection.UpdateCutState();
        }
        #endregion Methods
    }
}
