/*
 * Extension that gathers the ownership contexts of a device's IO in one ownership domain, the
 * device domain by default, and registers that same set with every given macro parameter. IO with
 * no domain id or that is not ownable is left out.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal static class TeltanexSetActivityQueue
    {
        public static void PublishDeployment(this DiskAttributeActivityQueue device, OwnershipMacroDeviceParameter[] parameters, DomainId domainId = DomainId.Device)
        {
            IOwnershipContext[] array = device.DanteDeviceIO.Where((DanteDeviceIO io) => io.OwnershipDomainId.HasValue && io.OwnershipDomainId.Value == domainId).OfType<IOwnable>().Select((IOwnable ownable) => ownable.OwnershipContext).ToArray();
            foreach (OwnershipMacroDeviceParameter parameter in parameters)
            {
                parameter.RegisterOwnershipContexts(array);
            }
        }
    }
}
