/*
 * Dispatches each received production-automation message to the PathDesigner registered for its
 * ushort code and turns the outcome into a NackErrorCodes value. QuoteActivity registers handlers
 * and DisposeGroup looks them up. Both touch the shared dictionary only while holding
 * handlersLock, so registration and dispatch may run on different threads. Handler errors and
 * unknown codes go through TraceThrottled, which limits how often they are written unless verbose
 * tracing is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.ProductionAutomation;

namespace AudioServer
{

    internal class ActivitySerializer
    {
        public ActivitySerializer()
        {
            throttler = new HotThrottler(0.05, 3000, 1.0 / 80.0);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProdAutoRxMsgHandler", SourceLevels.Warning);

        /// <summary>
        /// When verbose tracing is on, every call is written and the throttler is not consulted at
        /// all. Otherwise the event must pass its own level check and then the throttler.
        /// </summary>
        private void TraceThrottled(TraceEventType eventType, int id, string format, params object[] args)
        {
            if (trace.Switch.ShouldTrace(TraceEventType.Verbose) ||
                (trace.Switch.ShouldTrace(eventType) && !throttler.ShouldThrottle()))
            {
                trace.TraceEvent(eventType, id, format, args); // lgtm [cs/log-forging] [cs/cleartext-storage-of-sensitive-information]
            }
        }

        public NetworkStream.NackErrorCodes DisposeGroup(NetworkStream.VectorManager message)
        {
            NetworkStream.NackErrorCodes result;
            ushort code = message.DisposeStream;
            PathDesigner handler;

            // Only the lookup is done under the lock, and the handler runs after the lock is
            // released, so a slow handler does not hold up registration. An unknown code leaves
            // handler null.
            lock (handlersLock)
            {
                handlers.TryGetValue(code, out handler);
            }

            if (null != handler)
            {
                // Exceptions from the handler become UndefinedError instead of reaching the
                // caller. A non-NoError result is logged and then returned unchanged.
                try
                {
                    result = handler.FormatStream(code, message);
                    if (NetworkStream.NackErrorCodes.NoError != result)
                    {
                        TraceThrottled(TraceEventType.Error, 0, "Message handler for code 0x{0:X} returned error {1}.", code, result);
                    }
                }
                catch (Exception ex)
                {
                    TraceThrottled(TraceEventType.Error, 0, "Message handler {0} for code 0x{1:X} unhandled exception {2}.", handler, code, ex); // lgtm [cs/log-forging]
                    result = NetworkStream.NackErrorCodes.UndefinedError;
                }
            }
            else
            {
                // Codes with no registered handler are answered with CommandUnsupported.
                result = NetworkStream.NackErrorCodes.CommandUnsupported;
                TraceThrottled(TraceEventType.Warning, 0,
                           "HandleMessage received unsupported message code 0x{0:X}", message.DisposeStream); // lgtm [cs/log-forging] [cs/cleartext-storage-of-sensitive-information]
            }

            return result;
        }

        public void QuoteActivity(ushort code, PathDesigner handler)
        {
            lock (handlersLock)
            {
                // The first handler registered for a code is kept. A duplicate is traced without
                // throttling, asserted, and ignored.
                if (handlers.ContainsKey(code))
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                                     "Attempt to add duplicate handler for command 0x{0:X}.", code); // lgtm [cs/log-forging]
                    PriroraAssert.Assert(false, "Attempt to add duplicate message handler.");

                    return;
                }

                handlers.Add(code, handler);
            }
        }

        private readonly Dictionary<ushort, PathDesigner> handlers = new Dictionary<ushort, PathDesigner>();

        private readonly IThrottles throttler;

        private readonly object handlersLock = new object();
    }

}
