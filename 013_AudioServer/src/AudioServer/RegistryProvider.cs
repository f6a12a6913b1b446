/*
 * A knob assigner over the range 1 to 24. It starts at DefaultValue, which equals the lower bound,
 * and is displayed as gain. It is labelled "Ext2" and "External 2" and stored with the show file
 * under the Monitoring item type. When the base calls UpdateHardware, OpenActivator is called on
 * the target.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using AudioServer;

namespace AudioServer
{
    internal class RegistryProvider : IntRealGenericFunction
    {
        private readonly BitmapInfo processing;
        private const int DefaultValue = 1;
        /// <summary>
        /// The int constant 1 converts implicitly to 1.0 for the real-valued event args.
        /// </summary>
        private static readonly RealValueEventArgs defaultArgs = new RealValueEventArgs(DefaultValue);

        public RegistryProvider(string assignerName, AssignerRegularity regularity, int assignerGroup, int assignerIndex, BitmapInfo target)
            : base(defaultArgs, 1d, 24d, double.NaN, double.NaN, false)
        {
            SetFunctions(new KnobGenericAssignerFunction(assignerName, regularity, assignerGroup, assignerIndex, DisplayAs.DisplayAsGain, legends, this, false), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring), new NoGenericGrouping(this));
            processing = target;
        }

        private static readonly string[] legends = new[] { "Ext2", "External 2" };

        protected override void UpdateHardware()
        {
            processing.OpenActivator();
        }
    }
}
