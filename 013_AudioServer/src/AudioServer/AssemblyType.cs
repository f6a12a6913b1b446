namespace AudioServer
{
    using PRIRORA.AudioServer.Automation;
    using PRIRORA.AudioServer.CueAutomation;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Extensions for removing and inserting memento emulators for snapshot storage.
    /// </summary>
    internal static class AssemblyType
    {
        /// <summary>
        /// StandardNodeData we will use to uniquely identify and keep only one memento per machine state
        /// </summary>
        private static readonly ValueEventArgs StandardNodeData = new ValueEventArgs();

        /// <summary>
        /// To be used on a AutomatedPanner to remove this memento emulator.
        /// </summary>
        public static void AddCommand(this SnapshotStorageGenericStorage storage)
        {
            // clean out prior memento which may not be of the same type
            Singleton<CueManager>.Instance.RemoveAllMementosWhichMatchThisMementosIdentity(new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento(storage, StandardNodeData));
        }

        /// <summary>
        /// To be used on a AutomatedPanner to remove this memento emulator.
        /// </summary>
        public static void AddCommand(this GenericStorage genericStorage)
        {
            // Storage of any other type is ignored.
            if (genericStorage is SnapshotStorageGenericStorage)
            {
                AddCommand(genericStorage as SnapshotStorageGenericStorage);
            }
        }

        /// <summary>
        /// To be used on a AutomatedPanner to insert a matching memento emulator. Required if MixPass is in Program mode and wide changes should follow as part of a mix group.
        /// </summary>
        public static void CheckComponent(this SnapshotStorageGenericStorage storage)
        {
            // Does nothing when the storage has no automated entity.
            if (storage.GetAutomatedEntity() is AutomatedEntity automatedEntity)
            {
                // The emulator is inserted before program pass data is discarded, so the discard
                // applies to the entity that now has an emulator.
                AutomationSystem.TheAutomationSystem.PendingDataManager.InsertEmulator(automatedEntity);

                // Discard Program Pass data for Upmix panner. This is required as the following memento updates from normal UI values into Program pass which
                // will be undone when the cue is run.
                automatedEntity.DiscardMixPassAutomationData();
            }
        }

        /// <summary>
        /// To be used on a AutomatedPanner to insert a matching memento emulator. Required if MixPass is in Program mode and wide changes should follow as part of a mix group.
        /// </summary>
        public static void CheckComponent(this GenericStorage genericStorage)
        {
            // Storage of any other type is ignored.
            if (genericStorage is SnapshotStorageGenericStorage)
            {
                CheckComponent(genericStorage as SnapshotStorageGenericStorage);
            }
        }
    }
}
