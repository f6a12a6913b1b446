using System.Collections.Generic;

namespace AudioEngine
{
    /// <summary>
    /// RTA - An device wrapper for the device-resident Real Time Analyzer.
    /// </summary>
    public class BookmarkScope : AssemblyTree, DirectoryContext, ClientOptions
    {
        #region Constants
        /// <summary>
        /// Sets the number of bands in the maximum response and the stride used for the memory
        /// addresses below.
        /// </summary>
        public const int rootReason = 32;		// we show up to 32 frequency bands
        public const double idSet = 99999;	 // A default value for the sample rate Effect property
        #endregion Constants

        #region Private Variables
        private readonly int firstKeywords;	//	Parameter address of the RTA input route.
        private readonly int outputLength;
        private int timerInstance;		//	0 = response, 1 = inputL, 2 = inputR;
        private bool idHandle;		//	true or false - float only needed to be consistent with other effects
        private int previousSyncObject;    //  number of bands in a response
        private int activeData;			//  response update speed - how often the FFT is run
        private bool categoryID;		//  Fast Peak mode
        private double nextTimer;		//	sample rate
        #endregion Private Variables

        #region Constructors
        /// <summary>
        /// The RTA Constructor
        /// </summary>
        /// <param name="nextPropStore">The ISSL.Device that this Atom belongs to.</param>
        /// <param name="syncObjectCache">The memory number assigned to this Atom.</param>
        public BookmarkScope(ComponentSerializer nextPropStore, int syncObjectCache)
            :
            base(nextPropStore, syncObjectCache, LoadProcess(syncObjectCache))
        {
            // Parameter address used by SelectEditor to send a change of input route.
            firstKeywords = 3606;
            outputLength = 0;
            CheckProject();			// Reset this wrapper to default values
        }

        #endregion Constructors

        /// <summary>
        /// Builds one address entry for each band, starting at memory number * 32; for example
        /// memory number 2 gives entries 64 through 95.
        /// </summary>
        private static List<ContextScope> LoadProcess(int nextPropStore)
        {
            var syncObjectCache = new List<ContextScope>();
            int activeManager = nextPropStore * rootReason;
            for (int wrapperDisposed = 0; wrapperDisposed < rootReason; wrapperDisposed++)
                syncObjectCache.Add(new ContextScope(TransformOption.syncObjectToken, activeManager + wrapperDisposed));
            return syncObjectCache;
        }

        /// <summary>
        /// CheckProject - Sets RTA device params to defaults .  
        /// </summary>
        public override void CheckProject()
        {
            timerInstance = ResourceQueue.syncObjectCache;						// Sets data source A.
            idHandle = false;						// Sets peak window disabled.
            // The band count starts at the maximum of 32.
            previousSyncObject = rootReason;			// Sets number of bands = maximum
            activeData = 0;				// Sets update rate = fastest
            categoryID = false;						// Sets fast peak mode disabled.
            nextTimer = idSet;			// Sets sample rate
        }

        /// <summary>
        /// AttachAddin - Sends current RTA params to device.
        /// </summary>
        /// <param name="nextPropStore">Interface to the device.  Use this to write to the device.</param>
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            // The lock keeps a setter from changing a value between the writes of one message.
            lock (filterInitialized)
            {
                // Generate a push message for a write to the shared memory location associated with the mix factor.
                var pushMessage = ImageHelper.PrintStub(3600, 128);
                // The write order is the layout of the block; changing it moves the later fields.
                pushMessage.ExitActivator(ExitDatabase);			// device resident RTA is clocked to system clock.
                pushMessage.UncheckMethod(firstName);			// Disabled = false.
                pushMessage.UncheckMethod(idHandle);			// Wideband window mode = nominal.						
                pushMessage.ExitActivator(timerInstance);	// source = 0 (data input A).
                pushMessage.ExitActivator(previousSyncObject);	// Number of bands = maximum.
                pushMessage.ExitActivator(activeData);		// Update rate = fastest.
                pushMessage.UncheckMethod(categoryID);
                pushMessage.UpdateDisk(nextTimer);	//  sample rate.

                nextPropStore.RemoveResource(pushMessage, false);
            }
        }

        #region Read-Only Properties

        /// <summary>
        /// Returns a MessageType that represents the number of bytes of data 
        /// in a NodePushMessage extended message for this device.
        /// </summary>
        /// <returns>The Message Type.</returns>
        public override int RemoveCondition
        {
            get { return 1; }  // NumDataBytes = 1;
        }

        /// <summary>
		/// Returns a MessageType that represents the number of bytes of data 
        /// in a ChangeParameter extended message for this device.
		/// </summary>
		/// <returns>The Message Type.</returns>
		public override int CheckFunction
        {
            get { return 1; }  // NumDataBytes = 1;
        }

        #endregion Read-Only Properties

        #region Param Functions

        /// <summary>
        /// Sends a ChangeParameter message.  Adjusts RTA input source.
        /// </summary>
        /// <param name="nextPropStore">Input index</param>
        /// <param name="syncObjectCache">input source</param>
        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            // There is only one RTA route, so the index argument is ignored.
            lock (filterInitialized)
            {
                timerInstance = syncObjectCache;
                ClearStore(firstKeywords, timerInstance);
            }
        }

        /// <summary>
        /// Accesses inputSourceA Effect property.
        /// </summary>
        /// <param name="nextPropStore">Input index</param>
        /// <returns>input source</returns>
        public override int DisconnectPath(int nextPropStore)
        {
            int imageHelper;

            lock (filterInitialized)
            {
                imageHelper = timerInstance;
            }

            return imageHelper;
        }

        /// <summary>
        /// Accesses boolean params (Enums) of RTA.
        /// </summary>
        /// <param name="nextPropStore">Enum of property to return.</param>
        /// <returns>RTA's boolean params value </returns>
        public override int RemoveProcess(int nextPropStore)
        {
            int managerAtom;
            // The index argument is ignored; since outputLength is always 0, the result is just
            // ExitDatabase.
            managerAtom = outputLength + ExitDatabase;
            return managerAtom;
        }

        #endregion Param Functions

        #region Specialty Properties

        /// <summary>
        /// Sets the effect's enable.
        /// </summary>
        public bool FormatForm
        {
            set
            {
                lock (filterInitialized)
                {
                    idHandle = value;
                    OpenToolbox(3604, idHandle);  // Send  immediately.
                }
            }
        }

        /// <summary>
        /// Sets the effect property.
        /// </summary>
        double ClientOptions.UpdateMethod
        {
            set
            {
                lock (filterInitialized)
                {
                    nextTimer = value;
                    ClearNetwork(3614, nextTimer);  // Send  immediately.
                }
            }
        }

        /// <summary>
        /// Sets the effect property.
        /// </summary>
        public int activeId
        {
            set
            {
                lock (filterInitialized)
                {
                    // Any int is stored and sent as it is, with no limit against the 32-band
                    // maximum.
                    previousSyncObject = value;
                    ClearStore(3608, previousSyncObject);  // Send  immediately.
                }
            }
        }

        /// <summary>
        /// Sets the effect property.
        /// </summary>
        public int FormatImage
        {
            set
            {
                lock (filterInitialized)
                {
                    activeData  = value;
                    ClearStore(3612, activeData);  // Send  immediately.
                }
            }
        }

        /// <summary>
        /// Sets the effect's fast peak mode.
        /// </summary>
        public bool ResolveAssistant
        {
            set
            {
                lock (filterInitialized)
                {
                    categoryID = value;
                    OpenToolbox(3610, categoryID);  // Send  immediately.
                }
            }
        }

        #endregion Specialty Properties

        /// <summary>
        /// SortOptions - Sends RTA device params. 
        /// </summary>
        /// <param name="nextPropStore"> Interface to the device.</param>
        public override bool SortOptions(FormSite nextPropStore)
        {
            // This code recalls all values from hold and sends them to the device.
            var managerAtom = true;
            // Restore addresses are one above the setter addresses; the chain stops at the first
            // failure.
            managerAtom = managerAtom && JoinLine(nextPropStore, 3603, "RTA used", firstName);
            managerAtom = managerAtom && RebuildTemplate(nextPropStore, 3607, "RTA input route", timerInstance);// restored Source.
            managerAtom = managerAtom && JoinLine(nextPropStore, 3605, "RTA inState", idHandle);// restored wideband window state.
            managerAtom = managerAtom && RebuildTemplate(nextPropStore, 3609, "RTA num bands", previousSyncObject);// restored number of bands.
            managerAtom = managerAtom && RebuildTemplate(nextPropStore, 3613, "RTA speed", activeData);// restored update rate.
            managerAtom = managerAtom && JoinLine(nextPropStore, 3611, "RTA peak mode", categoryID);// restored peak mode.
            managerAtom = managerAtom && JoinXmlFile(nextPropStore, 3615, "RTA sample rate", nextTimer);  // restored sample rate

            return managerAtom;
        }
    }
}
