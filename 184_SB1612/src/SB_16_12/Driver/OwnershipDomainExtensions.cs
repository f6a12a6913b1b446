/*
 * Hands the ownership contexts of a driver's Dante device IO that belong to one domain to each of
 * the given parameters.
 */
namespace SB_16_12.Driver
{
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using System.Linq;
    using PRIRORA.TempestDante.IODevice.Ownership;

    internal static class OwnershipDomainExtensions
    {
        public static void PublishDeployment(this IHostsDanteDeviceIO driver, OwnershipMacroDeviceParameter[] parameters, DomainId domainId = DomainId.Device)
        {
            // If no domain is given, the filter matches the Device domain.
            var domainFilter = new DomainFilter {domainId = domainId};

            // Only IO in the domain that also implements IOwnable contributes. The array is built
            // once, so every parameter registers the same set, which may be empty.
            var ownershipEntities = driver.DanteDeviceIO.Where(domainFilter.Matches).OfType<IOwnable>().Select(ownable => ownable.OwnershipContext).ToArray();
            foreach (var parameter in parameters)
            {
                parameter.RegisterOwnershipContexts(ownershipEntities);
            }
        }

        private sealed class DomainFilter
        {
            public DomainId domainId;

            public bool Matches(DanteDeviceIO deviceIO)
            {
                // IO that has no ownership domain never matches, whatever domain is asked for.
                if(deviceIO.OwnershipDomainId.HasValue)
                {
                    return deviceIO.OwnershipDomainId.Value == this.domainId;
                }
                return false;
            }
        }
    }
}
