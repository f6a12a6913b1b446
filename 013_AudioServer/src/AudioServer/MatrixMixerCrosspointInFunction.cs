namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Switch that brings one crosspoint of a matrix mixer in or out (no file held it;
    /// written from PluginToken's calls). A change re-sends that crosspoint's gain to the DSP.
    /// </summary>
    internal class MatrixMixerCrosspointInFunction : BoolGenericFunction
    {
        /// <summary>
        /// LED names
        /// </summary>
        public static readonly string[] valuesSetAndreasonCount = { "In" };

        private readonly PluginToken crosspoint;

        public MatrixMixerCrosspointInFunction(string name, AssignerRegularity regularity, int regular, int index, PluginToken crosspoint)
            : base(BoolValueEventArgs.False, false)
        {
            this.crosspoint = crosspoint;
            this.SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, valuesSetAndreasonCount, this),
                new SnapshotStorageGenericStorage(this, crosspoint.ParentBlock.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            crosspoint.ParentBlock.DeletePage(crosspoint.InputIndex, crosspoint.OutputIndex);
        }
    }
}
