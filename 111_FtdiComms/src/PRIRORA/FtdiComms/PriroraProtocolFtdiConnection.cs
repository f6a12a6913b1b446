/*
 * Frames messages over an FTDI serial link: Receive skips bytes until a 0xff sync byte, reads a
 * fixed header and then a payload sized by that header, and keeps the frame only if its CRC
 * checks. SendMessageWaitForReply sends a code-only message and polls Receive until a reply with
 * the same code arrives or about three seconds pass. Every failure path hands its pooled message
 * back, so only a matching reply leaves the pool.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TempestSerialProtocol;

namespace PRIRORA.FtdiComms {
    public class PriroraProtocolFtdiConnection : FtdiConnection {
        public PriroraProtocolFtdiConnection(string serial) : base(serial) { }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("PriroraProtocolFtdiConnection");

        public override bool Open() {
            trace.TraceEvent(TraceEventType.Information, 0, "Open: called for device '" + Serial + "'");

            return base.Open();
        }

        public override bool Close() {
            trace.TraceEvent(TraceEventType.Information, 0, "Close: called for device '" + Serial + "'");

            return base.Close();
        }

        public RxMessage Receive(int timeOutSeconds) {
            RxMessage r = null;

            try {
                byte[] b = new byte[1];

                // Each single-byte read gets the full timeout, so a null result here means the
                // read failed before a 0xff byte arrived.
                for (;;) {
                    if (!ReadWhenReady(b, 1, timeOutSeconds)) {
                        return null;
                    }

                    if (b[0] == 0xff) break;
                }

                r = RxMessage.Allocate();

                if (!ReadWhenReady(r.HeaderBuffer, r.HeaderLength, 0)) {
                    RxMessage.Return(r); r = null;
                    return null;
                }

                // PayloadLength comes from the header just read, so the header must be read first;
                // one byte more than the payload is read.
                uint rxDataLength = r.PayloadLength + 1u;
                if (!ReadWhenReady(r.PayloadBuffer, rxDataLength, 0)) {
                    RxMessage.Return(r); r = null;
                    return null;
                }

                if (!r.CheckCrc()) {
                    RxMessage.Return(r); r = null;
                    return null;
                }

                return r;
            } catch (Exception e) {
                trace.TraceEvent(TraceEventType.Error, 0, "Receive: Exception: " + e.Message);

                if (r != null) {
                    RxMessage.Return(r);
                    r = null;
                }
            }
            return null;
        }

        public RxMessage SendMessageWaitForReply(byte messageCode) {
            TxMessage msg = TxMessage.Allocate(messageCode);
            msg.End();
            var ret = Send(msg);
            TxMessage.Return(msg);
            if (!ret) return null;

            // Environment.TickCount wraps, but the int subtraction below still yields elapsed
            // milliseconds.
            var s = Environment.TickCount;

            do {
                RxMessage rply = Receive(1);
                if (rply != null) {
                    // Messages with another code are logged, returned to the pool, and polling
                    // continues without sleeping.
                    if (rply.Code == messageCode) return rply;

                    trace.TraceEvent(TraceEventType.Warning, 0, 
                        string.Format("SendMessageWaitForReply {0} received unexpected message {1}", 
                            messageCode, rply.Code));

                    RxMessage.Return(rply);
                    continue;
                }

                // Sleeps only when Receive yielded nothing; the loop stops once 3000 ms have
                // passed since the send.
                Thread.Sleep(500);
            } while (Environment.TickCount - s < 3000);

            trace.TraceEvent(TraceEventType.Error, 0,
                string.Format("SendMessageWaitForReply {0} timed out", messageCode));
            return null;
        }
    }
}
