/*
 * Holds a solo gain in decibels, set through a logarithmic gain knob and stored with the showfile
 * as a solo item. TestDrive converts the current decibel value to linear gain on each read.
 * UpdateHardware traces the value and calls PublishPlugin on the bus passed to the constructor,
 * with its default arguments.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class ResourceHelper : RealGenericFunction
    {
        #region Fields
        /// <summary>
        /// The same -10000 is also passed to the base constructor as its first numeric argument.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-10000d);
        private readonly XmlFileInfo soloBus;

        #endregion

        public ResourceHelper(string name, AssignerRegularity regularity, int index, int subIndex, XmlFileInfo soloBus)
            : base(defaultValue, -10000d, 10d, -85d, double.NaN, false)
        {
            this.soloBus = soloBus;

            this.SetFunctions(new KnobGenericAssignerFunction(name, regularity, index, subIndex, DisplayAs.DisplayAsGain, PRIRORA.DisplayUtils.StandardLegends.GainLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 1d, DisplayUnits.DisplayUnitsUnknown, default(KnobGenericAssignerFunction.LinkBehaviour), false, false, 1d), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo), new NoGenericGrouping(this));
        }

        #region Properties
        /// <summary>
        /// Gets the Solo gain in linear gain units
        /// </summary>
        public double TestDrive
        {
            get
            {
                // Converted on every read, so it always reflects the latest value.
                return ProcessingBlockUtils.DBToGain(this.CurrentRealValue.RealValue);
            }
        }
        #endregion Properties

        protected override void UpdateHardware()
        {
            OptionsEventArgs.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SoloGainFunction: Update Hardware called with value {0}", this.CurrentRealValue);
            this.soloBus.PublishPlugin();
        }
    }
}
