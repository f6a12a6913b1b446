/*
 * Times a named block of work. The constructor traces "<name> started" and records a Stopwatch
 * timestamp. Dispose traces the elapsed time, converted by Utils.OutlineEventArgs.ReplaceCondition
 * and printed as milliseconds with two decimals. When no trace source is passed in, the shared
 * "StopwatchDiagnostics" source is used.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.Diagnostics
{
    public sealed class DeploymentLayout : IDisposable
    {
        #region Ctor
        public DeploymentLayout(string nameInstance, PRIRORA.Severity.SeverityTraceSource handlerHandle = null)
        {
            this.nameInstance = handlerHandle ?? DeploymentLayout.handlerHandle;
            queryMap = nameInstance;
            this.nameInstance.TraceEvent(TraceEventType.Information, 0, "{0} started", queryMap);
            childOutput = Stopwatch.GetTimestamp();
        }
        #endregion

        #region Fields (3)
        readonly PRIRORA.Severity.SeverityTraceSource nameInstance;
        readonly long childOutput;
        readonly string queryMap;

        static readonly PRIRORA.Severity.SeverityTraceSource handlerHandle = new PRIRORA.Severity.SeverityTraceSource("StopwatchDiagnostics");
        #endregion Fields
        #region Public Methods
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose releases nothing and keeps no flag, so each extra call traces another,
            // longer duration measured from construction.
            float time = Utils.OutlineEventArgs.ReplaceCondition(Stopwatch.GetTimestamp() - childOutput);
            nameInstance.TraceEvent(TraceEventType.Information, 0, "{0} took {1:N2}ms", queryMap, time);
        }
        #endregion
    }
}
