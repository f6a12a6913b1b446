using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Generator module
    /// </summary>
    public class FunctionGeneratorProcess : MonoProcessBlock, IFunctionGeneratorProcess, IInOutProcess
    {

        /// <summary>
        /// Construct this module
        /// </summary>
        /// <param name="config">Config</param>
        /// <param name="consumer">Consumer</param>
        public FunctionGeneratorProcess(ISendsToConnections config, Int32 consumer)
            : base(config, consumer, 1114, FixedRoutes.GENERATOR_START_SLOT)
        {
            // initialise fields
            Init();
        }

        /// <summary>
        /// In state
        /// </summary>
        private Boolean inState;

        /// <summary>
        /// Function
        /// </summary>
        private GeneratorFunction function;

        /// <summary>
        /// Gain
        /// </summary>
        private Single gain;

        /// <summary>
        /// Tone fequency
        /// </summary>
        private UInt32 toneFrequency;
        
        /// <summary>
        /// Reset all editable fields to their default values as defined by the Blacklight help file
        /// </summary>
        public override sealed void Init()
        {
            // Unlike the reverb, the route goes into the message as an editable field, after the
            // in state.
            m_inputRoute = FixedRoutes.SILENCE;
            inState = true;
            function = GeneratorFunction.Generate1KTone;
            gain = 0.0f;
            toneFrequency = 1;
        }

        /// <summary>
        /// Send UDP message from editable fields
        /// </summary>
        /// <param name="destination">Destination address of message</param>
        public override void ResendMessages(ISendsToConnections destination)
        {
            lock (m_lock)
            {
                // load a message with new values
                TxMessage recMessage = TxMessage.Allocate(1100, 128);

                // Write unchanging parameters
                recMessage.AddUInt((UInt32)Num);
                recMessage.AddBool(m_used);

                // Write editable parameters
                recMessage.AddBool(inState);
                recMessage.AddUInt((UInt32)m_inputRoute);
                // The enum is sent as its unsigned value, so the order of GeneratorFunction
                // members is part of the message format.
                recMessage.AddUInt((UInt32)function);
                recMessage.AddFloat(gain);
                // The default tone frequency is 1, not 0.
                recMessage.AddUInt(toneFrequency);

                // send message to mostcontrol via device module
                destination.SendMessage(recMessage, false);
            }
        }

        #region IInOutProcess Members

        /// <summary>
        /// The getter returns the local copy, which only changes through this setter or a reset.
        /// </summary>
        public Boolean InState
        {
            get
            {
                return inState;

            }
            set
            {
                lock (m_lock)
                {
                    inState = value;
                    SendBoolMessage(1104, inState);
                }
            }
        }

        #endregion

        #region IFunctionGeneratorProcess Members

        /// <summary>
        /// SetFunction access method
        /// </summary>
        /// <value>Generator function</value>
        public GeneratorFunction FunctionType
        {
            get
            {
                return function;
            }
            set
            {
                lock (m_lock)
                {
                    function = value;
                    // Like every setter here, the value goes out at once under id 1108; Check
                    // reads the same field back under 1109.
                    SendUIntMessage(1108, (UInt32)function);
                }
            }
        }

        /// <summary>
        /// Set gain
        /// </summary>
        public Single Gain
        {
            get
            {
                return gain;
            }
            set
            {
                lock (m_lock)
                {
                    gain = value;
                    SendFloatMessage(1110, gain);
                }
            }
        }

        /// <summary>
        /// Set tone frequency
        /// </summary>
        public UInt32 VariableToneFreqHz
        {
            get
            {
                return toneFrequency;
            }
            set
            {
                lock (m_lock)
                {
                    toneFrequency = value;
                    SendUIntMessage(1112, toneFrequency);
                }
            }
        }

        #endregion

        #region Check Members

        /// <summary>
        /// Read back each field from the DSP and compare it
        /// </summary>
        /// <param name="destination">Message destination address</param>
        /// <returns>Boolean indicating writing config successfully</returns>
        public override Boolean Check(Connection destination)
        {
            // load a message with current values
            Boolean requestSent = CheckBool(destination, 1103, "Generator used", m_used);
            // A failure clears the result without skipping the remaining writes.
            requestSent = !CheckBool(destination, 1105, "Generator inState", inState) ? false : requestSent;
            requestSent = !CheckUInt(destination, 1115,
                                        "Generator input route", (UInt32)m_inputRoute) ? false : requestSent;
            requestSent = !CheckUInt(destination, 1109,
                                        "Generator function", (UInt32)function) ? false : requestSent;
            requestSent = !CheckFloat(destination, 1111,
                                         "Generator gain", gain) ? false : requestSent;
            requestSent = !CheckUInt(destination, 1113,
                                        "Generator tone frequency", toneFrequency) ? false : requestSent;

            // return boolean indicating all updated
            return requestSent;
        }

        #endregion

    }

}
