/*
 * Builds audio input and output channels for a slot by passing the held resource importer, the
 * slot and the base class counts to ImageHelper and TeltanexLoader.
 */
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class PaneService : PRIRORA.TempestDante.IODevice.Construction.AudioDeviceIOBuilder
        <ImageHelper, TeltanexLoader>
    {
        private PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter;

        public PaneService(PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter)
        {
            this.resourceImporter = resourceImporter;
        }

        protected override IEnumerable<ImageHelper> BuildInputChannels(Slot slot)
        {
            return
                ImageHelper.EditFunctionAndDisconnectNetwork(resourceImporter, slot,
                    base.InputCount);
        }

        protected override IEnumerable<TeltanexLoader> BuildOutputChannels(Slot slot)
        {
            return TeltanexLoader.EditFunctionAndDisconnectNetwork(resourceImporter, slot, base.OutputCount);
        }

        /// <summary>
        /// Drops the importer reference when disposing, and calls base disposal in finally so it
        /// runs even if clearing fails. Building channels after disposal would pass a null
        /// importer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
