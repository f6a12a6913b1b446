/*
 * Defines a percentage knob, labelled Shape, for an ActivatorInfo. It has offset snapshot storage
 * in that object's AutoSection and relative grouping. Each hardware update traces the current
 * value and calls UncheckProcess on the ActivatorInfo.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.CmdIds;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestLib.Devices;
using KnobGenericAssignerFunction= PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction;

namespace AudioServer
{
	internal class FunctionOptions : RealGenericFunction
	{
		/// <summary>
		/// Shared by all instances; unlike the legends it is not readonly, so it can be reassigned.
		/// </summary>
		static RealValueEventArgs firstCancel = new RealValueEventArgs(0);
		static readonly string[] shapeLegends = new string[] { "Shpe", "Shape" };

		private readonly ActivatorInfo returnLine;

        public FunctionOptions(string baseName, int commandID, AssignerRegularity assignerRegularity, int storageEnum,
            ActivatorInfo returnLine) : base(firstCancel, -50, 50, Double.NaN, Double.NaN, false)
		{
			this.returnLine = returnLine;

            SetFunctions(new KnobGenericAssignerFunction(baseName, assignerRegularity, commandID, storageEnum, DisplayAs.Percentage, shapeLegends, this),
	            new OffsetRealSnapshotStorageGenericStorage(this, returnLine.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

        void DeleteAspect()
        {
        }
        protected override void UpdateHardware()
        {
            ActivatorInfo.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "VhdCurveFunction: Update Hardware called with value {0}", CurrentRealValue);
            // The value is only logged; UncheckProcess takes no argument.
            returnLine.UncheckProcess();
        }
    }
}
