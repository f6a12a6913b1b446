/*
 * Collects the ownership contexts of the driver's Dante IO entries in one ownership domain and
 * registers that one set with each given parameter.
 */
using System.Linq;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal static class StreamLoaderSymbolSite
    {
        public static void TogglePlugin(this PRIRORA.MixedFormatStageBox.Driver.DeviceDriver driver, PRIRORA.TempestDante.IODevice.Ownership.Control.OwnershipMacroDeviceParameter[] parameters, PRIRORA.WelveZo.Ownership.DomainId domainId = PRIRORA.WelveZo.Ownership.DomainId.Core0Main)
        {
            // The cast throws if the driver is not a DanteDeviceDriver. Entries without a domain
            // id, or that are not IOwnable, are skipped, so the array may be empty.
            var contexts = ((PRIRORA.TempestDante.IODevice.DanteDeviceDriver)driver).DanteDeviceIO.Where(io => io.OwnershipDomainId.HasValue && io.OwnershipDomainId.Value == domainId).OfType<PRIRORA.TempestDante.IODevice.Ownership.IOwnable>().Select(ownable => ownable.OwnershipContext).ToArray();

            // Every parameter is given the same array.
            foreach (var parameter in parameters)
            {
                parameter.RegisterOwnershipContexts(contexts);
            }
        }
    }
}
