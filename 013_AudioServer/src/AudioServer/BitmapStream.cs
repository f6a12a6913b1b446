/*
 * Holds the loudness meter mode as a stored enum function that starts at FsDbtru. It is exposed
 * through a single "Mode" legend assigner shown as a filtered bar. The value is saved in the
 * stub's snapshot section and linked between master and slave blocks. A hardware update only asks
 * the stub to publish, through PublishDirectory.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class BitmapStream : EnumGenericFunction<LoudnessMeterMode>
    {
        private static readonly string[] lastColor = { "Mode" };
        /// <summary>
        /// This is the default the base class starts from, so a fresh block reads FsDbtru until
        /// storage or a user changes it.
        /// </summary>
        public static readonly EnumValueEventArgs<LoudnessMeterMode> firstCancel = new EnumValueEventArgs<LoudnessMeterMode>(LoudnessMeterMode.FsDbtru);

        private readonly StubEventArgs dataInitialized;

        public BitmapStream(string activeSession, AssignerRegularity parentLock,
                            int optionsCache, int managerCollection, StubEventArgs valuesPosition)
            : base(firstCancel)
        {
            dataInitialized = valuesPosition;

            SetFunctions(fxChainAwareFunction:new EnumGenericAssignerFunction<LoudnessMeterMode>(activeSession, parentLock, 
                optionsCache, managerCollection, lastColor, this, DisplayAs.FilteredSesBar), 
                        genericStorage:new SnapshotStorageGenericStorage(this, valuesPosition.AutoSection),
                        genericGrouping:new LinkToMasterSlaveGenericGrouping(this));
        }

        private void DeleteAspect()
        {
        }

        protected override void UpdateHardware()
        {
            dataInitialized.PublishDirectory();
        }
    }
}
