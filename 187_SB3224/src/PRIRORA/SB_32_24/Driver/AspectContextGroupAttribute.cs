/*
 * Audio IO builder whose input channels are ControlTypeGroupAttribute objects and whose output
 * channels are FormSetGroupAttribute objects. Each override passes the slot, together with the
 * base builder's InputCount or OutputCount, to that channel type's static
 * RegisterReferenceAndClearServer, which returns the sequence.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class AspectContextGroupAttribute : AudioDeviceIOBuilder<ControlTypeGroupAttribute,
        FormSetGroupAttribute>
    {
        protected override IEnumerable<ControlTypeGroupAttribute> BuildInputChannels(Slot slot)
        {
            return ControlTypeGroupAttribute.RegisterReferenceAndClearServer(slot, InputCount);
        }

        protected override IEnumerable<FormSetGroupAttribute> BuildOutputChannels(Slot slot)
        {
            return FormSetGroupAttribute.RegisterReferenceAndClearServer(slot, OutputCount);
        }
    }
}
