/*
 * A boolean switch assigner that defaults to false. Its legends come from a shared cache of the
 * templates "{0}" and "Main Phase {0}". They start from "-" and are swapped through
 * UnregisterPackage. It has no storage and no grouping. UpdateHardware calls SearchFile on the
 * BitmapInfo target, passing the assigner index saved as channel.
 */
using AudioServer;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class SolutionCollection : BoolGenericFunction
    {
        private readonly BitmapInfo processing;
        private readonly int channel;
        private static readonly BoolValueEventArgs defaultArgs = BoolValueEventArgs.False;
        private static readonly FormattedLegendCache legendCache = new FormattedLegendCache(new[] { "{0}", "Main Phase {0}" });
        private static readonly string noLegend = "-";

        public SolutionCollection(string assignerName, AssignerRegularity regularity, int assignerGroup, int assignerIndex, BitmapInfo target) : base(defaultArgs, false)
        {
            processing = target;
            channel = assignerIndex;
            SetFunctions(new SwitchGenericAssignerFunction(assignerName, regularity, assignerGroup, assignerIndex, legendCache.GetLegends(new object[] { noLegend }), this), new NoGenericStorage(this), new NoGenericGrouping(this));
        }

        /// <summary>
        /// Passing null reverts the legends to the "-" form the constructor installed.
        /// </summary>
        public void UnregisterPackage(string legend)
        {
            GenericAssignerFunction.ReplaceLegends(legendCache.GetLegends(new object[] { legend ?? noLegend }));
        }

        protected override void UpdateHardware()
        {
            processing.SearchFile(channel);
        }
    }
}
