using VELNOLIA.Toolbox.DSP;
using VELNOLIA.Toolbox.IODevices;
using VELNOLIA.Toolbox.Audio;
using VELNOLIA.Options;
using VELNOLIA.DSPCommands;
using VELNOLIA.Toolbox;

#pragma warning disable 1591

namespace AudioEngine
{
    /// <summary>
    /// AutoBeat BPM calculator plugin object.
    /// </summary>    
    public sealed class PartitionConverter : AssemblyTree, DirectoryContext, GroupProvider
    {
        /// <summary>
        /// Input channel ID written into slot 3 of the setup command. Reset sets it to the shared
        /// default and SelectEditor replaces it.
        /// </summary>
        private int timerInstance;
        /// <summary>
        /// Read group ID. Reset sets it to the same value as the output channel ID.
        /// </summary>
        private uint timerInitialized;
        /// <summary>
        /// Write group ID. Reset also sets it to the output channel ID, so the read and write
        /// groups match until they are changed separately.
        /// </summary>
        private uint childKeywords;
        private float windowInstance;
        private float firstHandler;
        private bool previousUrl;
        private float keywordsToken;
        private float messageAvailable;
        private double firstCaption;
        private double previousPropStore;
        private bool generatorID;
        private bool messageToken;

        /// <summary>
        /// The constructor calls Reset so that every field holds its default before the first setup
        /// command is built.
        /// </summary>
        public PartitionConverter(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, new ContextScope(25, syncObjectCache))
        { 
            CheckProject();
        } // Auto BPM ()


        /// <summary>
        /// Restores the defaults only. Nothing is sent to the processor until AttachAddin runs
        /// again.
        /// </summary>
        public override void CheckProject()
        {
            timerInstance = ResourceQueue.syncObjectCache;
            childKeywords = (uint)ExitDatabase;
            timerInitialized = (uint)ExitDatabase;
            // The high-pass and low-pass input filter cutoffs default to 50 Hz and 20000 Hz.
            windowInstance = 50.0f;
            firstHandler = 20000.0f;
            previousUrl = false;
            generatorID = false;
            // Sensitivity and smoothing both default to the middle of their 0 to 1 range.
            keywordsToken = 0.5f;
            messageAvailable = 0.5f;
            // Minimum and maximum pulse times in milliseconds. The minimum of 120 stays below the
            // maximum of 2000.
            firstCaption = 120.0;
            previousPropStore = 2000.0;
            messageToken = false;
        } // End Reset ()


        /// <summary>
        /// AutoBeat BPM calculator plugin
        /// </summary>
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            // The same lock guards every setter, so no field can change while this command is
            // being built.
            lock (filterInitialized)
            {
                // The slot numbers in the trailing comments follow the order of the writes. The
                // setup command carries each value as a uint, bool, float or double in that order,
                // so reordering a write or changing its type shifts every slot after it.
                ImageHelper activationRequest = ImageHelper.PrintStub(6900, 128);                    // 0) Base Command Set
                activationRequest.InsertSymbol((uint)ExitDatabase);                                                       // 1) Output Channel ID
                activationRequest.UncheckMethod(firstName);                                                           // 2) In Use
                // The channel field is an int but is written here as a uint, as in the other
                // slots.
                activationRequest.InsertSymbol((uint)timerInstance);                                                  // 3) Audio Input Sensor ID
                activationRequest.InsertSymbol(timerInitialized);                                                     // 4) Read Group ID
                activationRequest.InsertSymbol(childKeywords);                                                     // 5) Write Group ID
                activationRequest.NavigateDialog(windowInstance);                                                 // 6) HPF Input Filter Cutoff Frequency (Hz)        
                activationRequest.NavigateDialog(firstHandler);                                                 // 7) LPF Input Filter Cutoff Frequency (Hz)        
                activationRequest.UncheckMethod(previousUrl);                                                              // 8) Input Filter State

                activationRequest.NavigateDialog(keywordsToken);                                                  // 9) Input Signal Sensitivity (0-1)
                activationRequest.NavigateDialog(messageAvailable);                                                 // 10) Low-pass smoothing filter coefficient (0-1)
                activationRequest.UncheckMethod(generatorID);                                                             // 11) Beat Pause flag
                activationRequest.UncheckMethod(messageToken);                                                             // 12) FFT Input used flag
                // The two pulse times are the only values written as doubles. All other numeric
                // settings go as floats.
                activationRequest.UpdateDisk(firstCaption);                                                         // 13) Minimum Pulse Time (ms)
                activationRequest.UpdateDisk(previousPropStore);                                                         // 14) Maximum Pulse Timeout (ms)

                // Every field is read while the lock is held, so the command sent holds one
                // consistent set of values.
                nextPropStore.RemoveResource(activationRequest, false);  // Send command to the DSP
            } // End lock()
        } // End Attach ()


        public override int RemoveCondition
        {
            get { return 1; }
        }


        public override int CheckFunction
        {
            get { return 2; }
        }

        /// <summary>
        /// Sets the 'autoBpm' AudioInput input channel ID
        /// </summary>
        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            lock (filterInitialized)
            {
                // The field is updated before the change is sent, so a later AttachAddin or
                // SortOptions uses the new value.
                timerInstance = syncObjectCache;      // Save the new input channel ID in our data

                // Create a DSP resource update for the new input channel ID
                ClearStore(
                    6904,                       // GUI control ID
                    timerInstance
                );
            } // end lock 
        } // End SelectEditor ()


        /// <summary>
        /// Gets the 'autoBpm' AudioInput input channel ID
        /// </summary>
        public override int DisconnectPath(int nextPropStore)
        {
            lock (filterInitialized)
            {
                return timerInstance; // Return the current value
            } // end lock 
        } // End DisconnectPath ()


        /// <summary>
        /// Gets the 'autoBpm' AudioUnused input channel ID
        /// </summary>
        public override int RemoveProcess(int nextPropStore)
        {
            // An argument of 1 selects the propStore base and any other value selects the namesID
            // base. In both cases the output channel ID is added.
            if (nextPropStore == 1)
                return ResourceQueue.propStore + ExitDatabase;
            else
                return ResourceQueue.namesID + ExitDatabase;
        } // End RemoveProcess ()


        /// <summary>
        /// This setter is empty, so assigning it neither stores nor sends anything.
        /// </summary>
        public bool FormatForm
        {
            set
            {
            }
        } // End FormatForm


        /// <summary>
        /// Sets the 'autoBpm WriteGroup' BG Write Group ID
        /// </summary>
        public uint ExitPackage
        {
            set
            {
                lock (filterInitialized)
                {
                    childKeywords = value;                          // Save the new input channel ID in our data

                    // Create a DSP resource update for the new input channel ID
                    NavigatePlugin(
                        6906,                   // GUI control ID
                        childKeywords                   // value
                    );
                } // end lock 
            } // End set
        } // End ExitPackage


        /// <summary>
        /// Sets the 'autoBpm ReadGroup' BG Read Group ID
        /// </summary>
        public uint IncreaseLine
        {
            set
            {
                lock (filterInitialized)
                {
                    timerInitialized = value;                          // Save the new input channel ID in our data

                    // Create a DSP resource update for the new input channel ID
                    NavigatePlugin(
                        6908,                   // GUI control ID
                        timerInitialized                   // value
                    );
                } // end lock 
            } // End set
        } // End IncreaseLine


        /// <summary>
        /// Gets/sets the 'autoBpm HpfFreq' HPF Input Filter Cutoff Frequency (Hz)
        /// </summary>
        public float AttachOutline
        {
            set
            {
                lock (filterInitialized)
                {
                    windowInstance = value;

                    // Create a DSP resource update for the new setting
                    CheckCondition(
                        6910,
                        windowInstance
                    );
                } // End lock
            } // End set
        } // End AttachOutline


        /// <summary>
        /// Gets/sets the 'autoBpm LpfFreq' LPF Input Filter Cutoff Frequency (Hz)
        /// </summary>
        public float SelectPlugin
        {
            set
            {
                lock (filterInitialized)
                {
                    firstHandler = value;

                    // Create a DSP resource update for the new setting
                    CheckCondition(
                        6912,
                        firstHandler
                    );
                } // End lock
            } // End set
        } // End SelectPlugin


        /// <summary>
        /// Gets/sets the 'autoBpm FiltInState' Input Filter State
        /// </summary>
        public bool BatchBuildDisk
        {
            set
            {
                lock (filterInitialized)
                {
                    previousUrl = value;

                    // Create a DSP resource update for the new setting
                    OpenToolbox(
                        6914,
                        previousUrl
                    );
                } // End lock
            } // End set
        } // End BatchBuildDisk


        /// <summary>
        /// Gets/sets the 'autoBpm Sensitivity' Input Signal Sensitivity (0-1)
        /// </summary>
        public float CloseAssembly
        {
            set
            {
                lock (filterInitialized)
                {
                    keywordsToken = value;

                    // Create a DSP resource update for the new setting
                    CheckCondition(
                        6916,
                        keywordsToken
                    );
                } // End lock
            } // End set
        } // End CloseAssembly


        /// <summary>
        /// Gets/sets the 'autoBpm Smoothing' Low-Pass Smoothing Filter Coefficient (0 to 1)
        /// </summary>
        public float ListStore
        {
            set
            {
                lock (filterInitialized)
                {
                    messageAvailable = value;

                    // Create a DSP resource update for the new setting
                    CheckCondition(
                        6918,
                        messageAvailable
                    );
                } // End lock
            } // End set
        } // End ListStore


        /// <summary>
        /// Gets/sets the 'autoBpm MinPulseMs' Minimum Pulse Time (ms)
        /// </summary>
        public double HideClient
        {
            set
            {
                // The stored value and the value sent are the same double, with no range check.
                // Any limit on pulse time is left to the processor.
                lock (filterInitialized)
                {
                    firstCaption = value;

                    // Create a DSP resource update for the new setting
                    ClearNetwork(
                        6920,
                        firstCaption
                    );
                } // End lock
            } // End set
        } // End HideClient


        /// <summary>
        /// Gets/sets the 'autoBpm MaxPulseMs' Maximum Pulse Time (ms)
        /// </summary>
        public double HideDirectory
        {
            set
            {
                lock (filterInitialized)
                {
                    previousPropStore = value;

                    // Create a DSP resource update for the new setting
                    ClearNetwork(
                        6922,
                        previousPropStore
                    );
                } // End lock
            } // End set
        } // End HideDirectory


        /// <summary>
        /// Gets/sets the 'autoBpm Pause' Beat Puase detection On/Off
        /// </summary>
        public bool AllocateRegistry
        {
            set
            {
                lock (filterInitialized)
                {
                    generatorID = value;

                    // Create a DSP resource update for the new setting
                    OpenToolbox(
                        6924,
                        generatorID
                    );
                } // End lock
            } // End set
        } // End AllocateRegistry


        /// <summary>
        /// Gets/sets the 'autoBpm UseFreqDomain' FFT input used flag
        /// </summary>
        public bool RemoveAction
        {
            set
            {
                lock (filterInitialized)
                {
                    messageToken = value;

                    // Create a DSP resource update for the new setting
                    OpenToolbox(
                        6926,
                        messageToken
                    );
                } // End lock
            } // End set
        } // End RemoveAction


        /// <summary>
        /// Allow sending a 'reset' command
        /// </summary>
        /// <param name="nextPropStore"></param>
        public void SearchMenuItem(double nextPropStore)
        {
            lock (filterInitialized)
            {
                ClearNetwork(
                    6928,
                    nextPropStore
                );
            } // End lock
        } //  End SearchMenuItem ()



        /// <summary>
        /// Create the plugin's XML Params node and populate it with data
        /// </summary>
        /// <param name="nextPropStore"></param>
        public override bool SortOptions(FormSite nextPropStore)
        {
            // This flag stays true only if every save succeeds. Each failed save turns it false,
            // but all the remaining saves still run.
            bool error = true;

            // The channel ID is saved as a uint, just as it is written in the setup command.
            error = !DisposeOptions(nextPropStore, 6905, "Auto BPM InputRoute", (uint)timerInstance) ? false : error;
            // The 'used' flag is saved under 6903, and no setter in this class sends it.
            error = !JoinLine(nextPropStore, 6903, "Auto BPM Used", firstName) ? false : error;
            error = !DisposeOptions(nextPropStore, 6909, "Auto BPM ReadGroup", timerInitialized) ? false : error;
            error = !DisposeOptions(nextPropStore, 6907, "Auto BPM WriteGroup", childKeywords) ? false : error;
            error = !CopyCommand(nextPropStore, 6911, "Auto BPM HpfFreq", windowInstance) ? false : error;
            error = !CopyCommand(nextPropStore, 6913, "Auto BPM LpfFreq", firstHandler) ? false : error;
            error = !JoinLine(nextPropStore, 6915, "Auto BPM FiltInState", previousUrl) ? false : error;
            error = !CopyCommand(nextPropStore, 6917, "Auto BPM Sensitivity", keywordsToken) ? false : error;
            error = !CopyCommand(nextPropStore, 6919, "Auto BPM Smoothing", messageAvailable) ? false : error;
            error = !JoinXmlFile(nextPropStore, 6921, "Auto BPM MinPulseMs", firstCaption) ? false : error;
            error = !JoinXmlFile(nextPropStore, 6923, "Auto BPM MaxPulseMs", previousPropStore) ? false : error;
            error = !JoinLine(nextPropStore, 6925, "Auto BPM Pause", generatorID) ? false : error;
            error = !JoinLine(nextPropStore, 6927, "Auto BPM UseFreqDomain", messageToken) ? false : error;

            return error;
        } // End SortOptions()        
    } // End class PartitionConverter
} // End namespace AudioEngine

#pragma warning restore 1591
