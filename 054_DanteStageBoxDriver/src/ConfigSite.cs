/*
 * Builds a slot's input and output channel objects. It passes the stored ResourceImporter, the
 * slot and the base class's InputCount or OutputCount to static methods on BookmarkScope and
 * StreamEventArgs. Dispose drops the importer reference before the base disposal runs.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    sealed class ConfigSite : AudioDeviceIOBuilder<BookmarkScope, StreamEventArgs>
    {
        ResourceImporter resourceImporter;

        public ConfigSite(ResourceImporter resourceImporter) => this.resourceImporter = resourceImporter;

        /// <summary>
        /// After disposal the field is null, so building channels then would pass a null importer.
        /// </summary>
        protected override IEnumerable<BookmarkScope> BuildInputChannels(Slot slot) =>
            BookmarkScope.SortDockingPaneAndClearCommand(resourceImporter, slot, InputCount);

        protected override IEnumerable<StreamEventArgs> BuildOutputChannels(Slot slot) =>
            StreamEventArgs.SortDockingPaneAndClearCommand(resourceImporter, slot, OutputCount);

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if the cleanup above throws.
            try
            {
                if (disposing)
                {
                    resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
