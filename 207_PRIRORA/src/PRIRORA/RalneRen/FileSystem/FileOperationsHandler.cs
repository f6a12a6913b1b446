using PRIRORA.NetworkTypes.FileAssignerArgs.Commands;
using PRIRORA.Severity;
using System;
using System.Diagnostics;

namespace PRIRORA.RalneRen.FileSystem
{
    public abstract class FileOperationsHandler
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(FileOperationsHandler));

        public void HandleRequest(FileOperationRequest request)
        {
            try
            {
                // Derived classes do the work here; any exception is logged, then passed on
                // unchanged.
                DoProcessRequest(request);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "HandleRequest: failed with exception: {0}", e);
                //Handler doesn't know how to send error answer since we don't know the answer kind.
                //Rethrowing it will cause upper layer call catch handler and report error
                throw;
            }
        }

        protected abstract void DoProcessRequest(FileOperationRequest request);
    }
}
