/*
 * Models a studio monitor block with five routed inputs, labelled by InputLabels as two Mon, two
 * Solo and one Talkback input, and a single output slot. It stores solo, talkback, dim and output
 * levels, solo and talkback on flags, mono summing, and a split-stereo mode. Each setter writes
 * one field under m_lock and sends one message. ResendMessages sends everything in message 7500,
 * and Check queries each value back.
 */
namespace PRIRORA.AudioEngineLib {
    public class StudioMonitorProcess : ProcessBlock
    {
        /// <summary>
        /// These enum values are the input indexes used by SetInputRoute and by the routing array.
        /// </summary>
        public enum InputLabels : int {
            InputMon1 = 0,
            InputMon2 = 1,
            InputSolo1 = 2,
            InputSolo2 = 3,
            InputTalkback = 4
        }

        public enum OutputLabels : int {
            Output = 0
        }

        public StudioMonitorProcess(ISendsToConnections connections, int monitorNum)
            : base(connections, monitorNum)
        {
            Init();
        }

        public sealed override void Init() {
            for (int ii = 0; ii < m_inputRouting.Length; ii++) {
                m_inputRouting[ii] = FixedRoutes.SILENCE;
            }

            m_soloLevel = 0.0f;
            m_tbLevel = 0.0f;
            m_tbDim = 0.0f;
            m_opLevel = 0.0f;
            m_soloOn = false;
            m_tbOn = false;
            m_monoSum = false;
            m_splitStereo = StudioMonitorSplitStereoMode.Off;
        }

        public override int NumOutputs => 1;

        public override int NumInputs => 5;

        /// <summary>
        /// The output argument is ignored. The slot is the monitor base slot plus the block number.
        /// </summary>
        public override int GetOutputSlot(int output) {
            return FixedRoutes.STUDIO_MONITOR_START_SLOT + m_num;
        }

        const int InputCount = 5;

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock) {
                TxMessage msg = TxMessage.Allocate(7500, 128);
                msg.AddInt(Num);
                // The five routes go out in index order, so each InputLabels value gives that
                // route's position after the block number.
                foreach (int route in m_inputRouting) {
                    msg.AddInt(route);
                }
                msg.AddFloat(m_soloLevel);
                msg.AddFloat(m_tbLevel);
                msg.AddFloat(m_tbDim);
                msg.AddFloat(m_opLevel);
                msg.AddBool(m_soloOn);
                msg.AddBool(m_tbOn);
                msg.AddBool(m_monoSum);
                // The split mode goes out as its int value: 0 for Off, 1 for LeftMode and 2 for
                // RightMode.
                msg.AddInt((int)m_splitStereo);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        /// <summary>
        /// There is no range check. An input outside 0 to 4 makes the array access throw
        /// IndexOutOfRangeException while the lock is held.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock) {
                m_inputRouting[input] = route;
                SendIntIntMessage(7502, input, m_inputRouting[input]);
            }
        }

        public float SoloLevel {
            get => m_soloLevel; set {
                lock (m_lock) {
                    m_soloLevel = value;
                    SendFloatMessage(7504, m_soloLevel);
                }
            }
        }

        public float TalkbackLevel {
            get => m_tbLevel; set {
                lock (m_lock) {
                    m_tbLevel = value;
                    SendFloatMessage(7506, m_tbLevel);
                }
            }
        }

        public float TalkbackDim {
            get => m_tbDim; set {
                lock (m_lock) {
                    m_tbDim = value;
                    SendFloatMessage(7508, m_tbDim);
                }
            }
        }

        public float OutputLevel {
            get => m_opLevel; set {
                lock (m_lock) {
                    m_opLevel = value;
                    SendFloatMessage(7510, m_opLevel);
                }
            }
        }

        public bool SoloOn {
            get => m_soloOn; set {
                lock (m_lock) {
                    m_soloOn = value;
                    SendBoolMessage(7512, m_soloOn);
                }
            }
        }

        public bool TalkbackOn {
            get => m_tbOn; set {
                lock (m_lock) {
                    m_tbOn = value;
                    SendBoolMessage(7514, m_tbOn);
                }
            }
        }

        public bool MonoSum {
            get => m_monoSum; set {
                lock (m_lock) {
                    m_monoSum = value;
                    SendBoolMessage(7516, m_monoSum);
                }
            }
        }

        /// <summary>
        /// splitLeft only matters when enableSplit is true. (true, true) gives LeftMode, (true,
        /// false) gives RightMode, and (false, either) gives Off; these are sent as 1, 2 and 0.
        /// </summary>
        public void SetSplitStereo(bool enableSplit, bool splitLeft) {
            lock (m_lock) {
                m_splitStereo = enableSplit
                    ? splitLeft
                        ? StudioMonitorSplitStereoMode.LeftMode
                        : StudioMonitorSplitStereoMode.RightMode
                    : StudioMonitorSplitStereoMode.Off;
                SendIntMessage(7518, (int)m_splitStereo);
            }
        }

        /// <summary>
        /// The &amp;= operator runs all thirteen queries, five routes then eight settings, even
        /// after a failure. Each check ID is one above its set ID.
        /// </summary>
        public override bool Check(Connection connection)
        {
            bool ok = true;
            for (int ii = 0; ii < m_inputRouting.Length; ii++) {
                ok &= CheckSIntIntInt(connection, 7503, "studio monitor input route", ii, ii, m_inputRouting[ii]);
            }
            ok &= CheckFloat(connection, 7505, "studio monitor solo level", m_soloLevel);
            ok &= CheckFloat(connection, 7507, "studio monitor tb level", m_tbLevel);
            ok &= CheckFloat(connection, 7509, "studio monitor tb dim", m_tbDim);
            ok &= CheckFloat(connection, 7511, "studio monitor op level", m_opLevel);
            ok &= CheckBool(connection, 7513, "studio monitor solo on", m_soloOn);
            ok &= CheckBool(connection, 7515, "studio monitor solo on", m_tbOn);
            ok &= CheckBool(connection, 7517, "studio monitor solo on", m_monoSum);
            ok &= CheckInt(connection, 7519, "studio monitor solo on", (int)m_splitStereo);
            return ok;
        }

        private float m_soloLevel;
        private float m_tbLevel;
        private float m_tbDim;
        private float m_opLevel;
        private bool m_soloOn;
        private bool m_tbOn;
        private bool m_monoSum;
        private StudioMonitorSplitStereoMode m_splitStereo;
        /// <summary>
        /// Length 5 matches NumInputs. Init and Check loop over this array's Length, and
        /// ResendMessages walks it with foreach.
        /// </summary>
        private readonly int[] m_inputRouting = new int[5];

        /// <summary>
        /// The enum is private, so outside code can set the mode only through SetSplitStereo.
        /// </summary>
        private enum StudioMonitorSplitStereoMode : int {
            Off,
            LeftMode,
            RightMode
        }
    }
}
