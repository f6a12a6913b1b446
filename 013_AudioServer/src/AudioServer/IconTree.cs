/*
 * Provides the gain control for one matrix crosspoint as a knob-style real value with gain
 * display. Its value is stored as an offset snapshot in the parent block's section and linked
 * between master and slave. Each value change is passed to the parent block together with the
 * crosspoint's input and output indices.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class IconTree : RealGenericFunction
    {
        /// <summary>
        /// Shared by all crosspoints; the second template takes the one-based input and output
        /// numbers.
        /// </summary>
        private static readonly FormattedLegendCache legendCache =
            new FormattedLegendCache(new[] { "Gain", "Gain I{0} O{1}" });

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-10000.0);
        private readonly string[] defaultLegends;
        private readonly PluginToken crosspoint;

        public IconTree(string name, AssignerRegularity regularity,
            int regular, int index, PluginToken crosspoint)
            : base(defaultValue, -10000.0, 10.0, -85.0, double.NaN, false)
        {
            this.crosspoint = crosspoint;
            // The indices are zero-based, so input 0 and output 2 are passed as 1 and 3.
            defaultLegends = legendCache.GetLegends(crosspoint.InputIndex + 1,
                crosspoint.OutputIndex + 1);
            SetFunctions(new KnobGenericAssignerFunction(name, regularity,
                    regular, index, DisplayAs.DisplayAsGain, DefaultLegends, this,
                    false,
                    ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset),
                new OffsetRealSnapshotStorageGenericStorage(this, this.crosspoint.ParentBlock.AutoSection)
                , new LinkToMasterSlaveGenericGrouping(this)
            );
        }

        public string[] DefaultLegends => defaultLegends;

        protected override void UpdateHardware()
        {
            // Hands this crosspoint's input and output indices to the parent block, which acts on
            // that single crosspoint.
            crosspoint.ParentBlock.DeletePage(crosspoint.InputIndex,
                crosspoint.OutputIndex);
        }
    }
}
