/*
 * Throttles bursts of calls: each call adds heatUpAmount to a heat level capped at 1, and a call
 * is throttled when it finds the heat already at 1. With heatUpAmount 0.25, four quick calls pass
 * and the fifth is throttled. Heat drains only for the part of a gap that exceeds the cool-down
 * delay.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class HotThrottler : IThrottles
    {
        private readonly double m_heatUpAmount;
        private readonly ulong m_coolDownDelayMs;
        private readonly double m_coolDownRate;

        private ulong m_prevTickCount;
        private double m_temp;

        public HotThrottler(double heatUpAmount, uint coolDownDelayMs, double coolDownRate)
        {
            m_heatUpAmount = heatUpAmount;
            m_coolDownDelayMs = coolDownDelayMs;
            m_coolDownRate = coolDownRate;
        }

        public bool ShouldThrottle()
        {
            var tickCount = EnvironmentEx.TickCount64;
            // m_prevTickCount starts at 0, so the first call sees the whole uptime as the gap and
            // cools fully.
            var msSinceLastCheck = tickCount - m_prevTickCount;
            m_prevTickCount = tickCount;

            if (msSinceLastCheck > m_coolDownDelayMs)
            {
                var msSinceCoolingBegan = msSinceLastCheck - m_coolDownDelayMs;
                // Example: delay 500 ms, rate 2, a 1000 ms gap cools for 500 ms and removes 0.5 ×
                // 2 = 1.
                m_temp = Math.Max(m_temp - (msSinceCoolingBegan * 0.001 * m_coolDownRate), 0);
            }

            var throttle = m_temp.ApproximatelyEquals(1);
            m_temp = Math.Min(m_temp + m_heatUpAmount, 1);
            return throttle;
        }

        public void ResetState()
        {
            m_prevTickCount = 0;
            m_temp = 0;
        }
    }
}
