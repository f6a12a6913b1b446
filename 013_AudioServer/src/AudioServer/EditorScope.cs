using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// This is a knob function that configures gain for a specific EQ in a particular equaliser block.
    /// </summary>
    internal class EditorScope : RealGenericFunction 
    {
        /// <summary>
        /// Legend used when no legendArgument is given.
        /// </summary>
        private static readonly string[] defaultLegends = { "Gain" };
        private static readonly FormattedLegendCache legendCache = new FormattedLegendCache(new[] { "Gain", "Gain {0}" });

        /// <summary>
        /// Helper that recalculates this band's coefficients.
        /// </summary>
        private TemplateHelper templateHelper;

        /// <summary>
        /// C'tor
        /// </summary>
        public EditorScope(string name, AssignerRegularity regularity, int group, int block, string legendArgument, RealValueEventArgs defaultValue, TemplateHelper helper)
            : base(defaultValue, -20.0, 20.0, double.NaN, double.NaN, false)
        {
            // An empty or null legendArgument falls back to the plain "Gain" legend.
            var domainCaptionFormat = string.IsNullOrEmpty(legendArgument) ? defaultLegends : legendCache.GetLegends((object) legendArgument);
            SetFunctions(new KnobGenericAssignerFunction(name,
                                                         regularity,
                                                         group,
                                                         block,
                                                         DisplayAs.DisplayAsGain,
                                                         domainCaptionFormat,
                                                         this,
                                                         false,
                                                         ScaleType.ST_LINEAR,
                                                         double.NaN,
                                                         double.NaN,
                                                         1.0,
                                                         DisplayUnits.DU_Q_REAL,
                                                         KnobGenericAssignerFunction.LinkBehaviour.LB_SCALED,
                                                         false,
                                                         false,
                                                         1.0),
                         new OffsetRealSnapshotStorageGenericStorage(this, helper.ExtractSolution.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this, null));

            templateHelper = helper;
        }

        /// <summary>
        /// Narrows or widens the grouped range, for example when the band type changes.
        /// </summary>
        internal void ResolveFile(double min, double max)
        {
            SetGroupedMinMax(min, max);
        }

        protected override void UpdateHardware()
        {
            // Any gain change triggers recalculation of the band through its helper.
            templateHelper.SearchPath();
        }
    }
}
