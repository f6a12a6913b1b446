using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.Settings
{
    /// <summary>
    /// Helpers for building the storage used by settings functions.
    /// </summary>
    public static class SettingsFunctionResources
    {
        /// <summary>
        /// Tracing source for system settings.
        /// </summary>
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("SystemSettings");

        /// <summary>
        /// Creates the generic storage that matches the given storage class.
        /// </summary>
        /// <param name="storageClass">The kind of storage to create.</param>
        /// <param name="parentGenericFunction">The function that owns the storage.</param>
        /// <param name="regularity">The assigner regularity, used by memento file storage.</param>
        /// <param name="projectItemType">The project item type, used by showfile storage.</param>
        /// <param name="mementoFileStorageCategory">The file storage category, used by memento file storage.</param>
        /// <param name="snapshotStorageAutoSection">The auto section, used by snapshot storage.</param>
        /// <returns>The new storage; a storage that stores nothing if the storage class is not supported.</returns>
        public static GenericStorage MakeGenericStorage(SettingsStorageClass storageClass, GenericFunction parentGenericFunction, AssignerRegularity regularity, GenericStorageProjectItemType projectItemType = default(GenericStorageProjectItemType), FileStorageCategory mementoFileStorageCategory = default(FileStorageCategory), AutoSection snapshotStorageAutoSection = default(AutoSection))
        {
            GenericStorage storage;
            switch (storageClass)
            {
                // Each storage class uses only its own optional argument; the others are ignored,
                // so passing defaults for unused ones is harmless.
                case SettingsStorageClass.ShowfileStorage:
                    storage = new ShowfileStorageGenericStorage(parentGenericFunction, projectItemType);
                    break;
                case SettingsStorageClass.ConsoleStorage:
                    storage = new ConsoleStorageGenericStorage(parentGenericFunction);
                    break;
                case SettingsStorageClass.NoStorage:
                    storage = new NoGenericStorage(parentGenericFunction);
                    break;
                case SettingsStorageClass.SnapshotStorage:
                    storage = new SnapshotStorageGenericStorage(parentGenericFunction, snapshotStorageAutoSection);
                    break;
                case SettingsStorageClass.MementoFileStorage:
                    // Only memento file storage uses the regularity, together with the file
                    // storage category.
                    storage = new MementoFileStorageGenericStorage(parentGenericFunction, regularity, mementoFileStorageCategory);
                    break;
                default:
                    // Unknown storage classes still yield a working storage that keeps nothing, so
                    // the owning function can be built; the error trace is the only sign of the
                    // mismatch.
                    Trace.TraceEvent(TraceEventType.Error, 0, "SettingsFunctionResources cannot create storage of type {0} for {1}", storageClass, parentGenericFunction);
                    storage = new NoGenericStorage(parentGenericFunction);
                    break;
            }

            // Never returns null: every branch, including the fallback, assigns a storage.
            return storage;
        }
    }
}
