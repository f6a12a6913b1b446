using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    #region Ident Type

    /// <summary>
    /// Controls the stereo ident generator's ident type (DatabaseResolver
    /// names it and no file holds it; built like its gain option, RmsGainOptionGenericFunction).
    /// </summary>
    internal class StereoIdentTypeFunction : EnumGenericFunction<StereoIdentType>
    {
        private readonly DatabaseResolver parentBlock;

        public StereoIdentTypeFunction(string controlId, AssignerRegularity parentBlockName, int parentBlockNumber, int numParams, DatabaseResolver parent) :
            base(defaultValue, null, false)
        {
            this.parentBlock = parent;
            this.SetFunctions(
                new EnumGenericAssignerFunction<StereoIdentType>(controlId, parentBlockName, parentBlockNumber, numParams, urls, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, parentBlock.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly string[] urls = new string[] { "Type", "Ident Type" };

        /// <summary>
        /// The control defaults to the first ident type, GLITS.
        /// </summary>
        private static readonly EnumValueEventArgs<StereoIdentType> defaultValue = EnumValueEventArgs<StereoIdentType>.GetEnumValueEventArgs(StereoIdentType.Glits);

        protected override void UpdateHardware()
        {
            // Writes the selected ident type to the DSP process.
            this.parentBlock.TestIcon();
        }
    }
    #endregion Ident Type
}
