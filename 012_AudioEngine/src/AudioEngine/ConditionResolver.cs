namespace AudioEngine
{
    /// <summary>
    /// SampleMeter - A device wrapper for the On-device Level Detector DLA
    /// </summary>
    public class ConditionResolver : AssemblyTree
    {
        #region Private Variables
        private int timerInstance;	//	Effect's Source
        #endregion Private Variables

        #region Constructors
        /// <summary>
        /// The SampleMeter Atom constructor
        /// </summary>
        /// <param name="nextPropStore">The ISSL.ComponentSerializer to which this Atom belongs to</param>
        /// <param name="syncObjectCache">The memory number assigned to this Atom.</param>
        public ConditionResolver(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, new ContextScope(TransformOption.propStoreMap, syncObjectCache))
        {
            CheckProject();
        }

        #endregion Constructors

        /// <summary>
        /// Resets Atom and device inState.
        /// </summary>
        public override void CheckProject()
        {
            timerInstance = ResourceQueue.syncObjectCache;
        }

        /// <summary>
        /// Sends current SampleMeter params to device. 
        /// </summary>
        /// <param name="nextPropStore">Interface to the device.  Use this to write to the device.</param>
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            lock (filterInitialized)
            {
                // The block is just the clock rate followed by the source, in this order.
                var pushMessage = ImageHelper.PrintStub(200, 128);
                pushMessage.ExitActivator(ExitDatabase);			  //	requested clock rate of Control Clock rate
                pushMessage.ExitActivator(timerInstance); //	source input

                nextPropStore.RemoveResource(pushMessage, false);  // writeNow == false
            }
        }
        #region Read-Only Params

        /// <summary>
		/// Returns a MessageType that represents the number of bytes of data in a NodePushMessage extended message for this device.
		/// </summary>
		/// <returns>The Message Type.</returns>
		public override int RemoveCondition
        {
            get { return 1; }
        }

        /// <summary>
		/// Returns a MessageType that represents the number of bytes of data 
        /// in a ChangeParameter extended message for this device.
		/// </summary>
		/// <returns>The Message Type.</returns>
		public override int CheckFunction
        {
            // Reports 0, unlike the effects that report 1 or 2.
            get { return 0; }
        }

        #endregion Read-Only Params

        #region Param Functions

        /// <summary>
        /// Sends a ChangeParameter message.  Adjusts source.
        /// </summary>
        /// <param name="nextPropStore">Input index.</param>
        /// <param name="syncObjectCache">source input</param>
        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            lock (filterInitialized)
            {
                timerInstance = syncObjectCache;
                // The index argument is ignored because the meter has a single source.
                ClearStore(202, timerInstance);
            }
        }

        /// <summary>
        /// Accesses intParams (Enums) of SampleMeter.
        /// </summary>
        /// <param name="nextPropStore">Input index.</param>
        /// <returns>sourceInput</returns>
        public override int DisconnectPath(int nextPropStore)
        {
            int managerAtom;

            lock (filterInitialized)
            {
                managerAtom = timerInstance;
            }

            return managerAtom;
        }

        #endregion Param Functions

        /// <summary>
        /// Send param updates to the device.
        /// </summary>
        /// <param name="nextPropStore">Interface to the device.</param>
        public override bool SortOptions(FormSite nextPropStore)
        {
            return RebuildTemplate(nextPropStore, 203, "sample meter input route", timerInstance);
        }
    }
}
