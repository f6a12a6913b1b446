/*
 * Provides the single registry of MidiInputAction entries, created on first access through
 * GenerateStore. The private constructor prevents other instances, and the base classes supply
 * registration, lookup and removal.
 */
using System;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class ProcessInfoDatabaseEditor : RegistryScopeDatabaseEditor<MidiInputAction>
    {
        private static readonly Lazy<ProcessInfoDatabaseEditor> namesInstance = new Lazy<ProcessInfoDatabaseEditor>(() => new ProcessInfoDatabaseEditor());

        private ProcessInfoDatabaseEditor()
        {
        }

        public static ProcessInfoDatabaseEditor GenerateStore
        {
            get
            {
                return namesInstance.Value;
            }
        }
    }
}
