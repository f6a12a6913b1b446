/*
 * Decodes GPI input reports from the sync card into twelve GPI states and applies them through the
 * GPI input driver base. ProcessRxMessage accepts only payloads of exactly four bytes.
 * ProcessMessage then tests each entry of a fixed byte/bit mask table against the buffer and
 * builds a GpioCollection, numbered from 1 in table order. ApplyStates receives that collection in
 * one call.
 */
using System;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.SyncCard;

namespace SyncCard
{
    internal sealed class PartitionEditorBuilderType : InputDriverBase
    {
        /// <summary>
        /// GpiCount equals the number of entries in m_gpiMaskBoundary, so the base is sized to the
        /// states ProcessMessage produces.
        /// </summary>
        public PartitionEditorBuilderType(SeverityTraceSource trace)
            : base(GpiCount)
        {
            m_trace = trace;
        }

        public const int GpiCount = 12;
        readonly SeverityTraceSource m_trace;

        /// <summary>
        /// Entry order fixes GPI numbering: GPI 1 to 4 are byte 1 bits 0x08 down to 0x01, and GPI 5
        /// to 12 are byte 0 bits 0x80 down to 0x01. Bytes 2 and 3 of the payload are never read.
        /// </summary>
        private static readonly XmlFileQueueBuilderType[] m_gpiMaskBoundary =
            {
                new XmlFileQueueBuilderType {ByteNo = 1, Mask = 0x08},
                new XmlFileQueueBuilderType() {ByteNo = 1, Mask = 0x04},
                new XmlFileQueueBuilderType() {ByteNo = 1, Mask = 0x02},
                new XmlFileQueueBuilderType() {ByteNo = 1, Mask = 0x01},
                new XmlFileQueueBuilderType() {ByteNo = 0, Mask = 0x80},
                new XmlFileQueueBuilderType() {ByteNo = 0, Mask = 0x40},
                new XmlFileQueueBuilderType() {ByteNo = 0, Mask = 0x20},
                new XmlFileQueueBuilderType() {ByteNo = 0, Mask = 0x10},
                new XmlFileQueueBuilderType() {ByteNo = 0, Mask = 0x08},
                new XmlFileQueueBuilderType() {ByteNo = 0, Mask = 0x04},
                new XmlFileQueueBuilderType() {ByteNo = 0, Mask = 0x02},
                new XmlFileQueueBuilderType() {ByteNo = 0, Mask = 0x01}
            };

        public override int Index
        {
            get
            {
                return 1;
            }
        }

        public void ProcessRxMessage(SyncCardRxMessage rxMessage)
        {
            if (rxMessage == null)
                throw new ArgumentNullException("rxMessage");

            m_trace.TraceEvent(TraceEventType.Information, 0, "Got GPI data {0}",
                rxMessage);

            // Any other length is logged and dropped, which keeps the table's byte indices inside
            // the payload.
            if (rxMessage.PayloadLength != 4)
            {
                m_trace.TraceEvent(TraceEventType.Warning, 0,
                    "Received invalid length GPI input data {0}",
                    rxMessage);
                return;
            }

            ProcessMessage(rxMessage.PayloadBuffer);
        }

        private void ProcessMessage(byte[] buffer)
        {
            if (buffer == null)
            {
                m_trace.TraceEvent(TraceEventType.Warning, 0, "Received null GPI input data");
                return;
            }

            var index = 1;
            var gpioList = new System.Collections.Generic.List<Gpio>();
            foreach (var mask in m_gpiMaskBoundary)
            {
                // Example: with buffer[0] = 0x81 and buffer[1] = 0x08, GPI 1, GPI 5 and GPI 12
                // come out High and the other nine Low.
                var boolValue = (buffer[mask.ByteNo] & mask.Mask) != 0;
                var state = boolValue ? Gpio.State.High : Gpio.State.Low;
                gpioList.Add(new Gpio(index, state));
                index++;
            }

            ApplyStates(new GpioCollection(gpioList));
        }
    }
}
