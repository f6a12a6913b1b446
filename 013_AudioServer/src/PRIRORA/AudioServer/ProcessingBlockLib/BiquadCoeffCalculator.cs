/*
 * Turns filter settings into the five values of a BiquadCoeffs section. GetCoeffs picks one Calc
 * method per BiquadParams.BiquadMode, GetCoeffsFromPoleZero builds a section from pole and zero
 * angles, and the two Butterworth methods return arrays of sections to cascade. The band-pass and
 * Butterworth code show the layout: A and B are the numerator's z^-1 and z^-2 terms divided by its
 * leading term, C and D are the denominator's terms divided by its leading term and negated, and E
 * is the overall gain. A Calc method given no sampleRate reads the rate from the settings on every
 * call.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public class BiquadCoeffCalculator
    {
        /// <summary>
        /// Has the same signature as the Calc methods that take parameters, so GetCoeffs can pass
        /// one of them to LowSampleRateBiquadCoeffCalculator.CalculateCoeffs.
        /// </summary>
        public delegate BiquadCoeffs CalculateBiquadCoeffs(BiquadParams biquadParams, double? sampleRate = null);

        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("BiquadCoeffs");

        /// <summary>
        /// Holds 37 entries for CalcClarkTeknikQFromGain, one for each 0.5 step of absolute gain
        /// from 0 to 18. The code interpolates linearly between neighbouring entries.
        /// </summary>
        private static readonly double[] QTable = new double[]
        {
            0.7, 0.7, 0.75, 0.873, 1.051, 1.266, 1.5, 1.738, 1.977, 2.222, 2.472, 2.731, 3, 3.281, 3.578, 3.895, 4.235, 4.602, 5,
            5.432, 5.895, 6.387, 6.904, 7.442, 8, 8.574, 9.166, 9.777, 10.411, 11.067, 11.75, 12.46, 13.201, 13.973, 14.779, 15.62, 16.5
        };

        // There should probably be a better way of getting this from the audio hardware
        private static double CurrentSampleRate
        {
            get
            {
                // The rate is read again on every access and never cached. GetCoeffs reads it for
                // the low-rate check only when the caller's flag is true, because &&
                // short-circuits.
                return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
            }
        }


        public static BiquadCoeffs GetCoeffs(BiquadParams biquadParams, bool useLowSampleRateBiquadCoeffCalculator = false)
        {
            // The low-rate path needs both the caller's request and a current rate below 96000.
            // For example, a request at 48000 keeps the flag true, while a request at 96000 turns
            // it false.
            useLowSampleRateBiquadCoeffCalculator = useLowSampleRateBiquadCoeffCalculator && CurrentSampleRate < 96000;

            BiquadCoeffs retCoeffs;

            // Eight modes honour the low-rate flag: parametric, notch, both first-order filters,
            // const-Q, band-pass, band-stop and the table-Q parametric. Shelves, second-order HPF
            // and LPF, and the all-pass modes always use the settings rate.
            switch (biquadParams.BiquadMode)
            {
                case BiquadMode.Flat:
                    retCoeffs = CalcFlatCoeffs();
                    break;
                case BiquadMode.LowShelve:
                    retCoeffs = CalcLowShelfCoeffs(biquadParams);
                    break;
                case BiquadMode.HighShelve:
                    retCoeffs = CalcHighShelfCoeffs(biquadParams);
                    break;
                case BiquadMode.Parametric:
                    retCoeffs = useLowSampleRateBiquadCoeffCalculator
                        ? LowSampleRateBiquadCoeffCalculator.CalculateCoeffs(biquadParams, CalcParametricCoeffs)
                        : CalcParametricCoeffs(biquadParams);
                    break;
                case BiquadMode.Notch:
                    retCoeffs = useLowSampleRateBiquadCoeffCalculator
                        ? LowSampleRateBiquadCoeffCalculator.CalculateCoeffs(biquadParams, CalcNotchCoeffs)
                        : CalcNotchCoeffs(biquadParams);
                    break;
                case BiquadMode.FirstOrderHpf:
                    retCoeffs = useLowSampleRateBiquadCoeffCalculator
                        ? LowSampleRateBiquadCoeffCalculator.CalculateCoeffs(biquadParams, CalcFirstOrderHpfCoeffs)
                        : CalcFirstOrderHpfCoeffs(biquadParams);
                    break;
                case BiquadMode.FirstOrderLpf:
                    retCoeffs = useLowSampleRateBiquadCoeffCalculator
                        ? LowSampleRateBiquadCoeffCalculator.CalculateCoeffs(biquadParams, CalcFirstOrderLpfCoeffs)
                        : CalcFirstOrderLpfCoeffs(biquadParams);
                    break;
                case BiquadMode.SecondOrderHpf:
                    retCoeffs = CalcSecondOrderHpfCoeffs(biquadParams);
                    break;
                case BiquadMode.SecondOrderLpf:
                    retCoeffs = CalcSecondOrderLpfCoeffs(biquadParams);
                    break;
                case BiquadMode.ConstQParametric:
                    retCoeffs = useLowSampleRateBiquadCoeffCalculator
                        ? LowSampleRateBiquadCoeffCalculator.CalculateCoeffs(biquadParams, CalcConstQParametricCoeffs)
                        : CalcConstQParametricCoeffs(biquadParams);
                    break;
                case BiquadMode.FirstOrderAllPass:
                    retCoeffs = CalcFirstOrderAllPassCoeffs(biquadParams);
                    break;
                case BiquadMode.SecondOrderAllPass:
                    retCoeffs = CalcSecondOrderAllPassCoeffs(biquadParams);
                    break;
                case BiquadMode.SecondOrderBandPass:
                    retCoeffs = useLowSampleRateBiquadCoeffCalculator
                        ? LowSampleRateBiquadCoeffCalculator.CalculateCoeffs(biquadParams, CalcSecondOrderBandPassCoeffs)
                        : CalcSecondOrderBandPassCoeffs(biquadParams);
                    break;
                case BiquadMode.SecondOrderBandStop:
                    retCoeffs = useLowSampleRateBiquadCoeffCalculator
                        ? LowSampleRateBiquadCoeffCalculator.CalculateCoeffs(biquadParams, CalcSecondOrderBandStopCoeffs)
                        : CalcSecondOrderBandStopCoeffs(biquadParams);
                    break;
                case BiquadMode.KlarkTeknikParametric:
                    retCoeffs = useLowSampleRateBiquadCoeffCalculator
                        ? LowSampleRateBiquadCoeffCalculator.CalculateCoeffs(biquadParams, CalcKlarkTeknikParametricCoeffs)
                        : CalcKlarkTeknikParametricCoeffs(biquadParams);
                    break;
                // An unknown mode logs an error and returns a default BiquadCoeffs. Its E of 1 and
                // zero A to D give the same pass-through as Flat.
                default:
                    Trace.TraceEvent(TraceEventType.Error, 0, "BiquadCoeffCalculator called with unsupported EQ Type {0}", biquadParams.BiquadMode);
                    retCoeffs = new BiquadCoeffs();
                    break;
            }
            
            // Diagnostics - disable for faster execution
            Trace.TraceEvent(TraceEventType.Verbose, 0, "BiquadCoeffs called with Type {0}, Gain {1}, Freq {2}, Q {3}.\nReturning coeffs {4} {5} {6} {7} {8}",
                                biquadParams.BiquadMode, biquadParams.Gain, biquadParams.Freq, biquadParams.Q, retCoeffs.CoeffA, retCoeffs.CoeffB, retCoeffs.CoeffC, retCoeffs.CoeffD, retCoeffs.CoeffE);

            return retCoeffs;
        }

        /// <summary>
        /// Sets the poles from p = tan(Omega)cos(Theta) + 1/cos(Omega) and s =
        /// tan(Omega)sin(Theta), so the denominator 1 - 2p z^-1 + r z^-2 has roots p ± js. z and u
        /// place the zeros the same way. NumPoleZeroPairs 1 uses only the real parts and
        /// NumPoleZeroPairs 2 uses the full pair. Any count other than 1 or 2 leaves a pass-through
        /// section.
        /// </summary>
        public static BiquadCoeffs GetCoeffsFromPoleZero(BiquadPoleZero biquadPoleZero)
        {
            var biquadCoeffs = new BiquadCoeffs();
            
            // Holds the secant, 1/cos; the same variable is reassigned for ZeroOmega further down.
            double cosw0 = 1.0 / Math.Cos(biquadPoleZero.PoleOmega);
            double tanw0 = Math.Tan(biquadPoleZero.PoleOmega);

            double p = tanw0 * Math.Cos(biquadPoleZero.PoleTheta) + cosw0;
            double q = 2 * p;

            double s = tanw0 * Math.Sin(biquadPoleZero.PoleTheta);

            double r = p * p + s * s;

            cosw0 = (1.0 / Math.Cos(biquadPoleZero.ZeroOmega));
            tanw0 = Math.Tan(biquadPoleZero.ZeroOmega);

            double z = tanw0 * Math.Cos(biquadPoleZero.ZeroTheta) + cosw0;
            double t = 2 * z;

            double u = tanw0 * Math.Sin(biquadPoleZero.ZeroTheta);

            double v = z * z + u * u;

            switch (biquadPoleZero.NumPoleZeroPairs)
            {
                case 0:
                    biquadCoeffs.CoeffA = 0;
                    biquadCoeffs.CoeffB = 0;
                    biquadCoeffs.CoeffC = 0;
                    biquadCoeffs.CoeffD = 0;
                    biquadCoeffs.CoeffE = 1;
                    break;

                case 1:
                    biquadCoeffs.CoeffA = -z;
                    biquadCoeffs.CoeffB = 0;
                    biquadCoeffs.CoeffC = p;
                    biquadCoeffs.CoeffD = 0;
                    // At z = 1 the section equals E(1 - z)/(1 - p), so this E makes the gain at DC
                    // exactly one.
                    biquadCoeffs.CoeffE = (1 - p) / (1 - z);
                    break;

                case 2:
                    biquadCoeffs.CoeffA = - t;
                    biquadCoeffs.CoeffB = v;
                    biquadCoeffs.CoeffC = q;
                    biquadCoeffs.CoeffD = -r;
                    // At z = 1 the numerator sums to 1 - t + v and the denominator to 1 - q + r,
                    // so this ratio again gives unity DC gain.
                    biquadCoeffs.CoeffE = (1 - q + r) / (1 - t + v);
                    break;
            }

            return biquadCoeffs;
        }

        internal static BiquadCoeffs CalcFlatCoeffs()
        {
            return new BiquadCoeffs(0, 0, 0, 0, 1);
        }

        /// <summary>
        /// K = 2·fs·tan(π·f/fs), so oneOverSampleRate·K is 2·tan(π·f/fs). This makes a equal to
        /// 1/tan² and beta equal to sqrt(vo)/(Q·tan), where vo = 10^(gain/40). The numerator
        /// (leading term a + beta + vo) and the denominator (leading term av + beta + 1) are
        /// normalised separately. At 0 dB, vo is 1, C = -A, D = -B and E = 1, so the signal passes
        /// unchanged.
        /// </summary>
        internal static BiquadCoeffs CalcLowShelfCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            var currentSampleRate = sampleRate ?? CurrentSampleRate;

            double oneOverSampleRate = 1 / currentSampleRate;

            double vo = Math.Pow(10, biquadParams.Gain / 40);
            double K = 2 * currentSampleRate * Math.Tan(Math.PI * biquadParams.Freq * oneOverSampleRate);
            double beta = 2 * Math.Sqrt(vo) / (biquadParams.Q * oneOverSampleRate * K);
            double a = 4 / Math.Pow(oneOverSampleRate * K, 2);
            double av = a * vo;

            double a0 = a + beta + vo;
            double a0Reciprocal = 1 / (av + beta + 1);
            double a1 = 2 * (vo - a) / a0;
            double a2 = (a - beta + vo) / a0;
            double b1 = 2 * (av - 1) * a0Reciprocal;
            double b2 = (beta - av - 1) * a0Reciprocal;
            double b0 = vo * a0 * a0Reciprocal;

            return new BiquadCoeffs(a1, a2, b1, b2, b0);
        }

        /// <summary>
        /// The numerator and denominator polynomials trade places compared with the low shelf,
        /// while E is still vo times the numerator's leading term over the denominator's. The 0 dB
        /// pass-through case holds here too.
        /// </summary>
        internal static BiquadCoeffs CalcHighShelfCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            var currentSampleRate = sampleRate ?? CurrentSampleRate;

            double oneOverSampleRate = 1 / currentSampleRate;

            double vo = Math.Pow(10, biquadParams.Gain / 40);
            double K = 2 * currentSampleRate * Math.Tan(Math.PI * biquadParams.Freq * oneOverSampleRate);
            double beta = 2 * Math.Sqrt(vo) / (biquadParams.Q * oneOverSampleRate * K);
            double a = 4 / Math.Pow(oneOverSampleRate * K, 2);
            double av = a * vo;

            double a0 = av + beta + 1;
            double a0Reciprocal = 1 / (a + beta + vo);
            double a1 = 2 * (1 - av) / a0;
            double a2 = (av - beta + 1) / a0;
            double b1 = 2 * (a - vo) * a0Reciprocal;
            double b2 = (beta - a - vo) * a0Reciprocal;
            double b0 = vo * a0 * a0Reciprocal;

            return new BiquadCoeffs(a1, a2, b1, b2, b0);
        }

        /// <summary>
        /// Peaking section with vo = 10^(gain/20); KK reduces to 1/tan²(π·f/fs) and KQ to
        /// 1/(q·tan). The numerator and denominator share the 2 - 2KK middle term and differ only
        /// in the KQ terms, so 0 dB gives pass-through.
        /// </summary>
        internal static BiquadCoeffs CalcParametricCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            double currentSampleRate, oneOverSampleRate;

            if (sampleRate == null)
            {
                // sample rate from the UI
                currentSampleRate = CurrentSampleRate;
                oneOverSampleRate = 1 / currentSampleRate;
            }
            else
            {
                currentSampleRate = sampleRate.Value;
                oneOverSampleRate = 1 / currentSampleRate;
            }

            double vo = Math.Pow(10, biquadParams.Gain / 20);
            double q = biquadParams.Q;

            // if cut, multiply Q by Vo
            if (biquadParams.Gain < 0)
            {
                // For a cut, the denominator gets the scaled KQ and the numerator the unscaled
                // one. This is exactly the boost of the same size with numerator and denominator
                // swapped. For example, -6 dB (vo ≈ 0.5) turns a Q of 2 into about 1.
                q *= vo;
            }
            double K = 2 * currentSampleRate * Math.Tan(Math.PI * biquadParams.Freq * oneOverSampleRate);
            double KK = 4 * Math.Pow(currentSampleRate / K, 2);
            double KQ = 2 * currentSampleRate / (K * q);

            double KKpKQp1Reciprocal = 1 / (KK + KQ + 1);
            // Holds the ratio of the numerator's leading term to the denominator's, and this ratio
            // becomes E. Dividing by it leaves denomReciprocal equal to 1/(KK + KQ·vo + 1), which
            // normalises A and B.
            double KKKQKKmKQpDenomReciprocal = (KK + (KQ * vo) + 1) * KKpKQp1Reciprocal;
            double denomReciprocal = KKpKQp1Reciprocal / KKKQKKmKQpDenomReciprocal;

            double a1 = (2 - (2 * KK)) * denomReciprocal;
            double a2 = (KK - (KQ * vo) + 1) * denomReciprocal;
            double b1 = ((2 * KK) - 2) * KKpKQp1Reciprocal;
            double b2 = (KQ - KK - 1) * KKpKQp1Reciprocal;
            double b0 = KKKQKKmKQpDenomReciprocal;

            return new BiquadCoeffs(a1, a2, b1, b2, b0);
        }

        /// <summary>
        /// The numerator (KK + 1) + 2(1 - KK)z^-1 + (KK + 1)z^-2 is symmetric, so B is the literal
        /// 1. The locals a2, b1 and b0 hold C, D and E.
        /// </summary>
        internal static BiquadCoeffs CalcNotchCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            double currentSampleRate, oneOverSampleRate;

            if (sampleRate == null)
            {
                // sample rate from the UI
                currentSampleRate = CurrentSampleRate;
                oneOverSampleRate = 1 / currentSampleRate;
            }
            else
            {
                currentSampleRate = sampleRate.Value;
                oneOverSampleRate = 1 / currentSampleRate;
            }
            double K = 2 * currentSampleRate * Math.Tan(Math.PI * biquadParams.Freq * oneOverSampleRate);
            double KK = 4 / Math.Pow(oneOverSampleRate * K, 2);
            double KQ = 2 /(biquadParams.Q * oneOverSampleRate * K);

            double denomReciprocal = 1 / (KK + KQ + 1);
            double a1 = 2 * (1 - KK) / (KK + 1);
            double a2 = -(2 * (1 - KK)) * denomReciprocal;
            double b1 = -(KK - KQ + 1) * denomReciprocal;
            double b0 = (KK + 1) * denomReciprocal;

            return new BiquadCoeffs(a1, 1, a2, b1, b0);
        }

        /// <summary>
        /// One-pole high-pass with numerator 1 - z^-1 and pole alpha = e^(-2π·f/fs). At Nyquist (z
        /// = -1) the section is E·2/(1 + alpha), so this E gives unity gain there.
        /// </summary>
        internal static BiquadCoeffs CalcFirstOrderHpfCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            // sample rate from the UI
            double oneOverSampleRate = sampleRate == null ? 1 / CurrentSampleRate : 1 / sampleRate.Value;

            double alpha = Math.Exp(-2 * Math.PI * biquadParams.Freq * oneOverSampleRate);
            double b1 = alpha;
            double b0 = (1 + alpha) / 2;

            return new BiquadCoeffs(-1, 0, b1, 0, b0);
        }

        /// <summary>
        /// E = 1 - alpha cancels the denominator 1 - alpha at z = 1, giving unity gain at DC.
        /// </summary>
        internal static BiquadCoeffs CalcFirstOrderLpfCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            // sample rate from the UI
            double oneOverSampleRate = sampleRate == null ? 1 / CurrentSampleRate : 1 / sampleRate.Value;

            double alpha = Math.Exp(-2 * Math.PI * biquadParams.Freq * oneOverSampleRate);
            double b1 = alpha;
            double b0 = 1 - alpha;

            return new BiquadCoeffs(0, 0, b1, 0, b0);
        }


        /// <summary>
        /// The numerator is KK(1 - 2z^-1 + z^-2), so A and B are fixed at -2 and 1, and E is KK
        /// over the denominator's leading term. The locals a1, a2 and b1 hold C, D and E.
        /// </summary>
        internal static BiquadCoeffs CalcSecondOrderHpfCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            var currentSampleRate = sampleRate ?? CurrentSampleRate;

            double oneOverSampleRate = 1 / currentSampleRate;
            double K = 2 * currentSampleRate * Math.Tan(Math.PI * biquadParams.Freq * oneOverSampleRate);
            double KK = 4 / (Math.Pow(oneOverSampleRate, 2) * Math.Pow(K, 2));
            double KQ = 2 / (biquadParams.Q * oneOverSampleRate * K);

            double denomReciprocal = 1 / (KK + KQ + 1);

            double a1 = (-2 * (1 - KK)) * denomReciprocal;
            double a2 = -(KK - KQ + 1) * denomReciprocal;
            double b1 = KK * denomReciprocal;

            return new BiquadCoeffs(-2, 1, a1, a2, b1);
        }

        /// <summary>
        /// The numerator 1 + 2z^-1 + z^-2 sums to 4 at DC, and the normalised denominator sums to
        /// 4/(KK + KQ + 1), so E = 1/(KK + KQ + 1) gives unity DC gain.
        /// </summary>
        internal static BiquadCoeffs CalcSecondOrderLpfCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            var currentSampleRate = sampleRate ?? CurrentSampleRate;

            double oneOverSampleRate = 1 / currentSampleRate;
            double K = 2 * currentSampleRate * Math.Tan(Math.PI * biquadParams.Freq * oneOverSampleRate);
            double KK = 4 / (Math.Pow(oneOverSampleRate, 2) * Math.Pow(K, 2));
            double KQ = 2 / (biquadParams.Q * oneOverSampleRate * K);

            double denomReciprocal = 1 / (KK + KQ + 1);

            double a1 = (-2 * (1 - KK)) * denomReciprocal;
            double a2 = -(KK - KQ + 1) * denomReciprocal;
            double b1 = denomReciprocal;

            return new BiquadCoeffs(2, 1, a1, a2, b1);
        }
        /// <summary>
        /// Uses sin and cos of w = 2π·f/fs directly, with no tan prewarp. This yields A = 0, B = -1
        /// and E = alpha/(1 + alpha).
        /// </summary>
        internal static BiquadCoeffs CalcSecondOrderBandPassCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            // sample rate from the UI
            double oneOverSampleRate = sampleRate == null ? 1 / CurrentSampleRate : 1 / sampleRate.Value;

            double w = 2 * Math.PI * (biquadParams.Freq * oneOverSampleRate);
            double alpha = Math.Sin(w) / (2 * biquadParams.Q);

            double b0 = alpha;
            double b1 = 0;
            double b2 = -alpha;
            double a0 = 1 + alpha;
            double a1 = -2 * Math.Cos(w);
            double a2 = 1 - alpha;

            // Numerator terms are divided by b0; denominator terms are divided by a0 and negated.
            double normalizedB1 = (b1 / b0);
            double normalizedB2 = (b2 / b0);
            double normalizedA1 = (-a1 / a0);
            double normalizedA2 = (-a2 / a0);
            double gain = (b0 / a0);


            return new BiquadCoeffs(normalizedB1, normalizedB2, normalizedA1, normalizedA2, gain);
        }

        /// <summary>
        /// The numerator 1 - 2cos(w)z^-1 + z^-2 shares its middle term with the denominator, so A =
        /// -2cos(w), B = 1 and E = 1/(1 + alpha).
        /// </summary>
        internal static BiquadCoeffs CalcSecondOrderBandStopCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            // sample rate from the UI
            double oneOverSampleRate = sampleRate == null ? 1 / CurrentSampleRate : 1 / sampleRate.Value;

            double w = 2 * Math.PI * (biquadParams.Freq * oneOverSampleRate);
            double alpha = Math.Sin(w) / (2 * biquadParams.Q);

            double b0 = 1;
            double b1 = -2 * Math.Cos(w);
            double b2 = 1;
            double a0 = 1 + alpha;
            double a1 = -2 * Math.Cos(w);
            double a2 = 1 - alpha;

            double normalizedB1 = (b1 / b0);
            double normalizedB2 = (b2 / b0);
            double normalizedA1 = (-a1 / a0);
            double normalizedA2 = (-a2 / a0);
            double gain = (b0 / a0);

            return new BiquadCoeffs(normalizedB1, normalizedB2, normalizedA1, normalizedA2, gain);
        }

        /// <summary>
        /// FindScaleFactor turns the requested Q into a ratio factor with maxGain fixed at 12, and
        /// CalcQFromGain then turns that factor and the actual gain into the Q used.
        /// CalcParametricCoeffs still scales that Q by vo for cuts, and it never reads the copied
        /// mode.
        /// </summary>
        internal static BiquadCoeffs CalcConstQParametricCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            double Qf = FindScaleFactor(12, biquadParams.Q);
            double Qg = CalcQFromGain(Qf, biquadParams.Gain);
            BiquadParams newBiquadParams = new BiquadParams(biquadParams.BiquadMode, biquadParams.Freq, biquadParams.Gain, Qg);
            return CalcParametricCoeffs(newBiquadParams, sampleRate);
        }

        /// <summary>
        /// Solves Alpha·x² + Beta·x + Alpha = 0 for x. val1 is Alpha again, so the discriminant is
        /// Beta² - 4·Alpha². It returns log2(x), written as 2·log2(√x), or 1 when the discriminant
        /// is not positive.
        /// </summary>
        private static double FindScaleFactor(double maxGain, double q)
        {
            double ratioFactor = 1;
            double B = Math.Pow(10, Math.Abs(maxGain) / 20);
            double Alpha = 2 - Math.Pow(B, 2);
            double Beta = (Math.Pow(B, 2) * (1 / Math.Pow(q, 2))) + (2 * Math.Pow(B, 2)) - 4;
            double val1 = Alpha;
            double val2 = (Math.Pow(Beta, 2) - (4 * Alpha * val1));

            // Is the discriminant with real number solutions?
            if (val2 > 0)
            {
                double scaleFactor = Math.Sqrt((-Beta - Math.Sqrt(val2)) / (2 * Alpha));
                // ratioFactor = 2 * log2(Scale Factor) where Log2(x) = Log(x) / Log(2)
                ratioFactor = 2 * (Math.Log(scaleFactor) / Math.Log(2));
            }
            else
            {
                ratioFactor = 1;
            }

            return ratioFactor;
        }        

        /// <summary>
        /// 2^(ratioFactor/2) recovers the scale factor, and Q = 1/√scaling. |gain| has a floor of
        /// 3.5, so 0 dB and small gains all get the Q for 3.5. With ratioFactor 1, the fallback,
        /// scaling reduces to 1/2 - 1/vGain², which the floor keeps positive (10^0.35 ≈ 2.24 &gt;
        /// 2).
        /// </summary>
        private static double CalcQFromGain(double ratioFactor, double gain)
        {
            double q = 1;
            gain = Math.Abs(gain);
            if (gain < 3.5)
                gain = 3.5;

            double vGain = Math.Pow(10, gain / 20);
            double ratio = Math.Pow(2, ratioFactor / 2);
            double vGainSquared = vGain * vGain;
            double ratioSquared = ratio * ratio;

            double scaling = ((vGainSquared - 2) / ratioSquared - (2 - vGainSquared) * ratioSquared + 4 - 2 * vGainSquared) / vGainSquared;

            if (scaling > 0)
                q = Math.Sqrt(1 / scaling);
            else
            {
                q = 1;
            }

            return q;
        }

        /// <summary>
        /// KO reduces to 1/tan(π·f/fs). With c = (KO - 1)/(KO + 1), E = c, A = -1/c and C = c, so
        /// the section is (c - z^-1)/(1 - c·z^-1), a mirrored all-pass.
        /// </summary>
        internal static BiquadCoeffs CalcFirstOrderAllPassCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            var currentSampleRate = sampleRate ?? CurrentSampleRate;

            double oneOverSampleRate = 1 / currentSampleRate;
            double K = 2 * currentSampleRate * Math.Tan(Math.PI * biquadParams.Freq * oneOverSampleRate);
            double KO = 2 * currentSampleRate / K;

            double b0 = KO - 1;
            double b1 = -(KO + 1);
            double gain = b0 / -b1;
            double a0 = b1 / b0;
            double a1 = b0 / -b1;

            return new BiquadCoeffs(a0, 0, a1, 0, gain);
        }

        /// <summary>
        /// The numerator b2 + b1·z^-1 + a0·z^-2 is the denominator reversed, as an all-pass needs.
        /// A and B are divided by b2, C and D by a0, and E = b2/a0 is held in a0Recip.
        /// </summary>
        internal static BiquadCoeffs CalcSecondOrderAllPassCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            var currentSampleRate = sampleRate ?? CurrentSampleRate;

            double oneOverSampleRate = 1 / currentSampleRate;
            double K = 2 * currentSampleRate * Math.Tan(Math.PI * biquadParams.Freq * oneOverSampleRate);
            double KK = 4 * Math.Pow(currentSampleRate / K, 2);
            double KOverQ = 2 * currentSampleRate / (K * biquadParams.Q);

            double b2 = KK - KOverQ + 1;
            double b1 = 2 - 2 * KK;
            double a0 = KK + KOverQ + 1;
            double a0Recip = b2 / a0;
            double a1 = b1 / b2;
            double a2 = a0 / b2;
            double b1Normalized = -b1 / a0;
            double b2Normalized = -b2 / a0;

            return new BiquadCoeffs(a1, a2, b1Normalized, b2Normalized, a0Recip);
        }


        /// <summary>
        /// The caller's Q is ignored and replaced by a Q looked up from the gain alone; the result
        /// then goes through the ordinary parametric calculation.
        /// </summary>
        internal static BiquadCoeffs CalcKlarkTeknikParametricCoeffs(BiquadParams biquadParams, double? sampleRate = null)
        {
            double Q = CalcClarkTeknikQFromGain(biquadParams.Gain);
            BiquadParams newBiquadParams = new BiquadParams(biquadParams.BiquadMode, biquadParams.Freq, biquadParams.Gain, Q);
            return CalcParametricCoeffs(newBiquadParams, sampleRate);
        }

        /// <summary>
        /// The sign of gain is dropped, so a cut and a boost of equal size share a Q. For example,
        /// 3.25 gives index 6 and fraction 0.25, which weights QTable[6] and QTable[7] 0.5 each.
        /// </summary>
        private static double CalcClarkTeknikQFromGain(double gain)
        {
            double absGain = Math.Abs(gain);
            // Below 18 the index is at most 35, so index + 1 stays inside the table.
            if (absGain < 18)
            {
                int index = (int)(absGain / 0.5);
                double fraction = absGain - 0.5 * index;
                return (1 - 2 * fraction) * QTable[index] + 2 * fraction * QTable[index + 1];
            }
            else if (absGain == 18)
            {
                return QTable[36];
            }
            else
            {
                // Above 18, and also for NaN, which fails both comparisons, the method logs an
                // error and returns the same value as QTable[36].
                Trace.TraceEvent(TraceEventType.Error, 0, "CalcClarkTeknikQFromGain: Gain {0} too large", gain);
                return 16.5;
            }
        }

        /// <summary>
        /// Builds order/2 second-order sections, plus a first-order last section when order is odd
        /// (order 5 gives three), using C = cot(w0/2). Order 0 yields an empty array. The method
        /// always uses the settings rate.
        /// </summary>
        public static BiquadCoeffs[] CalcLowPassButterworthCoeffs(int order, double freq)
        {
            // get radians per sample
            double w0 = 2 * Math.PI * freq / CurrentSampleRate;
            bool evenOrder = (order % 2) == 0;
            int numPoleZeroPairs = evenOrder ? (order/2) : (order + 1)/2;
            BiquadCoeffs[] coeffsVect = new BiquadCoeffs[numPoleZeroPairs];
            // At freq = fs/4, w0 = π/2 and C = 1, so the first-order section's denominator becomes
            // 2 + 0·z^-1.
            double C = 1 / Math.Tan(0.5 * w0);
            for (int i = 0; i < numPoleZeroPairs; ++i)
            {
                double a0;
                double a1;
                double a2;
                double b0;
                double b1;
                double b2;
                if (!evenOrder && (i == (numPoleZeroPairs - 1)))
                {
                    a0 = 1;
                    a1 = 1;
                    a2 = 0;
                    b0 = 1 + C;
                    b1 = 1 - C;
                    b2 = 0;
                }
                else
                {
                    // Gives the pole angle of pair i; for example, order 4 gives 5π/8 and 7π/8.
                    // The angle lies between π/2 and π, so its cosine is negative.
                    double theta = Math.PI * (2 * i + order + 1) / (2 * order);
                    double cSquared = C * C;
                    double cTimesConstant = 2 * C * Math.Cos(theta);
                    a0 = 1;
                    a1 = 2;
                    a2 = 1;
                    b0 = 1 + cSquared - cTimesConstant;
                    b1 = 2 - 2 * cSquared;
                    b2 = 1 + cSquared + cTimesConstant;
                }
                // Here a0 to a2 form the numerator and b0 to b2 the denominator. Their sums at z =
                // 1 make E give each section unity DC gain.
                double peakGain = (b0 + b1 + b2) / (a0 + a1 + a2);
                coeffsVect[i] = new BiquadCoeffs(a1 / a0, a2 / a0, -b1 / b0, -b2 / b0, peakGain * a0 / b0);
            }
            return coeffsVect;
        }

        /// <summary>
        /// Like the low-pass, but the numerators alternate in sign and are scaled by C² (or C).
        /// peakGain is taken at z = -1, so each section has unity gain at Nyquist.
        /// </summary>
        public static BiquadCoeffs[] CalcHighPassButterworthCoeffs(int order, double freq)
        {
            // get radians per sample
            double w0 = 2 * Math.PI * freq / CurrentSampleRate;
            bool evenOrder = (order % 2) == 0;
            int numPoleZeroPairs = evenOrder ? (order / 2) : (order + 1) / 2;
            BiquadCoeffs[] coeffsVect = new BiquadCoeffs[numPoleZeroPairs];
            double C = 1 / Math.Tan(0.5 * w0);
            for (int i = 0; i < numPoleZeroPairs; ++i)
            {
                double a0;
                double a1;
                double a2;
                double b0;
                double b1;
                double b2;
                if (!evenOrder && (i == (numPoleZeroPairs - 1)))
                {
                    a0 = C;
                    a1 = -C;
                    a2 = 0;
                    b0 = 1 + C;
                    b1 = 1 - C;
                    b2 = 0;
                }
                else
                {
                    double theta = Math.PI * (2 * i + order + 1) / (2 * order);
                    double cSquared = C * C;
                    double cTimesConstant = 2 * C * Math.Cos(theta);
                    a0 = cSquared;
                    a1 = -2 * cSquared;
                    a2 = cSquared;
                    b0 = 1 + cSquared - cTimesConstant;
                    b1 = 2 - 2 * cSquared;
                    b2 = 1 + cSquared + cTimesConstant;
                }
                double peakGain = (b0 - b1 + b2) / (a0 - a1 + a2);
                coeffsVect[i] = new BiquadCoeffs(a1 / a0, a2 / a0, -b1 / b0, -b2 / b0, peakGain * a0 / b0);
            }
            return coeffsVect;
        }
    }
}
