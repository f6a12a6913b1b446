using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System.Linq;

namespace SB_16_12.Driver
{
    internal static class DriverDomainPartitioning
    {
        /// <summary>
        /// 'Partitions' this driver to a network domain - registers the ownership contexts of all IOs in that domain
        /// with each of the given root parameters
        /// </summary>
        /// <param name="driver">This driver</param>
        /// <param name="rootParameters">Root parameters</param>
        /// <param name="domainId">Network domain, High FEL by default</param>
        public static void PartitionToDomain(this ProjectContextOutlineAttribute driver, OwnershipMacroDeviceParameter[] rootParameters, PRIRORA.WelveZo.Ownership.DomainId domainId = DomainId.HighFel)
        {
            // IOs with no domain id are excluded, even when the default domain is requested. Only
            // IOs that implement IOwnable contribute a context, so the array can be shorter than
            // the matching IO list.
            var ownershipContexts = driver.DanteDeviceIO
                .Where(io => io.OwnershipDomainId.HasValue && io.OwnershipDomainId.Value == domainId)
                .OfType<IOwnable>()
                .Select(ownable => ownable.OwnershipContext)
                .ToArray();
            // The same context array goes to every root parameter. An empty rootParameters array
            // registers nothing.
            foreach (var rootParameter in rootParameters)
            {
                rootParameter.RegisterOwnershipContexts(ownershipContexts);
            }
        }
    }
}
