namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Bass amp voice-filter plugin object
    /// </summary>
    public sealed class BassAmpProcess : MonoProcessBlock, IInOutProcess, ISampleRateAwareProcess
    {
        /// <summary>
        /// This constant is the default sample period that Init assigns to nextTimer.
        /// </summary>
        private const double query = 99999.0;

        private bool idHandle; // In-use flag
        private float dataAvailable; // FRONT gain = drive (0..1)
        private float captionID; // TOP gain = HiMid presence (0..1)  
        private float currentNames; // CENTER gain = midrange blend (0..1)
        private float nextQuery; // BASS gain = lowsbass (0..1)
        private float previousId; // MID gain = midrange (0..1)
        private float versionPosition; // TREBLE gain = midtreble (0..1)
        private float containerAvailable; // POST-GAIN gain = outputVol (0..1)
        private double nextTimer; // timeAdvancedMs

        public BassAmpProcess(ISendsToConnections nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 5006, FixedRoutes.BASS_AMP_START_SLOT)
        {
            // The constructor calls Init so that the setup command starts from the defaults.
            Init();
        } // WorshipBass ()


        public override void Init()
        {
            // m_inputRoute comes from the base class. It is reset to the shared default input
            // channel.
            m_inputRoute = FixedRoutes.SILENCE;
            idHandle = false;
            dataAvailable = 0.0f;
            captionID = 0.0f;
            currentNames = 0.0f;
            nextQuery = 0.0f;
            previousId = 0.0f;
            versionPosition = 0.0f;
            // All tone gains start at 0, and only the post gain starts at 1.
            containerAvailable = 1.0f;
            nextTimer = query;
        } // End Init ()


        public override void ResendMessages(ISendsToConnections nextPropStore)
        {
            // This lock is shared with all the setters, so no parameter changes while the command
            // is being assembled.
            lock (m_lock)
            {
                // The slot order and value types must stay as written here. Each later slot
                // depends on the ones before it.
                TxMessage activationRequest = TxMessage.Allocate(5000, 128);                // 0) Command Set, Normal
                // Channel IDs here go through AddInt as ints. The Auto BPM plugin sends
                // them as uint instead.
                activationRequest.AddInt(Num);                                                  // 1) Output Channel ID
                activationRequest.AddBool(m_used);                                                       // 2) In Use
                // The in-state flag is separate from the 'used' flag written just before it. Only
                // the in-state flag has a setter in this class.
                activationRequest.AddBool(idHandle);                                                        // 3) In State
                activationRequest.AddInt(m_inputRoute);                                                 // 4) Input Channel ID, get-or-set value
                activationRequest.AddFloat(dataAvailable);                                             // 5) DRIVE-gain
                activationRequest.AddFloat(captionID);                                             // 6) PRESENCE-gain
                activationRequest.AddFloat(currentNames);                                             // 7) BLEND-gain
                activationRequest.AddFloat(nextQuery);                                             // 8) BASS-gain 
                activationRequest.AddFloat(previousId);                                             // 9) MID-gain
                activationRequest.AddFloat(versionPosition);                                             // 10) TREBLE-gain 
                activationRequest.AddFloat(containerAvailable);                                             // 11) POST-DRIVE-gain 
                // The sample period is the only double in this command. The gains are all floats.
                activationRequest.AddDouble(nextTimer);                                          // 12) Sample rate in milliseconds

                nextPropStore.SendMessage(activationRequest, false);    // Send command to the DSP
            } // End lock()
        } // End ResendMessages ()

        /// <summary>
        /// Indicates module is in use: On=1, Off=0; get-or-set value.
        /// </summary>
        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    idHandle = value;

                    // The update IDs run 5004, 5008 … 5022, always even. The read-back IDs in
                    // Check are each one higher.
                    SendBoolMessage(
                        // 1st Param
                        5004,
                        // 2nd Param
                        idHandle
                    );
                } // End lock
            } // End set
        } // End InState


        /// <summary>
        /// This is an explicit interface implementation, so callers can reach it only through a
        /// ISampleRateAwareProcess reference.
        /// </summary>
        double ISampleRateAwareProcess.SampleRate
        {
            set
            {
                lock (m_lock)
                {
                    nextTimer = value;

                    SendDoubleMessage(
                        // 1st Param
                        5022,
                        // 2nd Param
                        nextTimer
                    );
                } // End lock
            } // End set
        } // End SampleRate


        /// <summary>
        /// Set DRIVE amount (preGain), 0..1.
        /// </summary>
        public float Drive
        {
            set
            {
                lock (m_lock)
                {
                    // The value is stored as given, without clamping to 0..1.
                    dataAvailable = value;

                    SendFloatMessage(
                        // 1st Param
                        5008,
                        // 2nd Param
                        dataAvailable
                    );
                } // End lock
            } // End set
        } // End Drive


        /// <summary>
        /// Set TOP amount (HiMid), 0..1.
        /// </summary>
        public float Presence
        {
            set
            {
                lock (m_lock)
                {
                    captionID = value;

                    SendFloatMessage(
                        // 1st Param
                        5010,
                        // 2nd Param
                        captionID
                    );
                } // End lock
            } // End set
        } // End Presence


        /// <summary>
        /// Set CENTER amount (midrangeAmount), 0..1.
        /// </summary>
        public float Blend
        {
            set
            {
                lock (m_lock)
                {
                    currentNames = value;

                    SendFloatMessage(
                        // 1st Param
                        5012,
                        // 2nd Param
                        currentNames
                    );
                } // End lock
            } // End set
        } // End Blend


        /// <summary>
        /// Set BASS amount (Lowbass), 0..1.
        /// </summary>
        public float Bass
        {
            set
            {
                lock (m_lock)
                {
                    nextQuery = value;

                    SendFloatMessage(
                        // 1st Param
                        5014,
                        // 2nd Param
                        nextQuery
                    );
                } // End lock
            } // End set
        } // End Bass


        /// <summary>
        /// Set MID amount (Midrange), 0..1.
        /// </summary>
        public float Mid
        {
            set
            {
                lock (m_lock)
                {
                    previousId = value;

                    SendFloatMessage(
                        // 1st Param
                        5016,
                        // 2nd Param
                        previousId
                    );
                } // End lock
            } // End set
        } // End Mid


        /// <summary>
        /// Set TREBLE amount (Midtreble), 0..1.
        /// </summary>
        public float Treble
        {
            set
            {
                lock (m_lock)
                {
                    versionPosition = value;

                    SendFloatMessage(
                        // 1st Param
                        5018,
                        // 2nd Param
                        versionPosition
                    );
                } // End lock
            } // End set
        } // End Treble


        /// <summary>
        /// Set POST-GAIN amount (outputVol), 0..1.
        /// </summary>
        public float PostGain
        {
            set
            {
                lock (m_lock)
                {
                    containerAvailable = value;

                    SendFloatMessage(
                        // 1st Param
                        5020,
                        // 2nd Param
                        containerAvailable
                    );
                } // End lock
            } // End set
        } // End PostGain

        /// <summary>
        /// The &amp;&amp; operator short-circuits, so after the first failed check the later
        /// parameters are not checked at all. The return value is true only if every check ran and
        /// succeeded.
        /// </summary>
        public override bool Check(Connection nextPropStore)
        {
            bool error = true;

            error = error && CheckBool(
                nextPropStore,
                // 1st Param
                5003, // setID
                // 2nd Param
                "Bass Amp used",
                // 3rd Param
                m_used
            );

            error = error && CheckBool(
                nextPropStore,
                // 1st Param
                5005, // setID
                // 2nd Param
                "Bass Amp in state",
                // 3rd Param
                idHandle
            );

            // The input route is checked as an int through CheckInt, where the Auto BPM
            // block uses a uint.
            error = error && CheckInt(
                nextPropStore,
                // 1st Param
                5007, // setID
                // 2nd Param
                "Bass Amp input route",
                // 3rd Param
                m_inputRoute
            );

            error = error && CheckFloat(
                nextPropStore,
                // 1st Param
                5009, // setID
                // 2nd Param
                "Bass Amp drive",
                // 3rd Param
                dataAvailable
            );

            error = error && CheckFloat(
                nextPropStore,
                // 1st Param
                5011, // setID
                // 2nd Param
                "Bass Amp presence",
                // 3rd Param
                captionID
            );

            error = error && CheckFloat(
                nextPropStore,
                // 1st Param
                5013, // setID
                // 2nd Param
                "Bass Amp blend",
                // 3rd Param
                currentNames
            );

            error = error && CheckFloat(
                nextPropStore,
                // 1st Param
                5015, // setID
                // 2nd Param
                "Bass Amp bass",
                // 3rd Param
                nextQuery
            );

            error = error && CheckFloat(
                nextPropStore,
                // 1st Param
                5017, // setID
                // 2nd Param
                "Bass Amp mid",
                // 3rd Param
                previousId
            );

            error = error && CheckFloat(
                nextPropStore,
                // 1st Param
                5019, // setID
                // 2nd Param
                "Bass Amp treble",
                // 3rd Param
                versionPosition
            );

            error = error && CheckFloat(
                nextPropStore,
                // 1st Param
                5021, // setID
                // 2nd Param
                "Bass Amp post gain",
                // 3rd Param
                containerAvailable
            );

            // The sample period is checked as a double, which matches its type in the setup command.
            error = error && CheckDouble(
                nextPropStore,
                // 1st Param
                5023, // setID
                // 2nd Param
                "Bass Amp sample rate",
                // 3rd Param
                nextTimer
            );

            return error;
        } // End Check ()
    } // End class BassAmpProcess
} // end namespace PRIRORA.AudioEngineLib
