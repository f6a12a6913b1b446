/*
 * Keeps a local copy of one meter block's settings and mirrors each change to the connected
 * processor as a message. Each setter stores its value under m_lock and then sends it with a fixed
 * set code. ResendMessages packs the whole state into one message with code 4100. Check reads each
 * value back with the code one above its set code (4104 is read back with 4105) and compares it
 * with the copy. Init resets only the local copy, so nothing reaches the processor until a setter
 * or ResendMessages runs.
 */
using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// FENLEDEX meter block with one input and one output; it exposes two meters with meter IDs 12 and
    /// 13 for this meter number.
    /// </summary>
    public class FenledexMeterProcess : MeteredProcessBlock, IInOutProcess, ISampleRateAwareProcess
    {
        /// <summary>
        /// Init stores this in m_sampleRate. ResendMessages and Check report it until the sample
        /// rate is set through ISampleRateAwareProcess.
        /// </summary>
        public const double INIT_SAMPLE_RATE = 99999.0;

        /// <summary>
        /// Init sets this to FixedRoutes.SILENCE, and after that only SetInputRoute changes it.
        /// </summary>
        int m_inputRoute;	// 0
        bool m_inState;		// false
        double m_sampleRate;		// INIT_SAMPLE_RATE
        int m_tWeight;		// 0
        int m_fWeight;		// 0
        int m_calibMode;	// 0
        /// <summary>
        /// Init sets this to false and sets the three floats below to 1.0f.
        /// </summary>
        bool m_autoCalib;
        float m_autoCalibLevel;
        float m_micSensitivity;
        float m_sensitivityCalibGain;

        /// <summary>
        /// Set to 4106 in the constructor and used by SetInputRoute; Check reads the route back
        /// with 4107.
        /// </summary>
        private readonly int m_inputRouteMsgCode;
        /// <summary>
        /// Base of the output slot range; GetOutputSlot adds the block number to it.
        /// </summary>
        private readonly int m_outputStartSlot;

        public FenledexMeterProcess(ISendsToConnections connections, int fenledexNum) :
            base(connections, fenledexNum, new List<MeterID>(2)
            {
                new MeterID(12, fenledexNum),
                new MeterID(13, fenledexNum)
            })
        {
            m_inputRouteMsgCode = 4106;
            m_outputStartSlot = FixedRoutes.FENLEDEX_METER_START_SLOT;
            // Init is sealed, so this call runs exactly this reset and never a derived override.
            Init();
        }

        /// <summary>
        /// Sets only the cached fields and sends nothing. m_used, declared in the base, is not
        /// touched here.
        /// </summary>
        public sealed override void Init() // initialize to defaults
        {
            m_inputRoute = FixedRoutes.SILENCE;
            m_inState = false;
            m_sampleRate = INIT_SAMPLE_RATE;
            m_tWeight = 0;
            m_fWeight = 0;
            m_calibMode = 0;
            m_autoCalib = false;
            m_autoCalibLevel = 1.0f;
            m_micSensitivity = 1.0f;
            m_sensitivityCalibGain = 1.0f;
        }

        /// <summary>
        /// The Add calls define the message layout in order: number, used, route, inState, sample
        /// rate as a double, three ints, autoCalib, then three floats. Reordering them changes what
        /// the receiver reads from each position.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)  //  send msgs to 
        {
            // Holding the lock while building the message keeps the snapshot consistent with the
            // setters, which take the same lock.
            lock (m_lock)
            {
                TxMessage msgOut = TxMessage.Allocate(4100, 128);
                msgOut.AddInt(Num);
                msgOut.AddBool(m_used);
                msgOut.AddInt(m_inputRoute);
                msgOut.AddBool(m_inState);
                msgOut.AddDouble(m_sampleRate);
                msgOut.AddInt(m_tWeight);
                msgOut.AddInt(m_fWeight);
                msgOut.AddInt(m_calibMode);
                msgOut.AddBool(m_autoCalib);
                msgOut.AddFloat(m_autoCalibLevel);
                msgOut.AddFloat(m_micSensitivity);
                msgOut.AddFloat(m_sensitivityCalibGain);
                connectionsForResend.SendMessage(msgOut, false);
            }
        }


        #region IInOutProcessing members

        public override int NumInputs => 1;
        public override int NumOutputs => 1;

        /// <summary>
        /// The input index is ignored because the block has a single input.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_inputRoute = route;
                SendIntMessage(m_inputRouteMsgCode, m_inputRoute);
            }
        }

        public override int GetInputRoute(int input)
        {
            int retVal;
            // Taken so that the read is ordered with SetInputRoute, which stores and sends under
            // the same lock.
            lock (m_lock)
            {
                retVal = m_inputRoute;
            }
            return retVal;
        }

        /// <summary>
        /// Outputs are laid out one slot per meter. For example, meter 3 uses slot
        /// FENLEDEX_METER_START_SLOT + 3, for any output index.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            return m_outputStartSlot + Num;
        }

        #endregion IInOutProcessing members

        public bool InState
        {
            // The setters in this class are write-only. The value is stored and its set message
            // sent inside one lock, so messages from concurrent setters go out in the same order
            // as the stores.
            set
            {
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(4104, m_inState);
                }
            }
        }

        /// <summary>
        /// Explicit implementation, so the sample rate can be set only through an
        /// ISampleRateAwareProcess reference. It is sent as a double, matching the double in
        /// ResendMessages.
        /// </summary>
        double ISampleRateAwareProcess.SampleRate
        {
            set
            {
                lock (m_lock)
                {
                    m_sampleRate = value;
                    SendDoubleMessage(4118, m_sampleRate);
                }
            }
        }

        public int TWeight
        {
            set
            {
                lock (m_lock)
                {
                    m_tWeight = value;
                    SendIntMessage(4108, m_tWeight);
                }
            }
        }

        public int FWeight
        {
            set
            {
                lock (m_lock)
                {
                    m_fWeight = value;
                    SendIntMessage(4110, m_fWeight);
                }
            }
        }

        public int CalibMode
        {
            set
            {
                lock (m_lock)
                {
                    m_calibMode = value;
                    SendIntMessage(4112, m_calibMode);
                }
            }
        }

        public bool AutoCalib
        {
            set
            {
                lock (m_lock)
                {
                    m_autoCalib = value;
                    SendBoolMessage(4114, m_autoCalib);
                }
            }
        }

        public float AutoCalibLevel
        {
            set
            {
                lock (m_lock)
                {
                    m_autoCalibLevel = value;
                    SendFloatMessage(4116, m_autoCalibLevel);
                }
            }
        }

        public float MicSensitivity
        {
            set
            {
                lock (m_lock)
                {
                    m_micSensitivity = value;
                    SendFloatMessage(4120, m_micSensitivity);
                }
            }
        }

        public float SensitivityCalibGain
        {
            set
            {
                lock (m_lock)
                {
                    m_sensitivityCalibGain = value;
                    SendFloatMessage(4122, m_sensitivityCalibGain);
                }
            }
        }

        /// <summary>
        /// Each comparison runs only while every earlier one passed, so the first mismatch stops
        /// further reads. The result is true only when all eleven values match.
        /// </summary>
        public override bool Check(Connection connection)
        {
            bool retVal = true;
            retVal = retVal && CheckBool(connection, 4103, "FENLEDEX Meter used", m_used);
            retVal = retVal && CheckInt(connection, 4107, "FENLEDEX Meter input route", m_inputRoute);
            retVal = retVal && CheckBool (connection, 4105, "FENLEDEX Meter inState", m_inState);
            retVal = retVal && CheckDouble(connection, 4119, "FENLEDEX Meter sample rate", m_sampleRate);
            retVal = retVal && CheckInt(connection, 4109, "FENLEDEX Meter tWeight", m_tWeight);
            retVal = retVal && CheckInt(connection, 4111, "FENLEDEX Meter fWeight", m_fWeight);
            retVal = retVal && CheckInt(connection, 4113, "FENLEDEX Meter calibMode", m_calibMode);
            retVal = retVal && CheckBool(connection, 4115, "FENLEDEX Meter autoCalib", m_autoCalib);
            retVal = retVal && CheckFloat(connection, 4117, "FENLEDEX Meter autoCalibLevel", m_autoCalibLevel);
            retVal = retVal && CheckFloat(connection, 4121, "FENLEDEX Meter micSensitivity", m_micSensitivity);
            retVal = retVal && CheckFloat(connection, 4123, "FENLEDEX Meter sensitivityCalibGain", m_sensitivityCalibGain);
            return retVal;
        }
    }
}
