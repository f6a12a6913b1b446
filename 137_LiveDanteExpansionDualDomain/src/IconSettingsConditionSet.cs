/*
 * Exposes DeviceSampleRateHandler to MEF as a shared ILiveDanteExpansionInitComponent, with the
 * container supplying its constructor arguments.
 */
namespace LiveDanteExpansion.DualDomain
{
	using System.ComponentModel.Composition;
	using PRIRORA.DualDomainRouting;
	using PRIRORA.LiveDanteExpansion.Driver;
	using PRIRORA.LiveDanteExpansion.DualDomain;
	using PRIRORA.TempestDante.IODevice.Routing.Construction;

	/// <summary>
	/// Exported under the interface type alone, so importers must request
	/// ILiveDanteExpansionInitComponent rather than this class.
	/// </summary>
	[Export(typeof(ILiveDanteExpansionInitComponent))][PartCreationPolicy(CreationPolicy.Shared)]
	internal class IconSettingsConditionSet : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent
	{
		/// <summary>
		/// ComponentTypeConditionSet is imported here and handed to the base as its next handler.
		/// </summary>
		[ImportingConstructor]
		private IconSettingsConditionSet(
			StreamingNodeBuilder wrapperLength,
			ConfiguredLiveDanteExpansionDetector wrapperAvailable,
			ComponentTypeConditionSet nextHandler)
			: base(wrapperLength, wrapperAvailable, nextHandler)
		{
		}
	}
}
