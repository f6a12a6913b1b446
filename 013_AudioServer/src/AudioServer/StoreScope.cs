/*
 * Defines an on/off switch labelled Invert for a DirectoryResolver. It starts false, stores in the
 * resolver's snapshot section and uses boolean relative grouping. Each hardware update traces the
 * state and calls DeployBuilder on the resolver.
 */
using System.Diagnostics;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.CmdIds;
using PRIRORA.CommsCommandLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestLib.Devices;

namespace AudioServer
{
	internal class StoreScope : BoolGenericFunction
	{
		static readonly BoolValueEventArgs outputLength = BoolValueEventArgs.False;
		static readonly string[] invertLegends = new string[] { "Inv", "Invert" };

		private readonly DirectoryResolver tapeEchoLineInput;

        public StoreScope(string parentPath, int commandID, AssignerRegularity assignerRegularity, int storageEnum,
	        DirectoryResolver tapeEchoLineInput) : base(outputLength, false)
        {
            // The parameter, not the field, is read for AutoSection, because the field is assigned
            // only after SetFunctions; a null resolver throws here.
            SetFunctions(new SwitchGenericAssignerFunction(parentPath, assignerRegularity, commandID, storageEnum, invertLegends, this),
	            new SnapshotStorageGenericStorage(this, tapeEchoLineInput.AutoSection),
                new BoolRelativeMasterSlaveGenericGrouping(this));

            this.tapeEchoLineInput = tapeEchoLineInput;
		}

        void DeleteAspect()
        {
        }

        protected override void UpdateHardware()
        {
            DirectoryResolver.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "TransientShaperInvertFunction: Update Hardware called with value {0}", CurrentBoolValue);
            // CurrentBoolValue is only logged; DeployBuilder takes no argument.
            tapeEchoLineInput.DeployBuilder();
        }
    }
}
