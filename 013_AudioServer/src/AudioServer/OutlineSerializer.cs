/*
 * Collects level, peak and overload values for a fixed number of meter slots and streams them over
 * UDP about every 100 ms. Setters store into the slot's MeterData and add the slot to a changed
 * set under a lock. A background thread started by the constructor takes that set each cycle,
 * rewrites only those slots into a buffer it keeps for its lifetime, and sends the whole buffer.
 * Each packet is a 20-byte header followed by three bytes per slot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.AssignerLib;

namespace AudioServer
{
    internal class OutlineSerializer
    {
        private const int HeaderSize = 20; // in bytes.
        /// <summary>
        /// The three bytes per slot are the level, the peak and an overload flag of 0 or 1.
        /// </summary>
        public const int reasonCount = 3; // in bytes, one for each meter value byte stored.
        private const int SleepTime = 100; // Thread sleep time in ms.
        private readonly object syncObject = new object();
        private readonly int numMeterSlots;
        private readonly DeploymentResolver udpSender;
        /// <summary>
        /// Null means no slot has changed since the thread last took the set.
        /// </summary>
        private HashSet<int> changedMeters;

        /// <summary>
        /// One entry per slot, all created in the constructor before the thread starts.
        /// </summary>
        private readonly MeterData[] meters;
        private static readonly SeverityTraceSource s_trace;
        private static readonly IThrottles s_throttler;

        static OutlineSerializer()
        {
            s_trace = new SeverityTraceSource("DawMeterDataCollator");
            s_throttler = new HotThrottler(0.2, 1000u, 0.5);
        }

        public OutlineSerializer(int numMeterSlots, DeploymentResolver udpSender)
        {
            this.numMeterSlots = numMeterSlots;
            this.udpSender = udpSender;
            meters = new MeterData[numMeterSlots];

            for (int i = 0; i < numMeterSlots; i++)
            {
                meters[i] = new MeterData();
            }

            // A background thread does not keep the process alive; the loop also stops itself when
            // shutdown begins.
            Thread txThread = new Thread(MeterTxThread)
            {
                IsBackground = true,
                Name = "DAW Meter Tx Thread"
            };

            ThreadManager.Add(txThread);
            txThread.Start(this.numMeterSlots);
        }

        /// <summary>
        /// Out-of-range slots are ignored without a log; with 8 slots, index 8 or -1 changes
        /// nothing.
        /// </summary>
        public void ReplacePage(int slotIndex, byte level)
        {
            if (IsValidSlot(slotIndex))
            {
                meters[slotIndex].Level = level;
                MarkChanged(slotIndex);
            }
        }

        public void UpdateStub(int slotIndex, byte peak)
        {
            if (IsValidSlot(slotIndex))
            {
                meters[slotIndex].Peak = peak;
                MarkChanged(slotIndex);
            }
        }

        public void InsertEmulator(int slotIndex, bool overload)
        {
            if (IsValidSlot(slotIndex))
            {
                meters[slotIndex].Overload = overload;
                MarkChanged(slotIndex);
            }
        }

        private void MarkChanged(int slotIndex)
        {
            lock (syncObject)
            {
                // The set is created lazily because the thread hands it off by setting the field
                // to null.
                if (changedMeters == null)
                {
                    changedMeters = new HashSet<int>();
                }

                changedMeters.Add(slotIndex);
            }
        }

        private byte[] CreatePacket()
        {
            // For 8 slots this is 8 * 3 + 20 = 44 bytes.
            return new byte[numMeterSlots * reasonCount + HeaderSize];
        }

        private void WriteHeader(byte[] packet)
        {
            Buffer.BlockCopy(CreateHeader(), 0, packet, 0, HeaderSize);
        }

        private void WriteMeter(byte[] packet, int slotIndex, MeterData meter)
        {
            if (slotIndex < numMeterSlots)
            {
                byte level = meter.Level;
                byte peak = meter.Peak;
                byte overload = (byte)(meter.Overload ? 1 : 0);
                // Slot 2 starts at 2 * 3 + 20 = 26 and fills bytes 26, 27 and 28.
                int offset = slotIndex * reasonCount + HeaderSize;
                packet[offset] = level;
                packet[offset + 1] = peak;
                packet[offset + 2] = overload;
            }
        }

        private bool IsValidSlot(int slotIndex)
        {
            return slotIndex >= 0 && slotIndex < numMeterSlots;
        }

        private void MeterTxThread(object parameter)
        {
            ThreadManager.Add((string)null);

            if (!(parameter is int))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "MeterTxThread passed invalid parameter {0} for number of meter slots.", parameter);
                return;
            }

            int slotCount = (int)parameter;

            // The buffer is reused for every send, so unchanged slots keep their last bytes and
            // each packet carries every slot.
            byte[] data = CreatePacket();

            WriteHeader(data);

            // The first fill writes all slots, including any values set before the thread got
            // here.
            for (int slotNumber = 0; slotNumber < slotCount; slotNumber++)
            {
                WriteMeter(data, slotNumber, meters[slotNumber]);
            }

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    int mterTickCount = Environment.TickCount;

                    // Get changed meters.
                    HashSet<int> metersChanged;

                    // Swapping the set under the lock lets setters add to a new set while this one
                    // is read without locking.
                    lock (syncObject)
                    {
                        // Take the hash set; a new one is created on the next change.
                        metersChanged = changedMeters;
                        changedMeters = null;
                    }

                    // Write changed meters into the packet.
                    if (metersChanged != null)
                    {
                        foreach (int meterChanged in metersChanged)
                        {
                            // The value read here is the latest one stored; a slot changed again
                            // after the swap is also in the new set and is rewritten next cycle.
                            WriteMeter(data, meterChanged, meters[meterChanged]);
                        }
                    }

                    // Send data.
                    udpSender.CleanAspect(data);

                    int elapsedTickCount = Environment.TickCount - mterTickCount;
                    // The sleep makes up the rest of the 100 ms. For example, 30 ms of work gives
                    // a 70 ms sleep, and work over 100 ms clamps to 0.
                    Thread.Sleep(RangeLimitHelper.RangeLimit(SleepTime - elapsedTickCount, 0, SleepTime));
                }
                catch (Exception e)
                {
                    if (!s_throttler.ShouldThrottle())
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "CommsThread: Exception {0}.", e);
                    }

                    // A full-period sleep after an error keeps a repeating failure from spinning
                    // the loop.
                    Thread.Sleep(SleepTime);
                }
            }
        }

        private byte[] CreateHeader()
        {
            byte[] list = new byte[HeaderSize];

            // The header is five 4-byte ints in the machine's byte order, as BitConverter produces
            // them.
            Buffer.BlockCopy(BitConverter.GetBytes(2), 0, list, 0, 4);     // Packet ID. Always 2.
            Buffer.BlockCopy(BitConverter.GetBytes(0), 0, list, 4, 4);     // Generic bits.
            Buffer.BlockCopy(BitConverter.GetBytes(0), 0, list, 8, 4);     // Generic bits.
            Buffer.BlockCopy(BitConverter.GetBytes(0), 0, list, 12, 4);    // Generic bits.
            // For 8 slots this field holds 7.
            Buffer.BlockCopy(BitConverter.GetBytes(numMeterSlots - 1), 0, list, 16, 4); // Highest meter index.

            return list;
        }

        #region Nested classes

        private class MeterData
        {
            public MeterData()
            {
            }

            public byte Level { get; set; }

            public byte Peak { get; set; }

            public bool Overload { get; set; }
        }

        #endregion
    }
}
