/*
 * Pairs a routable leg with its I/O Net domain name, with value equality over both parts so
 * duplicate pairs can be removed. The nested factory is bound to one registry and builds pairs in
 * two ways. From a domain, it maps the address to a routable and leg. From a leg, it maps the
 * routable to an address and nests the leg under it when that address is not a component. Both
 * return null when the registry has no match.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DspIO
{
	/// Associates a DSP routable leg with its I/O Net domain name.
	internal class GroupLoaderGroupAttribute<T> : IEquatable<GroupLoaderGroupAttribute<T>>
		where T : class, IRoutable
	{
		public RoutableLeg<T> DspObject { get; private set; }
		public DomainName DomainName { get; private set; }

		public override bool Equals(object obj) => Equals(obj as GroupLoaderGroupAttribute<T>);

		public bool Equals(GroupLoaderGroupAttribute<T> other)
		{
			if (other == null) { return false; }
			// This compares references, since no equality operator is declared for this type.
			if (this == other) { return true; }
			return Equals(DspObject, other.DspObject) && Equals(DomainName, other.DomainName);
		}

		public override int GetHashCode()
		{
			// A null part contributes 0 to the combined hash.
			return (DspObject != null ? DspObject.GetHashCode() : 0) * 397 ^ (DomainName != null ? DomainName.GetHashCode() : 0);
		}

		public override string ToString() => $@"{DomainName} ({DspObject.Routable} [leg {DspObject.Leg}])";

		public class DiskServiceGroupAttribute
		{
			private readonly Registry<T> registry;

			public DiskServiceGroupAttribute(Registry<T> registry)
			{
				PriroraAssert.Assert(registry != null, "registry != null");
				this.registry = registry;
			}

			public DomainsManager ClearServer
			{
				get { return registry.DomainsManager; }
			}

			public GroupLoaderGroupAttribute<T> AttachConnection(Domain domain)
			{
				PriroraAssert.Assert(domain != null, "domain != null");
				int leg;
				var routable = registry.GetByAddress(domain.Address, out leg);
				return routable == null ? null : new GroupLoaderGroupAttribute<T>
				{
					DomainName = ClearServer.Lookup(domain.Address),
					DspObject = new RoutableLeg<T>(routable, leg)
				};
			}

			public GroupLoaderGroupAttribute<T> AttachConnection(RoutableLeg<T> leg)
			{
				var address = registry.GetAddress(leg.Routable);
				if (address.IsFullyMasked)
				{
					return null;
				}
				if (!address.IsComponent)
				{
					// For example, leg 2 of a routable registered at a non-component address is
					// named by the nested component address for 2.
					address = address.CreateNested((ushort) leg.Leg, RoutingAssignerArgs.IoStyle.Any);
				}
				var domainName = ClearServer.Lookup(address);
				return new GroupLoaderGroupAttribute<T> {DomainName = domainName, DspObject = leg};
			}
		}
	}
}
