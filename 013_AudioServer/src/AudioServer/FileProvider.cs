/*
 * A knob assigner for a real value held between -10 and 10, defaulting to 0 and displayed as gain.
 * It uses console storage rather than show-file storage. Its legends come from a template cache
 * shared by all instances and start out built from "-" until UnregisterPackage supplies text.
 * UpdateHardware forwards to CopyPath on the target with the slot index and the assigner index,
 * which is kept as channel.
 */
using AudioServer;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class FileProvider : RealGenericFunction
    {
        private readonly BitmapInfo processing;
        private readonly int channel;
        private readonly int slot;
        private static readonly RealValueEventArgs defaultArgs = new RealValueEventArgs(0d);
        private static readonly FormattedLegendCache legendCache = new FormattedLegendCache(new[] { "{0}", "Main Trim {0}" });
        private static readonly string noLegend = "-";

        public FileProvider(string assignerName, AssignerRegularity regularity, int assignerGroup, int assignerIndex, BitmapInfo target, int slotIndex) : base(defaultArgs, -10d, 10d, double.NaN, double.NaN, false)
        {
            processing = target;
            channel = assignerIndex;
            slot = slotIndex;
            SetFunctions(new KnobGenericAssignerFunction(assignerName, regularity, assignerGroup, assignerIndex, DisplayAs.DisplayAsGain, legendCache.GetLegends(new object[] { noLegend }), this, false), new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));
        }

        /// <summary>
        /// A null legend falls back to "-", which rebuilds the same legends the constructor set.
        /// </summary>
        public void UnregisterPackage(string legend)
        {
            GenericAssignerFunction.ReplaceLegends(legendCache.GetLegends(new object[] { legend ?? noLegend }));
        }

        protected override void UpdateHardware()
        {
            processing.CopyPath(slot, channel);
        }
    }
}
