/*
 * Packs DSP meter readings into the shared meter packet, where each slot holds its level as a
 * 4-byte float followed by a 1-byte overload flag. Slots start out, and return after Reset, with a
 * NaN level and no overload. The base class owns the packet, the slot tracking and the 40 ms send
 * loop.
 */
using PRIRORA.MeterSlotsLib;
using System;

namespace PRIRORA.AudioServer.Common.MeterDataCollation
{
    public class DspMeterDataCollator : MeterDataCollator<double, double?, bool>
    {
        private static readonly SlotMeterData s_defaultSlotMeterData =
            new SlotMeterData { Level = double.NaN, Peak = null, Overload = false };

        protected override int TxSendPeriod => 40;

        public override int SlotSize => 5;

        public DspMeterDataCollator(NetworkTypes.MeterDomain meterDomain, short meterType,
            string diagName, int numMeterSlots, MeterUdpSender meterUdpSender)
            : base(meterDomain, meterType, diagName, numMeterSlots, meterUdpSender, s_defaultSlotMeterData)
        {
        }

        protected override void SetMeterPacketSlotInfo(byte[] meterPacket, int slotNum, SlotMeterData slotMeterData)
        {
            if (slotNum >= NumMeterSlots)
                return;

            float signalLevel = (float)slotMeterData.Level;
            double? peakLevel = slotMeterData.Peak;    // we do not use peak levels
            bool overloadState = slotMeterData.Overload;
            // Slots start after the 20-byte header. For example, slot 2 gives 2*5+20 = 30, so the
            // float goes in bytes 30-33 and the flag at 34.
            int byteOffset = slotNum * SlotSize + HeaderSize;
            System.Buffer.BlockCopy(BitConverter.GetBytes(signalLevel), 0, meterPacket, byteOffset, 4);
            byteOffset += 4;
            meterPacket[byteOffset] = (byte)(overloadState ? 1 : 0);
        }

    }
}
