using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	/// <summary>
	/// This class is being used to hook up the ownership context for
	/// <see cref="OwnershipMacroDeviceParameter"/>s on SB_32_24
	/// to their device I/O.
	/// </summary>
	internal static class MemoryListSymbolSite
	{
		/// <summary>
		/// Extends PageAttributeSymbolSite to register the ownership contexts
		/// of the device I/O in the given ownership domain with the given
		/// <see cref="OwnershipMacroDeviceParameter"/>s.
		/// </summary>
		static public void TogglePlugin(this PageAttributeSymbolSite driver,
			OwnershipMacroDeviceParameter [] macroParameters,
			DomainId domainId=DomainId.User1)
		{
			// Only device I/O whose ownership domain is set and equals domainId is collected; I/O
			// without a domain or in other domains is left out, as is I/O that is not IOwnable.
			IOwnershipContext[]	ownershipContexts=(from deviceIO in driver.DanteDeviceIO
				where deviceIO.OwnershipDomainId.HasValue && deviceIO.OwnershipDomainId.Value==domainId
				select deviceIO).OfType<IOwnable>().Select(ownable => ownable.OwnershipContext).ToArray();

			// Every macro parameter receives the same context array; an empty match registers an
			// empty array.
			foreach ( var ownerOwnershipMacroDeviceParameter in macroParameters )
				ownerOwnershipMacroDeviceParameter.RegisterOwnershipContexts(ownershipContexts);
		}
	}
}
