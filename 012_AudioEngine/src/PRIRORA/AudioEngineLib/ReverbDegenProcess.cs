/*
 * Holds the settings of one numbered degen reverb, a mono block, and sends each change as a
 * message with its own even code. Setters store under m_lock. ResendMessages packs the full state
 * under code 4600, and Check compares each field with the connection using the next odd code,
 * stopping at the first mismatch. The input route field comes from the base class, which receives
 * the block number, 4606 and REVERB_DEGEN_START_SLOT.
 */
namespace PRIRORA.AudioEngineLib
{
    public sealed class ReverbDegenProcess : MonoProcessBlock, IInOutProcess, IFormattableProcess
    {
        public ReverbDegenProcess(ISendsToConnections connections, int reverbNum) : base(connections, reverbNum, 4606, FixedRoutes.REVERB_DEGEN_START_SLOT)
        {
            Init();
        }

        /// <summary>
        /// Resets the fields without sending anything. The groups default to the block number, so
        /// reverb 2 reads and writes group 2; m_used is left as it is.
        /// </summary>
        public override void Init()
        {
            m_inputRoute           = FixedRoutes.SILENCE;
            m_inState               = false;
            m_readGroup             = (uint)Num;
            m_writeGroup            = (uint)Num;
            m_formatIndex           = 0;
            m_mix                   = 0.0f;           // mix 0 = fully dry
            m_preDelay              = 0;          // pre delay
            m_roomSize              = 0.0f;       // room size
            m_damping               = 0.0f;       // HF damping time (LFTIME in HS3)
            m_texture               = 0.0f;       // density
            m_amount                = 0.0f;       // EARLY-LATE balance (near =0 huge 0,1 tiny)
            m_hpfFreq               = 0.5f;          // hpf
            m_lpfFreq               = 0.5f;          // lpf
        }

        /// <summary>
        /// Built under m_lock so the snapshot is consistent with the setters. The order is number,
        /// used flag, inState and route, then the groups and format index as unsigned values, then
        /// the sound parameters, with pre-delay sent as an int between mix and room size. Moving
        /// any Add call shifts every field after it.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock(m_lock)
            {
                TxMessage tx = TxMessage.Allocate(4600, 128);
                tx.AddInt(Num);
                tx.AddBool(m_used);
                tx.AddBool(m_inState);
                tx.AddInt(m_inputRoute);

                tx.AddUInt(m_readGroup);
                tx.AddUInt(m_writeGroup);
                tx.AddUInt(m_formatIndex);

                tx.AddFloat(m_mix);
                tx.AddInt(m_preDelay);
                tx.AddFloat(m_roomSize);
                tx.AddFloat(m_damping);
                tx.AddFloat(m_texture);
                tx.AddFloat(m_amount);
                tx.AddFloat(m_hpfFreq);
                tx.AddFloat(m_lpfFreq);
                connectionsForResend.SendMessage(tx, false);
            }
        }

        /// <summary>
        /// Each setter below is write-only: it stores under m_lock and sends with code n, and Check
        /// reads code n + 1, as with InState's 4604 and 4605.
        /// </summary>
        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(4604, m_inState);
                }
            }
        }

        public uint ReadGroup
        {
            set
            {
                lock (m_lock)
                {
                    m_readGroup = value;
                    SendUIntMessage(4608, m_readGroup);
                }
            }
        }

        public uint WriteGroup
        {
            set
            {
                lock (m_lock)
                {
                    m_writeGroup = value;
                    SendUIntMessage(4610, m_writeGroup);
                }
            }
        }

        /// <summary>
        /// The format index uses code 4628, after all the sound parameter codes, yet its check code
        /// 4629 is compared fifth in Check.
        /// </summary>
        public uint FormatIndex
        {
            set
            {
                lock (m_lock)
                {
                    m_formatIndex = value;
                    SendUIntMessage(4628, m_formatIndex);
                }
            }
        }

        public float Mix
        {
            set
            {
                lock (m_lock)
                {
                    m_mix = value;
                    SendFloatMessage(4612, m_mix);
                }
            }
        }

        /// <summary>
        /// Pre-delay is the only sound parameter held and sent as an int.
        /// </summary>
        public int PreDelay
        {
            set
            {
                lock (m_lock)
                {
                    m_preDelay = value;
                    SendIntMessage(4614, m_preDelay);
                }
            }
        }

        public float RoomSize
        {
            set
            {
                lock (m_lock)
                {
                    m_roomSize = value;
                    SendFloatMessage(4616, m_roomSize);
                }
            }
        }

        public float Damping
        {
            set
            {
                lock (m_lock)
                {
                    m_damping = value;
                    SendFloatMessage(4618, m_damping);
                }
            }
        }

        public float Texture
        {
            set
            {
                lock (m_lock)
                {
                    m_texture = value;
                    SendFloatMessage(4620, m_texture);
                }
            }
        }

        public float Amount
        {
            set
            {
                lock (m_lock)
                {
                    m_amount = value;
                    SendFloatMessage(4622, m_amount);
                }
            }
        }

        public float HpfFreq
        {
            set
            {
                lock (m_lock)
                {
                    m_hpfFreq = value;
                    SendFloatMessage(4624, m_hpfFreq);
                }
            }
        }

        public float LpfFreq
        {
            set
            {
                lock (m_lock)
                {
                    m_lpfFreq = value;
                    SendFloatMessage(4626, m_lpfFreq);
                }
            }
        }

        /// <summary>
        /// &amp;&amp; short-circuits, so a mismatch on inState means none of the later fields are
        /// compared.
        /// </summary>
        public override bool Check(Connection connection)
        {
            return CheckBool(connection,  4605, "degen reverb inState", m_inState)
                   && CheckInt(connection,   4607, "degen reverb input route", m_inputRoute)
                   && CheckUInt(connection,  4609, "degen reverb format read group", m_readGroup)
                   && CheckUInt(connection,  4611, "degen reverb format write group", m_writeGroup)
                   && CheckUInt(connection,  4629, "degen reverb format index", m_formatIndex)
                   && CheckFloat(connection, 4613, "degen reverb mix", m_mix)
                   && CheckInt(connection,   4615, "degen reverb pre delay", m_preDelay)
                   && CheckFloat(connection, 4617, "degen reverb room size", m_roomSize)
                   && CheckFloat(connection, 4619, "degen reverb damping", m_damping)
                   && CheckFloat(connection, 4621, "degen reverb texture", m_texture)
                   && CheckFloat(connection, 4623, "degen reverb amount", m_amount)
                   && CheckFloat(connection, 4625, "degen reverb hpf freq", m_hpfFreq)
                   && CheckFloat(connection, 4627, "degen reverb lpf freq", m_lpfFreq);
        }

        /// <summary>
        /// Init writes these fields and the setters update them under m_lock; ResendMessages and
        /// Check only read them.
        /// </summary>
        bool m_inState;
        uint m_readGroup;
        uint m_writeGroup;
        uint m_formatIndex;
        float m_mix;                      // mix 0 = fully dry
        int m_preDelay;                 // pre delay
        float m_roomSize;                 // room size
        float m_damping;                  // HF damping time (LFTIME in HS3)
        float m_texture;                  // density
        float m_amount;                   // EARLY-LATE balance (near =0 huge 0,1 tiny)
        float m_hpfFreq;                 // hpf
        float m_lpfFreq;                 // lpf
    }
}
