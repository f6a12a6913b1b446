/*
 * Turns one equalizer band's type, frequency, Q and gain into biquad filter coefficients and
 * passes them, with the frequency, to the inherited InsertBitmap at index 0. Bell bands are
 * computed inline from the current sample rate, while shelf bands go through
 * BiquadCoeffCalculator.
 */
using System;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    internal class AddinList : SymbolSerializer
    {
        public AddinList(string name, AssignerRegularity regularity, int id, int number) : base(name, regularity, id, number, 1)
        {
        }

        public void SavePartition(DynamicEqProcess.EqType eqType, double frequency, double q, double gain, bool apply = true)
        {
            BiquadCoeffs biquadCoeffs;
            if (eqType == DynamicEqProcess.EqType.Bell)
            {
                // Angular frequency in radians per sample; for example, 1 kHz at 48 kHz gives
                // about 0.131.
                double omega = 2.0 * Math.PI * frequency / SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
                // Gain is in decibels, and dividing by 40 gives the square root of the linear
                // gain, so +6 dB gives about 1.41 and 0 dB gives 1.
                double amplitude = Math.Pow(10.0, gain / 40.0);
                double cosOmega = Math.Cos(omega);
                double alpha = Math.Sin(omega) / (2.0 * q);
                double alphaTimesAmplitude = alpha * amplitude;
                double alphaOverAmplitude = alpha / amplitude;
                double b0 = 1.0 + alphaTimesAmplitude;
                double b1 = -2.0 * cosOmega;
                double b2 = 1.0 - alphaTimesAmplitude;
                double a0 = 1.0 + alphaOverAmplitude;
                double a1 = b1;
                double a2 = 1.0 - alphaOverAmplitude;
                // Feedforward terms are scaled by b0 and feedback terms by a0, and the feedback
                // terms are negated. b0/a0 is carried separately as the overall gain.
                biquadCoeffs = new BiquadCoeffs(b1 / b0, b2 / b0, 0.0 - a1 / a0, 0.0 - a2 / a0, b0 / a0);
            }
            else
            {
                // Any type other than Bell or LowShelf is treated as a high shelf.
                biquadCoeffs = BiquadCoeffCalculator.GetCoeffs(new BiquadParams((eqType == DynamicEqProcess.EqType.LowShelf) ? BiquadMode.LowShelve : BiquadMode.HighShelve, frequency, gain, q), useLowSampleRateBiquadCoeffCalculator: false);
            }
            InsertBitmap(0, biquadCoeffs, frequency, apply);
        }
    }
}
