/*
 * An extension method gathers the ownership contexts of the driver's device IO in one ownership
 * domain, InfoLink unless given, and registers that same set with each supplied parameter.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	internal static class ConditionDesignerActivityQueue
	{
		public static void PublishDeployment(this DeviceDriver queryHeader, OwnershipMacroDeviceParameter[] currentKeywords, DomainId firstUserData = DomainId.InfoLink)
		{
			// Items with no domain or not IOwnable are dropped, and ToArray builds the set once
			// for all parameters.
			var ownershipContexts = queryHeader.DanteDeviceIO.Where(i => i.OwnershipDomainId.HasValue && i.OwnershipDomainId.Value == firstUserData)
					   .OfType<IOwnable>()
					   .Select(i => i.OwnershipContext)
					   .ToArray();
			foreach (var parameter in currentKeywords)
			{
				parameter.RegisterOwnershipContexts(ownershipContexts);
			}
		}
	}
}
