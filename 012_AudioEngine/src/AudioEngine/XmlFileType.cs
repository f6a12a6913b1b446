using System.Threading;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Enhancer block using the 3500 id range; it has the same locking and packet layout rules as
    /// the de-noiser.
    /// </summary>
    public class EnhancerProcess : MonoProcessBlock, IInOutProcess
    {
        // Class that controls the enhancer processes.

        // whether or not the process is switched in
        private bool idHandle;

        /// <summary>
        /// Sent under 3520 and included in the packet, but never read back by Check.
        /// </summary>
        private float outputMap;

        /// <summary>
        /// Sent under 3522 and included in the packet, but not read back, the same as outputMap.
        /// </summary>
        private float currentOptions;

        // holds the LF cut off value
        private float currentMessage;

        // holds the LF drive value
        private float currentUserData;

        // holds the LF amount value
        private float firstManager;

        // holds the HF cut off value
        private float nextVariable;

        // holds the HF drive value
        private float timerSet;

        // holds the HF amount value
        private float propStoreEnabled;

        // constructor
        public EnhancerProcess(ISendsToConnections nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 3506, FixedRoutes.ENHANCER_START_SLOT)
        {
            Init();
        }

        // Function to initialize the process's values to match the c# code
        public override void Init()
        {
            // A reset returns the input route to the shared default and undoes any route chosen
            // earlier.
            m_inputRoute = FixedRoutes.SILENCE;
            idHandle = false;
            // Both unsaved values start at 1.0, while the LF and HF cut offs start at 0.5 and
            // drive and amount start at 0.
            outputMap = 1.0f;
            currentOptions = 1.0f;
            currentMessage = 0.5f;
            currentUserData = 0.0f;
            firstManager = 0.0f;
            nextVariable = 0.5f;
            timerSet = 0.0f;
            propStoreEnabled = 0.0f;
        }

        /// <summary>
        /// Sends the whole state in one 3500 packet; every float goes out through NavigateDialog in
        /// a fixed order that the device relies on.
        /// </summary>
        public override void ResendMessages(ISendsToConnections nextPropStore)
        {
            TxMessage functionConfig;
            bool lockObject = false;
            object selectGroupString = default;
            try
            {
                Monitor.Enter(selectGroupString = m_lock, ref lockObject);

                functionConfig = TxMessage.Allocate(3500, 128);

                functionConfig.AddInt(Num);
                functionConfig.AddBool(m_used);
                functionConfig.AddBool(idHandle);
                functionConfig.AddInt(m_inputRoute);

                // The two unsaved values go first, then LF cut off, LF drive, LF amount, HF cut
                // off, HF drive, HF amount.
                functionConfig.AddFloat(outputMap);
                functionConfig.AddFloat(currentOptions);
                functionConfig.AddFloat(currentMessage);
                functionConfig.AddFloat(currentUserData);
                functionConfig.AddFloat(firstManager);
                functionConfig.AddFloat(nextVariable);
                functionConfig.AddFloat(timerSet);
                functionConfig.AddFloat(propStoreEnabled);

                nextPropStore.SendMessage(functionConfig, false);
            }
            finally
            {
                if (lockObject)
                {
                    Monitor.Exit(selectGroupString);
                }
            }
        }

        // Whether or not the process is switched in
        public bool InState
        {
            set // set method is called when the enhancer in-state function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    idHandle = value;
                    SendBoolMessage(3504, idHandle);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        /// <summary>
        /// Stores outputMap and sends it under 3520; the pattern is the same as the commented
        /// setters.
        /// </summary>
        public float InGain
        {
            set
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    outputMap = value;
                    // Floats go through SendFloatMessage, while the doubles in other blocks use
                    // SendDoubleMessage.
                    SendFloatMessage(3520, outputMap);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        /// <summary>
        /// Stores currentOptions and sends it under 3522.
        /// </summary>
        public float OutGain
        {
            set
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    currentOptions = value;
                    SendFloatMessage(3522, currentOptions);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // the LF cut off for the LF enhancer
        public float LfCutOff
        {
            set // set method is called when the enhancer LF cut off function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    currentMessage = value;
                    // LF cut off goes to device id 3508 and is read back under 3509.
                    SendFloatMessage(3508, currentMessage);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // the HF cut off for the HF enhancer
        public float HfCutOff
        {
            set // set method is called when the enhancer HF cut off function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    nextVariable = value;
                    SendFloatMessage(3510, nextVariable);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // the LF drive for the LF enhancer
        public float LfDrive
        {
            set // set method is called when the enhancer LF drive function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    currentUserData = value;
                    SendFloatMessage(3512, currentUserData);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // the HF drive for the HF enhancer
        public float HfDrive
        {
            set // set method is called when the enhancer HF drive function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    timerSet = value;
                    SendFloatMessage(3514, timerSet);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // the LF amount for the LF enhancer
        public float LfAmount
        {
            set // set method is called when the enhancer LF amount function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    firstManager = value;
                    SendFloatMessage(3516, firstManager);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // the HF amount for the HF enhancer
        public float HfAmount
        {
            set // set method is called when the enhancer HF amount function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    propStoreEnabled = value;
                    SendFloatMessage(3518, propStoreEnabled);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // Checks all parameters against the DSP
        public override bool Check(Connection nextPropStore)
        {
            // Check all key-values
            bool pciAsync = true;
            // The check order differs from the packet order; values are read back by id, so this
            // order only changes which check runs first.
            pciAsync = pciAsync && CheckBool(nextPropStore, 3503, "Enhancer used", m_used);
            pciAsync = pciAsync && CheckBool(nextPropStore, 3505, "Enhancer inState", idHandle);
            pciAsync = pciAsync && CheckInt(nextPropStore, 3507, "Enhancer input route", m_inputRoute);
            // Float settings are checked with CheckFloat; the de-noiser's doubles use CheckDouble
            // instead.
            pciAsync = pciAsync && CheckFloat(nextPropStore, 3509, "Enhancer LF cut off", currentMessage);
            pciAsync = pciAsync && CheckFloat(nextPropStore, 3511, "Enhancer HF cut off", nextVariable);
            pciAsync = pciAsync && CheckFloat(nextPropStore, 3513, "Enhancer LF drive", currentUserData);
            pciAsync = pciAsync && CheckFloat(nextPropStore, 3515, "Enhancer HF drive", timerSet);
            pciAsync = pciAsync && CheckFloat(nextPropStore, 3517, "Enhancer LF amount", firstManager);
            pciAsync = pciAsync && CheckFloat(nextPropStore, 3519, "Enhancer HF amount", propStoreEnabled);
            return pciAsync;
        }
    }
}
