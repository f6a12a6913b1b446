/*
 * Standalone assigner that looks up every function in its own registry and times each assignment
 * request into the base class's latency totals.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib
{
    public class LocalAssigner : Assigner
    {
        private static readonly SeverityTraceSource _logger = new SeverityTraceSource("LocalAssigner", SourceLevels.Information);

        /// <summary>
        /// Protected, so instances come only through subclasses; the base constructor still allows
        /// one instance per process.
        /// </summary>
        protected LocalAssigner(int controlDictionarySize, int functionDictionarySize,
            IAssignerLatencyManager latencyManager = null, bool singleThreadInput = false)
            : base(controlDictionarySize, functionDictionarySize, latencyManager, singleThreadInput)
        {
        }

        public override ServerLocation Location
        {
            get => ServerLocation.Standalone;
        }

        protected internal override AssignableFunction FindFunction(FunctionId functionId)
        {
            // A NetworkFunctionId naming another location is logged as an error, but the lookup
            // below is local either way.
            if (functionId is NetworkFunctionId networkFunctionId &&
                networkFunctionId.Location != AssignerFunctionLocation.Here)
            {
                _logger.TraceEvent(TraceEventType.Error, 0, 
                    $"FindFunction for function [{functionId}] passed location [{networkFunctionId.Location}] but expected [{AssignerFunctionLocation.Here}].");
            }
            return ((IAssignerInternals)this).FindFunctionLocally(functionId);
        }

        protected override void AssignByIdOrByReference(ControlId controlId, FunctionId functionId, AssignableControl control = null,
            AssignableFunction assignableFunction = null)
        {
            // The timestamp is taken before the base call and recorded in finally, so deferred and
            // failed requests are timed as well. The base method already catches and logs, so this
            // catch only sees what it rethrows, and such errors are logged a second time here.
            var startTime = Stopwatch.GetTimestamp();

            try
            {
                base.AssignByIdOrByReference(controlId, functionId, control, assignableFunction);
            }
            catch (Exception e)
            {
                _logger.TraceEvent(TraceEventType.Error, 0, "AssignByIdOrByReference FAILED assigning Function:[{0}] -> Control:[{1}]",
                    functionId, controlId);
                _logger.TraceEvent(TraceEventType.Error, 0, "{0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                RecordAssignMetrics(startTime);
            }
        }
    }
}
