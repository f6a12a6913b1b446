using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.ValdaRio;

namespace PRIRORA.Tests.ValdaRio
{
    /// <summary>
    /// A device at the far end of a serial line: it keeps what the host configures and sends,
    /// and hands the host the bytes fed to it (plus whatever its responder answers a send with).
    /// </summary>
    internal sealed class FakeDevice : PriroraDeviceCommunication
    {
        private readonly string identifier;
        private readonly string description;
        private readonly Queue<byte> rx = new Queue<byte>();
        private AutoResetEvent receivedEvent;
        private bool open;

        public FakeDevice(string identifier, string description = "Fake tile")
        {
            this.identifier = identifier;
            this.description = description;
        }

        public override string Identifier => identifier;
        public override string Description => description;
        public override bool IsOpen => open;

        public bool BaudRateFails { get; set; }
        public uint? MaxBytesPerSend { get; set; }
        public Func<byte[], byte[]> Responder { get; set; }
        public List<byte> Sent { get; } = new List<byte>();

        public uint BaudRate { get; private set; }
        public LineControl Line { get; private set; }
        public FlowControl Flow { get; private set; }
        public uint ReadTimeoutMs { get; private set; }
        public uint WriteTimeoutMs { get; private set; }
        public byte LatencyMs { get; private set; }
        public bool EventRegistered => receivedEvent != null;
        public bool Purged { get; private set; }

        public override bool OpenDevice() => open = true;

        public override bool CloseDevice()
        {
            open = false;
            return true;
        }

        public override bool SetBaudRate(uint baudRate)
        {
            BaudRate = baudRate;
            return !BaudRateFails;
        }

        public override bool GetNumRxBytes(out uint numRxBytes)
        {
            lock (rx) numRxBytes = (uint)rx.Count;
            return true;
        }

        public override bool GetNumTxBytes(out uint numTxBytes)
        {
            numTxBytes = 0;
            return true;
        }

        public override bool SendBuffer(byte[] buffer, uint numBytes, out uint numBytesSent)
        {
            numBytesSent = Math.Min(numBytes, MaxBytesPerSend ?? numBytes);
            var chunk = buffer.Take((int)numBytesSent).ToArray();
            Sent.AddRange(chunk);
            var reply = Responder?.Invoke(chunk);
            if (reply != null) Feed(reply);
            return true;
        }

        public override bool ReadByteArray(out byte[] readBuffer, uint numBytesToRead, out uint numBytesRead)
        {
            lock (rx)
            {
                var count = (int)Math.Min(numBytesToRead, (uint)rx.Count);
                readBuffer = new byte[count];
                for (var i = 0; i < count; i++) readBuffer[i] = rx.Dequeue();
                numBytesRead = (uint)count;
            }
            return true;
        }

        public override string GetDebugString(string preamble) => preamble + "Fake device " + identifier;

        public override void ClearIOQueue()
        {
            lock (rx) rx.Clear();
        }

        public override bool SetDataCharacteristics(LineControl lineControl)
        {
            Line = lineControl;
            return true;
        }

        public override bool SetFlowControl(FlowControl flowControl)
        {
            Flow = flowControl;
            return true;
        }

        public override bool SetTimeouts(uint readTimeoutMs, uint writeTimeoutMs)
        {
            ReadTimeoutMs = readTimeoutMs;
            WriteTimeoutMs = writeTimeoutMs;
            return true;
        }

        public override bool SetLatencyTimer(byte latencyMs)
        {
            LatencyMs = latencyMs;
            return true;
        }

        public override bool RegisterReceivedEvent(AutoResetEvent receivedDataEvent)
        {
            receivedEvent = receivedDataEvent;
            return true;
        }

        public override bool Purge()
        {
            ClearIOQueue();
            Purged = true;
            return true;
        }

        public void Feed(params byte[] bytes)
        {
            lock (rx)
            {
                foreach (var b in bytes) rx.Enqueue(b);
            }
            receivedEvent?.Set();
        }

        /// <summary>
        /// A frame as the device sends it: start code, code, length, payload, then the checksum
        /// of code, length and payload.
        /// </summary>
        public static byte[] Frame(byte code, params byte[] payload)
        {
            var crc = (byte)(code + payload.Length + payload.Sum(b => b));
            return new byte[] { 0xFF, code, (byte)payload.Length }.Concat(payload).Concat(new[] { crc }).ToArray();
        }
    }
}
