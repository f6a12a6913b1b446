/*
 * Drives the sync card's twelve GPO outputs. UpdateHardware, an override of the GPO output driver
 * base, packs the current States into a four-byte buffer and sends it as a SyncCardTxMessage
 * through the delegate given at construction. GenerateBuffer sets one bit for each High output,
 * using a fixed byte/bit table, so bytes 0 and 3 stay zero.
 */
using System;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.Severity;
using PRIRORA.SyncCard;

namespace SyncCard
{
    internal sealed class QueueLoaderBuilderType : OutputDriverBase
    {
        public QueueLoaderBuilderType(SeverityTraceSource trace, Func<SyncCardTxMessage, bool> sendMessage)
            : base(GpoCount)
        {
            m_trace = trace;
            m_sendMessage = sendMessage;
        }

        public const int GpoCount = 12;
        readonly SeverityTraceSource m_trace;
        readonly Func<SyncCardTxMessage, bool> m_sendMessage;

        /// <summary>
        /// State i (0-based) uses entry i: outputs 1 to 8 set byte 2 bits 0x01 up to 0x80, and
        /// outputs 9 to 12 set byte 1 bits 0x01 up to 0x08.
        /// </summary>
        private static readonly XmlFileQueueBuilderType[] m_gpoMaskBoundary =
            {
                new XmlFileQueueBuilderType() {ByteNo = 2, Mask = 0x01},
                new XmlFileQueueBuilderType() {ByteNo = 2, Mask = 0x02},
                new XmlFileQueueBuilderType() {ByteNo = 2, Mask = 0x04},
                new XmlFileQueueBuilderType() {ByteNo = 2, Mask = 0x08},
                new XmlFileQueueBuilderType() {ByteNo = 2, Mask = 0x10},
                new XmlFileQueueBuilderType() {ByteNo = 2, Mask = 0x20},
                new XmlFileQueueBuilderType() {ByteNo = 2, Mask = 0x40},
                new XmlFileQueueBuilderType() {ByteNo = 2, Mask = 0x80},
                new XmlFileQueueBuilderType() {ByteNo = 1, Mask = 0x01},
                new XmlFileQueueBuilderType() {ByteNo = 1, Mask = 0x02},
                new XmlFileQueueBuilderType() {ByteNo = 1, Mask = 0x04},
                new XmlFileQueueBuilderType() {ByteNo = 1, Mask = 0x08}
            };

        public override int Index
        {
            get
            {
                return 1;
            }
        }
        protected override void UpdateHardware()
        {
            var buffer = GenerateBuffer(States);

            var txMessage = SyncCardTxMessage.Allocate(3);
            txMessage.AddBuffer(buffer, 0, 4);
            txMessage.End();

            m_trace.TraceEvent(TraceEventType.Information, 0, "Sending GPIO message {0}", txMessage);
            // The delegate's bool result is not checked here, and the message is returned straight
            // after the call.
            m_sendMessage(txMessage);
            SyncCardTxMessage.Return(txMessage);
        }

        private static byte[] GenerateBuffer(PRIRORA.NetworkTypes.GpioLib.GpioCollection outputCollection)
        {
            var gpioList = outputCollection.GpioList;
            // Fewer than twelve states throws; entries beyond the twelfth are ignored.
            if (gpioList.Count < GpoCount)
                throw new ArgumentException("Collection does not contain enough elements", "outputCollection");

            var buffer = new byte[4] {0, 0, 0, 0};

            for (var i = 0; i < GpoCount; i++)
            {
                if (gpioList[i].Status == PRIRORA.NetworkTypes.GpioLib.Gpio.State.High)
                {
                    // Example: if only outputs 1 and 9 are High, byte 2 and byte 1 each get 0x01,
                    // giving {0x00, 0x01, 0x01, 0x00}.
                    buffer[m_gpoMaskBoundary[i].ByteNo] |= m_gpoMaskBoundary[i].Mask;
                }
            }

            return buffer;
        }
    }
}
