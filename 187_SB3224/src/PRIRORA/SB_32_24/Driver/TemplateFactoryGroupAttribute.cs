/*
 * Audio IO builder that pairs ActivatorResolverGroupAttribute inputs with FormSetGroupAttribute
 * outputs, the same output type that AspectContextGroupAttribute uses. Each override passes the
 * slot and the base InputCount or OutputCount to that channel type's static
 * RegisterReferenceAndClearServer.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class TemplateFactoryGroupAttribute : AudioDeviceIOBuilder<ActivatorResolverGroupAttribute,
        FormSetGroupAttribute>
    {
        protected override IEnumerable<ActivatorResolverGroupAttribute> BuildInputChannels(Slot slot)
        {
            return ActivatorResolverGroupAttribute.RegisterReferenceAndClearServer(slot, InputCount);
        }

        protected override IEnumerable<FormSetGroupAttribute> BuildOutputChannels(Slot slot)
        {
            return FormSetGroupAttribute.RegisterReferenceAndClearServer(slot, OutputCount);
        }
    }
}
