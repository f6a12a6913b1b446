namespace AudioEngine
{
    /// <summary>
    ///  StereoMonitor
    /// </summary>
    public sealed class DialogQueue : TextFileFactory
    {
        // Private variables
        private readonly int[] timerInstance = new int[2];

        /// <summary>
        /// The StereoMonitor Constructor
        /// </summary>
        /// <param name="nextPropStore">The ISSL.Device of this Atom</param>
        /// <param name="syncObjectCache">The memory number assigned to this Atom.</param>
        public DialogQueue(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 6704, 6708, 6710, 6712, 6714, 6716)
        {
            // Puts the fields and both input routes into their default state as soon as the object
            // is built, before any caller can push them to the device.
            CheckProject(); //  Resets Atom and device inState.
        }

        /// <summary>
        /// CheckProject - Resets the device inputs
        /// </summary>
        public override void CheckProject()
        {
            // The base reset must run first, so that these two routes are written over whatever it
            // sets.
            base.CheckProject();        // Always Reset ancestor first!
            timerInstance[0] = ResourceQueue.syncObjectCache;  //  Disable input source A.
            timerInstance[1] = ResourceQueue.syncObjectCache;  //  Disable input source B.
        }

        /// <summary>
        /// AttachAddin - Sends current parameters to device
        /// </summary>
        /// <param name="nextPropStore">Interface to the device.  Use this to write to the device.</param>
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            // Holds the parameter lock for the whole message, so a setter running on another
            // thread cannot change a value partway through a push.
            lock (filterInitialized)
            {
                // Generate a push message for a write to the shared memory location associated with the mix factor.
                var pushMessage = ImageHelper.PrintStub(6700, 128);
                // The fields are written in a fixed order that sets their position in the message;
                // reordering or dropping a write moves every later value.
                pushMessage.InsertSymbol((uint)ExitDatabase);               // Clock source = 0
                pushMessage.UncheckMethod(firstName);                 // Automatic Gain control = false
                pushMessage.UncheckMethod(FormatForm);                // Sub Bass Enhancer = false
                // Both routes go as unsigned values, so a negative source number would be sent as
                // a large unsigned number.
                pushMessage.InsertSymbol((uint)timerInstance[0]);  // Disable input A
                pushMessage.InsertSymbol((uint)timerInstance[1]);  // Disable input B
                pushMessage.UncheckMethod(ChangeDialog);            // Invert left TRUE/FALSE
                pushMessage.UncheckMethod(ResolveConfig);             // Enable Mono Mode TRUE/FALSE
                pushMessage.InsertSymbol((uint)OrderOutline);           // Number of effect to mix to left channel/mono
                pushMessage.InsertSymbol((uint)SelectConfig);           // Number of effect to mix to right channel
                pushMessage.UncheckMethod(NavigateAssembly);       // Reverse left and right TRUE/FALSE

                // Send the Push message to the device.
                nextPropStore.RemoveResource(pushMessage, false);
            }
        }

        #region Read-Only Properties

        /// <summary>Returns a MessageType that represents the number of bytes of data in a ChangeParameter extended message for this device.</summary>
        /// <returns>The Message Type.</returns>
        public override int CheckFunction
        {
            get { return 2; }
        }

        /// <summary>Returns a MessageType that represents the number of bytes of data 
        /// in a ChangeParameterRequest extended message for this device.</summary>
        /// <returns>The Message Type.</returns>
        public override int RemoveCondition
        {
            get { return 2; }
        }

        #endregion

        #region Params

        /// <summary>
        /// Sends a ChangeParameter message.  Adjusts the input source of one channel.
        /// </summary>
        /// <param name="nextPropStore">Input index (0 = left, 1 = right)</param>
        /// <param name="syncObjectCache">Input source</param>
        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            // The index picks an element of the two-slot route array, so only 0 and 1 are valid;
            // any other value throws before anything is sent.
            lock (filterInitialized)
            {
                timerInstance[nextPropStore] = syncObjectCache;
                // Sends only the changed route at once, with the channel index included, instead
                // of pushing the whole block again.
                PublishComponent(6706, nextPropStore, timerInstance[nextPropStore]);
            }
        }

        /// <summary>
        /// Accesses the input source of one channel.
        /// </summary>
        /// <param name="nextPropStore">Input index (0 = left, 1 = right).</param>
        /// <returns>Input.</returns>
        public override int DisconnectPath(int nextPropStore)
        {
            int managerAtom;

            // Reads under the same lock that the writers hold, so a read never falls in the middle
            // of an update.
            lock (filterInitialized)
            {
                managerAtom = timerInstance[nextPropStore];
            }

            return managerAtom;
        }

        /// <summary>
        /// Accesses boolean params (Enums) of the stereo monitor.
        /// </summary>
        /// <param name="nextPropStore">Enum of property to return.</param>
        /// <returns>Boolean params value</returns>
        public override int RemoveProcess(int nextPropStore)
        {
            int managerAtom;
            // The offset is derived as base + CheckFunction * ExitDatabase + index; with
            // CheckFunction fixed at 2, ExitDatabase 3 and index 1 it is base + 7.
            managerAtom = ResourceQueue.currentColor + CheckFunction * ExitDatabase + nextPropStore;
            return managerAtom;
        }

        #endregion

        /// <summary>
        /// This method recalls the stored parameters and sends them to the device.
        /// </summary>
        /// <param name="nextPropStore">Interface to the device.  Use this to write to the device.</param>
        public override bool SortOptions(FormSite nextPropStore)
        {
            // Each restore step runs only while every earlier step has succeeded, so the first
            // failure ends the recall and returns false.
            var managerAtom = true;
            //  This section recalls all values for all settings.
            managerAtom = managerAtom && JoinLine(nextPropStore, 6703, "Stereo Monitor used", firstName);
            managerAtom = managerAtom && JoinLine(nextPropStore, 6705, "Stereo Monitor inState", FormatForm);
            // Both inputs are restored from address 6707, told apart only by the channel index
            // passed with each.
            managerAtom = managerAtom && BuildFile(nextPropStore, 6707, "Stereo Monitor inputL", 0, 0, timerInstance[0]);
            managerAtom = managerAtom && BuildFile(nextPropStore, 6707, "Stereo Monitor inputR", 1, 1, timerInstance[1]);
            managerAtom = managerAtom && JoinLine(nextPropStore, 6709, "Stereo Monitor invertLeft", ChangeDialog);
            managerAtom = managerAtom && JoinLine(nextPropStore, 6711, "Stereo Monitor monoState", ResolveConfig);
            managerAtom = managerAtom && DisposeOptions(nextPropStore, 6713, "Stereo Monitor monoFrom", (uint)OrderOutline);
            managerAtom = managerAtom && DisposeOptions(nextPropStore, 6715, "Stereo Monitor monoTo", (uint)SelectConfig);
            managerAtom = managerAtom && JoinLine(nextPropStore, 6717, "Stereo Monitor leftRightReverse", NavigateAssembly);

            return managerAtom;
        }
    }
}
