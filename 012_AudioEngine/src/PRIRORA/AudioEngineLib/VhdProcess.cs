/*
 * Keeps a host-side copy of a single-input, single-output DSP block's settings and forwards each
 * change to the DSP. The properties can only be set: each setter stores its value under m_lock and
 * sends one message. ResendMessages sends the whole state as message 3300, and Check compares the
 * DSP's echoes with the stored values, each echo id being one higher than its setter's id (mute
 * 3304 is checked against 3305).
 */
namespace PRIRORA.AudioEngineLib
{
    public class VhdProcess : MeteredProcessBlock, IInOutProcess
    {
        // Data members which need to be 'remembered' for sending to the DSP on initialisation
        int m_inputRoute;
        bool m_mute;
        bool m_clip;
        float m_effect;
        float m_curve;
        float m_order;
        float m_inGain;
        float m_outGain;
        /// <summary>
        /// The message id for input route changes; it is set once in the constructor to 3306 and is
        /// not changed by Init.
        /// </summary>
        int m_messageNum;
        /// <summary>
        /// Holds FixedRoutes.VHD_START_SLOT, which is the base that GetOutputSlot adds the block
        /// number to.
        /// </summary>
        int m_numVhds;

        /// <summary>
        /// Ctor
        /// </summary>
        public VhdProcess(ISendsToConnections connections, int vhdNum)
            : base(connections, vhdNum, new MeterID(9, vhdNum))
        {
            // These two fields are set before Init and are left alone by Init, so calling Init
            // later resets only the DSP settings.
            m_messageNum = 3306;
            m_numVhds = FixedRoutes.VHD_START_SLOT;
            Init();
        }

        /// <summary>
        /// init the processing block to default settings
        /// </summary>
        public override void Init()
        {
            m_inputRoute = FixedRoutes.SILENCE;
            m_mute = false;
            m_clip = false;
            m_effect = 0.0f;
            m_curve = 0.0f;
            m_order = 0.0f;
            m_inGain = 0.0f;
            m_outGain = 0.0f;
        }

        /// <summary>
        /// resends all messages to child object (generally a dsp)
        /// </summary>
        /// <param name="connectionsForResend">Connections to send the messages over</param>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                // The field order below fixes the layout of message 3300: block number, used,
                // input route, mute, clip, then the five float settings.
                var message = TxMessage.Allocate(3300, 128);

                message.AddInt(Num);

                message.AddBool(m_used);
                message.AddInt(m_inputRoute);
                message.AddBool(m_mute);
                message.AddBool(m_clip);
                message.AddFloat(m_effect);
                message.AddFloat(m_curve);
                message.AddFloat(m_order);
                message.AddFloat(m_inGain);
                message.AddFloat(m_outGain);

                connectionsForResend.SendMessage(message, false);
            }
        }

        /// <summary>
        /// Mandatory for UpdatableProcessBlock
        /// </summary>
        public override int NumInputs => 1;

        /// <summary>
        /// Mandatory for UpdatableProcessBlock
        /// </summary>
        public override int NumOutputs => 1;

        /// <summary>
        /// Set an input route
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                // Ignores input, because the block has a single input; any index overwrites the
                // same route.
                m_inputRoute = route;
                SendIntMessage(m_messageNum, m_inputRoute);
            }
        }

        /// <summary>
        /// Get an input route
        /// </summary>
        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                return (m_inputRoute);
            }
        }

        public override int GetOutputSlot(int output)
        {
            // Each block owns exactly one slot, so output is ignored. For example, Num = 3 gives
            // VHD_START_SLOT + 3.
            return m_numVhds + Num;
        }

        /// <summary>
        /// Enable or disable mute
        /// </summary>
        public bool InState
        {
            // Has no getter, so the stored value is read only by ResendMessages and Check.
            set
            {
                lock (m_lock)
                {
                    this.m_mute = value;
                    this.SendBoolMessage(3304, this.m_mute);
                }
            }
        }

        /// <summary>
        /// Clip
        /// </summary>
        public bool Clip
        {
            set
            {
                lock (m_lock)
                {
                    this.m_clip = value;
                    this.SendBoolMessage(3308, this.m_clip);
                }
            }
        }

        /// <summary>
        /// Effect
        /// </summary>
        public float Effect
        {
            set
            {
                lock (m_lock)
                {
                    this.m_effect = value;
                    this.SendFloatMessage(3310, this.m_effect);
                }
            }
        }

        /// <summary>
        /// Curve
        /// </summary>
        public float Curve
        {
            set
            {
                lock (m_lock)
                {
                    this.m_curve = value;
                    this.SendFloatMessage(3312, this.m_curve);
                }
            }
        }

        /// <summary>
        /// Order
        /// </summary>
        public float Order
        {
            set
            {
                lock (m_lock)
                {
                    this.m_order = value;
                    this.SendFloatMessage(3314, this.m_order);
                }
            }
        }

        /// <summary>
        /// Set InGain
        /// </summary>
        public float InGain
        {
            set
            {
                lock (m_lock)
                {
                    this.m_inGain = value;
                    this.SendFloatMessage(3316, this.m_inGain);
                }
            }
        }

        /// <summary>
        /// Set OutGain
        /// </summary>
        public float OutGain
        {
            set
            {
                lock (m_lock)
                {
                    this.m_outGain = value;
                    this.SendFloatMessage(3318, this.m_outGain);
                }
            }
        }

        /// <summary>
        /// used for verifying the state of the dsp block
        /// </summary>
        /// <param name="connection">Connection from which to expect the echo</param>
        public override bool Check(Connection connection)
        {
            // ok is on the left of each &&, so once one check fails the later checks are not
            // called and their echoes are not compared.
            bool ok = true;
            ok = ok && CheckBool(connection, 3303, "VHD used", m_used); 
            // The route echo is 3307, one higher than m_messageNum's 3306.
            ok = ok && CheckInt(connection, 3307, "VHD input route", this.m_inputRoute); 
            ok = ok && CheckBool(connection, 3305, "VHD inState", this.m_mute);
            ok = ok && CheckBool(connection, 3309, "VHD clip", this.m_clip); 
            ok = ok && CheckFloat(connection, 3311, "VHD effect", this.m_effect);
            ok = ok && CheckFloat(connection, 3313, "VHD curve", this.m_curve);
            ok = ok && CheckFloat(connection, 3315, "VHD order", this.m_order);
            ok = ok && CheckFloat(connection, 3317, "VHD input gain", this.m_inGain);
            ok = ok && CheckFloat(connection, 3319, "VHD output gain", this.m_outGain);
            return ok;
        }
    }
}
