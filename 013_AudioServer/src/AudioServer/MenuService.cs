/*
 * Binds a linear knob labelled "LoTn"/"Lo Tone" to an OutlineCollection, with offset-based
 * snapshot storage and grouping. UpdateHardware logs the current value and calls JoinControl on
 * the collection.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class MenuService : RealGenericFunction
    {
        /// <summary>
        /// These inline legends are used instead of a StandardLegends set, as DockingPaneSet also
        /// does.
        /// </summary>
        private static readonly string[] childSession = { "LoTn", "Lo Tone" };

        /// <summary>
        /// All instances share this value; 50 sits midway between the 0 and 100 the base receives.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(50);

        private readonly OutlineCollection optionsAvailable;


        public MenuService(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, OutlineCollection nodeLength)
            : base(currentCancel, 0, 100, double.NaN, double.NaN)
        {
            optionsAvailable = nodeLength;
            // Reading AutoSection throws NullReferenceException if nodeLength is null.
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Normal, childSession, this),
                        new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                        new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            OutlineCollection.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusGuitarToneLowFunction: Update Hardware called with value {0}", CurrentRealValue);

            optionsAvailable.JoinControl();
        }
    }
}
