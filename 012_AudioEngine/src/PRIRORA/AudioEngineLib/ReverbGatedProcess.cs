/*
 * Keeps the settings of one numbered gated reverb, a stereo block with left and right input
 * routes, and sends each change as a typed message. Setters store under m_lock and send with even
 * codes, Check reads the odd code above each, and ResendMessages sends the full state under 3800.
 * The five gate taps are sent as one float array by their setter, while ResendMessages sends them
 * as separate floats.
 */
using System;
using PRIRORA.NetworkTypes;


namespace PRIRORA.AudioEngineLib
{
    public sealed class ReverbGatedProcess : StereoProcessBlock, IInOutProcess
    {
        public ReverbGatedProcess(ISendsToConnections connections, int verbNum) : base(connections, verbNum, 3806, FixedRoutes.REVERB_GATED_START_SLOT)
        {
            Init();
        }

        /// <summary>
        /// Sets the default sound, including a fresh five-element taps array, and sends nothing;
        /// m_used is left as it is.
        /// </summary>
        public override void Init()
        {
            m_inputRoute[0]   = FixedRoutes.SILENCE;
            m_inputRoute[1]   = FixedRoutes.SILENCE;
            m_inState         = false;
            m_mix             = 0.3;
            m_sizeMul         = 0.8f;
            m_diffMul         = 0.8f;
            m_coeffLP         = 0.469992f;
            m_gateTime        = 120.0f;
            // A new array is created each time, so an array passed earlier to SetTapsGate is no
            // longer held by this block after Init.
            m_tapsGate        = new float[5] { 0.0f, 0.0f, 0.0f, -1.999778f, 0.999778f };
            m_threshold       = 0.031623f;
            m_dischargeK      = 0.9996;
        }

        /// <summary>
        /// Mix and dischargeK go out as doubles and everything else sound-related as floats. The
        /// Add order is the message layout.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock(m_lock)
            {
                TxMessage tx = TxMessage.Allocate(3800, 128);
                tx.AddInt(Num);
                tx.AddBool(m_used);
                tx.AddInt(m_inputRoute[0]);
                tx.AddInt(m_inputRoute[1]);
                tx.AddBool(m_inState);
                tx.AddDouble(m_mix);
                tx.AddFloat(m_sizeMul);
                tx.AddFloat(m_diffMul);
                tx.AddFloat(m_coeffLP);
                tx.AddFloat(m_gateTime);
                tx.AddFloat(m_tapsGate[0]);
                tx.AddFloat(m_tapsGate[1]);
                tx.AddFloat(m_tapsGate[2]);
                tx.AddFloat(m_tapsGate[3]);
                tx.AddFloat(m_tapsGate[4]);
                tx.AddFloat(m_threshold);
                tx.AddDouble(m_dischargeK);

                connectionsForResend.SendMessage(tx, false);
            }
        }

        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(3804, m_inState);
                }
            }
        }

        public double Mix
        {
            set
            {
                lock (m_lock)
                {
                    m_mix = value;
                    SendDoubleMessage(3808, m_mix);
                }
            }
        }

        public float SizeMul
        {
            set
            {
                lock (m_lock)
                {
                    m_sizeMul = value;
                    SendFloatMessage(3810, m_sizeMul);
                }
            }
        }

        public float DiffMul
        {
            set
            {
                lock (m_lock)
                {
                    m_diffMul = value;
                    SendFloatMessage(3812, m_diffMul);
                }
            }
        }

        public float CoeffLP
        {
            set
            {
                lock (m_lock)
                {
                    m_coeffLP = value;
                    SendFloatMessage(3814, m_coeffLP);
                }
            }
        }

        public float GateTime
        {
            set
            {
                lock (m_lock)
                {
                    m_gateTime = value;
                    SendFloatMessage(3816, m_gateTime);
                }
            }
        }

        /// <summary>
        /// Accepts exactly five values; any other length is logged to the console and the earlier
        /// taps stay in place. The caller's array itself is kept, not a copy, so changing it later
        /// alters what ResendMessages and Check see without sending a message. A null array throws
        /// at val.Length.
        /// </summary>
        public void SetTapsGate(float[] val)
        {
            lock (m_lock)
            {
                if (val.Length == 5)
                {
                    m_tapsGate = val;
                    SendFloatArrayMessage(3818, m_tapsGate);
                }
                else
                {
                    Console.WriteLine("ReverbGatedProcess.SetTapsGate(): ERROR: Invalid array size {0}", val.Length);
                }
            }
        }

        /// <summary>
        /// The gate's release time as the gated reverb block sets it. No file gives its DSP message
        /// code, so it is kept here and sent nothing (as UncodedProcessBlock does).
        /// </summary>
        public float ReleaseTime
        {
            set
            {
                lock (m_lock)
                {
                    m_releaseTime = value;
                }
            }
        }

        public float Threshold
        {
            set
            {
                lock (m_lock)
                {
                    m_threshold = value;
                    SendFloatMessage(3820, m_threshold);
                }
            }
        }

        public double DischargeK
        {
            set
            {
                lock (m_lock)
                {
                    m_dischargeK = value;
                    SendDoubleMessage(3822, m_dischargeK);
                }
            }
        }

        /// <summary>
        /// Both input routes use check code 3807, told apart by the 0,0 and 1,1 arguments. The taps
        /// are compared as one array, and &amp;&amp; stops at the first mismatch.
        /// </summary>
        public override bool Check(Connection connection)
        {
            return CheckSIntIntInt(connection, 3807, "Gated Reverb inputL", 0, 0, m_inputRoute[0])
                   && CheckSIntIntInt(connection, 3807, "Gated Reverb inputR", 1, 1, m_inputRoute[1])
                   && CheckBool(connection, 3803, "Gated Reverb used", m_used)
                   && CheckBool(connection, 3805, "Gated Reverb inState", m_inState)
                   && CheckDouble(connection, 3809, "Gated Reverb mix", m_mix)
                   && CheckFloat(connection, 3811, "Gated Reverb sizeMul", m_sizeMul)
                   && CheckFloat(connection, 3813, "Gated Reverb diffMul", m_diffMul)
                   && CheckFloat(connection, 3815, "Gated Reverb coeffLP", m_coeffLP)
                   && CheckFloat(connection, 3817, "Gated Reverb gateTime", m_gateTime)
                   && CheckFloatArray(connection, 3819, "Gated Reverb tapsGate", m_tapsGate)
                   && CheckFloat(connection, 3821, "Gated Reverb threshold", m_threshold)
                   && CheckDouble(connection, 3823, "Gated Reverb dischargeK", m_dischargeK);
        }

        bool m_inState;
        double m_mix;
        float m_sizeMul;
        float m_diffMul;
        float m_coeffLP;
        float m_gateTime;
        /// <summary>
        /// The constructor's call to Init replaces this initial array straight away.
        /// </summary>
        float[] m_tapsGate = new float[5];
        float m_threshold;
        float m_releaseTime;
        double m_dischargeK;
    }
}
