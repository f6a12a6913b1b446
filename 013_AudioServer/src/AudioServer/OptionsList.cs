using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// This function implements the EQ Q control for a particular EQ within a Filt/EQ block.
    /// </summary>
    internal class OptionsList : RealGenericFunction
    {
        /// <summary>
        /// Legend used when no legendArgument is given.
        /// </summary>
        private static readonly string[] defaultLegends = { "Q" };
        private static readonly FormattedLegendCache legendCache = new FormattedLegendCache(new[] { "Q", "Q {0}" });

        private TemplateHelper templateHelper;

        /// <summary>
        /// C'tor
        /// </summary>
        public OptionsList(string name, AssignerRegularity regularity, int group, int block, string legendArgument, RealValueEventArgs defaultValue,
            double minQ, double maxQ, TemplateHelper helper)
            : base(defaultValue, minQ, maxQ, double.NaN, double.NaN, false)
        {
            // An empty or null legendArgument falls back to the plain "Q" legend.
            var domainCaptionFormat = string.IsNullOrEmpty(legendArgument) ? defaultLegends : legendCache.GetLegends((object) legendArgument);
            SetFunctions(new KnobGenericAssignerFunction(name,
                                                         regularity,
                                                         group,
                                                         block,
                                                         DisplayAs.DisplayAsQ,
                                                         domainCaptionFormat,
                                                         this,
                                                         false,
                                                         ScaleType.ST_FREQ,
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
        /// Called to move the Q range, for example when the band type changes.
        /// </summary>
        internal void FindImage(double min, double max)
        {
            SetGroupedMinMax(min, max);
        }

        protected override void UpdateHardware()
        {
            // Any Q change triggers recalculation of the band through its helper.
            templateHelper.SearchPath();
        }
    }
}
