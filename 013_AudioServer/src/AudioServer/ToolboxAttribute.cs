using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

namespace AudioServer
{
    /// <summary>
    /// The studio monitor's solo source (none, an AFL or a PFL bus) that GroupResolver listens to; a change
    /// reselects the monitor's solo routes (GroupResolver.ConnectDevice). Starts at None, stored in the showfile.
    /// </summary>
    internal class ToolboxAttribute : EnumGenericFunction<AudioProcessingAssignerArgs.StudioMonitorSoloSource>
    {
        private static readonly string[] Legends = { "SoSr", "Solo Source" };
        private readonly GroupResolver owner;

        public ToolboxAttribute(string functionName, AssignerRegularity regularity, int regular, int index, GroupResolver owner)
            : base(EnumValueEventArgs<AudioProcessingAssignerArgs.StudioMonitorSoloSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.StudioMonitorSoloSource.None),
                   (AudioProcessingAssignerArgs.StudioMonitorSoloSource[])System.Enum.GetValues(typeof(AudioProcessingAssignerArgs.StudioMonitorSoloSource)), false)
        {
            this.owner = owner;
            SetFunctions(new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.StudioMonitorSoloSource>(functionName, regularity, regular, index, Legends, this, DisplayAs.DisplayAsEnum),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc), new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.ConnectDevice();
        }
    }
}
