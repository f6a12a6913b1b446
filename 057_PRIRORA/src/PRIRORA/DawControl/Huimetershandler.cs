/*
 * Decodes HUI meter readings carried in aftertouch messages and passes them to the owning
 * HuiProtocolHandler as meter level, peak-hold and overload actions for each channel and side.
 * Signal readings store their adjusted level per channel and side. Peak readings compare against
 * that stored level to decide whether to raise the meter as well.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.DawControl
{
    public class HuiMetersHandler
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(@"HuiMetersHandler", SourceLevels.Error);
        private readonly HuiProtocolHandler _hCaller;
        /// <summary>
        /// Last signal level per key, where the key is the channel plus 0x08 for the right side. A
        /// missing key reads as 0.
        /// </summary>
        private readonly Dictionary<int, int> _oldMeters = new Dictionary<int, int>();
        /// <summary>
        /// Static, so the suppression of repeated trace lines is shared by all instances.
        /// </summary>
        private static string _lastMsg;

        public HuiMetersHandler(HuiProtocolHandler huiProtocolHandler)
        {
            _hCaller = huiProtocolHandler;
        }

        public void HandleMeteringMessageFromAfterTouch(int note, int pressure)
        {
            // Pressure bits: 0x10 clear means left, 0x20 marks a peak reading, 0x40 marks
            // overload, and the low nibble is the level 0..15. Only the low three bits of note are
            // used, giving channel 0..7.
            int channel = note & 0x07;
            bool isLeft = (pressure & 0x10) == 0;
            bool isPeak = (pressure & 0x20) != 0;
            bool isOverload = (pressure & 0x40) != 0;
            int level = pressure & 0x0F;
            int key = channel | (isLeft ? 0 : 0x08);
            if (Tracer.Switch.ShouldTrace(TraceEventType.Information))
            {
                var msg = @"MeterMessage chan " + channel + @" " + (isLeft ? @"L" : @"R") + @" " + (isPeak ? @"PK" : @"SIG") + @" Level=" + level
                          + @" " + (isOverload ? @"OVL" : @"");
                if (!Equals(msg, _lastMsg))
                {
                    _lastMsg = msg;
                    Tracer.TraceEvent(TraceEventType.Information, 0, _lastMsg);
                }
            }
            if (isPeak)
            {
                _hCaller.InvokeActionHandler(isLeft ? DawControlMessage.MeterPeakHoldLeft : DawControlMessage.MeterPeakHoldRight, channel,
                    new IntDawControlValue(level));
                int oldLevel;
                _oldMeters.TryGetValue(key, out oldLevel);
                // A peak above the last signal level also raises the meter to that level without
                // changing the stored value. For example, a peak of 5 after a stored 3 also sends
                // a meter level of 5.
                if (level > oldLevel)
                {
                    _hCaller.InvokeActionHandler(isLeft ? DawControlMessage.MetersLeft : DawControlMessage.MetersRight, channel,
                    new IntDawControlValue(level));
                }
            }
            else
            {
                // Non-zero signal levels are shifted up by one, so raw 1..15 become 2..16 and 0
                // stays 0. Raw 10 with overload becomes 11 and then 12.
                if (level != 0)
                {
                    ++level;
                }
                if ((level == 11) && isOverload)
                {
                    level = 12;
                }
                _hCaller.InvokeActionHandler(isLeft ? DawControlMessage.MetersLeft : DawControlMessage.MetersRight, channel,
                    new IntDawControlValue(level));
                _hCaller.InvokeActionHandler(isLeft ? DawControlMessage.MeterOverloadLeft : DawControlMessage.MeterOverloadRight, channel,
                    new BoolDawControlValue(isOverload));
                _oldMeters[key] = level;
            }
        }
    }
}
