/*
 * Validates and converts processing-order values for a generic function whose initial value
 * defines the allowed elements. AssignerAction checks a requested order against that initial value
 * and marks it to be ignored when it doesn't match, without changing it. CollatePrepareData copies
 * the allowed elements into the prepare data before the base class adds its own. ConvertToOutput
 * pairs the displayed order with a value taken from the owning VectorSerializer. Failures are
 * logged through one shared trace source rather than thrown.
 */
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using PRIRORA.Common.LibAudioServer.Control;

namespace AudioServer
{
	/// <summary>
	/// A generic assigner function for putting up processing order switches
	/// </summary>
	internal class DomainTable : GenericAssignerFunction
	{
        /// <summary>
        /// DisplayAs.Label and DisplayUnits.None are fixed here, so callers can't choose the
        /// display form or the units.
        /// </summary>
        public DomainTable(string queryHeader,
                            AssignerRegularity currentKeywords,
                            int firstUserData,
                            int timerMap,
                            string[] nodeLength,
                            VectorSerializer nextReason) : base (queryHeader,
                                                                 currentKeywords,
                                                                 firstUserData,
                                                                 timerMap,
                                                                 DisplayAs.Label,
                                                                 nodeLength,
                                                                 nextReason,
                                                                 DisplayUnits.None) { }

        /// <summary>
        /// Static, so it is shared by every instance; all three methods below log their errors
        /// here.
        /// </summary>
        private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("ProcessingOrderGenericAssignerFunction");

        /// <summary>
        /// Validates the attempt to change, but doesn't modify it.
        /// Logs an error if an invalid processing order is specified.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
                                                            ValueEventArgs currentUngroupedValue,
                                                            ValueEventArgs linkedRawInputVal,
                                                            out bool ignoreAction)
        {
            // The value starts as accepted, and each failed check below sets it to true; the
            // requested value comes back unchanged either way, because this method only validates.
            ignoreAction = false;
            // Make sure the linkedRawInputVal is a ProcessingOrderValueEventArgs
            ProcessingOrderValueEventArgs linkedRawInputValPO = linkedRawInputVal as ProcessingOrderValueEventArgs;
            if (linkedRawInputValPO == null)
            {
                parentReason.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AssignerAction: linkedRawInputVal is not a ProcessingOrderValueEventArgs");
                ignoreAction = true;
                return linkedRawInputValPO;
            }

            // Make sure the GenericFunction's InitValue is a ProcessingOrderValueEventArgs
            ProcessingOrderValueEventArgs initVal = GenericFunction.InitValue as ProcessingOrderValueEventArgs;
            if (initVal == null)
            {
                parentReason.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "genericFunc's InitValue isn't a ProcessingOrder");
                ignoreAction = true;
            }
            else if (initVal.ProcessingOrder.Count != linkedRawInputValPO.ProcessingOrder.Count)
            {
                parentReason.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Requested Processing Order has wrong number of elements: {0}", linkedRawInputValPO.ProcessingOrder.Count);
                ignoreAction = true;
            }
            else if (initVal.ProcessingOrder.Except(linkedRawInputValPO.ProcessingOrder).Count() != 0)
            {
                // Except keeps the initial elements that the request lacks. With an initial order
                // A,B,C, the request C,A,B passes. The request A,A,B leaves C behind and is
                // rejected, even though its count of three matches.
                parentReason.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Requested Processing Order has invalid elements: {0}", linkedRawInputValPO);
                ignoreAction = true;
            }

            return linkedRawInputValPO;
        }

        /// <summary>
        /// Set the PrepareData for this assigner function.
        /// </summary>
        protected override void CollatePrepareData()
        {
            // Allocate PrepareData with all available parameters
            if (PrepareData == null)
                PrepareData = new ProcessingOrderPrepareEventArgs();

            // PrepareData may already exist from an earlier call; the assert requires it to be of
            // the processing-order type before it is filled.
            ProcessingOrderPrepareEventArgs processingOrderData = PrepareData as ProcessingOrderPrepareEventArgs;
            PriroraAssert.Assert(processingOrderData != null);

            // Update my ProcessingOrder
            ProcessingOrderValueEventArgs initVal = GenericFunction.InitValue as ProcessingOrderValueEventArgs;
            if (initVal == null)
            {
                parentReason.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "genericFunc's InitValue isn't a ProcessingOrder");
            }
            else
            {
                // This copies the list, so later changes to ValidElements don't alter the initial
                // value's list. If InitValue has the wrong type, ValidElements keeps whatever it
                // held before.
                processingOrderData.ValidElements = new List<ProcessingOrderElement>(initVal.ProcessingOrder);
            }

            // Let my parent function also set any data.
            base.CollatePrepareData();
        }


        /// <summary>
        /// Builds the output event given the display and raw inputs
        /// </summary>
        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal,
                                                             ValueEventArgs currentUngroupedVal,
                                                             ValueEventArgs currentVal)
        {
            // Make sure the display value is a ProcessingOrderValueEventArgs
            if (!(currentDisplayVal is ProcessingOrderValueEventArgs))
            {
                parentReason.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "ConvertToOutput asked to display value of unsupported type {0}.",
                    currentDisplayVal.GetType());
                // On a wrong display type the input is handed back as it is, so the caller still
                // gets a value.
                return currentDisplayVal;
            }
            
            ProcessingOrderValueEventArgs displayVal = currentDisplayVal as ProcessingOrderValueEventArgs;
            
            // Make sure GenericFunction is a ProcessingOrderFunction
            VectorSerializer initVal = GenericFunction as VectorSerializer;
            // The generic function is cast to VectorSerializer because that type supplies the
            // DeployPath used in the output.
            if (initVal == null)
            {
                parentReason.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "ConvertToOutput called but GenericFunction isn't ProcessingOrderFunction ({0}).",
                    GenericFunction.GetType());
                return currentDisplayVal;
            }

            // The result carries the order from the display value, not from the raw currentVal,
            // together with IncreasePath from the VectorSerializer's DeployPath.
            return new ProcessingOrderDisplayValueEventArgs(displayVal.ProcessingOrder, initVal.DeployPath.IncreasePath);
        }
	}
}
