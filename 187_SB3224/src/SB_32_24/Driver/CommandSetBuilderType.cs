/*
 * Supplies the base audio IO builder with the digital channel drivers for a slot. Inputs come from
 * DatabaseDictionaryBuilderType.BuildChannels and outputs from
 * AddinSettingsBuilderType.BuildChannels, each given the resources passed at construction and the
 * channel count from the base class.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SB_32_24.Driver
{
    /// <summary>
    /// This type is responsible for building the digital input and output
    /// driver objects for each individual pair of RENSAVIA channels
    /// for this device.
    /// </summary>
    internal sealed class CommandSetBuilderType : AudioDeviceIOBuilder<DatabaseDictionaryBuilderType, AddinSettingsBuilderType>
    {
        private ResourceImporter resources;

        public CommandSetBuilderType(ResourceImporter resources)
        {
            this.resources = resources;
        }

        protected override IEnumerable<DatabaseDictionaryBuilderType> BuildInputChannels(Slot slot)
        {
            // BuildChannels builds whole pairs, so an odd InputCount leaves its last channel out
            // and an InputCount under 2 yields no inputs.
            return DatabaseDictionaryBuilderType.BuildChannels(resources, slot, InputCount);
        }

        protected override IEnumerable<AddinSettingsBuilderType> BuildOutputChannels(Slot slot)
        {
            return AddinSettingsBuilderType.BuildChannels(resources, slot, OutputCount);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Only the reference is dropped, and only on explicit disposal; the finally
                    // makes sure base disposal runs regardless.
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
