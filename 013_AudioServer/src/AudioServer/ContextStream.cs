/*
 * Exposes the main monitor AFL source selection as an enumerated control. The constructor wires
 * three parts into the base: an enum assigner with fixed legends, show-file storage under the
 * monitoring item type, and no grouping. Each hardware update then makes one call with no
 * arguments on the shared monitor section.
 */
#region Using

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

#endregion

namespace AudioServer
{
    internal class ContextStream : EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionAFLSource>
    {
        /// <summary>
        /// Static initial value set to None, so every instance starts from the same object.
        /// </summary>
        private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource> _valueEventArgs = EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionAFLSource.None);
        /// <summary>
        /// Short and long legend texts, the same for every instance.
        /// </summary>
        private static readonly string[] _legendFormats = { "MAFL", "Main AFL" };
        /// <summary>
        /// Not null-checked here, so a null section fails only at the first hardware update.
        /// </summary>
        private readonly BitmapInfo _mainMonitorSection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextStream"/> class.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="functionAssignerId">The function assignee id.</param>
        /// <param name="componentId">The mix engine index.</param>
        /// <param name="mainMonitorSection">The main monitor.</param>
        public ContextStream(string fullName, AssignerRegularity regularity, int functionAssignerId, int componentId, BitmapInfo mainMonitorSection)
            : base(_valueEventArgs, null, false)
        {
            _mainMonitorSection = mainMonitorSection;
            SetFunctions(new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionAFLSource>(fullName, regularity, functionAssignerId, componentId, _legendFormats, this, DisplayAs.DisplayAsEnum),
                        new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                        new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The selected enum value is not passed to the section in this call.
            _mainMonitorSection.TestEmulator();
        }
    }
}
