/*
 * Exposes one enum-valued assigner control over StereoMonitoringLegChoice, defaulting to Right and
 * labelled "MFm" and "Mono From". It keeps its value in show-file storage under the Monitoring
 * item type and has no grouping. When the base calls UpdateHardware, CopyOptions is called on the
 * BitmapInfo target without arguments.
 */
using AudioServer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using DisplayAs = PRIRORA.NetworkTypes.DisplayAs;

namespace AudioServer
{
    internal class ResourceOptions: EnumGenericFunction<StereoMonitoringLegChoice>
    {
        private readonly BitmapInfo processing;
        private static readonly EnumValueEventArgs<StereoMonitoringLegChoice> defaultArgs = EnumValueEventArgs<StereoMonitoringLegChoice>.GetEnumValueEventArgs(StereoMonitoringLegChoice.Right);

        public ResourceOptions(string assignerName, AssignerRegularity regularity, int assignerGroup, int assignerIndex, BitmapInfo target) : base(defaultArgs, null)
        {
            processing = target;
            SetFunctions(new EnumGenericAssignerFunction<StereoMonitoringLegChoice>(assignerName, regularity, assignerGroup, assignerIndex, legends, this, DisplayAs.DisplayAsEnum), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring), new NoGenericGrouping(this));
        }

        /// <summary>
        /// Static, so it is initialised before any instance is built despite appearing after the
        /// constructor.
        /// </summary>
        private static readonly string[] legends = new[] {"MFm", "Mono From"};

        protected override void UpdateHardware()
        {
            processing.CopyOptions();
        }
    }
}
