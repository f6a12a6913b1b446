/*
 * Base for requests that are serialized with protobuf-net or data contracts, addressed to a proxy
 * client by ProxyClientTagName, and run through Execute against an IProjectClient. Execute wraps
 * the subclass's DoTheClientWork, optionally changes the thread priority for its duration, and
 * turns the outcome into Status, StatusString and ExceptionDetailsString. Subclasses pass their
 * arguments in InputData or in their own serialized fields and put results in OutputData.
 * UpdateResult stores a complete result set on an instance.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Threading;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Every subclass in these files is listed both as a KnownType for data contract serialization
    /// and as a ProtoInclude for protobuf-net, so a new subclass needs both. The ProtoInclude
    /// numbers identify the subtype on the wire, so existing ones must keep their numbers.
    /// </summary>
    [ProtoContract]
    [DataContract]
    [KnownType(typeof(GetProjectItemsWorkRequest))]
    [KnownType(typeof(ClearWorkRequest))]
    [KnownType(typeof(GetItemsStatusWorkRequest))]
    [KnownType(typeof(LoadWorkRequest))]
    [KnownType(typeof(WaitForLoadCompletionWorkRequest))]
    [KnownType(typeof(SafeShutdownWorkRequest))]
    [KnownType(typeof(WaitForSafeShutdownCompletionWorkRequest))]
    [KnownType(typeof(SaveWorkRequest))]
    [KnownType(typeof(CheckDataVersionWorkRequest))]
    [KnownType(typeof(SetInteractiveGcModeWorkRequest))]
    [KnownType(typeof(SetLowLatencyGcModeWorkRequest))]
    [KnownType(typeof(CommandModeWorkRequest))]
    [ProtoInclude(101, typeof(ClearWorkRequest))]
    [ProtoInclude(102, typeof(GetItemsStatusWorkRequest))]
    [ProtoInclude(103, typeof(LoadWorkRequest))]
    [ProtoInclude(104, typeof(WaitForLoadCompletionWorkRequest))]
    [ProtoInclude(105, typeof(GetProjectItemsWorkRequest))]
    [ProtoInclude(106, typeof(SaveWorkRequest))]
    [ProtoInclude(107, typeof(CommandModeWorkRequest))]
    [ProtoInclude(108, typeof(CheckDataVersionWorkRequest))]
    [ProtoInclude(109, typeof(SafeShutdownWorkRequest))]
    [ProtoInclude(110, typeof(SetInteractiveGcModeWorkRequest))]
    [ProtoInclude(111, typeof(SetLowLatencyGcModeWorkRequest))]
    [ProtoInclude(112, typeof(WaitForSafeShutdownCompletionWorkRequest))]
    public abstract class ClientWorkRequest
    {
        private const double DefaultStatusTimeoutSec = 15.0;

        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("ClientWorkRequest", SourceLevels.Error);

        /// <summary>
        /// Shared by all instances to give each new request a RequestId from Next(), which is a
        /// non-negative int. Ids are random rather than sequential, and nothing here checks them
        /// for uniqueness.
        /// </summary>
        private static readonly Random s_randomId = new Random();

        /// <summary>
        /// Not marked for serialization, so a custom timeout exists only on the instance where
        /// SetCustomStatusTimeout was called.
        /// </summary>
        private double? m_customStatusTimeout;

        /// <summary>
        /// Holds the executing thread's priority from before Priority was applied, so
        /// RestoreOriginalThreadPriority can put it back. It stays null while Priority is null.
        /// </summary>
        private ThreadPriority? m_originalThreadPriority;

        [ProtoMember(1)]
        [DataMember]
        public int RequestId { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public RequestStatus Status { get; private set; }

        /// <summary>
        /// Readable description of what this request does 
        /// </summary>
        [ProtoMember(3)]
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// What happened when this request was executed - e.g error description
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public string StatusString { get; set; }

        ///<summary>
        /// REALLY specific details of a something that went wrong - explanations for the humans
        /// (e.g. the support team)
        /// </summary>
        [ProtoMember(5)]
        [DataMember]
        public string ExceptionDetailsString { get; set; }

        /// <summary>
        /// Who is the proxy client who should handle this request
        /// </summary>
        [DataMember]
        [ProtoMember(6)]
        public string ProxyClientTagName { get; protected set; }

        /// <summary>
        /// Any data for the request
        /// </summary>
        [ProtoMember(7)]
        [DataMember]
        public List<WorkElementData> InputData { get; protected set; }

        /// <summary>
        /// The result of the request
        /// </summary>
        [DataMember]
        [ProtoMember(8)]
        public List<WorkElementData> OutputData { get; protected set; }

        /// <summary>
        /// Optional priority for the thread that runs Execute; null leaves the thread unchanged.
        /// </summary>
        [ProtoMember(9)]
        [DataMember]
        public ThreadPriority? Priority { get; set; }

        /// <summary>
        /// Example: 15 by default, or 40 after SetCustomStatusTimeout(40.0), as
        /// SetLowLatencyGcModeWorkRequest does.
        /// </summary>
        public double StatusTimeoutSeconds
        {
            get { return m_customStatusTimeout ?? DefaultStatusTimeoutSec; }
        }

        /// <summary>
        /// Each new request gets a random id and empty input and output lists, so subclasses can
        /// Add to InputData in their own constructors.
        /// </summary>
        protected ClientWorkRequest(string proxyTagName)
        {
            RequestId = s_randomId.Next();
            ProxyClientTagName = proxyTagName;
            InputData = new List<WorkElementData>();
            OutputData = new List<WorkElementData>();
        }

        /// <summary>
        /// The lists are created here as well, so a subclass that uses this constructor also starts
        /// with non-null lists.
        /// </summary>
        protected ClientWorkRequest()
        {
            // for protobuf-net
            InputData = new List<WorkElementData>();
            OutputData = new List<WorkElementData>();
        }

        public void SetCustomStatusTimeout(double timeout)
        {
            m_customStatusTimeout = timeout;
        }

        /// <summary>
        /// Replaces OutputData with the given list reference rather than appending to it, and
        /// overwrites all three status fields.
        /// </summary>
        public void UpdateResult(
            List<WorkElementData> outputData, RequestStatus status, string statusString, string exceptionString)
        {
            OutputData = outputData;
            Status = status;
            StatusString = statusString;
            ExceptionDetailsString = exceptionString;
        }

        public void Execute(IProjectClient client)
        {
            try
            {
                // The priority is changed inside the try, so the finally block restores it
                // whatever DoTheClientWork does.
                SetExecutionThreadPriority();
                DoTheClientWork(client);
                // Reached only if DoTheClientWork returned normally.
                Status = RequestStatus.ExecutedOk;
            }
            catch (WorkRequestErrorException e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"Execute threw {e}");
                // The message of a WorkRequestErrorException becomes the user-facing status, while
                // any other exception gets a fixed generic message below. Both cases keep the full
                // exception text in ExceptionDetailsString.
                StatusString = e.Message;
                ExceptionDetailsString = $"Exception details from client {ProxyClientTagName} : {e}";
                Status = RequestStatus.ExecutedWithError;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"Execute threw {e}");
                StatusString = "Showfile command error.";
                ExceptionDetailsString = $"Exception details from client {ProxyClientTagName} : {e}";
                Status = RequestStatus.ExecutedWithError;
            }
            finally
            {
                RestoreOriginalThreadPriority();
            }
        }

        private void SetExecutionThreadPriority()
        {
            if (Priority != null)
            {
                m_originalThreadPriority = Thread.CurrentThread.Priority;
                Thread.CurrentThread.Priority = Priority.Value;
                s_trace.TraceEvent(TraceEventType.Information, 0,
                                   "SetExecutionThreadPriority: Change priority to {0} (ARGS {1})", Priority.Value, this);
            }
        }

        private void RestoreOriginalThreadPriority()
        {
            if (m_originalThreadPriority != null)
            {
                Thread.CurrentThread.Priority = m_originalThreadPriority.Value;
                s_trace.TraceEvent(TraceEventType.Information, 0, "RestoreOriginalThreadPriority (ARGS {0})", this);
            }
        }

        public override string ToString()
        {
            return $"id={RequestId} Description={Description}";
        }

        public string ToDebugString()
        {
            var resultBuilder = new StringBuilder();
            resultBuilder.AppendFormat("{0} Status={1} output data count={2}", Description, Status, OutputData.Count);
            return resultBuilder.ToString();
        }

        protected abstract void DoTheClientWork(IProjectClient client);
    }
}
