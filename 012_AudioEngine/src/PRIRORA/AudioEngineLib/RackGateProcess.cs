/*
 * Keeps the settings of one numbered rack gate, which can gate or duck, and sends each change as a
 * typed message. The key signal comes either from the gate's own main input or from a separate
 * sidechain route, depending on UseExternalSidechain. SideChainInputRoute resolves that choice,
 * and SetInputRoute, ResendMessages and Check send or compare the resolved route rather than the
 * stored sidechain field. Setters send with even codes, Check reads the matching odd codes, and
 * ResendMessages sends the full state with code 4500. Output 1 is the key output; every other
 * output index maps to the gated signal.
 */
using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
    public sealed class RackGateProcess : MeteredProcessBlock, IInOutProcess, IFormattableProcess
    {
        /// <summary>
        /// Each gate gets one meter, numbered by the gate. The sidechain flag is set before Init
        /// and Init leaves it alone, so a later Init keeps the current sidechain choice.
        /// </summary>
        public RackGateProcess(ISendsToConnections connections, int gateNum) : base(connections, gateNum, new List<MeterID>() { new MeterID(16, gateNum) })
        {
            m_externalSideChainEnabled = false;
            Init();
        }

        /// <summary>
        /// Sends nothing. The read and write gain groups both default to the gate's own number, so
        /// gate 4 starts in group 4; m_used is not touched.
        /// </summary>
        public override void Init()
        {
            m_inputRoute = FixedRoutes.SILENCE;
            m_sideChainRoute = FixedRoutes.SILENCE;
            m_inState = false;
            m_gainReadGroup = (uint) Num;
            m_gainWriteGroup = (uint) Num;
            m_peakMode = false;
            m_threshold = 0.0f;       // threshold db
            m_depth = 0.0;            // depth db
            m_attack = 0.0;          //  attack
            m_release = 0.0;          //  release
            m_hold = 0;          //  hold
            m_hpfFreqW0 = 1.0;        //  hpf
            m_lpfFreqW0 = 1.0;        //  lpf

            m_useFilterInOutNetlist = false;      // false = use channel
            m_duckMode = false;           // false = gate
        }

        /// <summary>
        /// The lock keeps this snapshot consistent with the setters. The sidechain field carries
        /// the resolved route, so with the external sidechain off it repeats the main input route.
        /// The Add order is the message layout.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                TxMessage tx = TxMessage.Allocate(4500, 128);
                tx.AddInt(Num);
                tx.AddBool(m_used);
                tx.AddBool(m_inState);
                tx.AddInt(m_inputRoute);
                tx.AddInt(SideChainInputRoute());
                tx.AddUInt(m_gainReadGroup);
                tx.AddUInt(m_gainWriteGroup);
                tx.AddBool(m_peakMode);
                // Doubles are narrowed to float for sending, and Check compares the same narrowed
                // values.
                tx.AddFloat((float)m_threshold);
                tx.AddFloat((float)m_depth);
                tx.AddFloat((float)m_attack);
                tx.AddFloat((float)m_release);
                tx.AddFloat((float)m_hpfFreqW0);
                tx.AddFloat((float)m_lpfFreqW0);
                tx.AddInt(m_hold);
                tx.AddBool(m_useFilterInOutNetlist);
                tx.AddBool(m_duckMode);
                connectionsForResend.SendMessage(tx, false);
            }
        }

        public override int NumOutputs => 2;       // out, keyOut

        public override int NumInputs => 2;        // in, key in

        /// <summary>
        /// With the external sidechain off, the key follows the main input: main route 12 and
        /// sidechain route 30 give 12. With it on they give 30. Monitor locks are reentrant, so
        /// callers that already hold m_lock can call this.
        /// </summary>
        int SideChainInputRoute()
        {
            lock (m_lock) return m_externalSideChainEnabled ? m_sideChainRoute : m_inputRoute;
        }

        /// <summary>
        /// Sends the resolved key route with code 4508. It is called whenever the flag changes or
        /// the route currently in use changes.
        /// </summary>
        void UpdateSideChain()
        {
            lock (m_lock)
            {
                SendIntMessage(4508, SideChainInputRoute());
            }
        }

        /// <summary>
        /// Switching sends the route that now feeds the key. For example, turning it on with a
        /// stored sidechain route of 30 sends 30, even though 30 was stored earlier without any
        /// message.
        /// </summary>
        public void UseExternalSidechain(bool useExternalSidechain)
        {
            lock (m_lock)
            {
                m_externalSideChainEnabled = useExternalSidechain;
                UpdateSideChain();
            }
        }        

        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                // Input 0 sends its route with 4506. If the key follows the main input, it also
                // resends the key route so the remote key stays in step.
                if (input == 0)
                {
                    m_inputRoute = route;
                    SendIntMessage(4506, m_inputRoute);
                    if (!m_externalSideChainEnabled)
                    {
                        UpdateSideChain();
                    }
                }
                else
                {
                    // Input 1 is stored, and sent only when the external sidechain is in use. Any
                    // other input number falls through and changes nothing.
                    if (input == 1)
                    {
                        m_sideChainRoute = route;
                        if (m_externalSideChainEnabled)
                        {
                            UpdateSideChain();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored sidechain route for input 1 even while the key follows the main
        /// input. Unknown inputs give SILENCE.
        /// </summary>
        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                if (input == 0) return m_inputRoute;
                if (input == 1) return m_sideChainRoute;
                return FixedRoutes.SILENCE;
            }
        }

        /// <summary>
        /// Output 1 picks the key slot range; anything else, including out-of-range numbers, picks
        /// the gate slot range. For example, gate 2's key output is RACK_GATE_KEY_START_SLOT + 2.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            int start;
            if (output == 1) // key sig out
            {
                start = FixedRoutes.RACK_GATE_KEY_START_SLOT;
            }
            else  // gate channel reset
            {
                start = FixedRoutes.RACK_GATE_START_SLOT;
            }

            return start + Num;
        }


        /// <summary>
        /// The setters below are write-only. Each stores under m_lock and sends with an even code,
        /// and Check reads the odd code after it.
        /// </summary>
        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(4504, m_inState);
                }
            }
        }

        public uint ReadGroup
        {
            set
            {
                lock (m_lock)
                {
                    m_gainReadGroup = value;
                    SendUIntMessage(4510, m_gainReadGroup);
                }
            }
        }

        public uint WriteGroup
        {
            set
            {
                lock (m_lock)
                {
                    m_gainWriteGroup = value;
                    SendUIntMessage(4512, m_gainWriteGroup);
                }
            }
        }

        public bool PeakMode
        {
            set
            {
                lock (m_lock)
                {
                    m_peakMode = value;
                    SendBoolMessage(4528, m_peakMode);
                }
            }
        }

        public double Threshold
        {
            set
            {
                lock (m_lock)
                {
                    m_threshold = value;
                    SendFloatMessage(4514, (float)m_threshold);
                }
            }
        }

        public double Depth
        {
            set
            {
                lock (m_lock)
                {
                    m_depth = value;
                    SendFloatMessage(4518, (float)m_depth);
                }
            }
        }

        public double Attack
        {
            set
            {
                lock (m_lock)
                {
                    m_attack = value;
                    SendFloatMessage(4524, (float)m_attack);
                }
            }
        }

        public double Release
        {
            set
            {
                lock (m_lock)
                {
                    m_release = value;
                    SendFloatMessage(4526, (float)m_release);
                }
            }
        }

        public int Hold
        {
            set
            {
                lock (m_lock)
                {
                    m_hold = value;
                    SendIntMessage(4522, m_hold);
                }
            }
        }

        public bool FiltIn
        {
            set
            {
                lock (m_lock)
                {
                    m_useFilterInOutNetlist = value;
                    SendBoolMessage(4536, m_useFilterInOutNetlist);
                }
            }
        }

        public double HpfFreqW0
        {
            set
            {
                lock (m_lock)
                {
                    m_hpfFreqW0 = value;
                    SendFloatMessage(4532, (float)m_hpfFreqW0);
                }
            }
        }

        public double LpfFreqW0
        {
            set
            {
                lock (m_lock)
                {
                    m_lpfFreqW0 = value;
                    SendFloatMessage(4534, (float)m_lpfFreqW0);
                }
            }
        }

        public bool DuckMode
        {
            set
            {
                lock (m_lock)
                {
                    m_duckMode = value;
                    SendBoolMessage(4538, m_duckMode);
                }
            }
        }

        /// <summary>
        /// Compares fields in a fixed order and stops at the first mismatch, because &amp;&amp;
        /// short-circuits. The sidechain check under 4509 compares the resolved route, not
        /// m_sideChainRoute.
        /// </summary>
        public override bool Check(Connection connection)
        {
            return CheckBool(connection, 4505, "rack gate inState", m_inState)
                   && CheckInt(connection, 4507, "rack gate input route", m_inputRoute)
                   && CheckInt(connection, 4509, "rack gate sidechain route", SideChainInputRoute())
                   && CheckUInt(connection, 4513, "rack gate gain write group", m_gainWriteGroup)
                   && CheckUInt(connection, 4511, "rack gate gain read group", m_gainReadGroup)
                   && CheckBool(connection, 4529, "rack gate peakMode", m_peakMode)
                   && CheckFloat(connection, 4515, "rack gate threshold", (float)m_threshold)
                   && CheckFloat(connection, 4519, "rack gate depth", (float)m_depth)
                   && CheckFloat(connection, 4525, "rack gate attack", (float)m_attack)
                   && CheckFloat(connection, 4527, "rack gate release", (float)m_release)
                   && CheckInt(connection, 4523, "rack gate hold", m_hold)
                   && CheckFloat(connection, 4533, "rack gate HPF normalised frequency", (float)m_hpfFreqW0)
                   && CheckFloat(connection, 4535, "rack gate LPF normalised frequency", (float)m_lpfFreqW0)
                   && CheckBool(connection, 4537, "rack gate filt in", m_useFilterInOutNetlist)
                   && CheckBool(connection, 4539, "rack gate duckMode", m_duckMode);
        }

        bool m_inState;
        int m_inputRoute;
        int m_sideChainRoute;
        uint m_gainReadGroup;
        uint m_gainWriteGroup;
        bool m_peakMode;

        double m_threshold;       // threshold db
        double m_depth;      // depth db
        double m_attack;           // attack in seconds
        double m_release;          // release in seconds
        int m_hold;          // hold in samples

        double m_hpfFreqW0;        //  hpf0
        double m_lpfFreqW0;        // lpf0
        bool m_useFilterInOutNetlist;  // use the network up to the filter in netlist points rather than the channel in
        bool m_duckMode;      // false = gate, true = duck

        /// <summary>
        /// Selects the key source for SideChainInputRoute. It is not reset by Init and never sent
        /// as a field of its own.
        /// </summary>
        bool m_externalSideChainEnabled;
    }
}
