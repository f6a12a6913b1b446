/*
 * Exposes one enum-valued assigner control over MonitorSectionMainMonitorMode, defaulting to
 * FiveOne and labelled "Mode" and "Main Mode". It has no storage and no grouping. When the base
 * calls UpdateHardware, ReplaceStore is called on the BitmapInfo target without arguments.
 */
using AudioServer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using DisplayAs = PRIRORA.NetworkTypes.DisplayAs;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

namespace AudioServer
{
    internal class TextFileTable: EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>
    {
        private readonly BitmapInfo processing;
        private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode> defaultArgs = EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode.FiveOne);

        public TextFileTable(string assignerName, AssignerRegularity regularity, int assignerGroup, int assignerIndex, BitmapInfo target) : base(defaultArgs, null)
        {
            processing = target;
            SetFunctions(new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>(assignerName, regularity, assignerGroup, assignerIndex, legends, this, DisplayAs.DisplayAsEnum), new NoGenericStorage(this), new NoGenericGrouping(this));
        }

        /// <summary>
        /// The short legend "Mode" is the same as the one in StreamCollection, so only the long
        /// legend tells the two controls apart.
        /// </summary>
        private static readonly string[] legends = new[] {"Mode", "Main Mode"};

        protected override void UpdateHardware()
        {
            processing.ReplaceStore();
        }
    }
}
