namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Mute of one output of a matrix mixer (no file held it; written from the calls of
    /// PluginSite, which named it PackageDesigner, and MatrixMixerSettings). A change re-sends
    /// every crosspoint feeding that output, which a muted output sends at zero gain.
    /// </summary>
    internal class MatrixOutputMuteFunction : BoolGenericFunction
    {
        /// <summary>
        /// LED names
        /// </summary>
        public static readonly string[] MuteLegends = { "Mute" };

        private readonly PluginSite block;
        private readonly int output;

        public MatrixOutputMuteFunction(string name, AssignerRegularity regularity, int regular, int output, PluginSite block)
            : base(BoolValueEventArgs.False, false)
        {
            this.block = block;
            this.output = output;
            this.SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, output, MuteLegends, this),
                new SnapshotStorageGenericStorage(this, block.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            block.ExtractStream(output);
        }
    }
}
