/*
 * Pairs a routable leg with the I/O Net domain name of its address, and gives the pair value
 * equality over both parts. The nested converter builds these pairs from a registry, starting
 * either from a domain or from a routable leg, and returns null when the registry cannot place the
 * object. Both builders take the name from the converter's domains manager, so a pair's name
 * reflects the address the registry holds.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DspIO
{
	/// <summary>
	/// Type representative of an object pair containing an instance of some type, <typeparamref name="T"/>, and the I/O Net domain name of that instance (if any).
	/// </summary>
	internal class AspectList<T> : IEquatable<AspectList<T>>
		where T : class, IRoutable
	{
		public RoutableLeg<T> DspObject
		{
			get;
			private set;
		}

		public DomainName DomainName
		{
			get;
			private set;
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return Equals(obj as AspectList<T>);
		}

		/// <inheritdoc />
		public bool Equals(AspectList<T> other)
		{
			if (ReferenceEquals(other, null))
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// Both members are compared with static object.Equals, so a null member matches only a
			// null member of the other pair.
			return Equals(DspObject, other.DspObject) && Equals(DomainName, other.DomainName);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			unchecked
			{
				// Uses the same two members as Equals, so equal pairs hash alike; unchecked lets
				// the multiply by 397 wrap instead of throwing on overflow.
				return ((DspObject?.GetHashCode() ?? 0) * 397) ^ (DomainName != null ? DomainName.GetHashCode() : 0);
			}
		}

		/// <inheritdoc />
		public override string ToString()
		{
			// Renders as "name (routable [leg n])"; a pair whose name lookup found nothing shows
			// an empty name part.
			return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.Routable, DspObject.Leg);
		}

		public class ToolbarConverter
		{
			/// <summary>
			/// Supplies both the routable-by-address lookups and, through its DomainsManager, the
			/// name lookups.
			/// </summary>
			private readonly Registry<T> _registry;

			public ToolbarConverter(Registry<T> registry)
			{
				_registry = registry;
			}

			public DomainsManager JoinDirectory => _registry.DomainsManager;

			/// <summary>
			/// Resolves the routable and its leg from the domain's address; when the registry holds
			/// nothing there the result is null rather than a pair with an empty object.
			/// </summary>
			public AspectList<T> LoadEditor(Domain domain)
			{
				int leg;

				T routable = _registry.GetByAddress(domain.Address, out leg);

				return routable == null ? null :
					new AspectList<T>
					{
						DomainName = JoinDirectory.Lookup(domain.Address),
						DspObject = new RoutableLeg<T>(routable, leg)
					};
			}

			/// <summary>
			/// Works in the opposite direction: starts from the routable, asks the registry for its
			/// address and only then looks up the name, keeping the caller's leg as given.
			/// </summary>
			public AspectList<T> LoadEditor(RoutableLeg<T> head)
			{
				Address address = _registry.GetAddress(head.Routable);

				// A fully masked address means the registry has no address for this routable, so
				// no pair is built.
				if (address.IsFullyMasked)
					return null;

				// A non-component address names the whole routable, so it is nested with the leg
				// number to name that one leg; the leg is cast to ushort, so values outside
				// 0–65535 would wrap.
				if (!address.IsComponent)
					address = address.CreateNested((ushort)head.Leg, default(IoStyle));

				DomainName domainName = JoinDirectory.Lookup(address);

				return new AspectList<T>
				{
					DomainName = domainName,
					DspObject = head
				};
			}
		}
	}
}
