using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Client side of the client server interface for ProductionAutomation (PA)
    /// dsp processors.
    /// 
    /// Handles routing of messages to commands using a dictionary and methods
    /// are added to the dictionary using <seealso cref="ChangeVector"/>.
    /// 
    /// Also rate limits error tracing.
    /// </summary>
    class AddinTree
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ProdAutoRxMsgHandler", SourceLevels.Warning);
        private readonly IThrottles throttle;
        private readonly Dictionary<ushort, ConditionManager> handlers = new Dictionary<ushort, ConditionManager>();
        private readonly object syncRoot = new object();

        public AddinTree()
        {
            throttle = new HotThrottler(0.05, 3000, 0.0125);
        }

        /// <summary>
        /// Rate limited trace call.  This allows a standard trace object
        /// to reuse its tracing mechanism but installs a rate limiter in
        /// front for extremely verbose logging such as RX command errors.
        /// </summary>
        /// <param name="eventType">Trace event type</param>
        /// <param name="id">Trace event ID</param>
        /// <param name="format">Format string</param>
        /// <param name="args">Parameters to format string</param>
        private void TraceThrottled(TraceEventType eventType, int id, string format, params object[] args)
        {
            // Verbose tracing bypasses the throttle so every event is seen while debugging;
            // otherwise events at the enabled level are rate limited.
            if (Trace.Switch.ShouldTrace(TraceEventType.Verbose) ||
                (Trace.Switch.ShouldTrace(eventType) && !throttle.ShouldThrottle()))
            {
                Trace.TraceEvent(eventType, id, format, args);
            }
        }

        /// <summary>
        /// Routes command to processor given read from hardware.
        /// </summary>
        /// <param name="message">Read header</param>
        /// <returns>Result of operation</returns>
        public ConditionLoader.NackErrorCodes JoinCommand(ConditionLoader.Activator message)
        {
            ConditionLoader.NackErrorCodes result;

            ushort commandId = message.DeleteStub;

            ConditionManager handler;

            // The lock only covers the lookup; the handler itself runs unlocked, so a slow handler
            // does not block registration.
            lock (syncRoot)
            {
                handlers.TryGetValue(commandId, out handler);
            }

            if (handler != null)
            {
                // Any handler exception becomes an UndefinedError reply so one bad command does
                // not stop message handling.
                try
                {
                    result = handler.OpenFile(commandId, message);

                    if (result != ConditionLoader.NackErrorCodes.Success)
                    {
                        TraceThrottled(TraceEventType.Error, 0, "Message handler for code 0x{0:X} returned error {1}.", commandId, result);
                    }
                }
                catch (Exception ex)
                {
                    TraceThrottled(TraceEventType.Error, 0, "Message handler {0} for code 0x{1:X} unhandled exception {2}.", handler, commandId, ex);
                    result = ConditionLoader.NackErrorCodes.UndefinedError;
                }
            }
            else
            {
                // Unknown command IDs get a CommandUnsupported reply and a throttled warning, not
                // an exception.
                result = ConditionLoader.NackErrorCodes.CommandUnsupported;
                TraceThrottled(TraceEventType.Warning, 0, "HandleMessage received unsupported message code 0x{0:X}", message.DeleteStub);
            }

            return result;
        }

        /// <summary>
        /// Adds handler <paramref name="handler"/> to handle the message in <paramref name="commandId"/>.
        /// </summary>
        /// <param name="commandId">Command to register for.</param>
        /// <param name="handler">Command message handler</param>
        public void ChangeVector(ushort commandId, ConditionManager handler)
        {
            lock (syncRoot)
            {
                // The first handler registered for an ID wins; duplicates are traced, asserted and
                // ignored.
                if (handlers.ContainsKey(commandId))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Attempt to add duplicate handler for command 0x{0:X}.", commandId);
                    PriroraAssert.Assert(false, "Attempt to add duplicate message handler.");
                }
                else
                {
                    handlers.Add(commandId, handler);
                }
            }
        }
    }
}
