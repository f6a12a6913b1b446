/*
 * Disk-stack database editor for event output actions, kept to one shared instance: the
 * constructor is private and GenerateStore hands out a lazily created object.
 */
namespace IOActionManagement
{
    using PRIRORA.Utils;
    using PRIRORA.TalbeVik.OutputActionLib;
    using System;
    using System.Runtime.CompilerServices;

    internal class ConditionEditorDatabaseEditor : DiskStackDatabaseEditor<EventOutputAction>
    {
        /// <summary>
        /// With the default Lazy mode, creation is thread-safe and runs only once, on the first
        /// read of GenerateStore.
        /// </summary>
        private static readonly Lazy<ConditionEditorDatabaseEditor> namesInstance = new Lazy<ConditionEditorDatabaseEditor>(delegate {
            return new ConditionEditorDatabaseEditor();
        });

        private ConditionEditorDatabaseEditor()
        {
        }

        public static ConditionEditorDatabaseEditor GenerateStore =>
            namesInstance.Value;
    }
}
