using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Ownership helpers
    /// </summary>
    internal static class OwnershipHelpers
    {
        /// <summary>
        /// Registers the ownership contexts of the device's IOs in the specified domain with each of the given parameters.
        /// </summary>
        /// <param name="networkBox">The device whose IOs supply the ownership contexts.</param>
        /// <param name="params">Parameters with which the ownership contexts are registered.</param>
        /// <param name="domain">Domain of this ownership control.</param>
        public static void ConfigureOwnership(this IHostsDanteDeviceIO networkBox, OwnershipMacroDeviceParameter[] @params, DomainId domain = DomainId.Device)
        {
            // Find all the ownables this control is supposed to care for; make ownership context array from that.
            IOwnershipContext[] contexts = (from sld in networkBox.DanteDeviceIO
                                            where sld.OwnershipDomainId != null && sld.OwnershipDomainId == domain
                                            let ownable = sld as IOwnable
                                            where ownable != null
                                            select ownable.OwnershipContext).ToArray();
            // Every parameter receives the same context array, which may be empty if no IO
            // matches.
            foreach (OwnershipMacroDeviceParameter param in @params)
            {
                param.RegisterOwnershipContexts(contexts);
            }
        }
    }
}
