/*
 * Builds trees of RoutingDomain nodes from domains, and pairs items with addresses as value keys.
 * IconTablePaneSite.CleanTextFile walks every non-empty group of OrderTreeNode.AllGroups and sends
 * each domain through SplitControl. SplitControl recurses into sub-domains and returns null for
 * any domain it rejects, and each result set passes through PaneTokenPaneSite.RebuildNode.
 * StreamAttributePaneSite compares by item and address together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	public class IconTablePaneSite : ActivitySerializerPaneSite
	{
		/// <summary>
		/// A domain is kept only if it is connected, matches LayerFilter, is its own original
		/// domain, has at least one kept child or is a component, and carries IncreasePane when it
		/// carries signals at all.
		/// </summary>
		private RoutingDomain SplitControl(Domain domain)
		{
			if (!domain.IsConnected || !domain.Layers.HasFlag(LayerFilter))
				return null;

			if (ExtractToolbar.GetOriginalDomain(domain.Address) != domain)
				return null;

			// Children are built first, so whether a parent without a component address survives
			// depends on its kept descendants.
			var grandchildren = PaneTokenPaneSite.RebuildNode(OrderTreeNode.Domains.GetSubDomains(domain.Address, DisconnectBookmark, Signals.None).Select(SplitControl)).ToList();

			if (grandchildren.Count == 0)
			{
				if (!domain.Address.IsComponent)
					return null;
			}

			ICarriesSignals carrier = domain as ICarriesSignals;
			if (carrier != null)
			{
				var signals = carrier.CarriedSignals;

				if (!signals.HasFlag(IncreasePane))
					return null;
			}

			RoutingDomain rdn = NavigateActivator(domain, grandchildren);

			this.HideMemory(rdn, domain);

			return rdn;
		}
		
		public override IEnumerable<RoutingDomain> CleanTextFile()
		{
			if (!UncheckAddin)
				return Enumerable.Empty<RoutingDomain>();
			
			return PaneTokenPaneSite.RebuildNode(OrderTreeNode.AllGroups
				.Select(x => x.Value.Values)
				.Where(y => y.Any())
				.SelectMany(z => z.Select(SplitControl)));
		}

		public IconTablePaneSite(IEnumerable<Domain> domains)
			: base(domains)
		{
		}
	}

	public class StreamAttributePaneSite<T0> : IEquatable<StreamAttributePaneSite<T0>> where T0 : class, MemoryPaneSite
	{
		public StreamAttributePaneSite(T0 item, Address address)
		{
			this.item = item;
			this.address = address;
		}

		public T0 DetachMenu
		{
			get { return item; }
		}

		public Address SearchServer
		{
			get { return address; }
		}

		public bool Equals(StreamAttributePaneSite<T0> other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			if (Equals(DetachMenu, other.DetachMenu))
			{
				return SearchServer.Equals(other.SearchServer);
			}

			return false;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as StreamAttributePaneSite<T0>);
		}

		public override int GetHashCode()
		{
			T0 tagged = DetachMenu;

			// The item's hash is multiplied by 397 before the XOR with the address hash, because *
			// binds tighter than ^.
			return tagged.GetHashCode() * 397 ^ SearchServer.GetHashCode();
		}

		private readonly T0 item;

		private readonly Address address;
	}
}
