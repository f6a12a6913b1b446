/*
 * Mirrors one stereo chorus's settings in local fields and passes each change on through the
 * connections given to the constructor. Each setter takes m_lock, stores the value and sends it
 * with its own even code, so the cache and the outgoing message stay paired against other setters
 * and ResendMessages. ResendMessages packs the whole cached state under 2200, and Check queries
 * each setting with the next odd code and compares the reply with the cache.
 */
using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    public sealed class ChorusStereoProcess : StereoProcessBlock, IInOutProcess
    {
        private bool m_inState;
        private double m_mix;
        private float m_lfoDelta;
        private double m_lfoDepth;
        private double m_width;
        private double m_wetVol;
        private double[] m_voiceVol;

        /// <summary>
        /// Check reads the two input routes back with the neighbouring code 2207, one above the
        /// 2206 passed to the base here.
        /// </summary>
        public ChorusStereoProcess(ISendsToConnections connections, int chorusNum)
            : base(connections, chorusNum, 2206,
                                           FixedRoutes.CHORUS_STEREO_START_SLOT)
        {
            Init();
        }

        public override void Init()
        {
            m_inputRoute[0] = FixedRoutes.SILENCE;
            m_inputRoute[1] = FixedRoutes.SILENCE;
            m_inState = true;
            m_mix = 0.0;
            m_lfoDelta = 0;
            m_lfoDepth = 0.0;
            m_width = 0.0;
            m_wetVol = 0.0;
            // A new four-element array of zeros; ResendMessages reads indices 0 to 3, and
            // SetVoiceVol keeps that length by refusing any other size.
            m_voiceVol = new double[4];
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                // The field order here is the layout of the full-state message: number, left and
                // right routes, used, inState, then the parameters ending with the four voice
                // levels.
                TxMessage resendMsg = TxMessage.Allocate(2200, 128);
                resendMsg.AddInt(Num);
                resendMsg.AddInt(m_inputRoute[0]);
                resendMsg.AddInt(m_inputRoute[1]);
                resendMsg.AddBool(m_used);
                resendMsg.AddBool(m_inState);
                resendMsg.AddDouble(m_mix);
                resendMsg.AddFloat(m_lfoDelta);
                resendMsg.AddDouble(m_lfoDepth);
                resendMsg.AddDouble(m_width);
                resendMsg.AddDouble(m_wetVol);
                resendMsg.AddDouble(m_voiceVol[0]);
                resendMsg.AddDouble(m_voiceVol[1]);
                resendMsg.AddDouble(m_voiceVol[2]);
                resendMsg.AddDouble(m_voiceVol[3]);
                connectionsForResend.SendMessage(resendMsg, false);
            }
        }

        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(2204, m_inState);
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
                    SendDoubleMessage(2208, m_mix);
                }
            }
        }

        public double LfoDelta
        {
            set
            {
                lock (m_lock)
                {
                    // The double is narrowed to float, so the cache, the resend and Check all use
                    // the float value; 0.1, for example, is kept as 0.100000001490116.
                    m_lfoDelta = (float) value;
                    SendFloatMessage(2210, m_lfoDelta);
                }
            }
        }

        public double LfoDepth
        {
            set
            {
                lock (m_lock)
                {
                    m_lfoDepth = value;
                    SendDoubleMessage(2212, m_lfoDepth);
                }
            }
        }

        public double Width
        {
            set
            {
                lock (m_lock)
                {
                    m_width = value;
                    SendDoubleMessage(2214, m_width);
                }
            }
        }

        public double WetVol
        {
            set
            {
                lock (m_lock)
                {
                    m_wetVol = value;
                    SendDoubleMessage(2216, m_wetVol);
                }
            }
        }

        public void SetVoiceVol(double[] val)
        {
            lock (m_lock)
            {
                // Any other length is only logged, and the old array and state stay as they were;
                // a null array throws at val.Length. The caller's array is stored by reference,
                // not copied, so later writes to it change what ResendMessages and Check see.
                if (val.Length == 4)
                {
                    m_voiceVol = val;
                    SendDoubleArrayMessage(2218, m_voiceVol);
                }
                else
                {
                    Console.WriteLine("ChorusStereoProcess.SetVoiceVol(): ERROR: Invalid array size {0}",
                                      val.Length);
                }
            }
        }

        public override bool Check(Connection connection)
        {
            // && stops at the first check that returns false, so later settings are not queried
            // after a mismatch. The route checks pass the input index twice.
            return CheckSIntIntInt(connection, 2207,
                                   "stereo chorus inputL", 0, 0, m_inputRoute[0]) &&
                   CheckSIntIntInt(connection, 2207,
                                   "stereo chorus inputR", 1, 1, m_inputRoute[1]) &&
                   CheckBool(connection, 2203,
                             "stereo chorus used", m_used) &&
                   CheckBool(connection, 2205,
                             "stereo chorus inState", m_inState) &&
                   CheckDouble(connection, 2209,
                               "stereo chorus mix", m_mix) &&
                   CheckFloat(connection, 2211,
                              "stereo chorus lfoDelta", m_lfoDelta) &&
                   CheckDouble(connection, 2213,
                               "stereo chorus lfoDepth", m_lfoDepth) &&
                   CheckDouble(connection, 2215,
                               "stereo chorus width", m_width) &&
                   CheckDouble(connection, 2217,
                               "stereo chorus wetVol", m_wetVol) &&
                   CheckDoubleArray(connection, 2219,
                                    "stereo chorus voiceVol", m_voiceVol);
        }
    }
}
