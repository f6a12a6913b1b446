/*
 * Links each given ownership macro parameter to the ownership contexts of the driver's device IO
 * items that belong to one domain.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Linq;

    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;

    internal static class OwnershipRegistrationExtensions
    {
        public static void RegisterDomainOwnership(
            this AssemblyResolverDriveConverter driver,
            OwnershipMacroDeviceParameter[] macroParameters,
            DomainId domainId = DomainId.Control)
        {
            // Keeps only IO items whose domain id is set and equals domainId (Control unless
            // given), then only those implementing IOwnable; ToArray runs the query once, so every
            // macro gets the same array.
            var owners = driver.DanteDeviceIO.Where(io => io.OwnershipDomainId.HasValue && io.OwnershipDomainId.Value == domainId)
                            .OfType<IOwnable>()
                            .Select(ownable => ownable.OwnershipContext)
                            .ToArray();

            // An empty array registers nothing, and a null array throws when the loop starts.
            foreach (var v in macroParameters) {
                v.RegisterOwnershipContexts(owners);
            }
        }
    }
}
