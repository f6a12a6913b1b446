/*
 * Holds an on/off edit state, starting false, behind a single "EDIT" switch legend. The state is
 * saved in the stub's snapshot section and linked between master and slave blocks. A hardware
 * update only calls ListBuilder on the stub.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericGroupingLayerEngineLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Create meter button
    /// </summary>
    class PageConverter : BoolGenericFunction
    {
        private static readonly string[] lastColor = { "EDIT" };
        /// <summary>
        /// This is the base default, so the switch reads off until storage or the user sets it.
        /// </summary>
        private static readonly BoolValueEventArgs outputLength = BoolValueEventArgs.False;

        private readonly StubEventArgs dataInitialized;

        public PageConverter(string activeSession, AssignerRegularity parentLock,
                             int optionsCache, int managerCollection, StubEventArgs valuesPosition)
            : base(outputLength)
        {
            dataInitialized = valuesPosition;

            SetFunctions(fxChainAwareFunction:new SwitchGenericAssignerFunction(activeSession, parentLock, 
                optionsCache, managerCollection, lastColor, this), 
                            genericStorage:new SnapshotStorageGenericStorage(this, valuesPosition.AutoSection),
                            genericGrouping:new LinkToMasterSlaveGenericGrouping(this));
        }

        private void DeleteAspect()
        {
        }

        /// <summary>
        /// This runs for any stored value change and does not check whether the value is true or
        /// false.
        /// </summary>
        protected override void UpdateHardware()
        {
            dataInitialized.ListBuilder();
        }
    }
}
