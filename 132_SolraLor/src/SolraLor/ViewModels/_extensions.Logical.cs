/*
 * Builds logical-device view models. It asks the net query service for logical addresses that
 * match a tag filter and an I/O style, and resolves each address to a Slot through the domains
 * cache. Each slot is then wrapped together with its Io sub-domains and their components as nested
 * view models. GetLogicalDeviceSlots does the fetching and GetViewModel does the wrapping, so
 * callers use them in that order. GetParent looks up a domain's alias address through the same
 * cache.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;
using IoManagementDomainViewModel = PRIRORA.SolraLor.ViewModels.IoManagementDomainViewModel;
namespace SolraLor.ViewModels
{
	static class LogicalExtensions
	{
		#region структуры для выгрузки
		/// <summary>
		/// When ioFunc is omitted it is the enum's zero value, and it is passed unchanged to the
		/// service query.
		/// </summary>
		public static Slot[] GetLogicalDeviceSlots(this Imports imports, FilterArguments filterArguments, RoutingAssignerArgs.IoStyle ioFunc = default(RoutingAssignerArgs.IoStyle))
		{
			PriroraAssert.Assert(imports != null, "imports is null");
			PriroraAssert.Assert(filterArguments != null, "filterArguments is null");
			return imports.UseComponent<DomainsCache, Slot[]>(cache => cache.GetSlots(LogicalExtensions.GetLogicalAddresses(imports, filterArguments, ioFunc)));
		}
		private static IEnumerable<Address> GetLogicalAddresses(this Imports imports, FilterArguments filterArguments, RoutingAssignerArgs.IoStyle ioFunc)
		{
			PriroraAssert.Assert(imports != null, "imports is null");
			PriroraAssert.Assert(filterArguments != null, "filterArguments is null");

			IEnumerable<Address> result = imports.AccessService<INetQueryService, Address[]>(netQueryService =>
			{
				// Tag view models are reduced to their values, and a null tag list is sent as null
				// rather than as an empty array.
				var tags =
					filterArguments.Tags != null ?
						filterArguments.Tags.Select(tagViewModel => tagViewModel.Value).ToArray() : null;

				// The and flag is the inverse of Matching, so Matching set to true sends and as
				// false.
				return netQueryService.GetLogicals(tags: tags, and: !filterArguments.Matching, ioFunc: ioFunc);
			});
			// A null array from the service becomes an empty sequence, so GetSlots gets no
			// addresses and returns an empty array instead of failing its null assertion.
			return result ?? Enumerable.Empty<Address>();
		}
		private static Slot[] GetSlots(this DomainsCache cache, IEnumerable<Address> logicalsAddresses)
		{
			PriroraAssert.Assert(cache != null, "domainsCache is null");
			PriroraAssert.Assert(logicalsAddresses != null, "logicalsAddresses is null");
			// Cast throws InvalidCastException if the cache returns something other than a Slot
			// for any address. ToArray fixes the result so that later enumeration does not hit the
			// cache again.
			var logicalDeviceSlots = logicalsAddresses.Select(logicalAddress => cache.GetDomain(logicalAddress)).Cast<Slot>().ToArray();
			PriroraAssert.Assert(logicalDeviceSlots != null, "logicalDeviceSlots is null");
			return logicalDeviceSlots;
		}
		public static IEnumerable<LogicalDeviceViewModel> GetViewModel(IEnumerable<Slot> logicalDeviceSlots)
		{
			PriroraAssert.Assert(logicalDeviceSlots != null, "logicalDeviceSlots is null");
			// The result is deferred, so each enumeration builds new view model instances for
			// every slot.
			return logicalDeviceSlots.Select(slot => GetViewModel(slot));
		}
		public static LogicalDeviceViewModel GetViewModel(Slot slot)
		{
			PriroraAssert.Assert(slot != null, "logicalDeviceSlot is null");
			return new LogicalDeviceViewModel(slot, GetIoViewModels(slot));
		}
		private static IEnumerable<LogicalDeviceIoViewModel> GetIoViewModels(Slot slot)
		{
			PriroraAssert.Assert(slot != null, "slot is null");
			// Every sub-domain of the slot must be an Io. Each one is wrapped in an
			// IoManagementDomainViewModel, and that wrapper's own sub-domains become the component
			// view models.
			return slot.SubDomains.Cast<Io>().Select(@io => new IoManagementDomainViewModel(@io)).Select(
				ioDomainVm => new LogicalDeviceIoViewModel(ioDomainVm, GetViewModel(ioDomainVm)));
		}
		private static IEnumerable<LogicalDeviceComponentViewModel> GetViewModel(DomainViewModel ioDomainVm)
		{
			PriroraAssert.Assert(ioDomainVm != null, "ioDomainVm is null");
			return ioDomainVm.SubDomains.Select(logicalComponent =>
			{
				PriroraAssert.Assert(logicalComponent != null, "logicalComponent is null");
				return new LogicalDeviceComponentViewModel(logicalComponent);
			});
		}
		#endregion
		#region Связи
		public static Domain GetParent(this Imports imports, Domain child)
		{
			PriroraAssert.Assert(imports != null, "imports is null");
			PriroraAssert.Assert(child != null, "domain is null");

			var address = child.Aliasing;
			// A domain whose alias is NoAlias has no parent, so null is returned without querying
			// the cache.
			if (address == Domain.NoAlias)
				return null;

			return imports.UseComponent<DomainsCache, Domain>(cache => cache.GetDomain(address));
		}
		#endregion
	}
}
