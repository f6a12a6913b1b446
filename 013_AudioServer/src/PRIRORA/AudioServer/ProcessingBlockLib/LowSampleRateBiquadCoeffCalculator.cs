/*
 * Computes biquad coefficients for the running sample rate by matching gains. The requested filter
 * is first designed at a fixed 384 kHz reference rate with BiquadCoeffCalculator, and its
 * magnitude is measured at a few chosen frequencies. A new biquad is then solved at the target
 * rate that reproduces those gains: a four-gain symmetrical fit for the peak, notch and band
 * modes, and a three-gain fit for first-order low and high pass. An unsupported mode, an
 * ill-ordered gain set or a NaN in the solution yields null. CalculateCoeffs then uses the
 * caller's fallback calculator, as it always does while the static bypassed flag is set through
 * the interpreter command.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public static class LowSampleRateBiquadCoeffCalculator
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LowSampleRateBiquadCoeffs", SourceLevels.Error);
        /// <summary>
        /// Modes routed to CalculateSymmetrical; each one needs a case in that method's switch, or
        /// the result is null and the fallback runs.
        /// </summary>
        private static readonly BiquadMode[] SymmetricalModes = { BiquadMode.Parametric, BiquadMode.ConstQParametric, BiquadMode.Notch, BiquadMode.SecondOrderBandPass, BiquadMode.SecondOrderBandStop, BiquadMode.KlarkTeknikParametric };
        private static readonly BiquadMode[] FirstOrderModes = { BiquadMode.FirstOrderLpf, BiquadMode.FirstOrderHpf };
        private const double ReferenceSampleRate = 384000.0;
        private static bool bypassed;

        static LowSampleRateBiquadCoeffCalculator()
        {
            Singleton<Interp>.Instance.AddCmd(new CmdLevel("LowSRBiquadCalc", "The LowSampleRateBiquadCoeffCalculator").AddCmd(new Cmd("Bypass", "Bypass the low sample rate equations (if true, always use the fallback calculator instead)", OnBypassCommand,
                new MandatoryArgument("state", "true|false"))));
        }

        /// <summary>
        /// The flag changes only when the state argument parses. An exception prints Bad args and
        /// leaves the flag unchanged, and a failed parse prints nothing.
        /// </summary>
        private static void OnBypassCommand(UserArgumentValues args)
        {
            try
            {
                if (args.GetBoolValueForArgument("state", out var state))
                {
                    bypassed = state;
                    Console.WriteLine($"{nameof(LowSampleRateBiquadCoeffCalculator)} is {(bypassed ? "BYPASSED" : "ACTIVE")}");
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Bad args.");
            }
        }

        private static double CurrentSampleRate => SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        /// <summary>
        /// Converts a frequency in Hz to radians per sample as 2πf/fs: 1000 Hz at 48000 Hz gives
        /// about 0.1309, and fs/2 always gives π.
        /// </summary>
        private static double ToAngle(double w, double fs)
        {
            return 2 * Math.PI * w / fs;
        }

        /// <summary>
        /// Returns |H(e^jw)| for H(z) = E(1 + A z^-1 + B z^-2)/(1 − C z^-1 − D z^-2), with w in
        /// radians per sample, by squaring the real and imaginary parts of numerator and
        /// denominator. C and D enter negated, matching MakeCoeffs, and with A to D all zero the
        /// result is |E| at every w.
        /// </summary>
        private static double MagnitudeAt(BiquadCoeffs coeffs, double w)
        {
            var coswT = Math.Cos(w);
            var cos2wT = Math.Cos(2 * w);
            var sinwT = Math.Sin(w);
            var sin2wT = Math.Sin(2 * w);

            var numeratorSquared = Math.Pow(1 + coeffs.CoeffA * coswT + coeffs.CoeffB * cos2wT, 2) + Math.Pow(coeffs.CoeffA * sinwT + coeffs.CoeffB * sin2wT, 2);
            var denominatorSquared = Math.Pow(1 - coeffs.CoeffC * coswT - coeffs.CoeffD * cos2wT, 2) + Math.Pow(-coeffs.CoeffC * sinwT - coeffs.CoeffD * sin2wT, 2);

            return Math.Abs(coeffs.CoeffE) * Math.Sqrt(numeratorSquared / denominatorSquared);
        }

        /// <summary>
        /// The a terms form the numerator and the b terms the denominator; both are scaled to a
        /// leading 1, and the gain a0/b0 goes to the fifth field. For example, a = (2, 1, 0) and b
        /// = (1, 0.5, 0) give A 0.5, B 0, C −0.5, D 0 and E 2.
        /// </summary>
        private static BiquadCoeffs MakeCoeffs(double a0, double a1, double a2, double b0, double b1, double b2)
        {
            return new BiquadCoeffs(a1 / a0, a2 / a0, -b1 / b0, -b2 / b0, a0 / b0);
        }

        /// <summary>
        /// Sets, per mode, the DC and centre gains the fit must hit and designs the prototype at
        /// the reference rate; the band-edge and target-Nyquist gains are then measured on that
        /// prototype.
        /// </summary>
        private static BiquadCoeffs CalculateSymmetrical(BiquadParams parms, double sampleRate)
        {
            double gain0;
            double centreGain;
            BiquadCoeffs coeffs;

            switch (parms.BiquadMode)
            {
                case BiquadMode.Parametric:
                case BiquadMode.ConstQParametric:
                case BiquadMode.KlarkTeknikParametric:
                    // An exact 0 dB gain returns flat coefficients at once, without a prototype or
                    // the fallback.
                    if (parms.Gain.Equals(0.0)) { return BiquadCoeffCalculator.CalcFlatCoeffs(); }
                    gain0 = 1.0;
                    centreGain = ProcessingBlockUtils.DBToGain(parms.Gain);
                    coeffs = parms.BiquadMode == BiquadMode.Parametric
                        ? BiquadCoeffCalculator.CalcParametricCoeffs(parms, ReferenceSampleRate)
                        : parms.BiquadMode == BiquadMode.ConstQParametric
                            ? BiquadCoeffCalculator.CalcConstQParametricCoeffs(parms, ReferenceSampleRate)
                            : BiquadCoeffCalculator.CalcKlarkTeknikParametricCoeffs(parms, ReferenceSampleRate);
                    break;

                case BiquadMode.Notch:
                    gain0 = 1.0;
                    centreGain = 0.0;
                    coeffs = BiquadCoeffCalculator.CalcNotchCoeffs(parms, ReferenceSampleRate);
                    break;

                case BiquadMode.SecondOrderBandStop:
                    gain0 = 1.0;
                    centreGain = 0.0;
                    coeffs = BiquadCoeffCalculator.CalcSecondOrderBandStopCoeffs(parms, ReferenceSampleRate);
                    break;

                case BiquadMode.SecondOrderBandPass:
                    gain0 = 0.0;
                    centreGain = 1.0;
                    coeffs = BiquadCoeffCalculator.CalcSecondOrderBandPassCoeffs(parms, ReferenceSampleRate);
                    break;

                default:
                    Log.TraceEvent(TraceEventType.Error, 0, "'{0}' is not a supported symmetrical type");
                    return null;
            }

            var nyquist = 0.5 * sampleRate;
            // maxBandWidth starts as the upper band edge f(1/Q + √(1/Q² + 4))/2. Its product with
            // the lower edge w3 = f²/upper is f², and the two edges lie f/Q apart: for f = 1000
            // and Q = 1 the upper edge is 1618, the lower edge 618 and the width 1000.
            var maxBandWidth = 0.5 * parms.Freq * ((1 / parms.Q) + Math.Sqrt((1 / (parms.Q * parms.Q)) + 4));
            // The upper edge is capped halfway between f and the target Nyquist: at 48 kHz with f
            // = 16000 and Q = 1, the edge 25889 becomes 20000, so w3 = 12800 and the width is
            // 7200.
            maxBandWidth = Math.Min(maxBandWidth, parms.Freq + 0.5 * (nyquist - parms.Freq));
            var w3 = parms.Freq * parms.Freq / maxBandWidth;
            // Both gains are read off the reference-rate prototype, one at the lower edge and one
            // at the target rate's Nyquist frequency.
            var gain1 = MagnitudeAt(coeffs, ToAngle(w3, ReferenceSampleRate));
            var gainC = MagnitudeAt(coeffs, ToAngle(nyquist, ReferenceSampleRate));

            // The measured values go in crosswise: GainB is the edge gain, GainC the centre gain
            // and Gain1 the Nyquist gain, while WC and Bandwidth are angles at the target rate.
            var biquadParams = new MultiGainSymmetricalBiquad
            {
                Gain0 = gain0,
                GainB = gain1,
                GainC = centreGain,
                Gain1 = gainC,
                WC = ToAngle(parms.Freq, sampleRate),
                Bandwidth = ToAngle(maxBandWidth - w3, sampleRate)
            };

            return biquadParams.Calculate();
        }

        /// <summary>
        /// Measures the reference-rate prototype at DC, at the cutoff and at the target Nyquist,
        /// then fits a first-order section at the target rate with those three gains.
        /// </summary>
        private static BiquadCoeffs CalculateFirstOrder(BiquadParams parms, double sampleRate)
        {
            BiquadCoeffs coeffs;

            switch (parms.BiquadMode)
            {
                case BiquadMode.FirstOrderLpf:
                    coeffs = BiquadCoeffCalculator.CalcFirstOrderLpfCoeffs(parms, ReferenceSampleRate);
                    break;

                case BiquadMode.FirstOrderHpf:
                    coeffs = BiquadCoeffCalculator.CalcFirstOrderHpfCoeffs(parms, ReferenceSampleRate);
                    break;

                default:
                    Log.TraceEvent(TraceEventType.Error, 0, "'{0}' is not a supported first order type");
                    return null;
            }

            var gain0 = MagnitudeAt(coeffs, 0.0);
            var gainC = MagnitudeAt(coeffs, ToAngle(parms.Freq, ReferenceSampleRate));
            var gain1 = MagnitudeAt(coeffs, ToAngle(0.5 * sampleRate, ReferenceSampleRate));

            var biquadParams = new MultiGainFirstOrderBiquad
            {
                Gain0 = gain0,
                GainC = gainC,
                Gain1 = gain1,
                WC = ToAngle(parms.Freq, sampleRate),
            };

            return biquadParams.Calculate();
        }

        public static BiquadCoeffs CalculateCoeffs(BiquadParams parms,
            BiquadCoeffCalculator.CalculateBiquadCoeffs fallbackCalculator, double? sampleRate = null)
        {
            var biquadSampleRate = sampleRate ?? CurrentSampleRate;
            BiquadCoeffs coeffs = null;

            if (!bypassed)
            {
                if (SymmetricalModes.Contains(parms.BiquadMode))
                {
                    coeffs = CalculateSymmetrical(parms, biquadSampleRate);
                }
                else if (FirstOrderModes.Contains(parms.BiquadMode))
                {
                    coeffs = CalculateFirstOrder(parms, biquadSampleRate);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Unsupported type '{0}'", parms.BiquadMode);
                }
            }

            // Null here covers bypass, an unsupported mode and any failed fit; each case logs a
            // warning and returns the fallback's result for the same parameters and rate.
            if (coeffs == null)
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "Using fallback calculator for {0} Freq={1} Gain={2} Q={3}", parms.BiquadMode, parms.Freq, parms.Gain, parms.Q);
                return fallbackCalculator(parms, biquadSampleRate);
            }

            return coeffs;
        }

        /// <summary>
        /// Gain0 is the DC gain, Gain1 the Nyquist gain and GainC the centre or cutoff gain, as
        /// both Calculate methods reproduce them; WC is in radians per sample.
        /// </summary>
        private abstract class MultiGainBiquad
        {
            protected const double Tolerance = 1E-12;
            public double Gain0 { get; set; }
            public double GainC { get; set; }
            public double Gain1 { get; set; }
            public double WC { get; set; }

            protected abstract bool IsFlat();
            public abstract BiquadCoeffs Calculate();

            public virtual bool IsWellFormed()
            {
                return !double.IsInfinity(Gain0) && !double.IsNaN(Gain0) &&
                       !double.IsInfinity(GainC) && !double.IsNaN(GainC) &&
                       !double.IsInfinity(Gain1) && !double.IsNaN(Gain1);
            }
        }

        private class MultiGainSymmetricalBiquad : MultiGainBiquad
        {
            public double GainB { get; set; }
            public double Bandwidth { get; set; }

            protected override bool IsFlat()
            {
                // The set is flat only if each gain lies within Tolerance of its neighbour in the
                // chain Gain0, Gain1, GainB, GainC.
                return Math.Abs(Gain0 - Gain1) < Tolerance && Math.Abs(Gain1 - GainB) < Tolerance && Math.Abs(GainB - GainC) < Tolerance;

            }

            public override bool IsWellFormed()
            {
                if (base.IsWellFormed() &&
                    !double.IsInfinity(GainB) && !double.IsNaN(GainB))
                {
                    // Requires a strictly monotone chain Gain0, Gain1, GainB, GainC in either
                    // direction; any other set passes only if it is flat. A boost of 1, 1.1, 1.5,
                    // 2 passes, while 1, 0.9, 1.5, 2 fails, so Calculate returns null and the
                    // fallback runs.
                    if (!(Gain0 < Gain1 && Gain1 < GainB && GainB < GainC) &&
                        !(Gain0 > Gain1 && Gain1 > GainB && GainB > GainC))
                    {
                        return IsFlat();
                    }

                    return true;
                }

                return false;
            }

            public override BiquadCoeffs Calculate()
            {
                if (!IsWellFormed())
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, $"Ill-formed MultiGainSymmetricalBiquad: G0={Gain0}, G1={Gain1}, GB={GainB}, GC={GainC}");
                    return null;
                }

                if (IsFlat())
                {
                    return new BiquadCoeffs(0, 0, 0, 0, Gain0);
                }

                // These are squares of the gains under the names as they stand: g04 of Gain0, gB4
                // of GainC, g124 of GainB and gc4 of Gain1. The lines below take absolute
                // differences of them.
                var g04 = Gain0 * Gain0;
                var gB4 = GainC * GainC;
                var g124 = GainB * GainB;
                var gc4 = Gain1 * Gain1;

                var gBg4 = Math.Abs(gB4 - g124);
                var gBg04 = Math.Abs(gB4 - g04);
                var g124g04 = Math.Abs(g124 - g04);
                var gBgG01 = Math.Abs(gB4 - Gain0 * Gain1);
                var gBgc4 = Math.Abs(gB4 - gc4);
                var g124gG01 = Math.Abs(g124 - Gain0 * Gain1);
                var g124gc4 = Math.Abs(g124 - gc4);

                // For non-negative gains, the strict ordering keeps gBg04 and g124gc4 non-zero, so
                // these ratios stay finite. k1 is tan²(WC/2) scaled by a gain ratio, and k2 adds
                // the tangent of half the bandwidth.
                var k1 = Math.Sqrt(gBgc4 / gBg04) * Math.Pow(Math.Tan(this.WC / 2), 2);
                var k2 = (1 + Math.Sqrt(g124g04 / g124gc4) * k1) * Math.Tan(Bandwidth / 2);

                var c1 = g124gc4 * k2 * k2 - 2 * k1 * (g124gG01 - Math.Sqrt(g124g04 * g124gc4));
                var c2 = 2 * k1 * (gBgG01 - Math.Sqrt(gBg04 * gBgc4));

                // A negative sum here makes the square root NaN, so the refit is rejected as null.
                var k11 = Math.Sqrt((c1 + c2) / gBg4);
                var k3 = Math.Sqrt((gB4 * c1 + g124 * c2) / gBg4);
                if (double.IsNaN(k11) || double.IsNaN(k3)) { return null; }

                // With these terms the DC sums are a0 + a1 + a2 = 4·Gain0·k1 over b0 + b1 + b2 =
                // 4·k1, giving a DC gain of Gain0. At Nyquist the alternating sums give 4·Gain1
                // over 4, which is Gain1.
                var a0 = Gain1 + Gain0 * k1 + k3;
                var a1 = -2 * (Gain1 - Gain0 * k1);
                var a2 = Gain1 - k3 + Gain0 * k1;
                var b0 = 1 + k1 + k11;
                var b1 = -2 * (1 - k1);
                var b2 = 1 + k1 - k11;

                return MakeCoeffs(a0, a1, a2, b0, b1, b2);
            }
        }

        private class MultiGainFirstOrderBiquad : MultiGainBiquad
        {
            protected override bool IsFlat()
            {
                // Any single pair within Tolerance counts as flat, so Gain0 = GainC = 1 with Gain1
                // = 0.5 yields a constant gain of 1.
                return Math.Abs(Gain0 - GainC) < Tolerance || Math.Abs(Gain0 - Gain1) < Tolerance || Math.Abs(Gain1 - GainC) < Tolerance;
            }

            public override bool IsWellFormed()
            {
                if (base.IsWellFormed())
                {
                    // Accepts GainC strictly before Gain1 and at or beyond Gain0, in either
                    // direction; an equal Gain0 and GainC then take the flat path in Calculate,
                    // and any other order passes only if flat.
                    if (!(Gain0 <= GainC && GainC < Gain1) &&
                        !(Gain0 >= GainC && GainC > Gain1))
                    {
                        return IsFlat();
                    }

                    return true;
                }

                return false;
            }

            public override BiquadCoeffs Calculate()
            {
                if (!IsWellFormed())
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, $"Ill-formed MultiGainFirstOrderBiquad: G0={Gain0}, G1={Gain1}, GC={GainC}");
                    return null;
                }
                if (IsFlat())
                {
                    return new BiquadCoeffs(0, 0, 0, 0, Gain0);
                }
                var k1 = Math.Tan(WC * 0.5);
                var gC2 = GainC * GainC;
                // k0 makes the gain at WC equal GainC, since |H|² = (Gain0² + k0²t²Gain1²)/(1 +
                // k0²t²) with t = tan(w/2). The ordering keeps the ratio under the root positive.
                var k0 = Math.Sqrt((Gain0 * Gain0 - gC2) / (k1 * k1 * (gC2 - Gain1 * Gain1)));

                // At DC, (a0 + a1)/(b0 + b1) = 2·Gain0/2 = Gain0; at Nyquist, (a0 − a1)/(b0 − b1)
                // = 2·k0·Gain1/(2·k0) = Gain1.
                var a0 = Gain0 + k0 * Gain1;
                var a1 = Gain0 - k0 * Gain1;
                var b0 = 1 + k0;
                var b1 = 1 - k0;

                return MakeCoeffs(a0, a1, 0.0, b0, b1, 0.0);
            }
        }
    }
}
