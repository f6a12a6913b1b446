/*
 * Computes constant-power left and right gains for a stereo balance position, using cosine for
 * left and sine for right over a quarter turn. Both gains are scaled by √2 so that the centre
 * gives unity on each side.
 */
using System;

namespace PRIRORA.AudioServer.AudioUtilsLib
{
    public static class StereoBalanceGains
    {
        private static readonly double Sqrt2;
        private static readonly double HalfPi;

        static StereoBalanceGains()
        {
            Sqrt2 = Math.Sqrt(2.0);
            HalfPi = Math.PI / 2;
        }

        private enum Channel
        {
            Left, Right
        }

        public static double GetLeftBalanceGain(double balancePosition)
        {
            return (GetBalanceGain(balancePosition, Channel.Left));
        }

        public static double GetRightBalanceGain(double balancePosition)
        {
            return (GetBalanceGain(balancePosition, Channel.Right));
        }

        private static double GetBalanceGain(double balancePosition, Channel channel)
        {
            double gain;

            // The centre is special-cased to return exactly 1.0, where the formula would give
            // cos(π/4)·√2, which is only approximately 1.
            if (balancePosition == 0.0)
            {
                gain = 1.0;
            }
            else
            {
                // Maps -1..+1 onto 0..1: at -1, left is √2 (about 1.414) and right is 0, and +1
                // gives the reverse; positions outside that range are not clamped.
                double normPan = (balancePosition - (-1.0)) / 2.0;

                gain = (channel == Channel.Left)
                    ? Math.Cos(normPan * HalfPi)
                    : Math.Sin(normPan * HalfPi);

                gain *= Sqrt2;
            }

            return gain;
        }
    }
}
