/*
 * Defines a knob, shown in decibels and labelled Dim, for a VectorSite. It takes its initial value
 * from the caller and stores to the show file as an input item. Each hardware update calls
 * DeployClient on the VectorSite.
 */
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.CmdIds;
using PRIRORA.CommsCommandLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestLib.Devices;

namespace AudioServer
{
    internal class OutlineSet : RealGenericFunction
    {
        static readonly string[] dimLegends = new string[] { "Dim", "TB Dim" };

        private readonly VectorSite input;

        public OutlineSet(string parentPath, AssignerRegularity assignerRegularity, int commandID, int storageEnum,
        	RealValueEventArgs initValue, VectorSite input) : base(initValue, -10000, 0, -85.0, double.NaN, false)
		{
			SetFunctions(new KnobGenericAssignerFunction(parentPath, assignerRegularity, commandID, storageEnum, DisplayAs.Decibels, dimLegends, this),
				new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Input),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
			// Assigned only after SetFunctions returns, so UpdateHardware depends on the
			// constructor having finished.
			this.input = input;
		}
        protected override void UpdateHardware()
        {
            input.DeployClient();
        }
    }
}
