/*
 * Holds the settings of one six-channel generator block and keeps a remote processor in step with
 * them. Each setter stores its value and sends it under m_lock. ResendMessages sends the whole
 * state in one message, and Check asks a connection to confirm each value using an id one above
 * the matching setter's id. The running flag flows the other way: it is set through the
 * IRunningState interface and raises IsRunningChanged when it changes. The route array, the leg
 * mapping and the output slots are all sized by FormatSize, one entry per channel.
 */
using System;

namespace PRIRORA.AudioEngineLib
{
    public class BlitsGeneratorProcess : MeteredProcessBlock, IInOutProcess, global::AudioEngine.IRunningState
    {
        /// <summary>
        /// Maps a format component to a processing leg. NoLeg, -1, marks a component with no leg,
        /// and Init gives that value to all six components.
        /// </summary>
        public enum DspLeg
        {
            NoLeg = -1,
            Left = 0,
            Right,
            Centre,
            Lfe,
            LeftSurround,
            RightSurround
        }

        public BlitsGeneratorProcess(
            ISendsToConnections connections,
            int blockNum)
            : base(connections, blockNum, new MeterID(34, blockNum))
        {
            // Init is sealed, so this call always runs this class's version. The arrays it fills
            // already exist because C# field initializers run before the base constructor.
            Init();
        }

        /// <summary>
        /// Channel count used for inputs, outputs, routes and leg mappings. It equals the number of
        /// DspLeg values other than NoLeg.
        /// </summary>
        public const int FormatSize = 6;

        public override int NumInputs
        {
            get { return FormatSize; }
        }

        public override int NumOutputs
        {
            get { return FormatSize; }
        }

        /// <summary>
        /// Resets every route to silence, unmaps every leg, sets the gain to 1 and clears the four
        /// flags. It sends no messages, so a connected processor receives these values through
        /// ResendMessages.
        /// </summary>
        public sealed override void Init()
        {
            m_inputState = false;

            for (var i = 0; i < FormatSize; i++)
            {
                m_inputRoute[i] = FixedRoutes.SILENCE;
                m_dspLegs[i] = (int) DspLeg.NoLeg;
            }

            m_gainEnabled = 1.0f;
            m_51Generation = false;
            m_stereoGeneration = false;
            m_phaseCheck = false;
            m_loop = false;
        }

        /// <summary>
        /// Sends the full state as one message whose field order is the layout the receiver reads:
        /// number, used, input state, six routes, gain, four flags, then six legs. Holding m_lock
        /// stops a setter from changing a field while the message is being built.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                var msg = TxMessage.Allocate(7800, 128);

                msg.AddUInt((uint)Num);
                msg.AddBool(m_used);
                msg.AddBool(m_inputState);

                for (var i = 0; i < FormatSize; i++)
                {
                    msg.AddUInt((uint)m_inputRoute[i]);
                }

                msg.AddFloat(m_gainEnabled);
                msg.AddBool(m_51Generation);
                msg.AddBool(m_stereoGeneration);
                msg.AddBool(m_phaseCheck);
                msg.AddBool(m_loop);

                for (var i = 0; i < FormatSize; i++)
                {
                    msg.AddInt(m_dspLegs[i]);
                }

                connectionsForResend.SendMessage(msg, false);
            }
        }

        /// <summary>
        /// input is not range-checked here. A value outside 0 to 5 throws from the array access
        /// before any message is sent.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_inputRoute[input] = route;
                SendIntIntMessage(7806, input, m_inputRoute[input]);
            }
        }

        public override int GetInputRoute(int input)
        {
            int result;
            lock (m_lock)
            {
                result = m_inputRoute[input];
            }
            return result;
        }

        /// <summary>
        /// Gives each block six consecutive slots. For block 2, output 3 this is
        /// BLITS_GENERATOR_START_SLOT + 6 * 2 + 3, that is start + 15.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.BLITS_GENERATOR_START_SLOT + FormatSize * Num + output;
        }

        /// <summary>
        /// Explicit interface setter, so only code holding IRunningState can set the flag, while
        /// the public IsRunning below reads it. The event fires only when the value actually
        /// changes, and ?. skips the call when nobody has subscribed.
        /// </summary>
        bool global::AudioEngine.IRunningState.IsRunning
        {
            set
            {
                if (m_running != value)
                {
                    m_running = value;
                    IsRunningChanged?.Invoke();
                }
            }
        }

        public bool IsRunning
        {
            get { return m_running; }
        }

        public event Action IsRunningChanged;

        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    m_inputState = value;
                    SendBoolMessage(7804, m_inputState);
                }
            }
        }

        public float Gain
        {
            get { return m_gainEnabled; }

            set
            {
                lock (m_lock)
                {
                    m_gainEnabled = value;
                    SendFloatMessage(7808, m_gainEnabled);
                }
            }
        }

        public bool Generate51
        {
            get { return m_51Generation; }

            set
            {
                lock (m_lock)
                {
                    m_51Generation = value;
                    SendBoolMessage(7810, m_51Generation);
                }
            }
        }

        public bool GenerateStereo
        {
            get { return m_stereoGeneration; }

            set
            {
                lock (m_lock)
                {
                    m_stereoGeneration = value;
                    SendBoolMessage(7812, m_stereoGeneration);
                }
            }
        }

        public bool GeneratePhaseCheck
        {
            get { return m_phaseCheck; }

            set
            {
                lock (m_lock)
                {
                    m_phaseCheck = value;
                    SendBoolMessage(7814, m_phaseCheck);
                }
            }
        }

        public bool Loop
        {
            get { return m_loop; }

            set
            {
                lock (m_lock)
                {
                    // wasLoop is true when looping was off before this set. TriggerStart is
                    // therefore sent only on a change from off to on, after the new loop value
                    // goes out, and setting true twice starts only once.
                    var wasLoop = m_loop == false;
                    m_loop = value;
                    SendBoolMessage(7816, m_loop);

                    if (wasLoop && m_loop)
                    {
                        TriggerStart();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the first six entries of the array. If the array is shorter, the call throws
        /// partway through, leaving the earlier entries updated and nothing sent. The whole mapping
        /// goes out in one message rather than one message per entry.
        /// </summary>
        public void SetFormatComponentToDspLeg(DspLeg[] formatComponentToDspLeg)
        {
            lock (m_lock)
            {
                for (var i = 0; i < FormatSize; i++)
                {
                    m_dspLegs[i] = (int) formatComponentToDspLeg[i];
                }

                SendIntArrayMessage(7822, m_dspLegs);
            }
        }

        /// <summary>
        /// The trigger messages carry no value and change no stored state, so ResendMessages and
        /// Check have nothing to replay for them.
        /// </summary>
        public void TriggerStart()
        {
            SendMessage(7818);
        }

        public void TriggerStop()
        {
            SendMessage(7819);
        }

        public void TriggerReset()
        {
            SendMessage(7820);
        }

        /// <summary>
        /// &amp;= runs every check even after one fails, and the result is true only if all of them
        /// match. Routes are checked one channel at a time, with the channel index passed in.
        /// </summary>
        public override bool Check(Connection connection)
        {
            var result = CheckBool(
                connection,
                7803,
                "BLITS Gen used",
                m_used);

            result &= CheckBool(
                connection,
                7805,
                "BLITS Gen inState",
                m_inputState);

            for (var i = 0; i < FormatSize; i++)
            {
                result &= CheckSIntIntInt(
                    connection,
                    7807,
                    "BLITS Gen inputRoute " + i,
                    i,
                    i,
                    m_inputRoute[i]);
            }

            result &= CheckFloat(
                connection,
                7809,
                "BLITS Gen gain",
                m_gainEnabled);

            result &= CheckBool(
                connection,
                7811,
                "BLITS Gen generate51",
                m_51Generation);

            result &= CheckBool(
                connection,
                7813,
                "BLITS Gen generateStereo",
                m_stereoGeneration);

            result &= CheckBool(
                connection,
                7815,
                "BLITS Gen generatePhaseCheck",
                m_phaseCheck);

            result &= CheckBool(
                connection,
                7817,
                "BLITS Gen loop",
                m_loop);

            return result;
        }

        /// <summary>
        /// m_running appears in neither ResendMessages nor Check. It only records the value
        /// IRunningState last set.
        /// </summary>
        private bool m_running;
        private bool m_inputState;
        private float m_gainEnabled;
        private bool m_51Generation;
        private bool m_stereoGeneration;
        private bool m_phaseCheck;
        private bool m_loop;
        private readonly int[] m_dspLegs = new int[FormatSize];
        private readonly int[] m_inputRoute = new int[FormatSize];
    }
}
