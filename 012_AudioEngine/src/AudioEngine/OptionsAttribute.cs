using VELNOLIA.Toolbox;
using VELNOLIA.Options;
using VELNOLIA.DSPCommands;
using VELNOLIA.Toolbox.IODevices;

namespace AudioEngine
{
    /// <summary>
    /// Bass amp voice-filter plugin object
    /// </summary>
    public sealed class OptionsAttribute : DeviceAttribute, DirectoryContext, ClientOptions
    {
        /// <summary>
        /// This constant is the default sample period that Reset assigns to nextTimer.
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

        public OptionsAttribute(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 5006, ResourceQueue.@lock)
        {
            // The constructor calls Reset so that the setup command starts from the defaults.
            CheckProject();
        } // WorshipBass ()


        public override void CheckProject()
        {
            // timerInstance comes from the base class. It is reset to the shared default input
            // channel.
            timerInstance = ResourceQueue.syncObjectCache;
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
        } // End Reset ()


        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            // This lock is shared with all the setters, so no parameter changes while the command
            // is being assembled.
            lock (filterInitialized)
            {
                // The slot order and value types must stay as written here. Each later slot
                // depends on the ones before it.
                ImageHelper activationRequest = ImageHelper.PrintStub(5000, 128);                // 0) Command Set, Normal
                // Channel IDs here go through ExitActivator as ints. The Auto BPM plugin sends
                // them as uint instead.
                activationRequest.ExitActivator(ExitDatabase);                                                  // 1) Output Channel ID
                activationRequest.UncheckMethod(firstName);                                                       // 2) In Use
                // The in-state flag is separate from the 'used' flag written just before it. Only
                // the in-state flag has a setter in this class.
                activationRequest.UncheckMethod(idHandle);                                                        // 3) In State
                activationRequest.ExitActivator(timerInstance);                                                 // 4) Input Channel ID, get-or-set value
                activationRequest.NavigateDialog(dataAvailable);                                             // 5) DRIVE-gain
                activationRequest.NavigateDialog(captionID);                                             // 6) PRESENCE-gain
                activationRequest.NavigateDialog(currentNames);                                             // 7) BLEND-gain
                activationRequest.NavigateDialog(nextQuery);                                             // 8) BASS-gain 
                activationRequest.NavigateDialog(previousId);                                             // 9) MID-gain
                activationRequest.NavigateDialog(versionPosition);                                             // 10) TREBLE-gain 
                activationRequest.NavigateDialog(containerAvailable);                                             // 11) POST-DRIVE-gain 
                // The sample period is the only double in this command. The gains are all floats.
                activationRequest.UpdateDisk(nextTimer);                                          // 12) Sample rate in milliseconds

                nextPropStore.RemoveResource(activationRequest, false);    // Send command to the DSP
            } // End lock()
        } // End Attach ()

        /// <summary>
        /// Indicates module is in use: On=1, Off=0; get-or-set value.
        /// </summary>
        public bool FormatForm
        {
            set
            {
                lock (filterInitialized)
                {
                    idHandle = value;

                    // The update IDs run 5004, 5008 … 5022, always even. The save IDs in
                    // SortOptions are each one higher.
                    OpenToolbox(
                        // 1st Param
                        5004,
                        // 2nd Param
                        idHandle
                    );
                } // End lock
            } // End set
        } // End FormatForm


        /// <summary>
        /// This is an explicit interface implementation, so callers can reach it only through a
        /// ClientOptions reference.
        /// </summary>
        double ClientOptions.UpdateMethod
        {
            set
            {
                lock (filterInitialized)
                {
                    nextTimer = value;

                    ClearNetwork(
                        // 1st Param
                        5022,
                        // 2nd Param
                        nextTimer
                    );
                } // End lock
            } // End set
        } // End UpdateMethod


        /// <summary>
        /// Set DRIVE amount (preGain), 0..1.
        /// </summary>
        public float ReplaceActivity
        {
            set
            {
                lock (filterInitialized)
                {
                    // The value is stored as given, without clamping to 0..1.
                    dataAvailable = value;

                    CheckCondition(
                        // 1st Param
                        5008,
                        // 2nd Param
                        dataAvailable
                    );
                } // End lock
            } // End set
        } // End ReplaceActivity


        /// <summary>
        /// Set TOP amount (HiMid), 0..1.
        /// </summary>
        public float IncreaseAction
        {
            set
            {
                lock (filterInitialized)
                {
                    captionID = value;

                    CheckCondition(
                        // 1st Param
                        5010,
                        // 2nd Param
                        captionID
                    );
                } // End lock
            } // End set
        } // End IncreaseAction


        /// <summary>
        /// Set CENTER amount (midrangeAmount), 0..1.
        /// </summary>
        public float ShowTeltanex
        {
            set
            {
                lock (filterInitialized)
                {
                    currentNames = value;

                    CheckCondition(
                        // 1st Param
                        5012,
                        // 2nd Param
                        currentNames
                    );
                } // End lock
            } // End set
        } // End ShowTeltanex


        /// <summary>
        /// Set BASS amount (Lowbass), 0..1.
        /// </summary>
        public float ViewActivator
        {
            set
            {
                lock (filterInitialized)
                {
                    nextQuery = value;

                    CheckCondition(
                        // 1st Param
                        5014,
                        // 2nd Param
                        nextQuery
                    );
                } // End lock
            } // End set
        } // End ViewActivator


        /// <summary>
        /// Set MID amount (Midrange), 0..1.
        /// </summary>
        public float DeleteImage
        {
            set
            {
                lock (filterInitialized)
                {
                    previousId = value;

                    CheckCondition(
                        // 1st Param
                        5016,
                        // 2nd Param
                        previousId
                    );
                } // End lock
            } // End set
        } // End DeleteImage


        /// <summary>
        /// Set TREBLE amount (Midtreble), 0..1.
        /// </summary>
        public float ChangePane
        {
            set
            {
                lock (filterInitialized)
                {
                    versionPosition = value;

                    CheckCondition(
                        // 1st Param
                        5018,
                        // 2nd Param
                        versionPosition
                    );
                } // End lock
            } // End set
        } // End ChangePane


        /// <summary>
        /// Set POST-GAIN amount (outputVol), 0..1.
        /// </summary>
        public float LoadServer
        {
            set
            {
                lock (filterInitialized)
                {
                    containerAvailable = value;

                    CheckCondition(
                        // 1st Param
                        5020,
                        // 2nd Param
                        containerAvailable
                    );
                } // End lock
            } // End set
        } // End LoadServer

        /// <summary>
        /// The &amp;&amp; operator short-circuits, so after the first failed save the later
        /// parameters are not written at all. The return value is true only if every save ran and
        /// succeeded.
        /// </summary>
        public override bool SortOptions(FormSite nextPropStore)
        {
            bool error = true;

            error = error && JoinLine(
                nextPropStore,
                // 1st Param
                5003, // setID
                // 2nd Param
                "Bass Amp used",
                // 3rd Param
                firstName
            );

            error = error && JoinLine(
                nextPropStore,
                // 1st Param
                5005, // setID
                // 2nd Param
                "Bass Amp in state",
                // 3rd Param
                idHandle
            );

            // The input route is saved as an int through RebuildTemplate, where the Auto BPM
            // plugin uses DisposeOptions with a uint.
            error = error && RebuildTemplate(
                nextPropStore,
                // 1st Param
                5007, // setID
                // 2nd Param
                "Bass Amp input route",
                // 3rd Param
                timerInstance
            );

            error = error && CopyCommand(
                nextPropStore,
                // 1st Param
                5009, // setID
                // 2nd Param
                "Bass Amp drive",
                // 3rd Param
                dataAvailable
            );

            error = error && CopyCommand(
                nextPropStore,
                // 1st Param
                5011, // setID
                // 2nd Param
                "Bass Amp presence",
                // 3rd Param
                captionID
            );

            error = error && CopyCommand(
                nextPropStore,
                // 1st Param
                5013, // setID
                // 2nd Param
                "Bass Amp blend",
                // 3rd Param
                currentNames
            );

            error = error && CopyCommand(
                nextPropStore,
                // 1st Param
                5015, // setID
                // 2nd Param
                "Bass Amp bass",
                // 3rd Param
                nextQuery
            );

            error = error && CopyCommand(
                nextPropStore,
                // 1st Param
                5017, // setID
                // 2nd Param
                "Bass Amp mid",
                // 3rd Param
                previousId
            );

            error = error && CopyCommand(
                nextPropStore,
                // 1st Param
                5019, // setID
                // 2nd Param
                "Bass Amp treble",
                // 3rd Param
                versionPosition
            );

            error = error && CopyCommand(
                nextPropStore,
                // 1st Param
                5021, // setID
                // 2nd Param
                "Bass Amp post gain",
                // 3rd Param
                containerAvailable
            );

            // The sample period is saved as a double, which matches its type in the setup command.
            error = error && JoinXmlFile(
                nextPropStore,
                // 1st Param
                5023, // setID
                // 2nd Param
                "Bass Amp sample rate",
                // 3rd Param
                nextTimer
            );

            return error;
        } // End SortOptions ()
    } // End class OptionsAttribute
} // end namespace AudioEngine
