/*
 * Provides one lazily created registry of GpiOutputAction entries. The private constructor forces
 * all access through GenerateStore, whose first read builds the instance with Lazy's default
 * thread-safe initialization.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal class DomainLoaderDatabaseEditor : DiskStackDatabaseEditor<GpiOutputAction>
    {
        private static readonly Lazy<DomainLoaderDatabaseEditor> namesInstance = new Lazy<DomainLoaderDatabaseEditor>(() => new DomainLoaderDatabaseEditor());

        private DomainLoaderDatabaseEditor()
        {
        }

        public static DomainLoaderDatabaseEditor GenerateStore
        {
            get
            {
                return namesInstance.Value;
            }
        }
    }
}
