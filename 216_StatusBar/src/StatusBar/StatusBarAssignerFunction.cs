/*
 * StatusBarManager is a singleton that routes user messages to a status bar assigner function.
 * DispatchMessage traces each message at a severity chosen from its type, then either buffers it
 * or forwards it to the function. Messages are cached from startup until the function receives a
 * true boolean input, which flushes the buffer in arrival order and switches to direct forwarding.
 * Initialise must be called to create the function; messages sent before that are still cached,
 * but an error is traced for each.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace StatusBar
{
    public class StatusBarManager : Singleton<StatusBarManager>
    {
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("StatusBar", true);

        private StatusBarAssignerFunction statusBarFunction;

        /// <summary>
        /// Starts true so that early messages are held; only FlushCachedMessages sets it, to false,
        /// and nothing sets it back to true.
        /// </summary>
        private bool cachingMessages = true;
        /// <summary>
        /// Both this list and cachingMessages are read and written only while cacheLock is held.
        /// </summary>
        private readonly List<MsgEventArgs> cachedMessages = new List<MsgEventArgs>();
        private readonly object cacheLock = new object();
        /// <summary>
        /// It holds its owner so that a true input can call back into the private
        /// FlushCachedMessages.
        /// </summary>
        private class StatusBarAssignerFunction : AssignerFunction
        {
            private readonly StatusBarManager owner;

            public StatusBarAssignerFunction(StatusBarManager owner, string name, AssignerRegularity regularity,
                int number, int subNumber) : base(name, regularity, number, subNumber, DisplayAs.EnergyInPercent,
                null, InputValidity.Ignore, OutputValidity.Ignore, DisplayUnits.AbsoluteValue, LedColourType.StandardLed, true)
            {
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                // Only a BoolValueEventArgs carrying true triggers a flush; false or any other
                // value type is ignored. A second true flushes an empty list and has no further
                // effect.
                var boolValueEventArgs = e as BoolValueEventArgs;

                if (boolValueEventArgs != null)
                {
                    if (boolValueEventArgs.BoolValue)
                    {
                        owner.FlushCachedMessages();
                    }
                }
            }
        }

        public void Initialise(string name, AssignerRegularity regularity, int number)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "Creating StatusBarAssignerFunction with name {0}", name);
            // Calling this again replaces the function, and later messages go to the new instance.
            statusBarFunction = new StatusBarAssignerFunction(this, name, regularity, number, 0);
        }

        public static void SendMessage(PRIRORA.NetworkTypes.MsgEventArgs message)
        {
            // SendMessage and SendErrorMessage share one path; the kind of message only matters to
            // the type checks in DispatchMessage.
            Instance.DispatchMessage(message);
        }

        public static void SendErrorMessage(ErrorMsgEventArgs message)
        {
            Instance.DispatchMessage(message);
        }

        private void SendToStatusBar(MsgEventArgs message)
        {
            if (null != statusBarFunction)
            {
                statusBarFunction.AllSendMessage(message);
                traceSource.TraceEvent(TraceEventType.Information, 0, "StatusBar sending message {0}", message.Message);
            }
        }

        private void DispatchMessage(MsgEventArgs message)
        {
            if (statusBarFunction == null)
            {
                // Only a trace is written here; the message still goes on to be cached.
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "StatusBar has not been initialised. You must initialise the StatusBar before sending messages.");
            }

            // Debug messages are left out of the trace unless in development mode, but they are
            // always cached or forwarded below.
            if (ProcessUtil.IsInDevelopmentMode || !(message is DebugMsgEventArgs || message is DebugErrorMsgEventArgs))
            {
                TraceEventType traceEventType;

                if (message is ErrorMsgEventArgs)
                    traceEventType = TraceEventType.Error;
                else if (message is WarningMsgEventArgs)
                    traceEventType = TraceEventType.Warning;
                else
                    traceEventType = TraceEventType.Information;

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(traceEventType, 0,
                    "StatusBar got message {0}", message.Message);
            }

            var hasLock = false;
            try
            {
                // Taking the lock with ref hasLock lets the finally block release it only if it
                // was actually acquired.
                Monitor.Enter(cacheLock, ref hasLock);

                if (cachingMessages)
                {
                    cachedMessages.Add(message);
                }
                else
                {
                    // Sending while the lock is held keeps this path in order with a flush, so
                    // cached messages always go out before newer ones.
                    SendToStatusBar(message);
                }
            }
            finally
            {
                if (hasLock) Monitor.Exit(cacheLock);
            }
        }

        private void FlushCachedMessages()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "StatusBar flushing cached messages");
            var hasLock = false;
            try
            {
                Monitor.Enter(cacheLock, ref hasLock);

                // The lock is held across the send loop and the flag change, so no message can be
                // added after the loop and then left in the list.
                foreach (var messageEventArgs in cachedMessages)
                {
                    SendToStatusBar(messageEventArgs);
                }

                cachedMessages.Clear();
                cachingMessages = false;
            }
            finally
            {
                if (hasLock) Monitor.Exit(cacheLock);
            }
        }
    }
}
