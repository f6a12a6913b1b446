/*
 * Defines a real-valued function on the range 500 to 5000 with a default of 2000, shown as a
 * frequency on a logarithmic knob with frequency legends. Snapshot storage in the token's
 * AutoSection and grouping both use factor-based classes. Each hardware update logs the current
 * value and then calls CloneForm on the token.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Net;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace AudioServer
{
    internal class ViewScope : RealGenericFunction
    {
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(2000.0);

        /// <summary>
        /// Token that supplies the AutoSection for snapshot storage and receives CloneForm from
        /// UpdateHardware.
        /// </summary>
        private ActionToken fontAndcurrentKeywords;

        public ViewScope(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, ActionToken nodeLength)
            : base(currentCancel, 500.0, 5000.0)
        {
            fontAndcurrentKeywords = nodeLength;
            this.SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Freq, StandardLegends.FreqLegends, this, assignFunctionConfigurableColour: false, ScaleType.Log, double.NaN, double.NaN, 0.4), new FactorRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection), new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            ActionToken.rootFont.TraceEvent(TraceEventType.Verbose, 0, "PhaserClassicFrequencyFunction: Update Hardware called with value {0}", base.CurrentRealValue);
            fontAndcurrentKeywords.CloneForm();
        }
    }
}
