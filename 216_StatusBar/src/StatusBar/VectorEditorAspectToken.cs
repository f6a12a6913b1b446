/*
 * Holds status bar messages in a static cache until the status bar function receives a true value,
 * then flushes them in arrival order and sends later messages straight away. All state is static,
 * so messages go to the function of the most recently constructed instance. Messages enter through
 * UncheckAction, which traces them by severity and then either caches or sends them. SendMessage
 * drops a message with a warning if no instance exists yet. The flag and the cache are guarded by
 * one lock.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System.Runtime.CompilerServices;

namespace StatusBar
{
	public class VectorEditorAspectToken
	{
        /// <summary>
        /// Starts true so early messages are kept; the shown code only ever sets it from true to
        /// false.
        /// </summary>
        private static bool cacheMessages = true;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("StatusBar", true);
        private static StatusBarFunction statusBarFunction;
        private static readonly List<MsgEventArgs> cachedMessages = new List<MsgEventArgs>();
        private static readonly object cacheLock = new object();

		public VectorEditorAspectToken(string name, AssignerRegularity regularity, int id)
		{
            VectorEditorAspectToken.trace.TraceEvent(TraceEventType.Verbose, 0, "Creating status bar with name {0}", name);
			// Each construction replaces the static function, so functions built by earlier
			// instances stop receiving messages.
			VectorEditorAspectToken.statusBarFunction = new StatusBarFunction(name, regularity, id, 0);
		}

        private class StatusBarFunction : AssignerFunction
        {
            public StatusBarFunction(string name, AssignerRegularity regularity, int id, int index) : base(name, regularity, id, index, DisplayAs.Text, null, InputValidity.Unrequired, OutputValidity.Unrequired, DisplayUnits.None, LedColourType.Solid, true) 
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                BoolValueEventArgs b = e as BoolValueEventArgs;
                // Only a true boolean value flushes; false or non-boolean values are ignored, and
                // a later true finds the cache already empty.
                if (b != null && b.BoolValue)
                {
                    VectorEditorAspectToken.trace.TraceEvent(TraceEventType.Information, 0, "StatusBar flushing cached messages");
                    lock (VectorEditorAspectToken.cacheLock)
                    {
                        foreach (MsgEventArgs m in VectorEditorAspectToken.cachedMessages)
                        {
                            // Sending happens while holding the lock, so callers that saw the flag
                            // as true block until every cached message is out.
                            VectorEditorAspectToken.SendMessage(m);
                        }
                        VectorEditorAspectToken.cachedMessages.Clear();
                        // Set after the flush and under the lock, so a message arriving during the
                        // flush waits for the lock and is then sent directly, after older ones.
                        VectorEditorAspectToken.cacheMessages = false;
                    }
                }
            }
        }

        internal static void SendMessage(MsgEventArgs message)
        {
            // Messages sent before any instance exists are not kept; they are traced as a warning
            // and lost.
            if (VectorEditorAspectToken.statusBarFunction != null)
            {
                VectorEditorAspectToken.statusBarFunction.AllSendMessage(message);
                VectorEditorAspectToken.trace.TraceEvent(TraceEventType.Verbose, 0, "Status bar sending message {0}", message.Message);
            }
            else
            {
                VectorEditorAspectToken.trace.TraceEvent(TraceEventType.Warning, 0, "Status bar has not been initialised. You must initialise the status bar before sending messages.");
            }
        }

        public static void UncheckAction(MsgEventArgs message)
		{
            // Debug and debug-error messages are traced only in development mode, but the caching
            // and sending below apply to every message.
            if (ProcessUtil.IsInDevelopmentMode || (!(message is DebugMsgEventArgs) && !(message is DebugErrorMsgEventArgs)))
            {
                TraceEventType traceEventType;

                // For example, a warning message is traced at Warning level, and anything that is
                // neither an error nor a warning is traced at Information.
                if (message is ErrorMsgEventArgs)
                {
                    traceEventType = TraceEventType.Error;
                }
                else if (message is WarningMsgEventArgs)
                {
                    traceEventType = TraceEventType.Warning;
                }
                else
                {
                    traceEventType = TraceEventType.Information;
                }
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(traceEventType, 0, "Status bar got message {0}", message.Message);
            }
            // Read outside the lock first, then checked again under it, so a message that sees
            // true just before a flush is sent directly once the flush has finished.
            if (VectorEditorAspectToken.cacheMessages)
            {
                lock (VectorEditorAspectToken.cacheLock)
                {
                    if (VectorEditorAspectToken.cacheMessages)
                    {
                        VectorEditorAspectToken.cachedMessages.Add(message);
                        // Returning skips the direct send; if the flag turned false while this
                        // thread waited for the lock, control falls through to the send below.
                        return;
                    }
                }
                VectorEditorAspectToken.SendMessage(message);
            }
            else
            {
                VectorEditorAspectToken.SendMessage(message);
            }
        }

        public static void ExitXmlFile(ErrorMsgEventArgs message)
        {
            // Error messages take the same trace, cache and send path as any other message.
            VectorEditorAspectToken.UncheckAction(message);
        }
	}
}
