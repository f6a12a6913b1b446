namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Switch that brings an input of a bus summing block in or out.
    /// </summary>
    internal class MatrixCrosspointInFunction : BoolGenericFunction
    {
        /// <summary>
        /// The initial value for all crosspoint functions.
        /// </summary>
        private static readonly BoolValueEventArgs initValue = BoolValueEventArgs.False;

        /// <summary>
        /// LED names
        /// </summary>
        private static readonly string[] legSend = { "In" };

        /// <summary>
        /// The settings of the bus input this function belongs to.
        /// </summary>
        private readonly TemplateInvoker settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixCrosspointInFunction"/> class.
        /// </summary>
        /// <param name="str">The GenericFunction name.</param>
        /// <param name="regularity">The GenericFunction regularity.</param>
        /// <param name="current">The GenericFunction current.</param>
        /// <param name="funcIndex">The function index.</param>
        /// <param name="settings">The settings of the bus input.</param>
        public MatrixCrosspointInFunction(
            string str,
            AssignerRegularity regularity,
            int current,
            int funcIndex,
            TemplateInvoker settings)
            : base(initValue, false)
        {
            // Settings are kept so UpdateHardware can tell the bus input that its in state
            // changed.
            this.settings = settings;
            this.SetFunctions(
                new SwitchGenericAssignerFunction(str, regularity, current, funcIndex, legSend, this),
                new SnapshotStorageGenericStorage(this, settings.SortVector.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// The new switch state is passed on to the owning bus input, which works out what reaches
        /// the DSP.
        /// </summary>
        protected override void UpdateHardware()
        {
            WindowQueue.nameToken.TraceEvent(TraceEventType.Verbose, 0, "MatrixCrosspointInFunction: Update Hardware called with state {0}", this.CurrentBoolValue);
            this.settings.BatchBuildEmulator();
        }
    }

    /// <summary>
    /// Gain knob for an input of a bus summing block.
    /// </summary>
    internal class MatrixCrosspointGainFunction : RealGenericFunction
    {
        /// <summary>
        /// The settings of the bus input this gain belongs to.
        /// </summary>
        private readonly TemplateInvoker destSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixCrosspointGainFunction"/> class.
        /// </summary>
        /// <param name="str">The GenericFunction name.</param>
        /// <param name="regularity">The GenericFunction regularity.</param>
        /// <param name="current">The GenericFunction current.</param>
        /// <param name="funcIndex">The function index.</param>
        /// <param name="initialGain">The initial gain.</param>
        /// <param name="settings">The settings of the bus input.</param>
        public MatrixCrosspointGainFunction(
            string str,
            AssignerRegularity regularity,
            int current,
            int funcIndex,
            double initialGain,
            TemplateInvoker settings)
            : base(new RealValueEventArgs(initialGain), -10000.0, 10.0, -85.0, double.NaN, false)
        {
            // The gain range is -10000 to +10 dB with a -85 default; settings are stored before
            // SetFunctions so storage can reach the parent block's layout section.
            this.destSettings = settings;
            this.SetFunctions(
                new KnobGenericAssignerFunction(str, regularity, current, funcIndex, DisplayAs.DisplayAsGain, StandardLegends.GainLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, this.destSettings.SortVector.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Gain changes are passed on to the owning bus input rather than written to the DSP here.
        /// </summary>
        protected override void UpdateHardware()
        {
            WindowQueue.nameToken.TraceEvent(TraceEventType.Verbose, 0, "MatrixCrosspointGainFunction: Update Hardware called with state {0}", this.CurrentRealValue);
            this.destSettings.DeployCommand();
        }
    }
}
