/*
 * Collects meter values per slot from any caller and broadcasts them over UDP from a background
 * thread at a fixed period. Callers write a slot's level, peak or overload into
 * m_receivedSlotMeterData and add the slot number to a locked set. The transmit thread is started
 * by the constructor. Each period it swaps that set out, has the derived class rewrite just those
 * slots into one reusable packet, and sends the packet. Derived classes fix the slot layout and
 * timing through SlotSize, SetMeterPacketSlotInfo and TxSendPeriod.
 */
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PRIRORA.AudioServer.Common.MeterDataCollation
{
    public abstract class MeterDataCollator<TSignalValue, TPeakValue, TOverloadState> :
        ISetsMeterSlot<TSignalValue, TPeakValue, TOverloadState>
    {
        protected const int HeaderSize = 20;
        protected readonly SeverityTraceSource m_trace;
        private readonly MeterDomain m_meterDomain;
        private readonly short m_meterType;
        private readonly MeterUdpSender m_meterUdpSender;
        /// <summary>
        /// Guards m_slotNumsToUpdate, which caller threads add to and the transmit thread takes and
        /// replaces.
        /// </summary>
        private readonly object m_slotNumsToUpdateLock = new object();
        private readonly SlotMeterData[] m_receivedSlotMeterData;
        /// <summary>
        /// Static, so one throttle is shared by every collator instance and by every error path
        /// below.
        /// </summary>
        private static readonly IThrottles s_traceThrottler = new HotThrottler(0.2, 1000, 0.5);
        private readonly SlotMeterData m_defaultSlotMeterData;
        protected abstract int TxSendPeriod { get; }
        public abstract int SlotSize { get; }

        public string DiagName { get; }
        protected int NumMeterSlots { get; }

        /// <summary>
        /// Null means no slot has been marked since the transmit thread last took the set;
        /// MarkSlotForUpdate creates it on demand.
        /// </summary>
        private HashSet<int> m_slotNumsToUpdate;

        protected MeterDataCollator(MeterDomain meterDomain, short meterType, string diagName, int numMeterSlots,
            MeterUdpSender meterUdpSender, SlotMeterData defaultSlotMeterData = null)
        {
            DiagName = diagName;
            NumMeterSlots = numMeterSlots;
            m_meterDomain = meterDomain;
            m_meterType = meterType;
            m_meterUdpSender = meterUdpSender;
            // Each slot gets its own copy of the default, so later writes to a slot never alter
            // the default that Reset copies back. With no default given, the fields start at
            // default(T).
            m_defaultSlotMeterData = defaultSlotMeterData ?? new SlotMeterData();
            m_trace = new SeverityTraceSource("MeterDataCollator" + diagName);


            m_receivedSlotMeterData = new SlotMeterData[numMeterSlots];
            for (int initSlot = 0; initSlot < numMeterSlots; initSlot++)
                m_receivedSlotMeterData[initSlot] = new SlotMeterData(m_defaultSlotMeterData);

            // The thread starts inside this base constructor, so the derived overrides it calls
            // run before any derived constructor body. Background status keeps it from holding the
            // process open.
            var meterTxThread = new Thread(MeterTxThread)
            {
                IsBackground = true,
                Name = "Meter Tx Thread " + diagName
            };
            ThreadManager.Add(meterTxThread);

            meterTxThread.Start();
        }

        public void UpdateMeter
            (int slot, TSignalValue signalValue, TPeakValue peakValue, TOverloadState overloadState)
        {
            if (!CheckSlotNum(slot))
            {
                if (!s_traceThrottler.ShouldThrottle())
                    m_trace.TraceEvent(TraceEventType.Error, 0, "UpdateMeter given invalid slotNum {0}", slot);

                return;
            }

            // The three fields are set one by one and the slot is then marked; the transmit thread
            // packs whatever the slot holds when it next runs.
            m_receivedSlotMeterData[slot].Level = signalValue;
            m_receivedSlotMeterData[slot].Peak = peakValue;
            m_receivedSlotMeterData[slot].Overload = overloadState;

            MarkSlotForUpdate(slot);
        }

        public void SetMeterLevel(int slotNum, TSignalValue meterLevel)
        {
            if (!CheckSlotNum(slotNum))
            {
                if (!s_traceThrottler.ShouldThrottle())
                    m_trace.TraceEvent(TraceEventType.Error, 0, "SetMeterLevel given invalid slotNum {0}", slotNum);

                return;
            }

            m_receivedSlotMeterData[slotNum].Level = meterLevel;
            MarkSlotForUpdate(slotNum);
        }

        public void SetMeterPeak(int slotNum, TPeakValue meterPeak)
        {

            if (!CheckSlotNum(slotNum))
            {
                if (!s_traceThrottler.ShouldThrottle())
                    m_trace.TraceEvent(TraceEventType.Error, 0, "SetMeterPeak given invalid slotNum {0}", slotNum);

                return;
            }

            m_receivedSlotMeterData[slotNum].Peak = meterPeak;
            MarkSlotForUpdate(slotNum);
        }

        public void SetMeterOverload(int slotNum, TOverloadState meterOverload)
        {

            if (!CheckSlotNum(slotNum))
            {
                if (!s_traceThrottler.ShouldThrottle())
                    m_trace.TraceEvent(TraceEventType.Error, 0, "SetMeterOverload given invalid slotNum {0}", slotNum);

                return;
            }

            m_receivedSlotMeterData[slotNum].Overload = meterOverload;
            MarkSlotForUpdate(slotNum);
        }

        private void MarkSlotForUpdate(int slotNum)
        {
            lock (m_slotNumsToUpdateLock)
            {
                if (m_slotNumsToUpdate == null)
                    m_slotNumsToUpdate = new HashSet<int>();
                // HashSet drops duplicates, so a slot marked three times within one period is
                // packed once.
                m_slotNumsToUpdate.Add(slotNum);
            }
        }

        private byte[] BuildMeterPacket()
        {
            // Size example: 8 DSP slots give 8*5+20 = 60 bytes.
            int packetSize = (NumMeterSlots * SlotSize) + HeaderSize;
            return new byte[packetSize];
        }

        private void SetMeterPacketHeader(byte[] meterPacket)
        {
            byte[] MakePacketHeader()
            {
                byte[] packetHeader = new byte[HeaderSize];
                System.Buffer.BlockCopy(BitConverter.GetBytes((int)m_meterDomain), 0, packetHeader, 0, 4);	// 0: domain
                System.Buffer.BlockCopy(BitConverter.GetBytes((int)m_meterType), 0, packetHeader, 4, 4);	// 4: meter type
                System.Buffer.BlockCopy(BitConverter.GetBytes(0), 0, packetHeader, 8, 4);					// 8: address
                System.Buffer.BlockCopy(BitConverter.GetBytes(0), 0, packetHeader, 12, 4);					// 12: first slot
                System.Buffer.BlockCopy(BitConverter.GetBytes(NumMeterSlots - 1), 0, packetHeader, 16, 4);				// 16: last slot
                return packetHeader;
            }

            System.Buffer.BlockCopy(MakePacketHeader(), 0, meterPacket, 0, HeaderSize);
        }

        protected abstract void SetMeterPacketSlotInfo(byte[] meterPacket, int slotNum, SlotMeterData slotMeterData);

        private bool CheckSlotNum(int slotNum)
        {
            return slotNum >= 0 && slotNum < NumMeterSlots;
        }

        public void Reset(int firstSlot = 0, int? lastSlot = null)
        {
            // With no lastSlot the whole range is reset. For example, Reset(2, 4) copies the
            // default into slots 2, 3 and 4 and marks each one. Valid bounds with firstSlot above
            // lastSlot reset nothing and log nothing.
            int lastSlotSafe = lastSlot ?? NumMeterSlots - 1;
            if (CheckSlotNum(firstSlot) && CheckSlotNum(lastSlotSafe))
            {
                for (int curSlot = firstSlot; curSlot <= lastSlotSafe; curSlot++)
                {
                    m_receivedSlotMeterData[curSlot].Copy(m_defaultSlotMeterData);
                    MarkSlotForUpdate(curSlot);
                }
            }
            else
            {
                if (!s_traceThrottler.ShouldThrottle())
                    m_trace.TraceEvent(TraceEventType.Error, $"Reset received invalid slot range {firstSlot}..{lastSlot}");
            }
        }

        private void MeterTxThread()
        {
            ThreadManager.Add();

            // One buffer lives for the whole thread and its header is written once. Slot bytes
            // persist between sends, so a slot not marked again keeps its last packed value.
            var meterPacket = BuildMeterPacket();
            SetMeterPacketHeader(meterPacket);

            // Send initial meter packet, all meter slots.
            for (int curSlot = 0; curSlot < NumMeterSlots; curSlot++)
                SetMeterPacketSlotInfo(meterPacket, curSlot, m_receivedSlotMeterData[curSlot]);

            // Each pass takes the changed slots, repacks them, sends, then sleeps out the rest of
            // the period, until shutdown begins.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    int startTickCount = Environment.TickCount;

                    // Update meter packet for changed meter slots.
                    HashSet<int> slotsToSend;
                    lock (m_slotNumsToUpdateLock)
                    {
                        // Taking the set and leaving null lets callers start a fresh set at once
                        // while this thread packs the taken one outside the lock.
                        slotsToSend = m_slotNumsToUpdate;
                        m_slotNumsToUpdate = null;
                    }

                    if (slotsToSend != null)
                    {
                        foreach (int curSlotNum in slotsToSend)
                            SetMeterPacketSlotInfo(meterPacket, curSlotNum, m_receivedSlotMeterData[curSlotNum]);
                    }

                    // We always send a meter packet, even if meter slots haven't changed. This is to keep meter clients informed of our presence
                    // even if there's no 'real' metering going on.
                    m_meterUdpSender.SendData(meterPacket);

                    // Subtracting TickCount values gives the elapsed ms even across its wrap,
                    // since int subtraction is unchecked by default. The wait is TxSendPeriod
                    // minus that time, passed through RangeLimit with bounds 0 and TxSendPeriod;
                    // for example, 40 - 15 = 25 ms.
                    int txTime = Environment.TickCount - startTickCount;
                    Thread.Sleep(RangeLimitHelper.RangeLimit((TxSendPeriod - txTime), 0, TxSendPeriod));
                }
                catch (Exception e)
                {
                    if (!s_traceThrottler.ShouldThrottle())
                        m_trace.TraceEvent(TraceEventType.Error, 0, "CommsThread: Exception {0}.", e);

                    // After an error the thread waits a full period before the next pass, so
                    // repeated failures do not spin.
                    Thread.Sleep(TxSendPeriod);
                }
            }
        }

        /// <summary>
        /// Holds one slot's latest values. The copy constructor makes a new instance, while Copy
        /// overwrites an existing one in place, so the array keeps the same objects.
        /// </summary>
        protected class SlotMeterData
        {
            public TSignalValue Level { get; set; }
            public TPeakValue Peak { get; set; }
            public TOverloadState Overload { get; set; }

            public SlotMeterData()
            {

            }
            public SlotMeterData(SlotMeterData slotMeterDataToCopy)
            {
                Level = slotMeterDataToCopy.Level;
                Peak = slotMeterDataToCopy.Peak;
                Overload = slotMeterDataToCopy.Overload;
            }

            public void Copy(SlotMeterData source)
            {
                Level = source.Level;
                Peak = source.Peak;
                Overload = source.Overload;
            }
        }
    }
}
