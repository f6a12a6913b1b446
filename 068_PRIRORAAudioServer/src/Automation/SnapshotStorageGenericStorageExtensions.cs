/*
 * Clears stored snapshot data for a generic storage by asking the cue manager to remove every
 * memento whose identity matches a memento built around that storage. Nothing happens until the
 * cue manager is initialised, and the GenericStorage overload acts only when the storage is a
 * SnapshotStorageGenericStorage.
 */
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Automation
{
    public static class SnapshotStorageGenericStorageExtensions
    {
        /// <summary>
        /// One shared empty args instance is reused for every probe memento instead of allocating
        /// one per call.
        /// </summary>
        private static readonly ValueEventArgs s_emptyValueEventArgs = new ValueEventArgs();

        public static void ClearAllSnapshotData(this SnapshotStorageGenericStorage snapshotStorageGenericStorage)
        {
            if (CueManager.CueManagerInitialised)
            {
                CueManager.TheCueManager.RemoveAllMementosWhichMatchThisMementosIdentity(
                    new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento(snapshotStorageGenericStorage, s_emptyValueEventArgs));
            }
        }

        public static void ClearAllSnapshotData(this GenericStorage genericStorage)
        {
            if (genericStorage is SnapshotStorageGenericStorage)
            {
                (genericStorage as SnapshotStorageGenericStorage).ClearAllSnapshotData();
            }
        }
    }
}
