/*
 * Builds a normalized plot shape for the function generator's current output and raises
 * GraphChanged after every rebuild. Each setter stores a value only when it differs, and rebuilds
 * only when the current function type uses that value. UpdatePlotValues picks the shape by
 * function type, in fractions of the graph's gain span. Tone types get a two-cycle sine and white
 * noise a rising line. Pink noise gets a flat line, dropped to -1.0 outside the band when
 * band-pass is on. GetPlotValues hands out a copy along with whether the shape can be filled.
 */
using PRIRORA.UtilsLib;
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    public class FuncGenPlusGraphCalc
    {
        private event EventHandler graphChangedEventHandler;

        private readonly double[] plotValues;

        private readonly double minDisplayFreqHz;
        private readonly double maxDisplayFreqHz;

        private readonly double minGraphGainDb;
        private readonly double maxGraphGainDb;

        private readonly double decadeDisplayRangeOct;

        private double gainDb;
        private GeneratorFunction functionType;
        private double toneFreqHz;
        private bool bandPassEnable;
        private double bpCentreFreqHz;
        private double bpBandwidthOct;

        private double bpCentreFreqRangeMinHz;
        private double bpCentreFreqRangeMaxHz;

        public FuncGenPlusGraphCalc(int numPlotValues, double minDisplayFreqHz, double maxDisplayFreqHz, double minGraphGainDb, double maxGraphGainDb)
        {
            plotValues = new double[numPlotValues];
            this.minDisplayFreqHz = minDisplayFreqHz;
            this.maxDisplayFreqHz = maxDisplayFreqHz;
            this.minGraphGainDb = minGraphGainDb;
            this.maxGraphGainDb = maxGraphGainDb;

            // Three times the number of octaves in the display range; 20 to 20000 Hz gives about
            // 29.9. White noise uses it as the dB its line drops from the right end to the left
            // end.
            decadeDisplayRangeOct = 3 * Math.Log(maxDisplayFreqHz / minDisplayFreqHz) / Math.Log(2);

            UpdatePlotValues();
        }

        public double GainDb
        {
            get => gainDb;
            set
            {
                if (!gainDb.Equals(value))
                {
                    gainDb = value;
                    UpdatePlotValues();
                }
            }
        }

        public GeneratorFunction FunctionType
        {
            get => functionType;
            set
            {
                if (functionType != value)
                {
                    functionType = value;
                    UpdatePlotValues();
                }
            }
        }

        public double ToneFreqHz
        {
            get => toneFreqHz;
            set
            {
                if (!toneFreqHz.Equals(value))
                {
                    toneFreqHz = value;
                    if (functionType == GeneratorFunction.Generate1KTone || functionType == GeneratorFunction.GenerateVariableTone)
                    {
                        UpdatePlotValues();
                    }
                }
            }
        }

        public bool BandPassInState
        {
            get => bandPassEnable;
            set
            {
                if (bandPassEnable != value)
                {
                    bandPassEnable = value;
                    if (functionType == GeneratorFunction.GeneratePinkNoise)
                    {
                        UpdatePlotValues();
                    }
                }
            }
        }

        public double BandPassCentreFreqHz
        {
            get => bpCentreFreqHz;
            set
            {
                if (!bpCentreFreqHz.Equals(value))
                {
                    bpCentreFreqHz = value;
                    UpdateBandPassFreqRange();
                }
            }
        }

        public double BandPassBandwidthOct
        {
            get => bpBandwidthOct;
            set
            {
                if (!bpBandwidthOct.Equals(value))
                {
                    bpBandwidthOct = value;
                    UpdateBandPassFreqRange();
                }
            }
        }

        public event EventHandler GraphChanged
        {
            add { graphChangedEventHandler += value; }
            remove { graphChangedEventHandler -= value; }
        }

        /// <summary>
        /// The band spans half the bandwidth either side of the centre on an octave scale: centre
        /// 1000 Hz with 2 octaves gives 500 to 2000 Hz. The range is kept current in every mode but
        /// redrawn only for pink noise.
        /// </summary>
        public void UpdateBandPassFreqRange()
        {
            bpCentreFreqRangeMinHz = bpCentreFreqHz * Math.Pow(2, -0.5 * bpBandwidthOct);
            bpCentreFreqRangeMaxHz = bpCentreFreqHz * Math.Pow(2, 0.5 * bpBandwidthOct);
            if (functionType == GeneratorFunction.GeneratePinkNoise)
            {
                UpdatePlotValues();
            }
        }

        private void UpdatePlotValues()
        {
            switch (functionType)
            {
                case GeneratorFunction.Generate1KTone:
                case GeneratorFunction.GenerateVariableTone:
                    UpdateSpotValues();
                    break;
                case GeneratorFunction.GenerateWhiteNoise:
                    UpdateWhiteNoiseValues();
                    break;
                case GeneratorFunction.GeneratePinkNoise:
                    UpdateLowpassValues();
                    break;
            }
            // Raised even when the function type matches no case and the values stay as they were.
            FireGraphChanged();
        }

        private void FireGraphChanged()
        {
            graphChangedEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateSpotValues()
        {
            // Gain maps onto the span: with -60 to 0 dB, -30 dB gives 0.5. An empty span gives 0,
            // and gains below the span clamp to 0.
            var fractionOfGraphMagnitude = maxGraphGainDb.Equals(minGraphGainDb) ? 0.0 : (gainDb - minGraphGainDb) / (maxGraphGainDb - minGraphGainDb);
            if (fractionOfGraphMagnitude < 0)
                fractionOfGraphMagnitude = 0;
            for (var j = 0; j < plotValues.Length; j++)
            {
                // Two full cycles across the plot, centred on 0.5, with a peak of half the gain
                // fraction, so a full-scale gain swings from 0 to 1.
                plotValues[j] = 0.5 + 0.5 * fractionOfGraphMagnitude * Math.Sin(2.0 * 2.0 * Math.PI * j / (plotValues.Length - 1));
            }
        }

        private double GetFreqOfPlotValueHz(int plotValueIdx)
        {
            var factor = (double)plotValueIdx / (double)(plotValues.Length - 1);
            // Uses the same log spacing as EQGraphCalc's grid, from the minimum to the maximum
            // display frequency.
            return minDisplayFreqHz * Math.Pow(maxDisplayFreqHz / minDisplayFreqHz, factor);
        }

        private void UpdateWhiteNoiseValues()
        {
            double fractionOfGraphMagnitude;
            double yOffset;
            if (maxGraphGainDb.Equals(minGraphGainDb))
            {
                fractionOfGraphMagnitude = 0.0;
                yOffset = 0.0;
            }
            else
            {
                fractionOfGraphMagnitude = (gainDb - minGraphGainDb) / (maxGraphGainDb - minGraphGainDb);
                // The left end sits the tilt, taken as a fraction of the span, below the right
                // end: with a 60 dB span, fraction 0.5 and tilt 29.9, the line rises from about
                // 0.002 to 0.5.
                yOffset = fractionOfGraphMagnitude - decadeDisplayRangeOct / (maxGraphGainDb - minGraphGainDb);
            }

            for (var j = 0; j < plotValues.Length; j++)
            {
                plotValues[j] = yOffset + (fractionOfGraphMagnitude - yOffset) * j / (plotValues.Length - 1);
            }
        }

        private void UpdateLowpassValues()
        {
            var fractionOfGraphMagnitude = maxGraphGainDb.Equals(minGraphGainDb) ? 0.0 : (gainDb - minGraphGainDb) / (maxGraphGainDb - minGraphGainDb);
            for (var j = 0; j < plotValues.Length; j++)
            {
                var freq = GetFreqOfPlotValueHz(j);
                plotValues[j] = (!bandPassEnable || (freq >= bpCentreFreqRangeMinHz && freq <= bpCentreFreqRangeMaxHz)) ? fractionOfGraphMagnitude : -1.0;
            }
        }

        public double[] GetPlotValues(out bool plotShapeIsFillable)
        {
            // Fillable for the tone types and for band-passed pink noise; later setter calls don't
            // change the returned copy.
            plotShapeIsFillable = functionType == GeneratorFunction.Generate1KTone || functionType == GeneratorFunction.GenerateVariableTone || ((functionType == GeneratorFunction.GeneratePinkNoise) && bandPassEnable);

            return plotValues.Clone() as double[];
        }
    }
}
