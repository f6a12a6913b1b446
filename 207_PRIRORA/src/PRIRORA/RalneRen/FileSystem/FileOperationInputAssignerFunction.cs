/*
 * Receives file operation requests as assigner input and passes each one to the file operations
 * handler given at construction. Inputs of any other event type are logged as errors and dropped.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.FileAssignerArgs.Commands;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.FileSystem
{
    public class FileOperationInputAssignerFunction : DisableableAssignerFunction
    {
        private readonly FileOperationsHandler m_handler;
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("FileOperationInputAssignerFunction");

        public FileOperationInputAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, FileOperationsHandler handler)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsUnknown, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            // The handler is asserted non-null here because Input uses it without any further
            // check.
            PriroraAssert.Assert(handler != null);
            m_handler = handler;
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is FileOperationRequestValueEventArgs v)
            {
                // HandleRequest logs any exception from the handler and rethrows it, so the
                // exception propagates out of Input.
                m_handler.HandleRequest(v.Request);
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Incorrect Input type.");
            }
        }
    }
}
