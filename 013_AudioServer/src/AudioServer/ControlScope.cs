/*
 * Defines an on/off switch bound to a VectorSite input and one signal type, optionally sharing an
 * IntercancelSet with other switches. It starts false, stores to the show file as an input item,
 * and uses linked master/slave grouping. On each hardware update it passes the fixed signal type
 * to the input's ExtractBitmap.
 */
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.CmdIds;
using PRIRORA.CommsCommandLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestLib.Devices;
using SwitchGenericAssignerFunction = PRIRORA.GenericFunctionLib.SwitchGenericAssignerFunction;

namespace AudioServer
{
	internal class ControlScope : IntercancellingBoolGenericFunction
	{
        static readonly BoolValueEventArgs firstCancel = BoolValueEventArgs.GetBoolValueEventArgs(false);

        private readonly VectorSite input;
        private readonly DriveSettings.InputSignal signalType;

        public ControlScope(string baseName, AssignerRegularity assignerRegularity, int commandID, int storageEnum,
            string[] legends, VectorSite input, DriveSettings.InputSignal signalType, IntercancelSet intercancelSet=null) : base(intercancelSet, firstCancel)
		{
			this.input = input;
			this.signalType = signalType;

            SetFunctions(new SwitchGenericAssignerFunction(baseName, assignerRegularity, commandID, storageEnum, legends, this),
	            new ClearOnlyShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Input), new LinkToMasterSlaveGenericGrouping(this));
		}
        
        protected override void UpdateHardware()
        {
            // The current switch state is not passed; only the signal type chosen at construction
            // is.
            input.ExtractBitmap(signalType);
        }
	}
}
