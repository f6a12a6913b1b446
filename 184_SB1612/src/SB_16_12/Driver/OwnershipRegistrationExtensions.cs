/*
 * Registers the ownership contexts of a driver's device IOs in one domain with every macro
 * parameter given, collecting the contexts once and handing the same set to each parameter.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System.Linq;

namespace SB_16_12.Driver
{
    internal static class OwnershipRegistrationExtensions
    {
        /// <summary>
        /// domainId defaults to DomainId.Daw, and an empty parameters array leaves nothing
        /// registered.
        /// </summary>
        public static void RegisterDomainOwnership(this ConnectionListSymbolSite driver, OwnershipMacroDeviceParameter[] parameters, DomainId domainId = DomainId.Daw)
        {
            // Drops device IOs with no OwnershipDomainId or a different domain, then those that
            // are not IOwnable; ToArray runs the query once so each parameter receives the same
            // contexts.
            var ownershipContexts = driver.DanteDeviceIO
                .Where(deviceIO => deviceIO.OwnershipDomainId.HasValue && deviceIO.OwnershipDomainId.Value == domainId)
                .OfType<IOwnable>()
                .Select(ownable => ownable.OwnershipContext)
                .ToArray();

            foreach (var parameter in parameters)
            {
                parameter.RegisterOwnershipContexts(ownershipContexts);
            }
        }
    }
}
