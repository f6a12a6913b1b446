using System;
using VELNOLIA.Toolbox;
using VELNOLIA.Options;
using VELNOLIA.DSPCommands;
using VELNOLIA.Toolbox.IODevices;


namespace AudioEngine
{
    /// <summary>
    /// StereoChorus voice-filter plugin object for the DSP
    /// </summary>
    public sealed class ClientToken : MemoryManager, DirectoryContext
    {
        /// <summary>
        /// The in-state flag. Reset turns it on here, while the bass amp's flag starts off.
        /// </summary>
        private bool idHandle;
        private double lastKeywords;
        private double wrapperInstance;
        private double userDataPosition;
        private double windowMap;
        private double parentReason;
        /// <summary>
        /// Holds exactly four voice volumes. FindActivator accepts nothing else, so indices 0 to 3
        /// are always valid.
        /// </summary>
        private double[] parentGenerator;

        public ClientToken(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 2206, ResourceQueue.keywordsMap)
        {
            // The constructor calls Reset so that the voice volume array exists before AttachAddin
            // reads it.
            CheckProject();
        } // StereoChorus ()

        public override void CheckProject()
        {
            // Both stereo inputs start on the same default channel.
            timerInstance[0] = ResourceQueue.syncObjectCache;
            timerInstance[1] = ResourceQueue.syncObjectCache;

            idHandle = true;
            lastKeywords = 0;
            wrapperInstance = 0;
            userDataPosition = 0;
            windowMap = 0;
            parentReason = 0;
            // A new array sets all four voice volumes to 0.
            parentGenerator = new double[4];
        } // End Reset ()

        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            lock (filterInitialized)
            {
                // The order of the writes sets the slot positions. Both input channel IDs come
                // before the flags, which is the reverse of the bass amp command.
                ImageHelper activationRequest = ImageHelper.PrintStub(2200, 128); 			// 0)  Base Command Set, Normal
                activationRequest.ExitActivator(ExitDatabase);                                          // 1)  Output Channel ID
                activationRequest.ExitActivator(timerInstance[0]);                                      // 2)  Input Channel ID0
                activationRequest.ExitActivator(timerInstance[1]);                                      // 3)  Input Channel ID1
                activationRequest.UncheckMethod(firstName);                                             // 4)  in use
                activationRequest.UncheckMethod(idHandle);                                            // 5)  in state
                activationRequest.UpdateDisk(lastKeywords);                         // 6)  mix
                // lfoDelta is narrowed to float here, in its setter and when saved, so all three
                // carry the same reduced precision. Every other value in this command is a double.
                activationRequest.NavigateDialog((float)wrapperInstance);                                       // 7)  lfoDelta
                activationRequest.UpdateDisk(userDataPosition);                     // 8)  lfoDepth
                activationRequest.UpdateDisk(windowMap);                            // 9)  width
                activationRequest.UpdateDisk(parentReason);                         // 10) wetVol
                // The four voice volumes fill slots 11 to 14 in index order.
                activationRequest.UpdateDisk(parentGenerator[0]);					// 11) voiceVol[0]
                activationRequest.UpdateDisk(parentGenerator[1]);					// 12) voiceVol[1]
                activationRequest.UpdateDisk(parentGenerator[2]);					// 13) voiceVol[2]
                activationRequest.UpdateDisk(parentGenerator[3]);					// 14) voiceVol[3]

                nextPropStore.RemoveResource(activationRequest, false);    // Send command to the DSP
            } // End lock()
        } // End Attach ()


        /// <summary>
        /// Sets the in state.
        /// </summary>
        public bool FormatForm
        {
            set
            {
                // The lock is shared with AttachAddin and the other setters.
                lock (filterInitialized)
                {
                    idHandle = value;

                    OpenToolbox(
                        // 1st Param
                        2204,
                        // 2nd Param
                        idHandle
					);
                } // End lock
            } // End set
        } // End FormatForm


        /// <summary>
        /// Sets the mix.
        /// </summary>
        public double CloneClient
        {
            set
            {
                lock (filterInitialized)
                {
                    lastKeywords = value;

                    // The update IDs run 2204, 2208 … 2218, always even. Note that 2206 is the
                    // base ID given to the constructor.
                    ClearNetwork(
                        // 1st Param
                        2208,
                        // 2nd Param
                        lastKeywords
					);
                } // End lock
            } // End set
        } // End CloneClient


        /// <summary>
        /// Sets the LFO delta.
        /// </summary>
        public double ReduceToolbox
        {
            set
            {
                lock (filterInitialized)
                {
                    wrapperInstance = value;

                    CheckCondition(
                        // 1st Param
                        2210,
                        // 2nd Param
                        (float)wrapperInstance
					);
                } // End lock
            } // End set
        } // End ReduceToolbox


        /// <summary>
        /// Sets the LFO depth.
        /// </summary>
        public double GenerateBookmark
        {
            set
            {
                lock (filterInitialized)
                {
                    userDataPosition = value;

                    ClearNetwork(
                        // 1st Param
                        2212,
                        // 2nd Param
                        userDataPosition
					);
                } // End lock
            } // End set
        } // End GenerateBookmark


        /// <summary>
        /// Sets the stereo width.
        /// </summary>
        public double LoadResource
        {
            set
            {
                lock (filterInitialized)
                {
                    windowMap = value;

                    ClearNetwork(
                        // 1st Param
                        2214,
                        // 2nd Param
                        windowMap
                    );
                } // End lock
            } // End set
        } // End LoadResource


        /// <summary>
        /// Sets the wet volume.
        /// </summary>
        public double EditFile
        {
            set
            {
                lock (filterInitialized)
                {
                    parentReason = value;

                    ClearNetwork(
                        // 1st Param
                        2216,
                        // 2nd Param
                        parentReason
					);
                } // End lock
            } // End set
        } // End EditFile


        /// <summary>
        /// Sets the four voice volumes.
        /// </summary>
        public void FindActivator(double[] nextPropStore)
        {
            // A null array throws when Length is read, while the lock is held.
            lock (filterInitialized)
            {
                // Any length other than 4 is rejected. The previous volumes are kept and nothing
                // is sent.
                if (nextPropStore.Length == 4)
                {
                    // The caller's array is stored by reference. If the caller later changes its
                    // elements, the saved and attached values change too, but no update is sent.
                    parentGenerator = nextPropStore;

                    CleanActivity(
                        // 1st Param
                        2218,
                        // 2nd Param
                        parentGenerator
                    );
                }
                else
                {
                    // The rejected length is written only to the console. The caller receives no
                    // error.
                    Console.WriteLine("ChorusStereoProcess.SetVoiceVol(): ERROR: Invalid array size {0}", nextPropStore.Length);
                }
            } // End lock
        } // End FindActivator

        public override bool SortOptions(FormSite nextPropStore)
        {
            // Because && is used, the first failed save skips every later save.
            bool error = true;

            // Both inputs are saved under the same ID 2207 and are told apart by the index
            // arguments, 0 for left and 1 for right.
            error = error && BuildFile(
                nextPropStore,
                // 1st Param
                2207, //setID
                // 2nd Param
                "stereo chorus inputL",
                // 3rd Param
                0,
                // 4th Param
                0,
                // 5th Param
                timerInstance[0]
            );

            error = error && BuildFile(
                nextPropStore,
                // 1st Param
                2207, //setID
                // 2nd Param
                "stereo chorus inputR",
                // 3rd Param 
                1,
                // 4th Param
                1,
                // 5th Param
                timerInstance[1]
            );

            error = error && JoinLine(
                nextPropStore,
                // 1st Param
                2203,  // setID
                // 2nd Param
                "stereo chorus used",
                // 3rd Param
                firstName
            );

            error = error && JoinLine(
                nextPropStore,
                // 1st Param
                2205, // setID
                // 2nd Param
                "stereo chorus inState",
                // 3rd Param
                idHandle
            );

            error = error && JoinXmlFile(
                nextPropStore,
                // 1st Param,
                2209, // setID
                // 2nd Param
                "stereo chorus mix",
                // 3rd Param
                lastKeywords
            );

            error = error && CopyCommand(
                nextPropStore,
                // 1st Param
                2211, // setID
                // 2nd Param
                "stereo chorus lfoDelta",
                // 3rd Param
                (float)wrapperInstance
            );

            error = error && JoinXmlFile(
                nextPropStore,
                // 1st Param
                2213, // setID
                // 2nd Param
                "stereo chorus lfoDepth",
                // 3rd Param
                userDataPosition
            );

            error = error && JoinXmlFile(
                nextPropStore,
                // 1st Param
                2215, // setID
                // 2nd Param
                "stereo chorus width",
                // 3rd Param
                windowMap
            );

            error = error && JoinXmlFile(
                nextPropStore,
                // 1st Param
                2217, // setID
                // 2nd Param
                "stereo chorus wetVol",
                // 3rd Param
                parentReason
            );

            // All four voice volumes are saved together under one ID.
            error = error && EditBuilder(
                nextPropStore,
                // 1st Param
                2219, // setID
                // 2nd Param
                "stereo chorus voiceVol",
                // 3rd Param
                parentGenerator
            );

            return error;
        } // End SortOptions() 
    } // End public class ClientToken
} // End namespace AudioEngine
