/*
 * Defines an enum-valued choice of AFL source for the alternate monitor section, shown as a
 * non-return button with the legends AAFL and Alt AFL. Values are kept in the showfile under the
 * AltMonitor item type with no grouping. Each change reaches the parent section through
 * UpdateHardware.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Utils.Assigner;

    /// <summary>
    /// The alternate monitor AFL source assigner function.
    /// </summary>
    internal class MultiFormatMonitorAssignerFunction : EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionAFLSource>
    {
        /// <summary>
        /// The default is default(MonitorSectionAFLSource), which is the enum's zero value.
        /// </summary>
        private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource> s_defaultValue =
            new EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource>(default(AudioProcessingAssignerArgs.MonitorSectionAFLSource));

        private static readonly string[] s_legends = { "AAFL", "Alt AFL" };

        private readonly AltMonitorSection altMonitorSection;

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiFormatMonitorAssignerFunction"/> class.
        /// </summary>
        public MultiFormatMonitorAssignerFunction(
            string name, 
            AssignerRegularity surface,
            int backGroup,
            int member,
            AltMonitorSection altMonitorSection)
            : base(s_defaultValue, null, false)
        {
            // UpdateHardware dereferences this field, so it is assigned before the parts are
            // attached.
            this.altMonitorSection = altMonitorSection;

            this.SetFunctions(
                new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionAFLSource>(
                    name, surface, backGroup, member, s_legends, this, DisplayAs.NonReturnButton),
                new ShowfileStorageGenericStorage(
                                    this,
                                    GenericStorageProjectItemType.AltMonitor),
                new NoGenericGrouping(this));
        }

        #endregion Constructors and Destructor

        #region Methods

        /// <summary>
        /// Called when the value has been updated.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Only signals the parent section; the new enum value is not passed in the call.
            this.altMonitorSection.UpdateAltAflSource();
        }
        #endregion
    }
}
