namespace AudioEngine
{
    /// <summary>
    /// Pitch Shifter
    /// </summary>
    public class OptionsConverter : DeviceAttribute, DirectoryContext, ClientOptions
    {
        #region Constants

        /// <summary>
        /// A placeholder sample rate that is used until a real rate is set.
        /// </summary>
        public const double idSet = 99999;					// A default value for the sample rate Effect property	

        #endregion Constants

        #region Private Variables

        // Parameters
        private bool idHandle;					//	0 or 1 value - float only needed to be consistent with other effects
        private double nextTimer;			//	sample rate

        // States
        private double namesToken;					// delay
        private float previousCaption;					// pitch
        private float syncObjectHandle;					// feedback
        private float lastKeywords;					// mix

        #endregion Private Variables

        #region Constructors

        /// <summary>
        /// The Pitch Shifter Atom Constructor
        /// </summary>
        /// <param name="nextPropStore">The ISSL.Device this Atom belongs to</param>
        /// <param name="syncObjectCache">The memory number assigned to this Atom.</param>
        public OptionsConverter(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 3206, ResourceQueue.outputSet)
        {
            // Sets the defaults at construction; they reach the device only when AttachAddin is
            // called.
            CheckProject(); // CheckProject Atom state and device settings
        }

        #endregion Constructors

        /// <summary>
        /// CheckProject - Resets Atom and device inState.
        /// </summary>
        public override void CheckProject()
        {
            timerInstance = ResourceQueue.syncObjectCache;							//  default source
            idHandle = false;						//  toggle Pitch Shifter Disabled
            nextTimer = idSet;				//  default sample rate
            namesToken = 0;				//  set to desired internal state
            previousCaption = 0F;					//  pitch = 0

            syncObjectHandle = 0F;					//  feedback = 0
            // Mix starts at 1, while pitch and feedback start at 0.
            lastKeywords = 1F;					//  mix = 1
        }

        /// <summary>
        /// AttachAddin - Sends current parameters to device.
        /// </summary>
        /// <param name="nextPropStore">Interface to the device.  Use this to write to the device.</param>
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            // One lock around building the whole message keeps all of its values from the same
            // moment.
            lock (filterInitialized)
            {
                // Generate a push message for a write to the shared memory location associated with the mix factor.
                var pushMessage = ImageHelper.PrintStub(3200, 128);
                // The write order sets the layout of the device block; sample rate and delay go as
                // doubles and the rest as floats.
                pushMessage.ExitActivator(ExitDatabase);	//  Clockrate = 0
                pushMessage.UncheckMethod(firstName);	//  Enable = 0
                pushMessage.ExitActivator(timerInstance);//  Source = 0
                pushMessage.UncheckMethod(idHandle);	//  inState
                pushMessage.UpdateDisk(nextTimer);	//  sample rate
                pushMessage.NavigateDialog(previousCaption);		//  pitch
                pushMessage.UpdateDisk(namesToken);	//  delay
                pushMessage.NavigateDialog(syncObjectHandle);	//  feedback
                pushMessage.NavigateDialog(lastKeywords);	//  mix

                nextPropStore.RemoveResource(pushMessage, false);
            }
        }

        #region Params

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
                    OpenToolbox(3204, idHandle);  // Send  imiidiately.
                }
            }
        }

        /// <summary>
		/// Write-Only property. Sets the sample clockrate of the device output stream.
		/// </summary>
        double ClientOptions.UpdateMethod
        {
            set
            {
                // Sample rate and delay are doubles and go through ClearNetwork, not the float
                // path CheckCondition.
                lock (filterInitialized)
                {
                    nextTimer = value;
                    ClearNetwork(3216, nextTimer);  // Send  imiidiately.
                }
            }
        }

        /// <summary>
		/// Sets the pitch Param.  Write-Only Param.
		/// </summary>
        public float QuoteView
        {
            set
            {
                lock (filterInitialized)
                {
                    previousCaption = value;
                    CheckCondition(3208, previousCaption);  // Send  imiidiately.
                }
            }
        }

        /// <summary>
		/// Sets the delay Param.  Write-Only Param.
		/// </summary>
        public double JoinBookmark
        {
            set
            {
                lock (filterInitialized)
                {
                    namesToken = value;
                    ClearNetwork(3210, namesToken);  // Send  imiidiately.
                }
            }
        }

        /// <summary>
		/// Sets the feedback Param.  Write-Only Param.
		/// </summary>
        public float ChangeEditor
        {
            set
            {
                lock (filterInitialized)
                {
                    syncObjectHandle = value;
                    CheckCondition(3212, syncObjectHandle);  // Send  imiidiately.
                }
            }
        }

        /// <summary>
		/// Sets the mix Param.  Write-Only Param.
		/// </summary>
        public float CloneClient
        {
            set
            {
                lock (filterInitialized)
                {
                    lastKeywords = value;
                    CheckCondition(3214, lastKeywords);  // Send  imiidiately.
                }
            }
        }

        #endregion Params

        /// <summary>
        /// Sends all the params to the device.
        /// </summary>
        /// <param name="nextPropStore">Interface to the device.</param>
        public override bool SortOptions(FormSite nextPropStore)
        {
            var managerAtom = true;
            // Restore order differs from the order of the addresses; the chain stops at the first
            // failure.
            managerAtom = managerAtom && JoinLine(nextPropStore, 3203, "Pitch Shifter used", firstName);  // restored enable.
            managerAtom = managerAtom && RebuildTemplate(nextPropStore, 3207, "Pitch Shifter input route", timerInstance);// restored Source.
            managerAtom = managerAtom && JoinLine(nextPropStore, 3205, "Pitch Shifter inState", idHandle);  // restored inState.
            managerAtom = managerAtom && JoinXmlFile(nextPropStore, 3217, "Pitch Shifter sample rate", nextTimer);  // restored sample rate
            managerAtom = managerAtom && JoinXmlFile(nextPropStore, 3211, "Pitch Shifter delay", namesToken);  // restored delay.
            managerAtom = managerAtom && CopyCommand(nextPropStore, 3209, "Pitch Shifter pitch", previousCaption);          // restored pitch.
            managerAtom = managerAtom && CopyCommand(nextPropStore, 3213, "Pitch Shifter feedback", syncObjectHandle);          // restored feedback.
            managerAtom = managerAtom && CopyCommand(nextPropStore, 3215, "Pitch Shifter mix", lastKeywords);          // restored mix.

            return managerAtom;
        }
    }
}
