using System;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Envelope flanger effect.  Mix, LFO depth, threshold, feedback and sensitivity
    /// are provided, in additon to input route and on/off control.  
    /// </summary>
    public sealed class FlangerEnvelopeProcess : MonoProcessBlock, IInOutProcess
    {
        private bool cancelCount;

        private double filterID;

        private double windowDisposed;

        private double previousWindow;

        private double fontPosition;

        private double cancelCache;

        private float versionEnabled;

        private float sessionPosition;

        /// <summary>
        /// Create an Audio Engine web service envelope flanger control.
        /// </summary>
        /// <param name="reader">An PriroraCommunication object for this object.</param>
        /// <param name="devNum">Number of the PriroraCommunication device this flanger resides in.</param>
        public FlangerEnvelopeProcess(ISendsToConnections reader, Int32 devNum)
            : base(reader, devNum, 2706, FixedRoutes.FLANGER_ENVELOPE_START_SLOT)
        {
            Init();
        }

        /// <summary>
        /// Sets the flanger to its initial state with the use flag false, which bypasses it.
        /// </summary>
        public override void Init()
        {
            m_inputRoute = FixedRoutes.SILENCE;
            cancelCount = false;
            filterID = 0.0;
            windowDisposed = 0;
            previousWindow = 0.0;
            fontPosition = 0.0;
            cancelCache = 0.0;
            versionEnabled = 0f;
            sessionPosition = 0f;
        }

        /// <summary>
        /// Update the Prirora parameters associated with this flanger to match the object properties.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                // Message order is device, port, use flag, input route, the five double controls,
                // then the two float coefficients. The device reads the fields in this order.
                TxMessage mock = TxMessage.Allocate(2700, 8192);
                mock.AddInt(Num);
                mock.AddBool(m_used);
                mock.AddBool(cancelCount);
                mock.AddInt(m_inputRoute);
                mock.AddDouble(filterID);
                mock.AddDouble(windowDisposed);
                mock.AddDouble(previousWindow);
                mock.AddDouble(fontPosition);
                mock.AddDouble(cancelCache);
                mock.AddFloat(versionEnabled);
                mock.AddFloat(sessionPosition);
                connectionsForResend.SendMessage(mock, false);
            }
        }

        /// <summary>
        /// Sets the use flag state.
        /// Use = false bypasses the flanger.
        /// </summary>
        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    cancelCount = value;
                    // Every setter stores the value under the lock and writes only its own
                    // parameter. Each written id is one below the id that Check reads
                    // it back from.
                    SendBoolMessage(2704, cancelCount);
                }
            }
        }

        /// <summary>
        /// Sets the flanger mix ratio.  
        /// Mix=0.0 is full dry, and Mix=1.0 is full wet.
        /// </summary>
        public double Mix
        {
            set
            {
                lock (m_lock)
                {
                    filterID = value;
                    SendDoubleMessage(2708, filterID);
                }
            }
        }

        /// <summary>
        /// Sets the flanger LFO depth 
        /// </summary>
        public double LfoDepth
        {
            set
            {
                lock (m_lock)
                {
                    windowDisposed = value;
                    SendDoubleMessage(2710, windowDisposed);
                }
            }
        }

        /// <summary>
        /// Sets the flanger threshold.
        /// </summary>
        public double Threshold
        {
            set
            {
                lock (m_lock)
                {
                    previousWindow = value;
                    SendDoubleMessage(2714, previousWindow);
                }
            }
        }

        /// <summary>
        /// Sets the flanger feedback.
        /// </summary>
        public double Feedback
        {
            set
            {
                lock (m_lock)
                {
                    fontPosition = value;
                    SendDoubleMessage(2712, fontPosition);
                }
            }
        }


        /// <summary>
        /// Sets the flanger sensitivity.
        /// </summary>
        public double Sensitivity
        {
            set
            {
                lock (m_lock)
                {
                    cancelCache = value;
                    SendDoubleMessage(2720, cancelCache);
                }
            }
        }

        public float VolDetectHpCoeff
        {
            set
            {
                lock (m_lock)
                {
                    versionEnabled = value;
                    SendFloatMessage(2718, versionEnabled);
                }
            }
        }

        public float VolDetectCoeff
        {
            set
            {
                lock (m_lock)
                {
                    sessionPosition = value;
                    SendFloatMessage(2716, sessionPosition);
                }
            }
        }
        /// <summary>
        /// Verify that PriroraCommunication object values represent the current state of the device.
        /// </summary>
        /// <returns>True means everything checks, false means something doesn't</returns>
        public override bool Check(Connection connection)
        {
            // Each read-back id is one above the id the matching setter writes. The checks
            // short-circuit on the first failure.
            bool retVal = CheckInt(connection, 2707, "envelope flanger input route", m_inputRoute);
            retVal = retVal && CheckBool(connection, 2703, "envelope flanger used", m_used);
            retVal = retVal && CheckBool(connection, 2705, "envelope flanger inState", cancelCount);
            retVal = retVal && CheckDouble(connection, 2709, "envelope flanger mix", filterID);
            retVal = retVal && CheckDouble(connection, 2711, "envelope flanger LFODepth", windowDisposed);
            retVal = retVal && CheckDouble(connection, 2715, "envelope flanger threshold", previousWindow);
            retVal = retVal && CheckDouble(connection, 2713, "envelope flanger feedback", fontPosition);
            retVal = retVal && CheckDouble(connection, 2721, "envelope flanger sensitivity", cancelCache);
            // The float fields use the float comparison and the doubles use the double one,
            // matching how each was sent.
            retVal = retVal && CheckFloat(connection, 2719, "envelope flanger volDetectHpCoeff", versionEnabled);
            return retVal && CheckFloat(connection, 2717, "envelope flanger volDetectCoeff", sessionPosition);
        }
    }
}
