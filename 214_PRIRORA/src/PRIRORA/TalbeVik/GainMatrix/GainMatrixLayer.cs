/*
 * Each layer in a linked chain of gain layers transforms the gain matrix of the layer before it.
 * Reads are pulled backwards: a layer's GetGain calls GetPreviousLayerGain, which calls the
 * previous layer's GetGain, and so on down to the first layer, where the missing previous layer
 * yields 0.0. Changes are pushed forwards: NotifyNextLayerThatGainChanged calls the next layer's
 * PreviousLayerGainChanged, which decides which of its own outputs are affected and notifies
 * onward. SetNextLayer links two layers in both directions and only when one's output range
 * exactly equals the other's input range.
 */
namespace PRIRORA.TalbeVik.GainMatrix
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using Severity;

    public abstract class GainMatrixLayer
    {
        private readonly string m_LayerName;
        private readonly CoordinateRange m_InputCoordinateRange;
        private readonly CoordinateRange m_OutputCoordinateRange;

        // Yes, the Y values are always zero.  We reserve the second dimension for future use.
        public const int SingleDimensionMatrixYVal = 0;

        private static readonly SeverityTraceSource s_TraceSource = new SeverityTraceSource(nameof(GainMatrixLayer), SourceLevels.Information);

        /// <summary>
        /// These links are set by SetNextLayer and stay null at either end of the chain, where
        /// reads yield 0.0 and notifications stop.
        /// </summary>
        private GainMatrixLayer m_PreviousLayer;
        private GainMatrixLayer m_NextLayer;
        public string LayerName => m_LayerName;
        protected CoordinateRange InputCoordinateRange => m_InputCoordinateRange;
        protected CoordinateRange OutputCoordinateRange => m_OutputCoordinateRange;
        public int MinInputX => InputCoordinateRange.MinX;
        public int MaxInputX => InputCoordinateRange.MaxX;
        public int MinInputY => InputCoordinateRange.MinY;
        public int MaxInputY => InputCoordinateRange.MaxY;
        public int MinOutputX => OutputCoordinateRange.MinX;
        public int MaxOutputX => OutputCoordinateRange.MaxX;
        public int MinOutputY => OutputCoordinateRange.MinY;
        public int MaxOutputY => OutputCoordinateRange.MaxY;
        /// <summary>
        /// The subclasses here compute this from GetPreviousLayerGain, so one call walks back
        /// through every earlier layer.
        /// </summary>
        protected abstract double GetGain(int outputX, int outputY);
        /// <summary>
        /// Receives one of the previous layer's output coordinates, which is also one of this
        /// layer's input coordinates.
        /// </summary>
        protected abstract void PreviousLayerGainChanged(int inputX, int inputY);

        /// <summary>
        /// In this one-dimensional form Y is fixed at 0, and the output range equals the input
        /// range.
        /// </summary>
        protected GainMatrixLayer(string layerName, int minX, int maxX)
            : this(layerName, minX, maxX, 0, 0)

        {
        }
        protected GainMatrixLayer(string layerName, int minX, int maxX, int minY, int maxY)
            : this(layerName, minX, maxX, minY, maxY, minX, maxX, minY, maxY)
        {
        }

        protected GainMatrixLayer(string layerName,
            int minInputX, int maxInputX, int minInputY, int maxInputY,
            int minOutputX, int maxOutputX, int minOutputY, int maxOutputY)
        {
            m_LayerName = layerName;

            m_InputCoordinateRange = new CoordinateRange(minInputX, maxInputX, minInputY, maxInputY);

            m_OutputCoordinateRange = new CoordinateRange(minOutputX, maxOutputX, minOutputY, maxOutputY);
        }


        /// <summary>
        /// An out-of-range coordinate is logged and returns 0.0. A missing previous layer also
        /// returns 0.0, so both cases look like a real zero gain to the caller.
        /// </summary>
        protected double GetPreviousLayerGain(int inputX, int inputY)
        {
            double result = 0.0;
            if (!InputCoordinateRange.CoordinateValid(inputX, inputY))
            {
                s_TraceSource.TraceEvent(TraceEventType.Error, $"GetPreviousLayerGain for {LayerName} called with invalid coordinates {inputX}, {inputY}.");
            }
            else if (m_PreviousLayer != null)
            {
                result = m_PreviousLayer.GetGain(inputX, inputY);
            }

            return result;
        }
        /// <summary>
        /// The coordinate is checked against this layer's output range, which equals the next
        /// layer's input range once the two are linked. Out-of-range coordinates are logged and not
        /// forwarded.
        /// </summary>
        protected void NotifyNextLayerThatGainChanged(int outputX, int outputY)
        {
            if (!OutputCoordinateRange.CoordinateValid(outputX, outputY))
            {
                s_TraceSource.TraceEvent(TraceEventType.Error, $"NotifyNextLayerThatGainChanged for {LayerName} called with invalid coordinates {outputX}, {outputY}.");
            }
            else if (m_NextLayer != null)
            {
                m_NextLayer.PreviousLayerGainChanged(outputX, outputY);
            }
        }

        /// <summary>
        /// nextLayer must be non-null because its range is read first. If the ranges differ, the
        /// method logs and returns false; for example, an output of x 0..3 cannot feed an input of
        /// x 0..4. By default the next layer then replays all of its inputs, so layers further on
        /// pick up the gains coming from this chain.
        /// </summary>
        public bool SetNextLayer(GainMatrixLayer nextLayer, bool updateNextLayerGains = true)
        {
            bool result = false;

            if (nextLayer.InputCoordinateRange != OutputCoordinateRange)
            {
                s_TraceSource.TraceEvent(TraceEventType.Error, $"{LayerName} failed to set Next layer to {nextLayer.LayerName} as next input range {nextLayer.InputCoordinateRange} doesn't match output {OutputCoordinateRange}");
            }
            else
            {
                m_NextLayer = nextLayer;
                // SetPreviousLayer repeats the same range comparison from the other side, so it
                // succeeds once the check above has passed.
                if (nextLayer.SetPreviousLayer(this))
                {
                    if (updateNextLayerGains)
                    {
                        nextLayer.ApplyAllGainsFromPreviousLayers();
                    }

                    result = true;
                }
            }

            return result;
        }
        private bool SetPreviousLayer(GainMatrixLayer previousLayer)
        {
            bool result = false;

            if (previousLayer.OutputCoordinateRange != InputCoordinateRange)
            {
                s_TraceSource.TraceEvent(TraceEventType.Error, $"{LayerName} failed to set Previous layer to {previousLayer.LayerName} as previous output range {previousLayer.OutputCoordinateRange} doesn't match input {InputCoordinateRange}");
            }
            else
            {
                m_PreviousLayer = previousLayer;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Every input coordinate is treated as changed, with both bounds included; for x 0..3, y
        /// 0..0 that makes four calls.
        /// </summary>
        public void ApplyAllGainsFromPreviousLayers()
        {
            for (int x = InputCoordinateRange.MinX; x <= InputCoordinateRange.MaxX; ++x)
            {
                for (int y = InputCoordinateRange.MinY; y <= InputCoordinateRange.MaxY; ++y)
                {
                    PreviousLayerGainChanged(x, y);
                }
            }
        }

        /// <summary>
        /// This is an inclusive rectangle compared by value, so separately built ranges with equal
        /// bounds match in SetNextLayer.
        /// </summary>
        protected class CoordinateRange : IEquatable<CoordinateRange>
        {
            readonly int m_MinX;
            readonly int m_MaxX;
            readonly int m_MinY;
            readonly int m_MaxY;

            public CoordinateRange(int minX, int maxX, int minY, int maxY)
            {
                m_MinX = minX;
                m_MaxX = maxX;
                m_MinY = minY;
                m_MaxY = maxY;
            }

            public int MinX => m_MinX;
            public int MaxX => m_MaxX;
            public int MinY => m_MinY;
            public int MaxY => m_MaxY;

            public bool CoordinateValid(int x, int y) => x >= MinX && x <= MaxX && y >= MinY && y <= MaxY;

            public override string ToString()
            {
                var result = new StringBuilder();

                return result.Append("x: ").Append(MinX).Append("..").Append(MaxX)
                    .Append(", y: ").Append(MinY).Append("..").Append(MaxY).ToString();
            }

            /// <summary>
            /// Two nulls compare equal and a null never equals a range; otherwise the comparison
            /// defers to Equals.
            /// </summary>
            public static bool operator ==(CoordinateRange left, CoordinateRange right)
            {
                // ReSharper disable once PossibleNullReferenceException
                return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
            }

            public static bool operator !=(CoordinateRange left, CoordinateRange right)
            {
                return !(left == right);
            }

            public bool Equals(CoordinateRange other)
            {
                if (ReferenceEquals(other, null))
                {
                    return false;
                }

                return ReferenceEquals(this, other) || other.MinX == MinX && other.MaxX == MaxX && other.MinY == MinY && other.MaxY == MaxY;
            }

            public override bool Equals(object obj)
            {
                return obj != null && Equals(obj as CoordinateRange);
            }

            /// <summary>
            /// The unchecked block makes large bounds wrap even under checked builds. For x 0..3, y
            /// 0..0 the hash goes 0, 3, 69, 1587.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = 0;
                    hash = hash * 23 + MinX;
                    hash = hash * 23 + MaxX;
                    hash = hash * 23 + MinY;
                    hash = hash * 23 + MaxY;
                    return hash;
                }
            }
        }
    }
}
