/*
 * Folds virtual buses into a smaller matrix. The last numVirtualSignals columns and rows of the
 * input hold bus entries, and the output drops them. Each output gain is the direct input gain
 * plus, for every bus, the product of the bus column entry in the same row and the bus row entry
 * in the same column.
 */
namespace PRIRORA.TalbeVik.GainMatrix
{
    using System.Diagnostics;
    using Severity;

    // Applies the gains for N virtual buses in an NxN matrix
    public class VirtualBusApplyingLayer : GainMatrixLayer
    {
        private readonly int m_NumVirtualSignals;

        private static readonly SeverityTraceSource s_TraceSource = new SeverityTraceSource(nameof(VirtualBusApplyingLayer), SourceLevels.Information);

        /// <summary>
        /// The output range is the input range with numVirtualSignals removed from the top of X and
        /// of Y. For example, input 0..4 by 0..4 with one bus gives output 0..3 by 0..3.
        /// </summary>
        public VirtualBusApplyingLayer(string layerName, int minInputX, int maxInputX, int minInputY, int maxInputY, int numVirtualSignals)
            : base(layerName,
                minInputX, maxInputX, minInputY, maxInputY,
                minInputX, maxInputX - numVirtualSignals, minInputY, maxInputY - numVirtualSignals)
        {
            m_NumVirtualSignals = numVirtualSignals;
        }

        protected override double GetGain(int outputX, int outputY)
        {
            double result;

            if (!OutputCoordinateRange.CoordinateValid(outputX, outputY))
            {
                s_TraceSource.TraceEvent(TraceEventType.Error, $"GetGain for layer {LayerName} given invalid coordinates {outputX}, {outputY}");
                result = 0.0;
            }
            else
            {
                // For one bus and input 0..4, output (1, 2) = in(1, 2) + in(4, 2) * in(1, 4).
                double sum = GetPreviousLayerGain(outputX, outputY);

                for (int vbusIndex = 0; vbusIndex < m_NumVirtualSignals; vbusIndex++)
                {
                    var vbusX = MaxOutputX + vbusIndex + 1;
                    var vbusXGain = GetPreviousLayerGain(vbusX, outputY);

                    var vbusY = MaxOutputY + vbusIndex + 1;
                    var vbusYGain = GetPreviousLayerGain(outputX, vbusY);

                    sum += vbusXGain * vbusYGain;
                }

                result = sum;
            }

            s_TraceSource.TraceEvent(TraceEventType.Verbose, "GetGain for layer {0} entry {1}, {2} returning {3:F4}", LayerName, outputX, outputY, result);
            return result;
        }

        /// <summary>
        /// A changed bus-column entry affects every output in its row, and a bus-row entry affects
        /// every output in its column. GetGain never reads the corner where both indexes are buses,
        /// so that corner notifies nothing.
        /// </summary>
        protected override void PreviousLayerGainChanged(int inputX, int inputY)
        {
            if (inputX <= MaxOutputX && inputY <= MaxOutputY)
            {
                NotifyNextLayerThatGainChanged(inputX, inputY);
            }
            else if (inputX > MaxOutputX && inputY <= MaxOutputY)
            {
                for (int x = MinOutputX; x <= MaxOutputX; x++)
                {
                    NotifyNextLayerThatGainChanged(x, inputY);
                }
            }
            else if (inputX <= MaxOutputX && inputY > MaxOutputY)
            {
                for (int y = MinOutputY; y <= MaxOutputY; y++)
                {
                    NotifyNextLayerThatGainChanged(inputX, y);
                }
            }
        }
    }
}
