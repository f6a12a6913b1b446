/*
 * Collects the ownership contexts of a driver's Dante IO that lie in one ownership domain, then
 * hands that same array to each given macro parameter.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Ownership helpers for SB 32.24 device drivers.
	/// </summary>
	internal static class OwnershipExtensions
	{
		public static void RegisterOwnershipMacros( this SB_32_24_OwnershipDeviceDriver driver, OwnershipMacroDeviceParameter[] macroParameters, DomainId domainId = DomainId.Local )
		{
			// IO with no domain id is skipped, and IO that is not IOwnable drops out, so the array
			// may be empty.
			var contexts = driver.DanteDeviceIO
				.Where( io => io.OwnershipDomainId.HasValue && io.OwnershipDomainId.Value == domainId )
				.OfType<IOwnable>()
				.Select( ownable => ownable.OwnershipContext )
				.ToArray();

			foreach ( var macroParameter in macroParameters )
			{
				macroParameter.RegisterOwnershipContexts( contexts );
			}
		}
	}
}
