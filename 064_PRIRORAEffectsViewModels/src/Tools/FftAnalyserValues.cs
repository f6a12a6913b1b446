using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Tools
{
    /// <summary>
    /// One spectrum of the FFT analyser: a dB value per slot for the centre/left channel, the right
    /// channel and the right-left difference. Slots not read yet hold their display's reset value.
    /// </summary>
    public class FftAnalyserValues
    {
        /// <summary>The number of frequency slots the console reports.</summary>
        public const int NumSlots = 320;

        /// <summary>
        /// The value of a slot with no reading: no level on a channel, no difference between them.
        /// </summary>
        protected static readonly Dictionary<FftAnalyserDisplay, double> s_resetVals = new Dictionary<FftAnalyserDisplay, double>
        {
            { FftAnalyserDisplay.CentreLeft, double.NegativeInfinity },
            { FftAnalyserDisplay.Right, double.NegativeInfinity },
            { FftAnalyserDisplay.RightLeftDifference, 0.0 }
        };

        private readonly Dictionary<FftAnalyserDisplay, double[]> dbValues = new Dictionary<FftAnalyserDisplay, double[]>();

        public FftAnalyserValues()
        {
            foreach (var reset in s_resetVals)
            {
                var data = new double[NumSlots];
                for (int slot = 0; slot < NumSlots; slot++)
                {
                    data[slot] = reset.Value;
                }
                dbValues[reset.Key] = data;
            }
        }

        /// <summary>A copy of the given values, which later changes to them do not reach.</summary>
        public FftAnalyserValues(FftAnalyserValues values)
        {
            foreach (var display in values.dbValues)
            {
                dbValues[display.Key] = (double[])display.Value.Clone();
            }
        }

        /// <summary>The dB value of each slot of the given display.</summary>
        public double[] GetDbValues(FftAnalyserDisplay display)
        {
            return dbValues[display];
        }
    }
}
