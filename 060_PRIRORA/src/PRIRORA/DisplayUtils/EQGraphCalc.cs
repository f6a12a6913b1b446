/*
 * Computes the combined frequency response of a chain of biquad stages on a fixed grid of
 * log-spaced frequencies, for plotting as gain in dB, phase in degrees, or both. The constructor
 * builds the grid; each Update takes a new set of stage parameters, recomputes every stage or only
 * the changed ones into per-stage rows, and then folds those rows into the output arrays that
 * GetPlotValueArray copies out. One lock object guards all state, and the private helpers take it
 * again, which works because C# locks are re-entrant for the thread that holds them.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Diagnostics;

namespace PRIRORA.DisplayUtils
{
    public class EQGraphCalc
    {
        internal static readonly PRIRORA.Severity.SeverityTraceSource Logger = new PRIRORA.Severity.SeverityTraceSource(nameof(EQGraphCalc));

        //object to enforce single-threaded access to everything important
        private readonly object lockObject = new object();

        /// <summary>
        /// Inverts the grid spacing and returns the fractional grid index of freq: with 20 to 20000
        /// Hz and 4 points, 200 Hz gives log base 1000 of 10, which is 1/3, times 3, so index 1.
        /// </summary>
        public static double GetFrequencyPoint(double freq, double minFreq, double maxFreq, int numPoints)
        {
            return (Math.Log(freq / minFreq, maxFreq / minFreq)) * (numPoints - 1);
        }

        public EQGraphCalc(double minFreq, double maxFreq, int numPoints, bool plotGain = true, bool plotPhase = false, double maxPlottedPhaseDegrees = 180.0, bool wrapPhase = true)
        {
            doGain = plotGain;
            doPhase = plotPhase;
            maxPlotPhase = maxPlottedPhaseDegrees;
            doWrap = wrapPhase;
            Init(minFreq, maxFreq, numPoints);
        }

        public double MinFreq => minFreq;
        private double minFreq;

        public double MaxFreq => maxFreq;
        private double maxFreq;

        public int NumPoints => numPoints;
        private int numPoints;

        public double MaxPlottedPhaseDegrees => maxPlotPhase;
        private double maxPlotPhase;

        /// <summary>
        /// Setting firstUpdate makes the next Update reallocate the per-stage rows at the new size
        /// even if the stage count is unchanged.
        /// </summary>
        private void Init(double minFreq, double maxFreq, int numPoints)
        {
            lock (lockObject)
            {
                this.minFreq = minFreq;
                this.maxFreq = maxFreq;
                this.numPoints = numPoints;

                freq = new double[this.numPoints];
                CalculateFrequencies();
                firstUpdate = true;

                graphGainsDb = new double[this.numPoints];
                graphPhases = new double[this.numPoints];

                if (graphValueEventArgs != null)
                {
                    Update(graphValueEventArgs);
                }
            }
        }

        //internal indexing arrays
        private double[] freq;

        /// <summary>
        /// doGain and doPhase decide both what CalculateCoefficients computes and whether the
        /// per-stage arrays are allocated; an output that isn't computed stays all zeros.
        /// </summary>
        private bool doGain, doPhase, doWrap;

        private double[] graphGainsDb;
        private double[] graphPhases;

        //internal, persistent arrays for speedy calculations
        private double[,] gains;
        /// <summary>
        /// One row per stage and one column per grid point, holding linear gain and phase in
        /// radians, so one changed stage can be recomputed without touching the others.
        /// </summary>
        private double[,] phases;

        //connection between control and calculations
        private EQGraphValueEventArgs graphValueEventArgs;

        //persistent storage for future incremental updates
        private int numBqs;

        private bool firstUpdate;

        /// <summary>
        /// There are three paths. A full rebuild with reallocation runs when there is no earlier
        /// input, the stage count changed, or Init ran. Only the sample rate changing triggers a
        /// full recompute into the existing arrays, since every omega depends on it. Otherwise only
        /// stages that compare unequal by Equals at the same index are redone; both inputs have the
        /// same count there, so the index is valid in each.
        /// </summary>
        public void Update(EQGraphValueEventArgs graphValueEventArgs)
        {
            lock (lockObject)
            {
                var oldGraphValueEventArgs = this.graphValueEventArgs;
                // The new input goes into the field before any recalculation because FullUpdate
                // and UpdateBiquad read it from there.
                this.graphValueEventArgs = graphValueEventArgs;
                //just do the whole thing if there's a glaring difference, don't bother analysing incremental updates
                if (oldGraphValueEventArgs == null || numBqs != this.graphValueEventArgs.Biquads.Count || firstUpdate)
                {
                    numBqs = this.graphValueEventArgs.Biquads.Count;
                    if (doGain)
                        gains = new double[numBqs, numPoints];
                    if (doPhase)
                        phases = new double[numBqs, numPoints];
                    firstUpdate = false;
                    FullUpdate();
                }
                else if (oldGraphValueEventArgs.SampleRate != this.graphValueEventArgs.SampleRate)
                {
                    FullUpdate();
                }
                else
                {
                    for (var i = 0; i < this.graphValueEventArgs.Biquads.Count; i++)
                    {
                        if (!Equals(oldGraphValueEventArgs.Biquads[i], this.graphValueEventArgs.Biquads[i]))
                        {
                            UpdateBiquad(i);
                        }
                    }
                }

                WriteOutputs();
            }
        }

        /// <summary>True if to make any difference, the GraphValueEventArgs says it's in circuit</summary>
        public bool GraphInCircuit()
        {
            var inCircuit = false;
            if (graphValueEventArgs != null)
            {
                inCircuit = graphValueEventArgs.InCircuit;
            }
            return inCircuit;
        }

        /// <summary>
        /// A copy is returned so a later Update can't alter an array a caller is drawing. Asking
        /// for a quantity that isn't computed logs an error and returns its zeros; an unknown type
        /// returns a new zero array.
        /// </summary>
        public double[] GetPlotValueArray(EQGraphPlotType plotType = EQGraphPlotType.db)
        {
            double[] result;

            lock (lockObject)
            {
                switch (plotType)
                {
                    case EQGraphPlotType.db:
                        result = (double[])graphGainsDb.Clone();
                        if (!doGain)
                        {
                            Logger.TraceEvent(TraceEventType.Error, 0, "Request to plot EQ gain, but gains not being calculated");
                        }
                        break;
                    case EQGraphPlotType.phase:
                        result = (double[])graphPhases.Clone();
                        if (!doPhase)
                        {
                            Logger.TraceEvent(TraceEventType.Error, 0, "Request to plot EQ phase, but phases not being calculated");
                        }
                        break;
                    default:
                        Logger.TraceEvent(TraceEventType.Error, 0, "Don't know how to plot EQ graph as {0}", plotType);
                        result = new double[NumPoints];
                        break;
                }
            }

            return result;
        }

        public double GetPoint(double frequency)
        {
            return GetFrequencyPoint(frequency, minFreq, maxFreq, numPoints);
        }

        /// <summary>
        /// Returns how many grid points one octave spans: 20 to 20000 Hz is about 9.97 octaves, so
        /// with 4 points one octave is about 0.3 points.
        /// </summary>
        public double GetOctaveWidth()
        {
            var totalOctaves = Math.Log(maxFreq / minFreq, 2.0);
            return ((NumPoints - 1) / totalOctaves);
        }

        private void CalculateFrequencies()
        {
            lock (lockObject)
            {
                //spread frequency points logarithmically between minFreq and maxFreq
                var factor = maxFreq / minFreq;
                var numPointsm1 = numPoints - 1;
                for (var j = 0; j < numPoints; j++)
                {
                    // Point j is minFreq times factor to the power j/(n-1), so the first point is
                    // minFreq and the last is maxFreq; 20 to 20000 Hz with 4 points gives 20, 200,
                    // 2000 and 20000.
                    freq[j] = minFreq * Math.Pow(factor, j / (double)numPointsm1);
                }
            }
        }

        private void FullUpdate()
        {
            lock (lockObject)
            {
                for (var i = 0; i < graphValueEventArgs.Biquads.Count; i++)
                {
                    UpdateBiquad(i);
                }
            }
        }

        /// <summary>
        /// Evaluates CoeffE times (1 + A z^-1 + B z^-2) over (1 - C z^-1 - D z^-2) at z = e^(j
        /// omega). Both imaginary parts are kept with the opposite sign and the Atan2 calls negate
        /// them back. Gain is |CoeffE| times the ratio of magnitudes, and a negative CoeffE instead
        /// adds pi to the phase.
        /// </summary>
        private void CalculateCoefficients(double omega, EQGraphValueEventArgs.EQBiquadParams bq, out double gain, out double phase)
        {
            gain = 0.0;
            phase = 0.0;

            var cosOmega = Math.Cos(omega);
            var sinOmega = Math.Sin(omega);
            var cos2Omega = Math.Cos(2.0 * omega);
            var sin2Omega = Math.Sin(2.0 * omega);

            var numeratorReal = 1.0 + bq.CoeffA * cosOmega + bq.CoeffB * cos2Omega;
            var numeratorImag = bq.CoeffA * sinOmega + bq.CoeffB * sin2Omega;
            var denominatorReal = 1.0 - bq.CoeffC * cosOmega - bq.CoeffD * cos2Omega;
            var denominatorImag = -bq.CoeffC * sinOmega - bq.CoeffD * sin2Omega;

            if (doGain)
            {
                gain = Math.Abs(bq.CoeffE) * Math.Sqrt((Math.Pow(numeratorReal, 2.0) + Math.Pow(numeratorImag, 2.0)) / (Math.Pow(denominatorReal, 2.0) + Math.Pow(denominatorImag, 2.0)));
            }

            if (doPhase)
            {
                var numeratorPhase = Math.Atan2(-numeratorImag, numeratorReal);
                var denominatorPhase = Math.Atan2(-denominatorImag, denominatorReal);
                phase = numeratorPhase - denominatorPhase;
                if (bq.CoeffE < 0.0)
                {
                    phase += Math.PI;
                }
            }
        }

        private void UpdateBiquad(int biquadIndex)
        {
            lock (lockObject)
            {
                var bq = graphValueEventArgs.Biquads[biquadIndex];
                var twoPiOverSampleRate = Math.PI * 2.0 / graphValueEventArgs.SampleRate;

                for (var j = 0; j < numPoints; j++)
                {
                    var omega = twoPiOverSampleRate * freq[j];
                    CalculateCoefficients(omega, bq, out var gain, out var phase);

                    if (gains != null) gains[biquadIndex, j] = gain;

                    if (phases != null) phases[biquadIndex, j] = phase;
                }

                // A negative Frequency, or one outside the plotted range, skips this step; otherwise
                // the two grid points either side of the stage frequency may be replaced.
                if (bq.Frequency >= 0.0 && bq.Frequency >= minFreq && bq.Frequency <= maxFreq)
                {
                    // BinarySearch gives the index of an exact hit or the complement of the first
                    // larger element, so insertPoint is the first grid point at or above the stage
                    // frequency and prevFreqIdx is the one below, or -1 at the bottom of the grid.
                    var nearestValueIdx = Array.BinarySearch(freq, bq.Frequency);
                    var insertPoint = nearestValueIdx >= 0 ? nearestValueIdx : ~nearestValueIdx;
                    var prevFreqIdx = insertPoint - 1;

                    // Sampling 0.001 percent either side of the stage frequency lets a narrow peak
                    // or notch that falls between grid points still reach the plot.
                    var lowFreq = twoPiOverSampleRate * bq.Frequency * 0.99999;
                    var highFreq = twoPiOverSampleRate * bq.Frequency * 1.00001;
                    CalculateCoefficients(lowFreq, bq, out var lowGain, out var lowPhase);
                    CalculateCoefficients(highFreq, bq, out var highGain, out var highPhase);

                    if (gains != null)
                    {
                        // A neighbour is replaced only at either end of the grid or where its row
                        // changes direction; index -1 meets neither test, so nothing is written
                        // there.
                        if (IsValueAtIndexInsane(gains, biquadIndex, prevFreqIdx)) gains[biquadIndex, prevFreqIdx] = lowGain;
                        if (IsValueAtIndexInsane(gains, biquadIndex, insertPoint)) gains[biquadIndex, insertPoint] = highGain;
                    }

                    if (phases != null)
                    {
                        if (IsValueAtIndexInsane(phases, biquadIndex, prevFreqIdx)) phases[biquadIndex, prevFreqIdx] = lowPhase;
                        if (IsValueAtIndexInsane(phases, biquadIndex, insertPoint)) phases[biquadIndex, insertPoint] = highPhase;
                    }
                }
            }
        }

        /// <summary>
        /// An interior value is flagged when the row isn't monotonic through it: for 1, 3, 2 the
        /// two comparisons give true and false, so it is flagged, while 1, 2, 3 is not.
        /// </summary>
        private bool IsValueAtIndexInsane(double[,] arrayToCheck, int biquadIndex, int freqIndex)
        {
            var isInsane = false;
            if (freqIndex == 0 || freqIndex == arrayToCheck.GetLength(1) - 1)
            {
                isInsane = true;
            }
            else if (freqIndex >= 1 && freqIndex <= arrayToCheck.GetLength(1) - 2)
            {
                isInsane = (arrayToCheck[biquadIndex, freqIndex - 1] < arrayToCheck[biquadIndex, freqIndex]) !=
                           (arrayToCheck[biquadIndex, freqIndex] < arrayToCheck[biquadIndex, freqIndex + 1]);
            }
            return isInsane;
        }

        /// <summary>
        /// Stage gains multiply at each point before conversion to dB, which equals adding each
        /// stage's dB: gains 2 and 0.5 give 1, so 0 dB. Stage phases add in radians and become
        /// degrees.
        /// </summary>
        private void WriteOutputs()
        {
            lock (lockObject)
            {
                for (var j = 0; j < numPoints; j++)
                {
                    if (gains != null)
                    {
                        var gain = 1.0;
                        for (var biquadIndex = 0; biquadIndex < numBqs; biquadIndex++)
                            gain *= gains[biquadIndex, j];
                        graphGainsDb[j] = 20 * Math.Log10(gain);
                    }

                    if (phases != null)
                    {
                        var phase = 0.0;
                        for (var biquadIndex = 0; biquadIndex < numBqs; biquadIndex++)
                            phase += phases[biquadIndex, j];
                        //Set phase value in degrees
                        graphPhases[j] = (180.0 / Math.PI) * phase;
                    }
                }

                if (phases != null && doWrap)
                {
                    //if plot wrapping is activated, we shift by 2pi as necessary to keep within max bounds
                    DetachAction(graphPhases, maxPlotPhase);
                }
            }
        }

        /// <summary>
        /// Folds each phase into the range from -max to +max. Where neighbouring folded values jump
        /// by more than 1.1 times max, it puts the earlier point on its own rail and the current
        /// one on the opposite rail, so the line runs to the edge instead of across the graph. With
        /// max 180, the values 170 and 190 fold to 170 and -170; that 340 jump turns them into 180
        /// and -180. The array is changed in place.
        /// </summary>
        internal static void DetachAction(double[] graphPhasesValues, double maxPlotPhaseValue)
        {
            double prevPhase = 0.0;
            for (int j = 0; j < graphPhasesValues.Length; j++)
            {
                // C# % keeps the dividend's sign, so -200 % 360 is -200, which the branch below
                // lifts to 160.
                double phase = graphPhasesValues[j] % (2 * maxPlotPhaseValue);
                if (phase > maxPlotPhaseValue)
                {
                    phase -= 2 * maxPlotPhaseValue;
                }
                else if (phase < -maxPlotPhaseValue)
                {
                    phase += 2 * maxPlotPhaseValue;
                }
                // At j 0 the folded value lies within max of the starting 0, so this test fails
                // and j - 1 never goes negative.
                if (Math.Abs(phase - prevPhase) > maxPlotPhaseValue * 1.1)
                {
                    if (prevPhase < 0.0)
                    {
                        graphPhasesValues[j - 1] = -maxPlotPhaseValue;
                        graphPhasesValues[j] = maxPlotPhaseValue;
                    }
                    else
                    {
                        graphPhasesValues[j - 1] = maxPlotPhaseValue;
                        graphPhasesValues[j] = -maxPlotPhaseValue;
                    }
                }
                else
                {
                    graphPhasesValues[j] = phase;
                }
                prevPhase = phase;
            }
        }
    }
}
