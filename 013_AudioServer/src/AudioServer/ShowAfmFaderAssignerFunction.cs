namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The alternate monitor trim function.
    /// </summary>
    internal class ShowAfmFaderAssignerFunction : RealGenericFunction
    {
        /// <summary>
        /// The source name is formatted into both legends, for example "Vox" gives "Vox" and "Alt
        /// Trim Vox".
        /// </summary>
        private static readonly FormattedLegendCache s_legendCache = new FormattedLegendCache(new[] { "{0}", "Alt Trim {0}" });

        /// <summary>
        /// This legend is shown when no source is set.
        /// </summary>
        private static readonly string s_noSource = "-";

        private static readonly RealValueEventArgs s_defaultValue = new RealValueEventArgs(0);

        private readonly BitmapInfo altMonitorSection;

        private readonly int member;

        private readonly int index;

        /// <summary>
        /// The trim range is -10 to +10, and it defaults to 0.
        /// </summary>
        private const double minValue = -10;

        private const double maxValue = 10;

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ShowAfmFaderAssignerFunction"/> class.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="surface">
        /// The surface id.
        /// </param>
        /// <param name="backGroup">
        /// The back group number.
        /// </param>
        /// <param name="member">
        /// the back group member.
        /// </param>
        /// <param name="altMonitorSection">
        /// The parent alternate monitor section.
        /// </param>
        /// <param name="index">
        /// The trim index.
        /// </param>
        public ShowAfmFaderAssignerFunction(
            string name, 
            AssignerRegularity surface,
            int backGroup,
            int member,
            BitmapInfo altMonitorSection,
            int index)
            : base(s_defaultValue, minValue, maxValue, double.NaN, double.NaN, false)
        {
            // Index and member are passed on together, so the section knows which trim changed.
            this.altMonitorSection = altMonitorSection;
            this.member = member;
            this.index = index;

            this.SetFunctions(
                new KnobGenericAssignerFunction(
                                    name,
                                    surface,
                                    backGroup,
                                    member,
                                    DisplayAs.DisplayAsReal,
                                    s_legendCache.GetLegends(s_noSource),
                                    this,
                                    false,
                                    ScaleType.Linear,
                                    double.NaN,
                                    double.NaN,
                                    1,
                                    DisplayUnits.DisplayUnitsUnknown,
                                    KnobGenericAssignerFunction.LinkBehaviour.Independent,
                                    false,
                                    false),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the source name shown in the legends.
        /// </summary>
        /// <param name="sourceName">
        /// The source name, or null for no source.
        /// </param>
        public void UnregisterPackage(string sourceName)
        {
            ((AssignerFunction)this.GenericAssignerFunction).ReplaceLegends(s_legendCache.GetLegends(sourceName ?? s_noSource), true);
        }

        /// <summary>
        /// Update the trim hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The section reads this trim's value from its index and member.
            this.altMonitorSection.CloseComponent(this.index, this.member);
        }
        #endregion Methods
    }
}
