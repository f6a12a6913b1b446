/*
 * Provides the single registry of MidiOutputAction entries, built on the first read of
 * GenerateStore. The private constructor prevents other instances, and Lazy's default mode lets
 * only one thread run the factory.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal class EmulatorDesignerDatabaseEditor : DiskStackDatabaseEditor<MidiOutputAction>
    {
        private static readonly Lazy<EmulatorDesignerDatabaseEditor> namesInstance = new Lazy<EmulatorDesignerDatabaseEditor>(() => new EmulatorDesignerDatabaseEditor());

        private EmulatorDesignerDatabaseEditor()
        {
        }

        public static EmulatorDesignerDatabaseEditor GenerateStore
        {
            get
            {
                return namesInstance.Value;
            }
        }
    }
}
