/*
 * Makes StreamsBuilder available through MEF composition; it adds no behavior beyond forwarding
 * two imported dependencies to the base.
 */
namespace LiveDanteExpansion.DualDomain
{
	using PRIRORA.DualDomainRouting;
	using PRIRORA.IODevice;
	using PRIRORA.LiveDanteExpansion.DualDomain;
	using System.ComponentModel.Composition;

	[PartCreationPolicy(CreationPolicy.Shared), Export]
	internal sealed class BookmarkEditorConditionSet : StreamsBuilder
	{
		/// <summary>
		/// Private, so only the MEF container constructs it.
		/// </summary>
		[ImportingConstructor]
		private BookmarkEditorConditionSet(ISpecifiesLocalHostEnvironment wrapperLength, LdeProtocols wrapperAvailable)
			: base(wrapperLength, wrapperAvailable)
		{
		}
	}
}
