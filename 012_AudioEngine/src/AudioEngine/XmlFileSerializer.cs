using System;
using System.Threading;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Band-split flanger in the 2800 id range; its crossover holds exactly seven coefficients.
    /// </summary>
    public sealed class FlangerBandsplitProcess : MonoProcessBlock, IInOutProcess
    {
        //whether or not the process is switched in
        private bool idHandle;

        // holds the mix value
        private double lastKeywords;

        // holds the feedback value
        private double syncObjectHandle;

        // holds the LFO depth value
        private double userDataPosition;

        // holds the crossover coefficients
        private double[] nextUserData;

        // holds the LFO delta value
        private float wrapperInstance;

        // constructor
        public FlangerBandsplitProcess(ISendsToConnections nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 2806, FixedRoutes.FLANGER_BANDSPLIT_START_SLOT)
        {
            // Brings every field to its default before the object is used.
            Init();
        }

        // Function to initialize the process's values to match the c# code
        public override void Init()
        {
            m_inputRoute = FixedRoutes.SILENCE;
            idHandle = false;
            lastKeywords = 0;
            syncObjectHandle = 0;
            userDataPosition = 0;
            // Seven zeros by default; SetCrossoverCoeff only accepts arrays of this same length.
            this.nextUserData = new double[7];
            wrapperInstance = 0.0f;
        }

        /// <summary>
        /// Sends the state in one 2800 packet: header fields, mix, feedback, LFO depth, seven
        /// coefficients, then the LFO delta as a float.
        /// </summary>
        public override void ResendMessages(ISendsToConnections nextPropStore)
        {
            TxMessage functionConfig;
            bool lockObject = false;
            object selectGroupString = default;
            try
            {
                Monitor.Enter(selectGroupString = m_lock, ref lockObject);

                functionConfig = TxMessage.Allocate(2800, 128);

                functionConfig.AddInt(Num);
                functionConfig.AddBool(m_used);
                functionConfig.AddBool(idHandle);
                functionConfig.AddInt(m_inputRoute);

                functionConfig.AddDouble(lastKeywords);
                functionConfig.AddDouble(syncObjectHandle);
                functionConfig.AddDouble(userDataPosition);

                // The length is fixed at seven here; it depends on SetCrossoverCoeff never storing
                // an array of any other size.
                for (int i=0; i<7; i++)
                {
                    functionConfig.AddDouble(nextUserData[i]);
                }

                functionConfig.AddFloat(wrapperInstance);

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
            set // set method is called when the band split flanger in-state function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    idHandle = value;
                    SendBoolMessage(2804, idHandle);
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

        // the amount of mix to overlay
        public double Mix
        {
            set // set method is called when the band split flanger mix function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    lastKeywords = value;
                    SendDoubleMessage(2808, lastKeywords);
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

        // the feedback rate of the flanger loop
        public double Feedback
        {
            set // set method is called when the band split flanger feedback function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    syncObjectHandle = value;
                    SendDoubleMessage(2810, syncObjectHandle);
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

        // the amount of LFO to sweep with
        public double LfoDepth
        {
            set // set method is called when the band split flanger LFODepth function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    userDataPosition = value;
                    SendDoubleMessage(2814, userDataPosition);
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

        // the seven crossover coefficients of the band split
        public void SetCrossoverCoeff(double[] nextPropStore)
        {
            bool lockObject = false;
            object selectGroupString = default;
            try
            {
                Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                // Any other length, including empty, is rejected and the previous coefficients
                // stay in use. A null array throws NullReferenceException while the lock is still
                // held.
                if (nextPropStore.Length == 7)
                {
                    // The caller's array is stored, not copied, so changing it later changes what
                    // ResendMessages and Check send without any new send under 2816.
                    this.nextUserData = nextPropStore;
                    SendDoubleArrayMessage(2816, nextUserData);
                }
                else
                {
                    // The rejection only goes to the console, unlike the de-noiser, which logs
                    // through TraceEvent.
                    Console.WriteLine("FlangerBandsplitProcess.SetCrossoverCoeff(): ERROR: Invalid array size");
                }
            }
            finally
            {
                if (lockObject)
                {
                    Monitor.Exit(selectGroupString);
                }
            }
        }

        // the LFO delta of the sweep
        public float LfoDelta
        {
            set // set method is called when the band split flanger LFODelta function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    wrapperInstance = value;
                    SendFloatMessage(2812, wrapperInstance);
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
            bool pciAsync = CheckInt(nextPropStore, 2807, "band split flanger input route", m_inputRoute);
            pciAsync = pciAsync && CheckBool(nextPropStore, 2803, "band split flanger used", m_used);
            pciAsync = pciAsync && CheckBool(nextPropStore, 2805, "band split flanger inState", idHandle);
            pciAsync = pciAsync && CheckDouble(nextPropStore, 2809, "band split flanger mix", lastKeywords);
            pciAsync = pciAsync && CheckDouble(nextPropStore, 2811, "band split flanger feedback", syncObjectHandle);
            pciAsync = pciAsync && CheckDouble(nextPropStore, 2815, "band split flanger LFODepth", userDataPosition);
            // All seven coefficients are read back together as one array under 2817.
            pciAsync = pciAsync && CheckDoubleArray(nextPropStore, 2817, "band split crossoverCoeff", nextUserData);
            pciAsync = pciAsync && CheckFloat(nextPropStore, 2813, "band split flanger LFODelta", wrapperInstance);
            return pciAsync;
        }
    }
}
