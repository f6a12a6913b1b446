/*
 * One history entry: a reading and its age relative to the newest reading.
 */
using System;

namespace PRIRORA.ViewModel.Effects.Tools.LoudnessMeter
{
    public class LoudnessMeterHistoryValue
    {
        public double Value { get; set; }
        public TimeSpan Time { get; set; }
    }
}
