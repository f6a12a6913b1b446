using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Address;
using PRIRORA.GenericFunctionLib.Functions;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Treble knob for an amp cab block: a real value from -12 to 12 with a default of 0, shown as
    /// a filled section on a linear scale with Treb and Treble legends. It is stored in the block's
    /// AutoSection snapshots and grouped by relative offset. Each hardware update writes a verbose
    /// trace through StreamTable.rootFont and then calls the block's RegisterPane, with the same
    /// setup as the bass knob except for the legends and the block call.
    /// </summary>
    internal class TextFileEventArgs : RealGenericFunction
    {
        /// <summary>
        /// The same object as the constructor's block argument, which the constructor reads
        /// directly for its AutoSection.
        /// </summary>
        private readonly StreamTable ampCabBlock;
        public TextFileEventArgs(string name, AssignerRegularity regularity, int regular,
            int index, StreamTable block)
            : base(defaultValue, -12, 12, double.NaN, double.NaN, false)
        {
            ampCabBlock = block;

            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular,
                    index, DisplayAs.FilledSection, legends, this, false, ScaleType.Linear, double.NaN,
                    double.NaN, 1, DisplayUnits.GenericUnit, KnobGenericAssignerFunction.LinkBehaviour.None, false, false,
                    1),
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection, null),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly string[] legends =
        {
            "Treb",
            "Treble",
        };

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        protected override void UpdateHardware()
        {
            // The trace is written before the block call, so the value is logged even if
            // RegisterPane throws.
            StreamTable.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                "AmpCabHighFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);

            ampCabBlock.RegisterPane();
        }
    }
}
