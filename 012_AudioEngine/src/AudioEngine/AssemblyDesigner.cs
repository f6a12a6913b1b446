using System.Threading;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Panning flanger in the 2900 id range; it derives from StereoProcessBlock and keeps separate left
    /// and right input routes in m_inputRoute[0] and [1].
    /// </summary>
    public sealed class FlangerPanningProcess : StereoProcessBlock, IInOutProcess
    {
        // whether or not the process is switched in
        private bool idHandle;

        // holds the mix value
        private double lastKeywords;

        // holds the feedback value
        private double syncObjectHandle;

        // holds the LFO depth value
        private double userDataPosition;

        // holds the LFO depth panning value
        private double cancelHandle;

        // holds the LFO delta value
        private float wrapperInstance;

        // holds the LFO delta panning value
        private float lineHeader;

        // constructor
        public FlangerPanningProcess(ISendsToConnections nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 2906, FixedRoutes.FLANGER_PANNING_START_SLOT)
        {
            Init();
        }

        // Function to initialize the process's values to match the c# code
        public override void Init()
        {
            // Both channels reset to the same default route.
            m_inputRoute[0] = FixedRoutes.SILENCE;
            m_inputRoute[1] = FixedRoutes.SILENCE;
            idHandle = false;
            lastKeywords = 0;
            syncObjectHandle = 0;
            userDataPosition = 0;
            cancelHandle = 0;
            wrapperInstance = 0.0f;
            lineHeader = 0.0f;
        }

        /// <summary>
        /// Sends one 2900 packet with both routes, then four doubles, then the two float deltas, in
        /// a fixed order.
        /// </summary>
        public override void ResendMessages(ISendsToConnections nextPropStore)
        {
            TxMessage functionConfig;
            bool lockObject = false;
            object selectGroupString = default;
            try
            {
                Monitor.Enter(selectGroupString = m_lock, ref lockObject);

                functionConfig = TxMessage.Allocate(2900, 128);

                functionConfig.AddInt(Num);
                functionConfig.AddBool(m_used);
                functionConfig.AddBool(idHandle);
                // Left route first, then right; the device reads them by position.
                functionConfig.AddInt(m_inputRoute[0]);
                functionConfig.AddInt(m_inputRoute[1]);

                functionConfig.AddDouble(lastKeywords);
                functionConfig.AddDouble(syncObjectHandle);
                functionConfig.AddDouble(userDataPosition);
                functionConfig.AddDouble(cancelHandle);

                functionConfig.AddFloat(wrapperInstance);
                functionConfig.AddFloat(lineHeader);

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
            set // set method is called when the panning flanger in-state function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    idHandle = value;
                    SendBoolMessage(2904, idHandle);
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
            set // set method is called when the panning flanger mix function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    lastKeywords = value;
                    SendDoubleMessage(2908, lastKeywords);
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
            set // set method is called when the panning flanger feedback function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    syncObjectHandle = value;
                    SendDoubleMessage(2910, syncObjectHandle);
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
            set // set method is called when the panning flanger LFODepth function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    userDataPosition = value;
                    SendDoubleMessage(2914, userDataPosition);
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

        // amount of panning to do
        public double LfoDepthPanning
        {
            set // set method is called when the panning flanger LFODepthPanning function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    cancelHandle = value;
                    // Depth panning is sent under 2918 and read back under 2919.
                    SendDoubleMessage(2918, cancelHandle);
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

        // the LFO delta of the sweep
        public float LfoDelta
        {
            set // set method is called when the panning flanger LFODelta function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    wrapperInstance = value;
                    SendFloatMessage(2912, wrapperInstance);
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

        // the amount of LFO sweep to pan
        public float LfoDeltaPanning
        {
            set // set method is called when the panning flanger LFODeltaPanning function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = m_lock, ref lockObject);
                    lineHeader = value;
                    SendFloatMessage(2916, lineHeader);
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
            bool pciAsync = CheckSIntIntInt(nextPropStore, 2907, "panning flanger inputRouteL", 0, 0, m_inputRoute[0]);
            pciAsync = pciAsync && CheckSIntIntInt(nextPropStore, 2907, "panning flanger inputRouteR", 1, 1, m_inputRoute[1]);

            pciAsync = pciAsync && CheckBool(nextPropStore, 2903, "panning flanger used", m_used);
            pciAsync = pciAsync && CheckBool(nextPropStore, 2905, "panning flanger inState", idHandle);
            pciAsync = pciAsync && CheckDouble(nextPropStore, 2909, "panning flanger mix", lastKeywords);
            pciAsync = pciAsync && CheckDouble(nextPropStore, 2911, "panning flanger feedback", syncObjectHandle);
            pciAsync = pciAsync && CheckDouble(nextPropStore, 2915, "panning flanger LFODepth", userDataPosition);
            pciAsync = pciAsync && CheckDouble(nextPropStore, 2919, "panning flanger LFODepthPanning", cancelHandle);
            pciAsync = pciAsync && CheckFloat(nextPropStore, 2913, "panning flanger LFODelta", wrapperInstance);
            // The last write's result is returned directly, which has the same effect as the &&
            // chain.
            return pciAsync && CheckFloat(nextPropStore, 2917, "panning flanger LFODeltaPanning", lineHeader);
        }
    }
}
