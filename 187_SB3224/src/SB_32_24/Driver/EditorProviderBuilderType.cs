using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SB_32_24.Driver
{
    /// <summary>
    /// This type is responsible for building the analogue input and output
    /// driver objects for each individual pair of RENSAVIA or Word Clock channels
    /// for this device.
    /// </summary>
    internal sealed class EditorProviderBuilderType : AudioDeviceIOBuilder<StreamBuilderType, QueueManagerBuilderType>
    {
        /// <summary>
        /// Nulled on dispose, so channels must not be built after disposal.
        /// </summary>
        private ResourceImporter resources;

        public EditorProviderBuilderType(ResourceImporter resources)
        {
            this.resources = resources;
        }

        /// <summary>
        /// InputCount and OutputCount come from the base builder and are passed through unchanged
        /// as the channel count for each slot.
        /// </summary>
        protected override IEnumerable<StreamBuilderType> BuildInputChannels(Slot slot)
        {
            return StreamBuilderType.SortDockingPaneAndClearCommand(resources, slot, InputCount);
        }

        protected override IEnumerable<QueueManagerBuilderType> BuildOutputChannels(Slot slot)
        {
            return QueueManagerBuilderType.SortDockingPaneAndClearCommand(resources, slot, OutputCount);
        }

        /// <summary>
        /// The resource reference is dropped before base disposal, and base disposal always runs,
        /// even if the cleanup here throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    resources = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
