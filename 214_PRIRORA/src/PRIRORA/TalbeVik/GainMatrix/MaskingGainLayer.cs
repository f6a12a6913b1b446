/*
 * A pass-through layer whose input and output ranges match can mask individual entries. An entry
 * holding a value returns that value, and a null entry returns the previous layer's gain.
 * Notifications are forwarded only for entries whose output can actually change.
 */
namespace PRIRORA.TalbeVik.GainMatrix
{
    using System.Diagnostics;
    using Severity;

    public class MaskingGainLayer : GainMatrixLayer
    {
        /// <summary>
        /// The array is indexed from zero, offset by each range minimum; for x 2..4 it has three
        /// columns, and x = 3 sits at index 1. A null entry means the entry is unmasked.
        /// </summary>
        private readonly double?[,] m_GainMatrix;

        private static readonly SeverityTraceSource s_TraceSource = new SeverityTraceSource(nameof(MaskingGainLayer), SourceLevels.Information);

        public MaskingGainLayer(string layerName, int minX, int maxX, int minY, int maxY)
            : base(layerName, minX, maxX, minY, maxY)
        {
            m_GainMatrix = new double?[1 + maxX - minX, 1 + maxY - minY];
        }

        /// <summary>
        /// Passing null removes the mask, so the entry falls back to the previous layer's gain. In
        /// either case the next layer is told that the entry changed.
        /// </summary>
        public void SetGain(int x, int y, double? gain)
        {
            if (OutputCoordinateRange.CoordinateValid(x, y))
            {
                m_GainMatrix[x - MinOutputX, y - MinOutputY] = gain;
                NotifyNextLayerThatGainChanged(x, y);
            }
            else
            {
                s_TraceSource.TraceEvent(TraceEventType.Error, $"SetGain for layer {LayerName} given invalid coordinates {x}, {y}.");

            }
        }
        protected override double GetGain(int outputX, int outputY)
        {
            double result;
            if (!OutputCoordinateRange.CoordinateValid(outputX, outputY))
            {
                s_TraceSource.TraceEvent(TraceEventType.Error, $"PreviousLayerGainChanged for layer {LayerName} got invalid coordinates {outputX}, {outputY}.");
                result = 0.0;
            }
            else
            {
                var maskedGain = m_GainMatrix[outputX - MinOutputX, outputY - MinOutputY];
                if (maskedGain.HasValue)
                {
                    result = maskedGain.Value;
                }
                else
                {
                    result = GetPreviousLayerGain(outputX, outputY);
                }
            }

            s_TraceSource.TraceEvent(TraceEventType.Verbose, "GetGain for layer {0} entry {1}, {2} returning {3:F4}", LayerName, outputX, outputY, result);
            return result;
        }
        /// <summary>
        /// A masked entry ignores upstream changes, so nothing is forwarded for it. Indexing with
        /// the input minimums is valid here because the input and output ranges are the same.
        /// </summary>
        protected override void PreviousLayerGainChanged(int inputX, int inputY)
        {
            if (!InputCoordinateRange.CoordinateValid(inputX, inputY))
            {
                s_TraceSource.TraceEvent(TraceEventType.Error, $"PreviousLayerGainChanged for layer {LayerName} got invalid coordinates {inputX}, {inputY}.");
            }
            else if (!m_GainMatrix[inputX - MinInputX, inputY - MinInputY].HasValue)
            {
                // The gain for this entry isn't masked, so a change in the
                // previous layer's gain may change our output gain.
                NotifyNextLayerThatGainChanged(inputX, inputY);
            }
        }
    }
}
