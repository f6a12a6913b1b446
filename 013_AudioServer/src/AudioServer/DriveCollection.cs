/*
 * Defines a knob, shown in decibels and labelled LFE, for a PluginSet. Its value is stored in the
 * PluginSet's snapshot section without offset, with linked master/slave grouping. Each hardware
 * update calls PrintFile on the PluginSet.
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
    internal class DriveCollection : RealGenericFunction
    {
        static readonly string[] lfeLegends = new string[] { "LFE", "LFE Level" };
        static readonly RealValueEventArgs outputLength = new RealValueEventArgs(0);

        private readonly PluginSet output;

        public DriveCollection(string baseName, AssignerRegularity assignerRegularity, int commandID, int storageEnum,
            PluginSet valuesPosition) : base(outputLength, -10000, 0, -85.0, double.NaN, false)
		{
			output = valuesPosition;
            // Uses plain snapshot storage and linked grouping, where most knobs in these files use
            // offset storage and relative grouping.
            SetFunctions(new KnobGenericAssignerFunction(baseName, assignerRegularity, commandID, storageEnum, DisplayAs.Decibels, lfeLegends, this),
                new SnapshotStorageGenericStorage(this, valuesPosition.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
		}

        void DeleteAspect()
        {
        }

        protected override void UpdateHardware()
        {
            output.PrintFile();
        }
    }
}
