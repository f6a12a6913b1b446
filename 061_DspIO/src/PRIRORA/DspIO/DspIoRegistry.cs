using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DspIO
{
	/// <summary>
	/// Base for queries that pair DSP routables with the I/O Net domains they are assigned to.
	/// </summary>
	internal abstract class DspRoutableQueries
	{
		/// <summary>
		/// Argument names shared with the command interfaces that parse them.
		/// </summary>
		public const string domainName = "domainName";
		public const string sources = "sources";
		public const string dests = "dests";

		private readonly DspIoRegistry registry;

		private readonly NamedRoutable<IDspSource>.Factory
			namedSourceFactory;

		private readonly NamedRoutable<IDspDest>.Factory
			namedDestFactory;

		protected DspRoutableQueries(DspIoRegistry registry)
		{
			this.registry = registry;

			// Both factories read from the registry held by this instance, so queries and the
			// factories always use the same registry.
			namedSourceFactory =
				new NamedRoutable<IDspSource>.Factory(DspIoRegistry.
					Sources);
			namedDestFactory =
				new NamedRoutable<IDspDest>.Factory(DspIoRegistry.
					Dests);
		}

		public DspIoRegistry DspIoRegistry => registry;

		public DomainsManager DomainsManager => DspIoRegistry.DomainsManager;

		public NamedRoutable<IDspSource>.Factory NamedSourceFactory =>
			namedSourceFactory;

		public NamedRoutable<IDspDest>.Factory NamedDestFactory => namedDestFactory;

		/// <summary>
		/// Only component domains are turned into named sources. Domains with no registered
		/// routable are dropped, and duplicates are removed through NamedRoutable equality. The
		/// address must not be fully masked.
		/// </summary>
		public IEnumerable<NamedRoutable<IDspSource>> GetNamedSources(Address address)
		{
			PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");

			return
				DomainsManager.GetNestedDomains(address, IoStyle.Source, default(Signals))
							   .Where(domain => domain.Address.IsComponent).Select(
								   NamedSourceFactory.Create)
							   .WhereNotNull()
							   .Distinct();
		}

		/// <summary>
		/// Dest counterpart of GetNamedSources, with the same filtering and the same precondition.
		/// </summary>
		public IEnumerable<NamedRoutable<IDspDest>> GetNamedDests(Address address)
		{
			PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");

			return
				DomainsManager.GetNestedDomains(address, IoStyle.Destination, default(Signals))
							   .Where(domain => domain.Address.IsComponent).Select(
								   NamedDestFactory.Create)
							   .WhereNotNull()
							   .Distinct();
		}
	}

	/// <summary>
	/// Pairs a routable leg with the domain name it is registered under. Two instances are equal
	/// when both the leg and the name are equal, which is what lets Distinct remove duplicates.
	/// </summary>
	internal class NamedRoutable<T> : IEquatable<NamedRoutable<T>>
		where T : class, IRoutable
	{
		/// <summary>
		/// Object factory that pairs IRoutables and their respective I/O domains.
		/// </summary>
		public class Factory
		{
			private readonly Registry<T> registry;

			public Factory(Registry<T> registry)
			{
				PriroraAssert.Assert(registry != null, "registry != null");

				this.registry = registry;
			}

			public DomainsManager DomainsManager => registry.DomainsManager;

			/// <summary>
			/// Query which finds the Routable object and domain name
			/// registered at a given domain. Typically used to find I/O points associated with
			/// terminal slots, or all the possible sources/dests associated with a
			/// Host / Terminal.
			/// </summary>
			/// <param name="domain"></param>
			/// <returns></returns>
			public NamedRoutable<T> Create(Domain domain)
			{
				PriroraAssert.Assert(domain != null, "domain != null");

				int index;
				// The registry also reports the leg index for the address, so a multi-leg routable
				// gives one entry per leg.
				var routable = registry.GetByAddress(domain.Address, out index);
				if (routable == null)
					return null;
				
				return new NamedRoutable<T>
				{
					DomainName = DomainsManager.Lookup(domain.Address),
					DspObject = new RoutableLeg<T>(routable, index),
				};
			}

			/// <summary>
			/// Find the NamedRoutable for which the given routable is the DspObject
			/// </summary>
			/// <param name="routableLeg"></param>
			/// <returns></returns>
			public NamedRoutable<T> Create(RoutableLeg<T> routableLeg)
			{
				// A fully masked address means the routable is not registered, so no name is
				// produced.
				var address = registry.GetAddress(routableLeg.Routable);
				if (address.IsFullyMasked)
					return null;

				// A non-component address names the whole routable, so the leg's component is
				// nested to get the per-leg domain name; components are numbered from 1, so for
				// example leg 2 becomes nested component 3.
				if (!address.IsComponent)
					address = address.CreateNested((ushort) (routableLeg.Leg + 1), IoStyle.Any);

				var domainName = DomainsManager.Lookup(address);

				return new NamedRoutable<T>
				{
					DomainName = domainName,
					DspObject = routableLeg,
				};
			}
		}

		private RoutableLeg<T> dsp;

		private DomainName routableDomain;

		public RoutableLeg<T> DspObject
		{
			get { return dsp; }
			private set { dsp = value; }
		}

		public DomainName DomainName
		{
			get { return routableDomain; }
			private set { routableDomain = value; }
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as NamedRoutable<T>);
		}

		public bool Equals(NamedRoutable<T> other)
		{
			if (other == null)
				return false;
			if (this == other)
				return true;

			return Equals(DspObject, other.DspObject) &&
				Equals(DomainName, other.DomainName);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// The leg hash is multiplied by 397 before the XOR so that the two hashes mix
				// instead of cancelling. Overflow wraps inside unchecked.
				return (DspObject != null ? DspObject.GetHashCode() : 0) * 397 ^
					(DomainName != null ? DomainName.GetHashCode() : 0);
			}
		}

		public override string ToString()
		{
			return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.Routable,
				DspObject.Leg);
		}
	}
}
