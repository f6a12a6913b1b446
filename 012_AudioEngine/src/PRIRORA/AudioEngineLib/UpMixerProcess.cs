/*
 * Keeps a host-side copy of a six-channel up-mixer DSP block's settings and mirrors each change to
 * the DSP. Each setter stores its value under m_lock and then sends one message for that value.
 * ResendMessages packs the whole state into a single message 8000, so a DSP can be brought up to
 * date in one go. Check compares the DSP's echoes with the stored values. Each echo id is one
 * higher than its setter's id: bias sends 8008 and is checked against 8009.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    public class UpMixerProcess : ProcessBlock, IInOutProcess
    {
        // DspLeg Indices
        public enum DspLeg
        {
            /// <summary>
            /// NoLeg is -1 so it lies outside the valid leg indices 0 to 5; Init uses it as the
            /// default for every format component.
            /// </summary>
            NoLeg = -1,
            Left = 0,
            Right = 1,
            Centre = 2,
            Lfe = 3,
            LeftSurround = 4,
            RightSurround = 5
        }

        /// <summary>
        /// Sets the number of inputs, outputs, stored routes and leg mappings; all the loops and
        /// the output slot spacing depend on it.
        /// </summary>
        public const int FormatSize = 6;

        // Data members which need to be 'remembered' for sending to the DSP on initialisation
        bool m_mute;
        /// <summary>
        /// Holds signed routes, while ResendMessages sends them cast to uint; a negative route goes
        /// out as its two's-complement bit pattern.
        /// </summary>
        int[] m_inputRoutes = new int[FormatSize];
        float m_bias;
        float m_divergence;
        float m_centreGain;
        float m_surroundGain;
        float m_lfeGain;
        /// <summary>
        /// Entry i is the DspLeg index, cast to int, that format component i feeds;
        /// SetFormatComponentToDspLeg fills it and ResendMessages sends it.
        /// </summary>
        int[] m_routeFormatComponentToDspLeg = new int[FormatSize];

        /// <summary>
        /// ctor
        /// </summary>
        public UpMixerProcess(ISendsToConnections connections, int blockNum)
            : base(connections, blockNum)
        {
            // Runs after the base constructor, so every field holds its default before the block
            // is used.
            Init();
        }

        /// <summary>
        /// Mandatory for UpdatableProcessBlock
        /// </summary>
        public override int NumInputs => FormatSize;

        /// <summary>
        /// Mandatory for UpdatableProcessBlock
        /// </summary>
        public override int NumOutputs => FormatSize;

        /// <summary>
        /// init the processing block to default settings
        /// </summary>
        public sealed override void Init()
        {
            m_mute = false;
            for (int i = 0; i < FormatSize; i++)
            {
                m_inputRoutes[i] = FixedRoutes.SILENCE;
                m_routeFormatComponentToDspLeg[i] = (int)DspLeg.NoLeg;

            }
            m_bias = 0.0f;
            m_divergence = 0.0f;
            m_centreGain = 0.0f;
            m_surroundGain = 0.0f;
            m_lfeGain = 0.0f;
        }

        /// <summary>
        /// resends all messages to child object (generally a dsp)
        /// </summary>
        /// <param name="connectionsForResend">Connections to send the messages over</param>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                // The field order below fixes the layout of message 8000: block number, used,
                // mute, six routes, five gains, six leg mappings. Changing the order changes the
                // layout the DSP receives.
                var message = TxMessage.Allocate(8000, 128);

                message.AddUInt((uint)Num);

                message.AddBool(m_used);
                message.AddBool(m_mute);
                for (int i = 0; i < FormatSize; i++)
                {
                    message.AddUInt((uint)m_inputRoutes[i]);
                }
                message.AddFloat(m_bias);
                message.AddFloat(m_divergence);
                message.AddFloat(m_centreGain);
                message.AddFloat(m_surroundGain);
                message.AddFloat(m_lfeGain);
                for (int i = 0; i < FormatSize; i++)
                {
                    message.AddInt(m_routeFormatComponentToDspLeg[i]);
                }

                connectionsForResend.SendMessage(message, false);
            }
        }

        /// <summary>
        /// Set an input route
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_inputRoutes[input] = route;
                SendIntIntMessage(8006, input, m_inputRoutes[input]);
            }
        }

        /// <summary>
        /// Get an input route
        /// </summary>
        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                return (m_inputRoutes[input]);
            }
        }

        public override int GetOutputSlot(int output)
        {
            // Each block owns six consecutive slots. For example, Num = 2 and output = 3 give
            // UP_MIXER_START_SLOT + 12 + 3, so slot 15 past the start.
            return FixedRoutes.UP_MIXER_START_SLOT + (FormatSize * Num) + output;
        }

        /// <summary>
        /// Enable or disable mute of all inputs 
        /// </summary>
        public bool InState
        {
            // Reads and writes the mute flag; the DSP receives it as message 8004.
            get { return (this.m_mute); }
            set
            {
                lock (m_lock)
                {
                    this.m_mute = value;
                    this.SendBoolMessage(8004, this.m_mute);
                }
            }
        }

        /// <summary>
        /// Set the bias parameter
        /// </summary>
        public float Bias
        {
            get { return (this.m_bias); }
            set
            {
                lock (m_lock)
                {
                    this.m_bias = value;
                    this.SendFloatMessage(8008, this.m_bias);
                }
            }
        }

        /// <summary>
        /// Set the divergence parameter
        /// </summary>
        public float Divergence
        {
            get { return (this.m_divergence); }
            set
            {
                lock (m_lock)
                {
                    this.m_divergence = value;
                    this.SendFloatMessage(8010, this.m_divergence);
                }
            }
        }

        /// <summary>
        /// Set the centre gain parameter
        /// </summary>
        public float CentreGain
        {
            get { return (this.m_centreGain); }
            set
            {
                lock (m_lock)
                {
                    this.m_centreGain = value;
                    this.SendFloatMessage(8012, this.m_centreGain);
                }
            }
        }

        /// <summary>
        /// Set the surround gain parameter
        /// </summary>
        public float SurroundGain
        {
            get { return (this.m_surroundGain); }
            set
            {
                lock (m_lock)
                {
                    this.m_surroundGain = value;
                    this.SendFloatMessage(8014, this.m_surroundGain);
                }
            }
        }

        /// <summary>
        /// Set the LFE gain parameter
        /// </summary>
        public float LfeGain
        {
            get { return (this.m_lfeGain); }
            set
            {
                lock (m_lock)
                {
                    this.m_lfeGain = value;
                    this.SendFloatMessage(8016, this.m_lfeGain);
                }
            }
        }

        /// <summary>
        /// Set the routes parameter
        /// </summary>
        public void SetFormatComponentToDspLeg(DspLeg[] formatComponentToDspLeg)
        {
            // Copies the mapping into the stored array and sends it while still holding the lock,
            // so the stored copy and the message always match.
            lock (m_lock)
            {
                // Reads only the first FormatSize entries. A shorter array throws
                // IndexOutOfRangeException after the earlier entries have already been
                // overwritten; extra entries are ignored.
                for (int i = 0; i < FormatSize; i++)
                {
                    m_routeFormatComponentToDspLeg[i] = (int)formatComponentToDspLeg[i];
                }
                this.SendIntArrayMessage(8018, m_routeFormatComponentToDspLeg);
            }
        }

        /// <summary>
        /// used for verifying the state of the dsp block
        /// </summary>
        /// <param name="connection">Connection from which to expect the echo</param>
        public override bool Check(Connection connection)
        {
            bool ok;
            ok = CheckBool(connection, 8003, "Up-Mixer used", m_used);
            // Each check is called before && ok is evaluated, so every check runs even after an
            // earlier one fails, and ok ends up true only if all of them pass.
            ok = CheckBool(connection, 8005, "Up-Mixer inState", this.m_mute) && ok;

            for (int i = 0; i < FormatSize; i++)
            {
                // Checks each route echo against its leg index, once for each of the six inputs.
                ok = CheckSIntIntInt(connection, 8007, "Up-Mixer inputRoute " + i, i, i, this.m_inputRoutes[i]) && ok;
            }

            ok = CheckFloat(connection, 8009, "Up-Mixer bias", this.m_bias) && ok;
            ok = CheckFloat(connection, 8011, "Up-Mixer divergence", this.m_divergence) && ok;
            ok = CheckFloat(connection, 8013, "Up-Mixer centreGain", this.m_centreGain) && ok;
            ok = CheckFloat(connection, 8015, "Up-Mixer surroundGain", this.m_surroundGain) && ok;
            ok = CheckFloat(connection, 8017, "Up-Mixer lfeGain", this.m_lfeGain) && ok;

            return ok;
        }
    }
}
