/*
 * Defines a whole-number setting from 1 to 24, with a default of 1, for the alternate monitor
 * section. It is shown as a stepped linear knob with the legends Ext2 and External 2. It is kept
 * in the showfile under the AltMonitor item type and is not grouped. Each value change reaches the
 * parent section's UpdateExternal2 through UpdateHardware.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Utils.Assigner;

    /// <summary>
    /// The external 2 selection assigner function.
    /// </summary>
    internal class LeveledPadAssignerFunction : IntRealGenericFunction
    {
        /// <summary>
        /// This is the lower bound of the range; the upper bound, 24, is passed as a literal in the
        /// base call.
        /// </summary>
        private const int min = 1;

        /// <summary>
        /// The default of 1 equals the minimum, so a new function starts at the bottom of the
        /// range.
        /// </summary>
        private static readonly RealValueEventArgs s_defaultValue = new RealValueEventArgs(1);

        private static readonly string[] s_legends = { "Ext2", "External 2" };

        /// <summary>
        /// The parent alternate monitor section.
        /// </summary>
        private readonly AltMonitorSection altMonitorSection;

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LeveledPadAssignerFunction"/> class.
        /// </summary>
        public LeveledPadAssignerFunction(
            string name, 
            AssignerRegularity surface,
            int backGroup,
            int member,
            AltMonitorSection altMonitorSection)
            : base(s_defaultValue, min, 24, double.NaN, double.NaN)
        {
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                                    name,
                                    surface,
                                    backGroup,
                                    member,
                                    DisplayAs.SteppedKnob,
                                    s_legends,
                                    this,
                                    false,
                                    ScaleType.Linear,
                                    double.NaN,
                                    double.NaN,
                                    1,
                                    DisplayUnits.NullUnits,
                                    KnobGenericAssignerFunction.LinkBehaviour.None,
                                    false,
                                    false),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.AltMonitor),
                new NoGenericGrouping(this));

            // UpdateHardware dereferences this field, so it has to be set before any value change
            // reaches UpdateHardware.
            this.altMonitorSection = altMonitorSection;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the value has been updated.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The value is not passed along; the parent section's UpdateExternal2 is only
            // signalled.
            this.altMonitorSection.UpdateExternal2();
        }
        #endregion
    }
}
