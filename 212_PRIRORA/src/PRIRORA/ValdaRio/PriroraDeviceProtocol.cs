/*
 * Reads and sends framed messages for one device over the connection inherited from
 * PriroraConnection. Receive skips bytes until a 0xFF leader, then fills a pooled RxMessage with
 * header, payload and one extra byte, and checks it with CheckCrc. Every failure returns the
 * pooled message and leaves the out value null. SendMessageWaitForReply sends a code-only
 * TxMessage, then polls Receive until a reply with the same code arrives or the timeout passes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using PRIRORA.SerialFramework;
using PRIRORA.Severity;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;
using RxMessage = PRIRORA.TempestSerialProtocol.RxMessage;
using TxMessage = PRIRORA.TempestSerialProtocol.TxMessage;

namespace PRIRORA.ValdaRio
{
    public class PriroraDeviceProtocol : PriroraConnection
    {
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("PriroraDeviceProtocol", SourceLevels.Information);


        public PriroraDeviceProtocol(PriroraDeviceCommunication deviceCommunication)
            : base(deviceCommunication)
        {
        }

        public enum ReceiveStatus
        {
            [Description("Success")]
            Successful,

            [Description("Timeout")]
            TimeOut,

            [Description("Read Error")]
            ReadError
        }

        public ReceiveStatus Receive(int timeOutMilliseconds, out RxMessage rxMessage)
        {
            rxMessage = null;
            try
            {
                // Bytes are read one at a time so that anything before the 0xFF leader is thrown
                // away. The timeout applies to each read, so a steady stream of non-0xFF bytes
                // keeps this loop going past timeOutMilliseconds.
                var leaderBuffer = new byte[1];

                bool timedOut;
                do
                {
                    if (!ReadWhenReady(leaderBuffer, 1u, out timedOut, timeOutMilliseconds))
                    {
                        return timedOut ? ReceiveStatus.TimeOut : ReceiveStatus.ReadError;
                    }
                } while (leaderBuffer[0] != 0xFF);

                // The header must be read before the payload, because PayloadLength is taken from
                // the header just filled. The read then asks for PayloadLength + 1 bytes, one more
                // than the payload.
                rxMessage = RxMessage.Allocate();

                //Read header and determine length of the rest
                if (!ReadWhenReady(rxMessage.HeaderBuffer, rxMessage.HeaderLength, out timedOut, timeOutMilliseconds))
                {
                    RxMessage.Return(rxMessage);
                    rxMessage = null;
                    return timedOut ? ReceiveStatus.TimeOut : ReceiveStatus.ReadError;
                }

                //Read the rest
                if (!ReadWhenReady(rxMessage.PayloadBuffer, rxMessage.PayloadLength + 1u, out timedOut, timeOutMilliseconds))
                {
                    RxMessage.Return(rxMessage);
                    rxMessage = null;
                    return timedOut ? ReceiveStatus.TimeOut : ReceiveStatus.ReadError;
                }

                //Check CRC
                if (!rxMessage.CheckCrc())
                {
                    RxMessage.Return(rxMessage);
                    rxMessage = null;
                    return ReceiveStatus.ReadError;
                }

                return ReceiveStatus.Successful;
            }
            catch (Exception e)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Error, 0, "Receive: Device [" + DeviceCommunication?.Identifier + "] Exception: " + e.Message);
                // The message is returned to the pool here because no caller can reach it after an
                // exception, and the out value is reset to null.
                if (rxMessage != null)
                {
                    RxMessage.Return(rxMessage);
                    rxMessage = null;
                }
            }
            return ReceiveStatus.ReadError;
        }

        /// <summary>
        /// Turns each failure status into a null result with an error log, so callers only need to
        /// test for null. A successful message comes from RxMessage.Allocate.
        /// </summary>
        public RxMessage Receive(int timeOutMilliseconds)
        {
            var res = Receive(timeOutMilliseconds, out var rxMessage);
            switch (res)
            {
                case ReceiveStatus.TimeOut:
                    ((TraceSource)Log).TraceEvent(TraceEventType.Error, 0, "Receive: Timeout error receiving rx message for device " + DeviceCommunication.Identifier);
                    return null;

                case ReceiveStatus.ReadError:
                    ((TraceSource)Log).TraceEvent(TraceEventType.Error, 0, "Receive: Read error receiving rx message for device " + DeviceCommunication.Identifier);
                    return null;

                case ReceiveStatus.Successful:
                    return rxMessage;

                // Only reached if ReceiveStatus gains a value with no case here.
                default:
                    PriroraAssert.Fail("Unknown ReceiveStatus.");
                    return rxMessage;
            }
        }


        public RxMessage SendMessageWaitForReply(byte messageCode, int timeoutMs = 3000)
        {
            var messageBytes = TxMessage.Allocate(messageCode);
            messageBytes.End();

            var success = Send(messageBytes);
            // The TxMessage goes back to the pool right after Send, whether or not the send
            // succeeded, so the pool is never drained by failed sends.
            TxMessage.Return(messageBytes);
            if (!success)
            {
                return null;
            }

            //wait for reply.
            var sendTime = Environment.TickCount;

            // Replies with other codes are returned to the pool and dropped, so they are lost to
            // other readers. After an empty Receive the loop also sleeps 500 ms. The elapsed time
            // is checked only after each pass, so with the default 3000 ms the total wait can run
            // past 3000 ms.
            do
            {
                var msg = Receive(1000);
                if (msg != null)
                {
                    if (msg.Code == messageCode)
                    {
                        return msg;
                    }
                    else
                    {
                        ((TraceSource)Log).TraceEvent(TraceEventType.Verbose, 0, $"SendMessageWaitForReply: Device [{DeviceCommunication?.Identifier}] Waiting for message code {messageCode} received message {msg.Code}");
                        RxMessage.Return(msg);
                    }
                }
                else
                {
                    //No message no need to spam with lots of requests.
                    System.Threading.Thread.Sleep(500);
                }
            } while (Environment.TickCount - sendTime < timeoutMs);

            ((TraceSource)Log).TraceEvent(TraceEventType.Error, 0, string.Format("SendMessageWaitForReply: Device [{0}] Waiting for message code {1} timed out after {2}ms", DeviceCommunication?.Identifier, messageCode, Environment.TickCount - sendTime));
            return null;
        }
    }
}
