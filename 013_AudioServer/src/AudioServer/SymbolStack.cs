using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Frequency knob for one EQ band. When lowFlat or highFlat is set, the knob range reaches past
    /// the band's limits into a flat position.
    /// </summary>
    internal class SymbolStack : RealGenericFunction
    {
        private static readonly string[] defaultLegends = { "Freq" };
        /// <summary>
        /// Legend templates with and without a space before the argument, filled from
        /// legendArgument when one is supplied.
        /// </summary>
        private static readonly FormattedLegendCache legendCache = new FormattedLegendCache(new[] { "Freq", "Freq{0}", "Freq {0}" });

        private TemplateHelper templateHelper;
        /// <summary>
        /// These are the real band limits. The knob range passed to the base constructor can be
        /// wider when flat positions are used.
        /// </summary>
        private double minFrequency;
        private double maxFrequency;

        /// <summary>
        /// This function implements the EQ frequency control for a particular EQ within a Filt/EQ block.
        /// </summary>
        public SymbolStack(string name, AssignerRegularity regularity, int group, int block, string legendArgument, RealValueEventArgs defaultValue,
            double minFreq, double maxFreq, TemplateHelper helper, bool lowFlat, bool highFlat, double stepFactor = 1.0)
            : base(defaultValue, lowFlat ? ProcessingBlockUtils.GetLowFlatFreq(minFreq) : minFreq,
                                 highFlat ? ProcessingBlockUtils.GetHighFlatFreq(maxFreq) : maxFreq,
                                 lowFlat ? minFreq : double.NaN,
                                 highFlat ? maxFreq : double.NaN,
                                 false)
        {
            minFrequency = minFreq;
            maxFrequency = maxFreq;

            // An empty or null legendArgument falls back to the plain "Freq" legend.
            var domainCaptionFormat = string.IsNullOrEmpty(legendArgument) ? defaultLegends : legendCache.GetLegends((object)legendArgument);
            SetFunctions(new KnobGenericAssignerFunction(name,
                                                         regularity,
                                                         group,
                                                         block,
                                                         DisplayAs.DisplayAsFreq,
                                                         domainCaptionFormat,
                                                         this,
                                                         false, 
                                                         ScaleType.ST_FREQ, 
                                                         double.NaN, 
                                                         double.NaN, 
                                                         stepFactor, 
                                                         DisplayUnits.DU_Q_REAL, 
                                                         KnobGenericAssignerFunction.LinkBehaviour.LB_SCALED,
                                                         false,
                                                         false,
                                                         1.0),
                         new FactorRealSnapshotStorageGenericStorage(this, helper.ExtractSolution.AutoSection),
                         new FactorRelativeMasterSlaveGenericGrouping(this, null));

            templateHelper = helper;
            // Sets the band's disabled state from the initial value without pushing an update.
            UpdateOutOfRange(false);
        }

        /// <summary>
        /// A frequency outside minFrequency..maxFrequency (a flat position) disables the band. The
        /// helper is only told when the state actually changes.
        /// </summary>
        private void UpdateOutOfRange(bool update)
        {
            var disabled = CurrentRealValue.RealValue < minFrequency || CurrentRealValue.RealValue > maxFrequency;

            if (disabled != templateHelper.ReduceProcess())
            {
                templateHelper.RemoveXmlFile(disabled, update);
            }
        }


        protected override void UpdateHardware()
        {
            // The disabled state must be recomputed before SearchPath, so the recalculation sees
            // whether the band is flat.
            UpdateOutOfRange(false);
            templateHelper.SearchPath();
    }
    }
}
