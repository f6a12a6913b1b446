/*
 * A dB gain setting owned by an IconLayout, shown as an integer knob and stored with the panning
 * setup. Each hardware update asks the parent to publish the gain named by its XmlFileFactory tag.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    class BuilderQueue : RealGenericFunction
    {
        readonly IconLayout parent;
        readonly IconLayout.XmlFileFactory gain;

        public BuilderQueue(string fullname, AssignerRegularity regularity, int regular, int id, string[] names, IconLayout parent, IconLayout.XmlFileFactory gain, double realInitialValue, double realMin = -10000, double realMax = 0, double realDefault = -85)
            : base(new RealValueEventArgs(realInitialValue), realMin, realMax, realDefault)
        {
            PriroraAssert.Assert(parent != null);
            this.parent = parent;
            this.gain = gain;
            SetFunctions(new KnobGenericAssignerFunction(fullname, regularity, regular, id, DisplayAs.DisplayAsInt, names, this, displayUnits: DisplayUnits.DisplayUnitsUnknown), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PanningSetup), new NoGenericGrouping(this));
        }

        /// <summary>
        /// This is the linear gain derived from the current dB value, and it is what PublishPlugin
        /// writes into the parameters.
        /// </summary>
        public double TestDrive => ProcessingBlockUtils.DBToGain(CurrentRealValue.RealValue);

        protected override void UpdateHardware()
        {
            parent.PublishPlugin(gain);
        }
    }
}
