/*
 * Keeps the host copy of an auto-BPM block's settings and mirrors each change to the connections
 * as a command message. Every setter stores its value and sends it under m_lock with an even code
 * offset from 6900. ResendMessages pushes the whole state in one message at the base code. Check
 * compares each stored value with what the connection reports through the odd code one above the
 * matching set code. Init sends nothing, so the defaults reach the connections only through
 * ResendMessages.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.AudioEngineLib
{
    public sealed class AutoBpmProcess : MeteredProcessBlock, IInOutProcess, IFormattableProcess
    {
        #region Local Attributes
        /// <summary>
        /// Base of this block's command codes. The base itself carries the full state, and the set
        /// codes run from base+4 to base+28 in steps of two. Each get code used by Check is its set
        /// code plus one, and the used flag is read at base+3.
        /// </summary>
        private const int cmdAutoBpmBase = 6900;
        /// <summary>
        /// Route feeding the block's only input; it starts at FixedRoutes.SILENCE.
        /// </summary>
        private int m_inputRoute;
        private uint m_readGroup;
        private uint m_writeGroup;
        private float m_hpfFreq;
        private float m_lpfFreq;
        private bool m_filtInState;
        private float m_sensitivity;
        private float m_smoothing;
        /// <summary>
        /// MinPulseMs and MaxPulseMs store whatever they are given, and nothing here keeps the
        /// minimum below the maximum; the defaults are 120 and 2000.
        /// </summary>
        private double m_minPulseMs;
        private double m_maxPulseMs;
        private bool m_pause;
        private bool m_useFreqDomain;

        #endregion
        #region Constructor
        /// <summary>
        /// Registers one meter for this block through the base class, then sets the local defaults
        /// with Init, which itself sends nothing.
        /// </summary>
        public AutoBpmProcess(ISendsToConnections connections, int blockNum)
            : base(connections, blockNum, new MeterID(25, blockNum))
        {
            Init();
        }

        public override void Init()
        {
            m_inputRoute = FixedRoutes.SILENCE;
            // Both groups default to the block number, so block 3 starts with read and write group
            // 3.
            m_writeGroup = (uint)Num;
            m_readGroup = (uint)Num;
            m_hpfFreq = 50.0f; // Hz
            m_lpfFreq = 20000.0f; // Hz
            m_filtInState = false;	// off
            m_pause = false;
            m_sensitivity = .5f; // 50% 
            m_smoothing = .5f; // 50%
            m_minPulseMs = 120;
            m_maxPulseMs = 2000;
            m_useFreqDomain = false;
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                // The field order here defines the payload layout, so reordering these lines
                // changes the message. Pause and the frequency-domain flag come before the two
                // pulse limits, unlike the order of the set codes.
                TxMessage txMessage = TxMessage.Allocate(cmdAutoBpmBase, TxMessage.NormalMessageSize);
                txMessage.AddUInt((uint)Num);
                txMessage.AddBool(m_used);
                txMessage.AddUInt((uint)m_inputRoute);
                txMessage.AddUInt(m_readGroup);
                txMessage.AddUInt(m_writeGroup);
                txMessage.AddFloat(m_hpfFreq);
                txMessage.AddFloat(m_lpfFreq);
                txMessage.AddBool(m_filtInState);
                txMessage.AddFloat(m_sensitivity);
                txMessage.AddFloat(m_smoothing);
                txMessage.AddBool(m_pause);
                txMessage.AddBool(m_useFreqDomain);
                txMessage.AddDouble(m_minPulseMs);
                txMessage.AddDouble(m_maxPulseMs);
                connectionsForResend.SendMessage(txMessage, false);
            }
        }
        #endregion


        #region Public Methods

        public override int NumInputs
        {
            get { return 1; }
        }

        public override int NumOutputs
        {
            get { return 2; }
        }

        /// <summary>
        /// With a single input the index is ignored, so any index replaces the one route and sends
        /// it at base+4.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_inputRoute = route;
                SendIntMessage(cmdAutoBpmBase + 4, m_inputRoute);
            }
        }

        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                return m_inputRoute;
            }
        }

        /// <summary>
        /// Output 1 maps to the solo range and every other index maps to the main range, each
        /// offset by the block number. For example, block 3 gives AUTO_BPM_START_SLOT+3 for output
        /// 0 and AUTO_BPM_SOLO_START_SLOT+3 for output 1.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            return output != 1 ?
                FixedRoutes.AUTO_BPM_START_SLOT + Num :   /* main output */
                FixedRoutes.AUTO_BPM_SOLO_START_SLOT + Num; /* solo */
        }

        public bool InState
        {
            set { }
        }

        /// <summary>
        /// These properties are write-only. Each one stores its value and sends it inside m_lock,
        /// so a ResendMessages call on another thread sees either the old value or the new one,
        /// never a value stored but not yet sent.
        /// </summary>
        public uint WriteGroup
        {
            set
            {
                lock (m_lock)
                {
                    m_writeGroup = value;
                    SendUIntMessage(cmdAutoBpmBase + 6, m_writeGroup);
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
                    SendUIntMessage(cmdAutoBpmBase + 8, m_readGroup);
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
                    SendFloatMessage(cmdAutoBpmBase + 10, m_hpfFreq);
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
                    SendFloatMessage(cmdAutoBpmBase + 12, m_lpfFreq);
                }
            }
        }

        public bool FiltInState
        {
            set
            {
                lock (m_lock)
                {
                    m_filtInState = value;
                    SendBoolMessage(cmdAutoBpmBase + 14, m_filtInState);
                }
            }
        }

        public float Sensitivity
        {
            set
            {
                lock (m_lock)
                {
                    m_sensitivity = value;
                    SendFloatMessage(cmdAutoBpmBase + 16, m_sensitivity);
                }
            }
        }

        public float Smoothing
        {
            set
            {
                lock (m_lock)
                {
                    m_smoothing = value;
                    SendFloatMessage(cmdAutoBpmBase + 18, m_smoothing);
                }
            }
        }

        public double MinPulseMs
        {
            set
            {
                lock (m_lock)
                {
                    m_minPulseMs = value;
                    SendDoubleMessage(cmdAutoBpmBase + 20, m_minPulseMs);
                }
            }
        }

        public double MaxPulseMs
        {
            set
            {
                lock (m_lock)
                {
                    m_maxPulseMs = value;
                    SendDoubleMessage(cmdAutoBpmBase + 22, m_maxPulseMs);
                }
            }
        }

        public bool Pause
        {
            set
            {
                lock (m_lock)
                {
                    m_pause = value;
                    SendBoolMessage(cmdAutoBpmBase + 24, m_pause);
                }
            }
        }

        public bool UseFreqDomain
        {
            set
            {
                lock (m_lock)
                {
                    m_useFreqDomain = value;
                    SendBoolMessage(cmdAutoBpmBase + 26, m_useFreqDomain);
                }
            }
        }

        /// <summary>
        /// Sends the pulse time at base+28 without storing it, so it is never resent by
        /// ResendMessages or compared by Check.
        /// </summary>
        public void InjectPulseTime(double timeMs)
        {
            lock (m_lock)
            {
                SendDoubleMessage(cmdAutoBpmBase + 28, timeMs);
            }
        }
        #endregion

        /// <summary>
        /// Uses &amp;= rather than &amp;&amp;, so every setting is queried and compared even after
        /// an earlier mismatch. The result is true only if all thirteen match.
        /// </summary>
        public override bool Check(Connection connection)
        {
            bool retval;
            retval = CheckUInt(connection, cmdAutoBpmBase + 5, "Auto BPM InputRoute", (uint)m_inputRoute);
            retval &= CheckBool(connection, cmdAutoBpmBase + 3, "Auto BPM Used", m_used);
            retval &= CheckUInt(connection, cmdAutoBpmBase + 9, "Auto BPM ReadGroup", m_readGroup);
            retval &= CheckUInt(connection, cmdAutoBpmBase + 7, "Auto BPM WriteGroup", m_writeGroup);
            retval &= CheckFloat(connection, cmdAutoBpmBase + 11, "Auto BPM HpfFreq", m_hpfFreq);
            retval &= CheckFloat(connection, cmdAutoBpmBase + 13, "Auto BPM LpfFreq", m_lpfFreq);
            retval &= CheckBool(connection, cmdAutoBpmBase + 15, "Auto BPM FiltInState", m_filtInState);
            retval &= CheckFloat(connection, cmdAutoBpmBase + 17, "Auto BPM Sensitivity", m_sensitivity);
            retval &= CheckFloat(connection, cmdAutoBpmBase + 19, "Auto BPM Smoothing", m_smoothing);
            retval &= CheckDouble(connection, cmdAutoBpmBase + 21, "Auto BPM MinPulseMs", m_minPulseMs);
            retval &= CheckDouble(connection, cmdAutoBpmBase + 23, "Auto BPM MaxPulseMs", m_maxPulseMs);
            retval &= CheckBool(connection, cmdAutoBpmBase + 25, "Auto BPM Pause", m_pause);
            retval &= CheckBool(connection, cmdAutoBpmBase + 27, "Auto BPM UseFreqDomain", m_useFreqDomain);
            return retval;
        }
    }
}
