/*
 * A boolean peak-mode switch that defaults to off. It is wired with a single-legend switch
 * assigner, snapshot storage in the owning RTA block's AutoSection and master/slave link grouping.
 * On every hardware update it logs the value and calls the owner's ProcessDirectory, which copies
 * the switch state to the DSP's PeakMode while a DSP instance exists.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class PaneToken : BoolGenericFunction
    {
        #region Constructors, Class Destructors

        private static readonly BoolValueEventArgs headingFunction = BoolValueEventArgs.False;
        private static readonly string[] duplicateAndpatternsToChange = new[] { "Pk" };
        private readonly MenuConverter adapterWho;

        public PaneToken (string caption, int version, AssignerRegularity audioName, int preferences, MenuConverter appName) : base(headingFunction, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(caption, audioName, version, preferences, duplicateAndpatternsToChange, this), 
                         new SnapshotStorageGenericStorage(this, appName.AutoSection), 
                         new LinkToMasterSlaveGenericGrouping(this));
            // UpdateHardware forwards each change through this owner.
            this.adapterWho = appName;
        }

        #endregion

        protected override void UpdateHardware()
        {
            MenuConverter.rootFont.TraceEvent(TraceEventType.Verbose, 0, "RtaPeakModeFunction: Update Hardware called with value {0}", CurrentBoolValue);
            adapterWho.ProcessDirectory();
        }
    }
}
