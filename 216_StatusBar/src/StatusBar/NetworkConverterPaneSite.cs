/*
 * Gathers user messages for the status bar, traces them by severity and sends them through one
 * static assigner function. Until that function receives a true boolean input, messages are queued
 * in a static list. On true, the queue is sent in arrival order and cleared, and queuing ends, so
 * later messages go straight out. All state is static and shared by every instance, and
 * constructing an instance replaces the function that messages are sent through. Until the first
 * construction, a send only traces a warning.
 */
namespace StatusBar
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Diagnostics;


    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    #endregion

    public class NetworkConverterPaneSite
    {
        static readonly List<MsgEventArgs> boolValueEventArgs = new List<MsgEventArgs>();

        /// <summary>
        /// Starts true and becomes false only during the flush in Input; nothing sets it back.
        /// </summary>
        static bool collectMessages = true;

        /// <summary>
        /// Set by the constructor, and a later construction replaces it; RebuildStore warns while
        /// it is null.
        /// </summary>
        static TemplateDictionaryPaneSite idInstance;

        static readonly object lockObj = new object();

        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("StatusBar", true);

        public NetworkConverterPaneSite(string handlerName, AssignerRegularity assignerType, int instanceId)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "Creating status bar with name {0}", handlerName);
            idInstance = new TemplateDictionaryPaneSite(handlerName, assignerType, instanceId);
        }

        /// <summary>
        /// Sends one message through the current function, or traces a warning and drops the
        /// message when no instance has been constructed yet.
        /// </summary>
        internal static void RebuildStore(MsgEventArgs m)
        {
            if (idInstance != null)
            {
                idInstance.AllSendMessage(m);
                traceSource.TraceEvent(TraceEventType.Information, 0, "Status bar sending message {0}", m.Message);
            }
            else
            {
                traceSource.TraceEvent(
                    TraceEventType.Warning, 
                    0, 
                    "Status bar has not been initialised. You must initialise the status bar before sending messages.");
            }
        }

        public static void AttachAssistant(MsgEventArgs m)
        {
            // Debug and debug error messages are traced only in development mode, but every
            // message is still queued or sent below, whatever its type.
            if (ProcessUtil.IsInDevelopmentMode
                || (!(m is DebugMsgEventArgs) && !(m is DebugErrorMsgEventArgs)))
            {
                TraceEventType level;
                // Error is checked first, then warning; any other type, debug types included,
                // traces as information.
                if (m is ErrorMsgEventArgs)
                {
                    level = TraceEventType.Error;
                }
                else if (m is WarningMsgEventArgs)
                {
                    level = TraceEventType.Warning;
                }
                else
                {
                    level = TraceEventType.Information;
                }

                SeverityTraces.SystemEventTrace.TraceEvent(level, 0, "Status bar got message {0}", m.Message);
            }

            // This flag is read under the lock, so a message is either queued before the flush
            // or sent after it.
            lock (lockObj)
            {
                if (collectMessages)
                {
                    boolValueEventArgs.Add(m);
                    return;
                }
            }

            // Reached only once queuing has ended, and sent outside the lock.
            RebuildStore(m);
        }

        /// <summary>
        /// Error messages take no special path here: they get the same tracing and queuing as any
        /// other message.
        /// </summary>
        public static void DisconnectServer(ErrorMsgEventArgs errMsg)
        {
            AttachAssistant(errMsg);
        }

        class TemplateDictionaryPaneSite : AssignerFunction
        {
            public TemplateDictionaryPaneSite(string handlerName, AssignerRegularity assignerType, int instanceId)
                : base(
                    handlerName, 
                    assignerType, 
                    instanceId, 
                    0, 
                    DisplayAs.NotSpecified, 
                    null, 
                    InputValidity.NoValidationRequired, 
                    OutputValidity.NoValidationRequired, 
                    DisplayUnits.None)
            {
            }

            protected override void Input(ValueEventArgs u)
            {
                var boolValueEventArgs = u as BoolValueEventArgs;
                // Any other input, a false value or a non-boolean one, leaves the queue untouched.
                if (boolValueEventArgs != null && boolValueEventArgs.BoolValue)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "StatusBar flushing cached messages");

                    lock (lockObj)
                    {
                        foreach (MsgEventArgs eventArgs in NetworkConverterPaneSite.boolValueEventArgs)
                        {
                            // Each queued message goes through RebuildStore while the lock is
                            // held, so it is sent via the current function field in the order it
                            // was queued.
                            RebuildStore(eventArgs);
                        }

                        NetworkConverterPaneSite.boolValueEventArgs.Clear();

                        // The flag is cleared after the queue is emptied, so messages arriving during
                        // the flush wait for the lock rather than being sent ahead of older ones.
                        collectMessages = false;
                    }
                }
            }
        }
    }
}
