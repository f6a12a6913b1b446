namespace AudioEngine
{
    /// <summary>
    /// TapeEcho - A device wrapper for the device-resident tape echo effect.
    /// </summary>
    public class ActionLayout : DeviceAttribute, DirectoryContext
    {
        #region Private Variables
        /// <summary>
        /// Default values for these fields come from CheckProject; the setters below send each
        /// change as soon as it is made.
        /// </summary>
        private bool idHandle;
        private float namesToken;
        private float addressDisposed;
        private float nextQuery;
        private float versionPosition;
        private float lastKeywords;
        private float pathMap;
        private float dataAvailable;
        private float queryHeader;
        #endregion Private Variables

        #region Constructors
        /// <summary>
        /// The TapeEcho Constructor
        /// </summary>
        /// <param name="nextPropStore">The ISSL.Device that this Atom belongs to.</param>
        /// <param name="syncObjectCache">The memory number assigned to this Atom.</param>
        public ActionLayout(ComponentSerializer nextPropStore, int syncObjectCache)
            :
            base(nextPropStore, syncObjectCache, 5106, ResourceQueue.sessionHeader)
        {
            // Sets the defaults at construction, so a freshly built echo never holds values left
            // over from before.
            CheckProject();
        }
        #endregion Constructors

        #region Parameter Methods

        /// <summary>
        /// CheckProject - Resets the device tape echo to a default state.
        /// </summary>
        public override void CheckProject()
        {
            // The source reset here applies to this object only; nothing reaches the device until
            // AttachAddin runs.
            timerInstance = ResourceQueue.syncObjectCache;                 // Source = default input.
            idHandle = false;                          // Enable = false
            namesToken = 0F;                // delay = 0 seconds
            addressDisposed = 0;                   // repeats = 0
            nextQuery = 0;                     // bass = 0 dB
            versionPosition = 0;                     // Treble = 0 dB
            lastKeywords = 0; // Mix = 0 percent
            pathMap = 0;        // Data rate Drift = 0 percent
            dataAvailable = 0;                // Drive = 0 percent
            // The gain is reset to 1 and not 0, so a reset echo passes its output at unity level
            // and is not silenced.
            queryHeader = 1F;                 // Output gain factor = 1.0
        }

        /// <summary>
        /// AttachAddin - Sends current tape echo params to device.
        /// </summary>
        /// <param name="nextPropStore">Interface to the device.  Use this to write to the device.</param>
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            // Holds the lock for the whole message so the values pushed are always one consistent
            // set.
            lock (filterInitialized)
            {
                // Generate a push message for a write to the shared memory location associated with the mix factor.
                var pushMessage = ImageHelper.PrintStub(5100, 128);
                // The order of the writes is the layout of the device block; reordering or adding
                // a write shifts every field that follows.
                pushMessage.ExitActivator(ExitDatabase);              // clockrate = 0.  Control Clockrate.
                pushMessage.UncheckMethod(firstName);                // Compensation Filter = false.
                pushMessage.UncheckMethod(idHandle);               // Enable = false.
                pushMessage.ExitActivator(timerInstance);       // Source
                pushMessage.NavigateDialog(namesToken);  // Delay
                pushMessage.NavigateDialog(addressDisposed);   // Repeats
                pushMessage.NavigateDialog(nextQuery);       // Bass
                pushMessage.NavigateDialog(versionPosition);      // Treble
                pushMessage.NavigateDialog(lastKeywords);      // Mix
                pushMessage.NavigateDialog(pathMap);      // Drift
                pushMessage.NavigateDialog(dataAvailable);     // Drive
                pushMessage.NavigateDialog(queryHeader);      // Output gain factor

                // Send the Push message to the device.
                nextPropStore.RemoveResource(pushMessage, false);
            }
        }

        #region Specialty - Properties


        /// <summary>
		/// Sets the effect's enable.
		/// </summary>
        public bool FormatForm
        {
            set
            {
                // The field is updated and sent inside the same lock, so the stored value and the
                // value on the device stay in the same order.
                lock (filterInitialized)
                {
                    idHandle = value;
                    // Every setter sends to an even address one above its block offset; the
                    // restore in SortOptions reads the odd address that follows.
                    OpenToolbox(5104, idHandle);  // Send  immediately.
                }
            }
        }

        /// <summary>
		/// Sets the effect property.
		/// </summary>
        public float JoinBookmark
        {
            set
            {
                lock (filterInitialized)
                {
                    namesToken = value;
                    CheckCondition(5108, namesToken);  // Send  immediately.
                }
            }
        }

        /// <summary>
		/// Sets the effect property.
		/// </summary>
        public float ShowDockingPane
        {
            set
            {
                lock (filterInitialized)
                {
                    addressDisposed = value;
                    CheckCondition(5110, addressDisposed);  // Send  immediately.
                }
            }
        }

        /// <summary>
		/// Sets the effect property.
		/// </summary>
        public float ViewActivator
        {
            set
            {
                lock (filterInitialized)
                {
                    nextQuery = value;
                    CheckCondition(5112, nextQuery);  // Send  immediately.
                }
            }
        }

        /// <summary>
		/// Sets the effect property.
		/// </summary>
        public float ChangePane
        {
            set
            {
                lock (filterInitialized)
                {
                    versionPosition = value;
                    CheckCondition(5114, versionPosition);  // Send  immediately.
                }
            }
        }

        /// <summary>
		/// Sets the effect property.
		/// </summary>
        public float CloneClient
        {
            set
            {
                lock (filterInitialized)
                {
                    lastKeywords = value;
                    CheckCondition(5116, lastKeywords);  // Send  immediately.
                }
            }
        }

        /// <summary>
		/// Sets the effect property.
		/// </summary>
        public float ReplaceGroup
        {
            set
            {
                lock (filterInitialized)
                {
                    pathMap = value;
                    CheckCondition(5118, pathMap);  // Send  immediately.
                }
            }
        }

        /// <summary>
		/// Sets the effect property.
		/// </summary>
        public float ReplaceActivity
        {
            set
            {
                lock (filterInitialized)
                {
                    dataAvailable = value;
                    CheckCondition(5120, dataAvailable);  // Send  immediately.
                }
            }
        }

        /// <summary>
		/// Sets the effect property.
		/// </summary>
        public float CloseNetwork
        {
            set
            {
                lock (filterInitialized)
                {
                    queryHeader = value;
                    CheckCondition(5122, queryHeader);  // Send  immediately.
                }
            }
        }

        #endregion Specialty Properties

        /// <summary>
        /// SortOptions - Sends tape echo device params. 
        /// </summary>
        /// <param name="nextPropStore"> Interface to the device.</param>
        public override bool SortOptions(FormSite nextPropStore)
        {
            // All this code just recalls all the params from hold memory and updates the device.
            var managerAtom = JoinLine(nextPropStore, 5103, "Tape Echo used", firstName);
            // The && chain stops at the first failed restore, and the values that follow keep
            // their current state.
            managerAtom = managerAtom && JoinLine(nextPropStore, 5105, "Tape Echo in state", idHandle);
            managerAtom = managerAtom && RebuildTemplate(nextPropStore, 5107, "Tape Echo input route", timerInstance);
            managerAtom = managerAtom && CopyCommand(nextPropStore, 5109, "Tape Echo delay", namesToken);
            managerAtom = managerAtom && CopyCommand(nextPropStore, 5111, "Tape Echo repeats", addressDisposed);
            managerAtom = managerAtom && CopyCommand(nextPropStore, 5113, "Tape Echo bass", nextQuery);
            managerAtom = managerAtom && CopyCommand(nextPropStore, 5115, "Tape Echo treble", versionPosition);
            managerAtom = managerAtom && CopyCommand(nextPropStore, 5117, "Tape Echo mix", lastKeywords);
            managerAtom = managerAtom && CopyCommand(nextPropStore, 5119, "Tape Echo wow and flutter", pathMap);
            managerAtom = managerAtom && CopyCommand(nextPropStore, 5121, "Tape Echo drive", dataAvailable);
            managerAtom = managerAtom && CopyCommand(nextPropStore, 5123, "Tape Echo output gain", queryHeader);

            return managerAtom;
        }

        #endregion Parameter Methods

    }


}
