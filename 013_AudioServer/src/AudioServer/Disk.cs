/*
 * Acts as the assigner for a processing-order function. It checks each requested order against the
 * function's initial order, publishes the initial elements as the valid set in the prepare data,
 * and turns orders into display values that also carry data from the owning DockingPaneSite. All
 * three read GenericFunction.InitValue, which must be a ProcessingOrderValueEventArgs. Type
 * mismatches are logged and handled by ignoring the action or by passing values through unchanged.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestLib.Devices;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class Disk : GenericAssignerFunction
	{
        static readonly SeverityTraceSource sessionHandle = new SeverityTraceSource("ProcessingOrderGenericAssignerFunction");

        public Disk(string parentPath, AssignerRegularity assignerRegularity, int commandID,
			int storageEnum, string[] legends, DockingPaneSite parentControl)
			: base(parentPath, assignerRegularity, commandID, storageEnum, DisplayAs.Text, legends, parentControl, DisplayUnits.None)
		{
		}

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
		{
			// Starts accepted; each failed check below sets ignoreAction, but the requested value
			// is still returned, possibly null, so callers must honour the flag.
			ignoreAction = false;
			ProcessingOrderValueEventArgs requestedProcessingOrder = linkedRawInputVal as ProcessingOrderValueEventArgs;
            if (requestedProcessingOrder == null)
            {
                sessionHandle.TraceEvent(TraceEventType.Error, 0, "AssignerAction: linkedRawInputVal is not a ProcessingOrderValueEventArgs");
                ignoreAction = true;
            }
            else
            {
                ProcessingOrderValueEventArgs initProcessingOrder = GenericFunction.InitValue as ProcessingOrderValueEventArgs;
                if (initProcessingOrder == null)
                {
                    sessionHandle.TraceEvent(TraceEventType.Error, 0, "genericFunc's InitValue isn't a ProcessingOrder");
                    ignoreAction = true;
                }
                else if (initProcessingOrder.ProcessingOrder.Count != requestedProcessingOrder.ProcessingOrder.Count)
                {
                    sessionHandle.TraceEvent(TraceEventType.Error, 0, "Requested Processing Order has wrong number of elements: {0}",
                        requestedProcessingOrder.ProcessingOrder.Count);
                    ignoreAction = true;
                }
                else if (Enumerable.Count(initProcessingOrder.ProcessingOrder.Except(requestedProcessingOrder.ProcessingOrder)) > 0)
                {
                    sessionHandle.TraceEvent(TraceEventType.Error, 0, "Requested Processing Order has invalid elements: {0}",
                        requestedProcessingOrder);
                    ignoreAction = true;
                }
            }
            
			return requestedProcessingOrder;
		}

        protected override void CollatePrepareData()
        {
            // PrepareData is created on first use and reused on later calls.
            if (PrepareData == null)
            {
                PrepareData = new ProcessingOrderPrepareEventArgs();
            }

            ProcessingOrderPrepareEventArgs processingOrderPrepareData = PrepareData as ProcessingOrderPrepareEventArgs;
            PriroraAssert.Assert(processingOrderPrepareData != null);

            ProcessingOrderValueEventArgs initProcessingOrder = GenericFunction.InitValue as ProcessingOrderValueEventArgs;
            if (initProcessingOrder == null)
            {
                sessionHandle.TraceEvent(TraceEventType.Error, 0, "genericFunc's InitValue isn't a ProcessingOrder");
            }
            else
            {
                // Copies the elements into a new list so the prepare data doesn't share the
                // initial order's collection; on a type mismatch ValidElements keeps whatever it
                // held before.
                processingOrderPrepareData.ValidElements = new System.Collections.Generic.List<ProcessingOrderElement>(initProcessingOrder.ProcessingOrder);
            }
            // Base collation runs last, after ValidElements is filled.
            base.CollatePrepareData();
        }

        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
			ValueEventArgs convVal;
            
			ProcessingOrderValueEventArgs requestedProcessingOrder = currentDisplayVal as ProcessingOrderValueEventArgs;
            if (requestedProcessingOrder == null)
            {
                sessionHandle.TraceEvent(TraceEventType.Error, 0, "ConvertToOutput asked to display value of unsupported type {0}.", currentDisplayVal.GetType());
                // Unsupported values are passed through unchanged rather than dropped.
                convVal = currentDisplayVal;
            }
            else
            {
                DockingPaneSite inputAudioChannelFunction = GenericFunction as DockingPaneSite;
                if (inputAudioChannelFunction == null)
                {
                    sessionHandle.TraceEvent(TraceEventType.Error, 0, "ConvertToOutput called but GenericFunction isn't ProcessingOrderFunction ({0}).", GenericFunction.GetType());
                    convVal = currentDisplayVal;
                }
                else
                {
                    // Pairs the requested order with NavigateDeployment.RemoveActivity from the
                    // owning function to build the display value.
                    convVal = new ProcessingOrderDisplayValueEventArgs(requestedProcessingOrder.ProcessingOrder, inputAudioChannelFunction.NavigateDeployment.RemoveActivity);
                }
            }
			return convVal;
		}
	}
}
