/*
 * Computes left and right stereo balance gains on a sine/cosine law, scaled by sqrt(2) so the
 * centre gives unity on both sides; both public methods share one calculation.
 */
using System;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    public static class StereoBalanceGains
    {
        private enum Component { Left, Right }

        private static readonly double m_nominal = Math.Sqrt(2);
        private const double m_rad = Math.PI / 2;

        public static double GetLeftBalanceGain(double balancePosition)
        {
            return CheckComponent(balancePosition, Component.Left);
        }

        public static double GetRightBalanceGain(double balancePosition)
        {
            return CheckComponent(balancePosition, Component.Right);
        }

        private static double CheckComponent(double balancePosition, Component component)
        {
            // Centre returns 1, the same value the formula gives there: sqrt(2) times cos 45°.
            if (balancePosition == 0)
                return 1;

            if ((balancePosition == -1 && component == Component.Right) ||
                (balancePosition ==  1 && component == Component.Left))
            {
                return 0;
            }

            // Maps -1..1 onto 0..1. For example, 0.5 gives 0.75, so left is sqrt(2)*cos(67.5°) ≈
            // 0.54 and right is sqrt(2)*sin(67.5°) ≈ 1.31.
            var normalizedPos = (balancePosition - -1.0) / (1.0 - -1.0);
            var gain = component == Component.Left
                ? Math.Cos(normalizedPos * m_rad)
                : Math.Sin(normalizedPos * m_rad);

            gain *= m_nominal;

            return gain;
        }
    }
}
