/*
 * Exposes one enum-valued assigner control over MonitorSectionMainMonitorSource, starting at
 * Primary and labelled "MSrc" and "Mon Source". The constructor passes the default to the base. It
 * then wires the enum assigner, show-file storage under the Monitoring item type, and no grouping.
 * When the base calls UpdateHardware, ExtractNetwork is called on the shared BitmapInfo target
 * with no arguments.
 */
using AudioServer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using DisplayAs = PRIRORA.NetworkTypes.DisplayAs;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

namespace AudioServer
{
    internal class PaneDesigner: EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>
    {
        private readonly BitmapInfo processing;
        private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource> defaultArgs = EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Primary);

        public PaneDesigner(string assignerName, AssignerRegularity regularity, int assignerGroup, int assignerIndex, BitmapInfo target) : base(defaultArgs, null)
        {
            processing = target;
            SetFunctions(new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>(assignerName, regularity, assignerGroup, assignerIndex, legends, this, DisplayAs.DisplayAsEnum), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring), new NoGenericGrouping(this));
        }

        /// <summary>
        /// Static, so it is already set when the constructor reads it, even though it is declared
        /// after the constructor.
        /// </summary>
        private static readonly string[] legends = new[] {"MSrc", "Mon Source"};

        protected override void UpdateHardware()
        {
            processing.ExtractNetwork();
        }
    }
}
