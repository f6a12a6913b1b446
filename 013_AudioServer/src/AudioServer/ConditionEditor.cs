/*
 * Exposes one enum-valued assigner control over MonitorSectionPFLSource whose changes are pushed
 * to a shared BitmapInfo. The constructor gives the base the None default. It then wires an enum
 * assigner function that shows the legend pair, show-file storage under the Monitoring item type,
 * and no grouping. When the base calls UpdateHardware, BuildForm is called on the target with no
 * arguments, so the chosen source is not passed along in that call.
 */
using AudioServer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using DisplayAs = PRIRORA.NetworkTypes.DisplayAs;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

namespace AudioServer
{
    internal class ConditionEditor : EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionPFLSource>
    {
        private readonly BitmapInfo processing;
        private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource> defaultArgs = EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionPFLSource.None);

        public ConditionEditor(string assignerName, AssignerRegularity regularity, int assignerGroup, int assignerIndex, BitmapInfo target) : base(defaultArgs, null)
        {
            processing = target;
            SetFunctions(new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionPFLSource>(assignerName, regularity, assignerGroup, assignerIndex, legends, this, DisplayAs.DisplayAsEnum), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring), new NoGenericGrouping(this));
        }

        /// <summary>
        /// Static, so it is initialised before the first constructor call even though it is
        /// declared after the constructor.
        /// </summary>
        private static readonly string[] legends = new[] {"MPFL", "Main PFL"};

        protected override void UpdateHardware()
        {
            processing.BuildForm();
        }
    }
}
