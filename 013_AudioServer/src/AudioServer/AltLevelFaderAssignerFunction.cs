/*
 * Defines a real-valued level control for the alternate monitor section, adjustable from -20 to 20
 * with a default of 0. The constructor hands the base its default and range, then attaches a
 * linear knob on the given surface slot, showfile storage under the AltMonitor item type and no
 * grouping. When the value changes, the base calls UpdateHardware. UpdateHardware only signals the
 * parent section's UpdateAltLevel and does not act on the value itself.
 */
namespace AudioServer
{
    using System;

    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The alternate monitor level function.
    /// </summary>
    internal class AltLevelFaderAssignerFunction : LevelRealGenericFunction
    {
        /// <summary>
        /// MinLevel and MaxLevel are the adjustable range handed to the base constructor, and
        /// MaxLevel also sets HighestValue.
        /// </summary>
        public const double MinLevel = -20;
        public const double MaxLevel = 20;
        public const double NominalLevel = double.NaN;
        /// <summary>
        /// OffLevel only widens the reported lower bound in LowestValue, so it lies far below the
        /// knob's adjustable range.
        /// </summary>
        public const double OffLevel = -10000;
        public const double UnityLevel = 0;
        public const double MinFaderLevel = -85;

        /// <summary>
        /// A single shared default instance holding 0 serves every instance of this function.
        /// </summary>
        private static readonly RealValueEventArgs s_defaultValue = new RealValueEventArgs(0);

        public static readonly string[] TrimLegends = { "Alt", "Alt Trim" };

        public static readonly string[] LevelLegends = { "Alt", "Alt Lvl", "Alt Level" };

        /// <summary>
        /// The parent alternate monitor section.
        /// </summary>
        private readonly AltMonitorSection altMonitorSection;

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AltLevelFaderAssignerFunction"/> class.
        /// </summary>
        public AltLevelFaderAssignerFunction(
            string name,
            AssignerRegularity surface,
            int backGroup,
            int member,
            AltMonitorSection altMonitorSection)
            : base(s_defaultValue, MinLevel, MaxLevel, NominalLevel)
        {
            this.altMonitorSection = altMonitorSection;

            // Attaches the three parts in the order assigner, storage, grouping; the knob shows
            // TrimLegends and refers back to this function.
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                                    name,
                                    surface,
                                    backGroup,
                                    member,
                                    DisplayAs.Knob,
                                    TrimLegends,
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
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the lowest value of the level.
        /// </summary>
        public override double LowestValue
        {
            get
            {
                // Evaluates to Math.Min(-20, -10000) = -10000, so the reported floor is OffLevel
                // rather than MinLevel.
                return Math.Min(MinLevel, OffLevel);
            }
        }

        /// <summary>
        /// Gets the highest value of the level.
        /// </summary>
        public override double HighestValue
        {
            get
            {
                // Evaluates to Math.Max(20, 0) = 20, so MaxLevel is the reported ceiling.
                return Math.Max(MaxLevel, UnityLevel);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the value has been updated.
        /// </summary>
        protected override void UpdateHardware()
        {
            this.altMonitorSection.UpdateAltLevel();
        }
        #endregion
    }
}
