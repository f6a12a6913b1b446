/*
 * Links a linear knob labelled "MdTn", "MidTone" and "Mid Tone" to an OutlineCollection, with
 * offset-based snapshot storage and grouping. UpdateHardware logs the current value and calls
 * NavigateCommand on the collection.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class PartitionEditor : RealGenericFunction
    {
        /// <summary>
        /// Three legend strings, one more than the other tone knobs in this document pass.
        /// </summary>
        private static readonly string[] childSession = { "MdTn", "MidTone", "Mid Tone" };

        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(50);

        private readonly OutlineCollection optionsAvailable;


        public PartitionEditor(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, OutlineCollection nodeLength)
            : base(currentCancel, 0, 100, double.NaN, double.NaN)
        {
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Normal, childSession, this),
                        new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                        new OffsetRelativeMasterSlaveGenericGrouping(this));
            // The field is set only after SetFunctions, so anything SetFunctions triggers during
            // construction would still see optionsAvailable as null.
            optionsAvailable = nodeLength;
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            OutlineCollection.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusGuitarToneMidFunction: Update Hardware called with value {0}", CurrentRealValue);

            optionsAvailable.NavigateCommand();
        }
    }
}
