using System;
using PRIRORA.DeviceManagement;

namespace PRIRORA.USBTiles.Live
{
    /// <summary>
    /// Drives a segmented LED meter on one of a tile's mono LED words: bit n lights segment n, whose
    /// threshold is the nth of the segment levels (dB, lowest first). A signal meter lights every
    /// segment at or below the level; a gain reduction meter (gate, compressor) lights from the top,
    /// every segment at or above the level.
    /// </summary>
    public class SegmentedMeterMonoLedWord : TileMeterDriver, IDrivesSegmentedMeter
    {
        private readonly double[] m_segments;
        private readonly bool m_lightsFromTop;
        private readonly MonoLedWord m_monoLedWord;

        public SegmentedMeterMonoLedWord(double[] segments, bool lightsFromTop, MonoLedWord monoLedWord)
        {
            m_segments = segments;
            m_lightsFromTop = lightsFromTop;
            m_monoLedWord = monoLedWord;
        }

        public int NumSegments => m_segments.Length;

        public override void TurnOff()
        {
            m_monoLedWord.Word = 0;
        }

        public override void SendLevel(double level)
        {
            ushort word = 0;
            for (int segment = 0; segment < m_segments.Length; segment++)
            {
                bool lit = m_lightsFromTop ? m_segments[segment] >= level : m_segments[segment] <= level;
                if (lit)
                {
                    word |= (ushort)(1 << segment);
                }
            }
            m_monoLedWord.Word = word;
        }

        public override void SendLevel(double level, double peakLevel, bool overload)
        {
            SendLevel(level);
        }

        public override void DisplayTestModeFraction(double fractionLit)
        {
            int numLit = (int)Math.Round(Math.Max(0, Math.Min(1, fractionLit)) * m_segments.Length);
            ushort word = (ushort)((1 << numLit) - 1);
            m_monoLedWord.Word = m_lightsFromTop ? (ushort)(word << (m_segments.Length - numLit)) : word;
        }
    }
}
