/*
 * Keeps a fixed-size circular history of meter readings covering three minutes. Each write stores
 * the value, plus the time elapsed since the previous write, in the next slot. It then rebuilds
 * OrderedValues newest-first, with each entry's Time giving its age relative to the newest
 * reading. Stop forgets the last timestamp so the next write records a zero gap. Reset also clears
 * every slot to the -999 marker.
 */
using System;

namespace PRIRORA.ViewModel.Effects.Tools.LoudnessMeter
{
    public class LoudnessMeterHistoryBuffer
    {
        public const double BufferLengthMins = 3;
        public const double BufferLengthMs = BufferLengthMins * 60 * 1000;

        /// <summary>
        /// This is the three-minute span divided by the update period. MeterUpdateMs is at least
        /// 100, so at 100 ms there are 180000 / 100 = 1800 slots.
        /// </summary>
        private static readonly int BufferSize = (int)(BufferLengthMs / LoudnessMeterHistoryBuffersViewModel.MeterUpdateMs);
        public LoudnessMeterHistoryValue[] OrderedValues { get; private set; }

        private readonly double[] _values = new double[BufferSize];
        private readonly TimeSpan[] _timeSpan = new TimeSpan[BufferSize];
        
        private const double NoValue = -999;
        private static readonly TimeSpan NoTime = TimeSpan.FromMilliseconds(-1);

        private int _lastReadingIndex;
        /// <summary>
        /// A null value means no previous reading, so the next write gets a zero gap instead of the
        /// time since an earlier session.
        /// </summary>
        private DateTime? _lastReadingTime;

        public LoudnessMeterHistoryBuffer()
        {
            OrderedValues = new LoudnessMeterHistoryValue[BufferSize];
            Reset();
        }

        public void Stop()
        {
            _lastReadingTime = null;
        }

        /// <summary>
        /// Every OrderedValues entry gets a new object holding the -999 and -1 ms markers.
        /// ListBookmark later overwrites these objects in place.
        /// </summary>
        public void Reset()
        {
            Stop();
            for (int i = 0; i < BufferSize; i++)
            {
                _values[i] = NoValue;
                _timeSpan[i] = new TimeSpan();
                OrderedValues[i] = new LoudnessMeterHistoryValue { Value = NoValue, Time = NoTime };
            }
        }

        /// <summary>
        /// Walks backwards from the slot just written and wraps from index 0 to BufferSize - 1.
        /// Entry 0 is the newest reading with age zero. Each later entry's age is the sum of the
        /// gaps of all newer entries. For example, with gaps of 100 ms between readings, entry 2
        /// gets an age of 200 ms.
        /// </summary>
        private void ListBookmark()
        {
            TimeSpan timeSpan = new TimeSpan(0);
            // The loop runs exactly BufferSize times, so every slot appears once. Slots not yet
            // written still carry their -999 value.
            for (int s = 0, index = _lastReadingIndex; s < BufferSize; ++s, --index)
            {
                if (index < 0)
                {
                    index = BufferSize - 1;
                }
                OrderedValues[s].Value = _values[index];
                OrderedValues[s].Time = timeSpan;
                timeSpan += _timeSpan[index];
            }
        }

        /// <summary>
        /// ListBookmark is called before the index advances so that the ordering starts at the
        /// value just stored. The index wraps to 0 after the last slot, so the oldest reading is
        /// overwritten.
        /// </summary>
        public void WriteNewValue(double value, DateTime timeStamp)
        {
            _values[_lastReadingIndex] = value;
            // The gap is stored with the new value and is measured from the previous write's
            // timestamp. It is zero on the first write after construction, Stop or Reset.
            _timeSpan[_lastReadingIndex] = _lastReadingTime.HasValue ? timeStamp - _lastReadingTime.Value : new TimeSpan(0);
            ListBookmark();
            if (++_lastReadingIndex >= BufferSize)
            {
                _lastReadingIndex = 0;
            }
            _lastReadingTime = timeStamp;
        }
    }
}
