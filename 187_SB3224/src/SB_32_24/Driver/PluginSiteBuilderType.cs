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
    internal sealed class PluginSiteBuilderType : AudioDeviceIOBuilder<LineQueueBuilderType, QueueManagerBuilderType>
    {
        /// <summary>
        /// Nulled on dispose, so channels must not be built after disposal.
        /// </summary>
        private ResourceImporter resources;

        public PluginSiteBuilderType(ResourceImporter resources)
        {
            this.resources = resources;
        }

        protected override IEnumerable<LineQueueBuilderType> BuildInputChannels(Slot slot)
        {
            return LineQueueBuilderType.SortDockingPaneAndClearCommand(resources, slot, InputCount);
        }

        protected override IEnumerable<QueueManagerBuilderType> BuildOutputChannels(Slot slot)
        {
            return QueueManagerBuilderType.SortDockingPaneAndClearCommand(resources, slot, OutputCount);
        }

        /// <summary>
        /// The reference is released first, and base disposal always runs in the finally block.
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
