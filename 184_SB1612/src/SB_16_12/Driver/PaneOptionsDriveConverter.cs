/*
 * Collects the ownership contexts of a driver's Dante I/O that belongs to one domain, DomainA by
 * default, and registers that same set with each macro parameter.
 */
using System.Linq;

using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_16_12.Driver
{
    internal static class PaneOptionsDriveConverter
    {
        public static void OrderResource(
            this DirectoryCollectionDriveConverter driver,
            OwnershipMacroDeviceParameter[] macroParameters,
            DomainId domainId = DomainId.DomainA)
        {
            // Items with no domain, or another domain, are skipped, as are items that are not
            // IOwnable; ToArray takes one snapshot shared by every parameter, and an empty
            // macroParameters array registers nothing.
            var contexts = driver.DanteDeviceIO
                .Where(danteDeviceIO => danteDeviceIO.OwnershipDomainId.HasValue && danteDeviceIO.OwnershipDomainId.Value == domainId)
                .OfType<IOwnable>()
                .Select(ownable => ownable.OwnershipContext)
                .ToArray();

            foreach (var item in macroParameters)
            {
                item.RegisterOwnershipContexts(contexts);
            }
        }
    }
}
