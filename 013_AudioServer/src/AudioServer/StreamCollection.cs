/*
 * Exposes one enum-valued assigner control over MonitorSectionFormatComponentSwitchMode,
 * defaulting to Mute and labelled "Mode" and "Switch Mode". The control is wired with
 * NoGenericStorage and no grouping, so it has no show-file storage. When the base calls
 * UpdateHardware, ExtractSelection is called on the shared BitmapInfo target with no arguments.
 */
using AudioServer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using DisplayAs = PRIRORA.NetworkTypes.DisplayAs;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

namespace AudioServer
{
    internal class StreamCollection: EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode>
    {
        private readonly BitmapInfo processing;
        private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode> defaultArgs = EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode.Mute);
        /// <summary>
        /// A public compile-time constant equal to Mute, the same value used for defaultArgs.
        /// Because it is const, other assemblies that read it embed the value when they are built,
        /// so changing it needs those callers rebuilt.
        /// </summary>
        public const AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode containerHeaderAndreasonCount = AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode.Mute;

        public StreamCollection(string assignerName, AssignerRegularity regularity, int assignerGroup, int assignerIndex, BitmapInfo target) : base(defaultArgs, null)
        {
            processing = target;
            SetFunctions(new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode>(assignerName, regularity, assignerGroup, assignerIndex, legends, this, DisplayAs.DisplayAsEnum), new NoGenericStorage(this), new NoGenericGrouping(this));
        }

        /// <summary>
        /// Static, so it is set before the constructor reads it even though it is declared later.
        /// </summary>
        private static readonly string[] legends = new[] {"Mode", "Switch Mode"};

        protected override void UpdateHardware()
        {
            processing.ExtractSelection();
        }
    }
}
