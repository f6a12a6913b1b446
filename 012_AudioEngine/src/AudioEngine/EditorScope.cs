namespace PRIRORA.AudioEngineLib
{

    /// <summary>
    /// This class is reponsible for processing user data, and providing that data to the DSP.
    /// </summary>
    public class TransientShaperProcess : ProcessBlock, IInOutProcess, ISampleRateAwareProcess
    {
        #region const
        /// <summary>
        /// The initial sample rate value.
        /// </summary>
        public const double colorDisposed = 99999;
        #endregion const

        #region fields
        #region non-const, non-readonly
        /// <summary>
        /// Transient shaper input route.
        /// </summary>
        private int inputRoute;

        /// <summary>
        /// Transient shaper in state.
        /// </summary>
        private bool inState;

        /// <summary>
        /// Transient shaper sample rate.
        /// </summary>
        private double sampleRate;

        /// <summary>
        /// Transient shaper gain.
        /// </summary>
        private float gain;

        /// <summary>
        /// Transient shaper amount.
        /// </summary>
        private float amount;

        /// <summary>
        /// Transient shaper speed.
        /// </summary>
        private float speed;

        /// <summary>
        /// Output gain.
        /// </summary>
        private float outputGain;

        /// <summary>
        /// Transient shaper invert.
        /// </summary>
        private bool invert;
        #endregion non-const, non-readonly
        #endregion fields

        #region ctor
        /// <summary>
        /// Initialises a new instance of the TransientShaperProcess class.
        /// </summary>
        /// <param name="parent">Parent wrapper.</param>
        /// <param name="location">Location in network to which to send processing control parameters to DSP.</param>
        public TransientShaperProcess(ISendsToConnections parent, int location)
            : base(parent, location)
        {
            // The constructor resets to the same defaults as a re-initialise, so a new instance
            // and a reset one send the same values.
            Init();
        }
        #endregion ctor

        #region methods
        /// <summary>
        /// Initialises this instance.
        /// </summary>
        public override void Init()
        {
            inputRoute = FixedRoutes.SILENCE;
            inState = false;
            // The sample rate starts at the colorDisposed sentinel, not at a real rate, until the
            // interface setter runs.
            sampleRate = colorDisposed;
            gain = 0;
            amount = 0;
            speed = 0;
            invert = false;
            // Output gain starts at 1 while the other gains start at 0.
            outputGain = 1;
        }

        /// <summary>
        /// Writes the processing control parameters of this instance to the DSP.
        /// </summary>
        /// <param name="dsp">DSP communication.</param>
        public override void ResendMessages(ISendsToConnections dsp)
        {
            // processing parameters
            lock (m_lock)
            {
                // The field order below is the message layout for command 3400. Adding, removing
                // or reordering a write shifts every field after it.
                TxMessage writer = TxMessage.Allocate(3400, 128);
                writer.AddInt(Num);
                writer.AddBool(m_used);
                writer.AddBool(inState);

                writer.AddInt(inputRoute);

                // The sample rate is stored as a double but sent as a 4-byte float, so precision
                // beyond float is dropped.
                writer.AddFloat((float)sampleRate);
                writer.AddFloat(gain);
                writer.AddFloat(amount);
                writer.AddFloat(speed);
                writer.AddBool(invert);
                writer.AddFloat(outputGain);

                dsp.SendMessage(writer);
            }
        }
        #endregion methods

        #region Properties
        /// <summary>
        /// Gets the Btst view id.
        /// </summary>
        public override int NumInputs
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the Btst view id.
        /// </summary>
        public override int NumOutputs
        {
            get { return 2; }
        }

        /// <summary>
        /// Sets the transient shaper input route.
        /// </summary>
        public override void SetInputRoute(int index, int route)
        {
            lock (m_lock)
            {
                inputRoute = route;
                // Only the cached route is stored. The index argument is ignored.
                SendIntMessage(3406, inputRoute);
            }
        }

        /// <summary>
        /// Returns the transient shaper input route.
        /// </summary>
        /// <param name="index">List index.</param>
        /// <returns>
        /// Input route.
        /// </returns>
        public override int GetInputRoute(int index)
        {
            int route;
            lock (m_lock)
            {
                // The read is taken under the lock so it is never interleaved with a write in
                // SetInputRoute.
                route = inputRoute;
            }

            return route;
        }

        /// <summary>
        /// Returns the value for a specified list index, offset by this instance's location.
        /// </summary>
        /// <param name="index">List index.</param>
        /// <returns>
        /// Offset value.
        /// </returns>
        public override int GetOutputSlot(int index)
        {
            // Index 0 picks one base and any other index picks the second base. The result is then
            // offset by this instance's location.
            int resolution = index == 0 ? FixedRoutes.TRANSIENT_SHAPER_START_SLOT : FixedRoutes.TRANSIENT_SHAPER_SOLO_START_SLOT;

            return resolution + Num;
        }

        /// <summary>
        /// Sets the transient shaper in state.
        /// </summary>
        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    inState = value;
                    // Each setter updates the cache and then sends its own parameter number.
                    // HideNetwork later sends the same cached values in bulk.
                    SendBoolMessage(3404, inState);
                }
            }
        }

        /// <summary>
        /// Sets the transient shaper sample rate.
        /// </summary>
        double ISampleRateAwareProcess.SampleRate
        {
            set
            {
                lock (m_lock)
                {
                    sampleRate = value;
                    // As in HideNetwork, the value is narrowed to float for sending.
                    SendFloatMessage(3416, (float)sampleRate);
                }
            }
        }

        /// <summary>
        /// Sets the transient shaper gain.
        /// </summary>
        public float Gain
        {
            set
            {
                lock (m_lock)
                {
                    gain = value;
                    SendFloatMessage(3408, gain);
                }
            }
        }

        /// <summary>
        /// Sets the transient shaper amount.
        /// </summary>
        public float Amount
        {
            set
            {
                lock (m_lock)
                {
                    amount = value;
                    SendFloatMessage(3410, amount);
                }
            }
        }

        /// <summary>
        /// Sets the transient shaper speed.
        /// </summary>
        public float Speed
        {
            set
            {
                lock (m_lock)
                {
                    speed = value;
                    SendFloatMessage(3412, speed);
                }
            }
        }

        /// <summary>
        /// Sets the transient shaper invert.
        /// </summary>
        public bool Invert
        {
            set
            {
                lock (m_lock)
                {
                    invert = value;
                    SendBoolMessage(3414, invert);
                }
            }
        }

        /// <summary>
        /// Sets the output gain.
        /// </summary>
        public float OutGain
        {
            set
            {
                lock (m_lock)
                {
                    outputGain = value;
                    SendFloatMessage(3418, outputGain);
                }
            }
        }

        /// <summary>
        /// Reads back the settings of this plug-in from the DSP and compares them.
        /// </summary>
        /// <param name="dsp">Connection to the DSP that holds the plug-in.</param>
        /// <returns>
        /// True if every setting read back matches, otherwise false.
        /// </returns>
        public override bool Check(Connection dsp)
        {
            bool result = true;

            // && stops at the first failure, so no setting after a failed one is read back. The IDs are one above the matching setter IDs.
            result = result && CheckBool(dsp, 3403, "Transient Shaper used", m_used);
            result = result && CheckInt(dsp, 3407, "Transient Shaper input route", inputRoute);
            result = result && CheckBool(dsp, 3405, "Transient Shaper inState", inState);
            result = result && CheckFloat(dsp, 3417, "Transient Shaper sample rate", (float)sampleRate);
            result = result && CheckFloat(dsp, 3409, "Transient Shaper gain", gain);
            result = result && CheckFloat(dsp, 3411, "Transient Shaper amount", amount);
            result = result && CheckFloat(dsp, 3413, "Transient Shaper speed", speed);
            result = result && CheckBool(dsp, 3415, "Transient Shaper invert", invert);
            result = result && CheckFloat(dsp, 3419, "Transient Shaper output gain", outputGain);
            return result;
        }
        #endregion Properties
    }
}
