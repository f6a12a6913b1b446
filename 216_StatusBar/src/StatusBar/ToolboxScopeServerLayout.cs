using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace StatusBar
{
    /// <summary>
    ///     This is the messages bar header class. It provides the 2 classes needed to encapsulate the message
    ///     bar functionality.
    ///     A rack would just include this file, instantiate a server layout, and assign the server layout
    ///     to functions among its ordinary functions.
    /// </summary>
    public class ToolboxScopeServerLayout
    {
        /// <summary>
        /// Starts true so every message is held until the status bar function receives a true
        /// input; once cleared it is never set back, so later messages go straight to the status
        /// bar.
        /// </summary>
        private static bool caching = true;
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("StatusBar", true);
        /// <summary>
        /// Shared by all instances; it is only touched under cacheLock.
        /// </summary>
        private static readonly List<MsgEventArgs> cachedMessages = new List<MsgEventArgs>();
        private static readonly object cacheLock = new object();
        private static StatusBarFunction statusBarFunction;

        /// <summary>
        ///     The StatusBar constructor.
        /// </summary>
        /// <param name="name">The name to assign to the server layout function.</param>
        /// <param name="regularity">The regularity of the function. This specifies the maximum process calling rate.</param>
        /// <param name="lines">
        ///     The number of inputs, outputs, setups, and status bar messages that can be buffered is
        ///     equal to this number of lines.
        /// </param>
        public ToolboxScopeServerLayout(string name, AssignerRegularity regularity,
            int lines)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                "Creating status bar with name {0}", name);
            // Each construction replaces the single static function, so messages go to the most
            // recently created status bar.
            statusBarFunction = new StatusBarFunction(name, regularity, lines, 0);
        }

        internal static void SendToStatusBar(MsgEventArgs eventArgs)
        {
            // Without a constructed status bar the message is dropped, leaving only a warning in
            // the trace.
            if (statusBarFunction != null)
            {
                statusBarFunction.AllSendMessage(eventArgs);
                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "Status bar sending message {0}", eventArgs.Message);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Status bar has not been initialised. You must initialise the status bar before sending messages.");
            }
        }

        public static void QuoteReference(MsgEventArgs eventArgs)
        {
            // Debug and debug-error messages skip the trace outside development mode, but they are
            // still cached or sent below.
            if (ProcessUtil.IsInDevelopmentMode || (!(eventArgs is DebugMsgEventArgs) &&
                                                    !(eventArgs is DebugErrorMsgEventArgs)))
            {
                // Error maps to Error, warning to Warning, and anything else, including debug
                // messages, to Information.
                var traceType = eventArgs is ErrorMsgEventArgs
                    ? TraceEventType.Error
                    : eventArgs is WarningMsgEventArgs
                        ? TraceEventType.Warning
                        : TraceEventType.Information;
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(traceType, 0,
                    "Status bar got message {0}", eventArgs.Message);
            }

            // The flag is read under the lock, so a message arriving while a flush is in
            // progress waits for it and is then sent directly.
            lock (cacheLock)
            {
                if (caching)
                {
                    cachedMessages.Add(eventArgs);
                    return;
                }
            }
            SendToStatusBar(eventArgs);
        }

        /// <summary>
        /// Routes error messages through the same logging and caching path as every other message.
        /// </summary>
        public static void UncheckMethod(ErrorMsgEventArgs eventArgs)
        {
            QuoteReference(eventArgs);
        }

        /// <summary>
        ///     An inner class defining the Server Layout data members and functions.
        /// </summary>
        private class StatusBarFunction : AssignerFunction
        {
            public StatusBarFunction(string name, AssignerRegularity regularity, int lines,
                int maximum)
                : base(name, regularity, lines, maximum)
            {
            }

            /// <summary>
            ///     The directive shows indicates user messages should be displayed instead of
            ///     cached debug messages.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                var boolValue = e as BoolValueEventArgs;
                // Only a true boolean input triggers the flush; false or non-boolean inputs are
                // ignored.
                if (boolValue != null && boolValue.BoolValue)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "StatusBar flushing cached messages");
                    // Held for the whole flush so no message is added to the list while it is
                    // being enumerated and cleared.
                    lock (cacheLock)
                    {
                        foreach (var t in cachedMessages)
                        {
                            SendToStatusBar(t);
                        }
                        cachedMessages.Clear();
                        // Cleared only after the flush, so messages arriving during the flush
                        // wait for the lock rather than being sent ahead of older ones.
                        caching = false;
                    }

                }
            }
        }
    }
}
