/*
 * Turns incoming delta events into integer steps on a target scale, carrying the fractional
 * leftover between calls so that small moves add up. Each call measures the time since the
 * previous call and drops the leftover after a gap of more than SmallDeltaTimeout milliseconds.
 * The event itself then does the scaling and accumulation.
 */
using System;

namespace PRIRORA.NetworkTypes
{
    public class DeltaValueDecoder
    {
        private readonly int m_targetNominalFullScaleDelta;
        private readonly int m_targetMinDelta;
        private double m_pendingDeltaFraction;
        private int m_lastDeltaTickCount;

        private const int SmallDeltaTimeout = 2000;

        public DeltaValueDecoder(int targetNominalFullScaleDelta, int targetMinDelta = 1)
        {
            m_targetNominalFullScaleDelta = targetNominalFullScaleDelta;
            m_targetMinDelta = targetMinDelta;
            m_pendingDeltaFraction = 0.0;
        }

        public int ProcessDeltaValue(DeltaValueEventArgs deltaValueEventArgs)
        {
            
            int now = Environment.TickCount;
            int delta = now - m_lastDeltaTickCount;
            m_lastDeltaTickCount = now;

            // A negative gap means Environment.TickCount wrapped; like a long pause, it discards
            // the stale remainder.
            if( delta < 0 || delta > SmallDeltaTimeout )
            {
                m_pendingDeltaFraction = 0.0;
            }
            
            return deltaValueEventArgs.GetAntiAliasedScaledDeltaAndAccumulate(m_targetNominalFullScaleDelta, m_targetMinDelta, ref m_pendingDeltaFraction);
        }
    }
}
