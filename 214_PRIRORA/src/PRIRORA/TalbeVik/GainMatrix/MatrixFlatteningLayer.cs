/*
 * Flattens a rectangular input matrix into a single row of outputs, one per input cell, starting
 * at minOutputX with Y fixed at 0. GetGain maps an output index back to its input cell.
 * PreviousLayerGainChanged maps an input cell forward to its output index, and for each
 * orientation the two mappings are exact inverses.
 */
namespace PRIRORA.TalbeVik.GainMatrix
{
    using System.Diagnostics;
    using Severity;
    using UtilsLib;

    // Transforms a 2-D matrix into a 1-D matrix.
    public class MatrixFlatteningLayer : GainMatrixLayer
    {
        /// <summary>
        /// TopDownThenLeftRight walks down each column before moving right. LeftRightThenTopDown
        /// walks across each row before moving down.
        /// </summary>
        public enum FlatteningOrientation
        {
            TopDownThenLeftRight,
            LeftRightThenTopDown,
        }

        readonly FlatteningOrientation m_FlatteningOrientation;
        private static readonly SeverityTraceSource s_TraceSource = new SeverityTraceSource(nameof(MatrixFlatteningLayer), SourceLevels.Information);

        /// <summary>
        /// The output width equals the input cell count. For input x 0..2, y 0..1 with minOutputX
        /// 10, six cells give output x 10..15.
        /// </summary>
        public MatrixFlatteningLayer(string layerName, FlatteningOrientation flatteningOrientation, int minInputX, int maxInputX, int minInputY, int maxInputY, int minOutputX)
            : base(layerName,
                minInputX, maxInputX, minInputY, maxInputY,
                minOutputX, minOutputX + (1 + maxInputX - minInputX) * (1 + maxInputY - minInputY) - 1, 0, 0)
        {
            m_FlatteningOrientation = flatteningOrientation;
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
                PriroraAssert.Assert(outputY == 0);

                int index = outputX - MinOutputX;

                int? inputX;
                int? inputY;

                switch (m_FlatteningOrientation)
                {
                    case FlatteningOrientation.TopDownThenLeftRight:
                    {
                        // This is column-major order. With input y 0..1 (two rows) and minOutputX
                        // 10, output 13 gives index 3, so x offset 3 / 2 = 1 and y offset 3 % 2 =
                        // 1.
                        int numRows = 1 + (MaxInputY - MinInputY);
                        inputX = index / numRows;
                        inputY = index % numRows;
                        break;
                    }
                    case FlatteningOrientation.LeftRightThenTopDown:
                    {
                        // This is row-major order. With input x 0..2 (three columns), index 4
                        // gives y offset 4 / 3 = 1 and x offset 4 % 3 = 1.
                        int numColumns = 1 + (MaxInputX - MinInputX);
                        inputY = index / numColumns;
                        inputX = index % numColumns;
                        break;
                    }
                    default:
                        PriroraAssert.Fail($"GetGain: unsupported m_flatteningOrientation {m_FlatteningOrientation}");
                        inputX = null;
                        inputY = null;
                        break;
                }

                // Nullable arithmetic keeps the value null after an unsupported orientation, and
                // the next line turns that into a gain of 0.0.
                int? X = inputX + MinInputX;
                int? Y = inputY + MinInputY;

                result = X.HasValue && Y.HasValue ? GetPreviousLayerGain(X.Value, Y.Value) : 0.0;
            }

            s_TraceSource.TraceEvent(TraceEventType.Verbose, "GetGain for layer {0} entry {1}, {2} returning {3:F4}", LayerName, outputX, outputY, result);
            return result;
        }

        protected override void PreviousLayerGainChanged(int inputX, int inputY)
        {
            if (!InputCoordinateRange.CoordinateValid(inputX, inputY))
            {
                s_TraceSource.TraceEvent(TraceEventType.Error, $"PreviousLayerGainChanged for layer {LayerName} given invalid coordinates {inputX}, {inputY}");
                return;
            }

            int? outputX;

            switch (m_FlatteningOrientation)
            {
                case FlatteningOrientation.TopDownThenLeftRight:
                {
                    int numRows = 1 + (MaxInputY - MinInputY);
                    // This inverts GetGain's mapping: input offsets (1, 1) with two rows give 1 *
                    // 2 + 1 = 3, which is output 13 when minOutputX is 10.
                    outputX = (inputX - MinInputX) * numRows + inputY - MinInputY;
                    break;
                }
                case FlatteningOrientation.LeftRightThenTopDown:
                {
                    int numColumns = 1 + (MaxInputX - MinInputX);
                    outputX = (inputY - MinInputY) * numColumns + inputX - MinInputX;
                    break;
                }
                default:
                    PriroraAssert.Fail($"PreviousLayerGainChanged: unsupported m_flatteningOrientation {m_FlatteningOrientation}");
                    outputX = null;
                    break;
            }

            if (outputX.HasValue)
            {
                NotifyNextLayerThatGainChanged(outputX.Value + MinOutputX, 0);
            }
        }
    }
}
