/*
 * An enumerated control that chooses a MonitorSectionPFLSource value. It is shown as an enum on
 * the assigner and kept in the showfile under Monitoring without grouping. Whenever the base class
 * updates hardware, it calls OrderNetwork on the BitmapInfo target.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

    internal class ResourceTable : EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionPFLSource>
    {
        /// <summary>
        /// default(...) is the enum value whose underlying number is zero, which is also the result
        /// if no member is defined as zero. GetEnumValueEventArgs turns it into the starting value.
        /// </summary>
        private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource> DefaultValue = EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource>.GetEnumValueEventArgs(default(AudioProcessingAssignerArgs.MonitorSectionPFLSource));
        private static readonly string[] Legends = new[] { "APFL", "Alt PFL" };

        private readonly BitmapInfo target;

        public ResourceTable(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
            : base(DefaultValue, null, false)
        {
            this.target = target;

            SetFunctions(
                new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionPFLSource>(name, assignerType, index, inputId, Legends, this, DisplayAs.DisplayAsEnum),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            this.target.OrderNetwork();
        }
    }
}
