/*
 * Pairs a domain name with one leg of a routable and builds such pairs from a registry, starting
 * either from a domain or from a routable leg. Equality and hashing combine both parts, and the
 * private setters leave the nested factory as the only place that fills them.
 */
using System;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace DspIO
{
	/// <summary>
	/// A domain name and corresponding leg of a DSP pair meant to be invoked
	/// </summary>
	class SolutionInvoker<T> : IEquatable<SolutionInvoker<T>> where T : class, IRoutable
	{
		private RoutableLeg<T> dspObject;
		private DomainName domainName;

		/// <summary>
		/// Create blank domain object management
		/// </summary>
		public SolutionInvoker()
		{
		}

		/// <summary>
		/// DSP routable leg
		/// </summary>
		public RoutableLeg<T> DspObject
		{
			get { return dspObject; }
			private set { dspObject = value; }
		}

		/// <summary>
		/// Domain Name
		/// </summary>
		public DomainName DomainName
		{
			get { return domainName; }
			private set { domainName = value; }
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as SolutionInvoker<T>);
		}

		public bool Equals(SolutionInvoker<T> other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Both parts must match; the static object.Equals also treats two null parts as equal.
			return Equals(DspObject, other.DspObject) && Equals(DomainName, other.DomainName);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = (DspObject != null ? DspObject.GetHashCode() : 0);
				// Folds the domain hash into the leg hash; unchecked lets the multiply wrap
				// instead of throwing under overflow checking.
				hashCode = (hashCode * 397) ^ (DomainName != null ? DomainName.GetHashCode() : 0);
				return hashCode;
			}
		}

		public override string ToString()
		{
			// Expects DspObject to be set, as it is on instances built by TreeNodeSettings.
			return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.Routable, DspObject.Leg);
		}

		public class TreeNodeSettings
		{
			private readonly Registry<T> registry;

			public TreeNodeSettings(Registry<T> registry)
			{
				this.registry = registry;
			}

			public DomainsManager ClonePane
			{
				get { return registry.DomainsManager; }
			}

			public SolutionInvoker<T> LoadActivity(Domain domain)
			{
				int leg;
				// The registry resolves the address to a routable and reports the leg through the
				// out parameter; no match yields no invoker.
				var routable = this.registry.GetByAddress(domain.Address, out leg);
				if (routable == null)
				{
					return null;
				}
				else
				{
					return new SolutionInvoker<T> {
						DomainName = ClonePane.Lookup(domain.Address),
						DspObject = new RoutableLeg<T>(routable, leg)
					};
				}
			}

			public SolutionInvoker<T> LoadActivity(RoutableLeg<T> routableLeg)
			{
				Address address = this.registry.GetAddress(routableLeg.Routable);
				// A fully masked address gets no invoker.
				if (address.IsFullyMasked)
				{
					return null;
				}

				// A non-component address gets the leg nested into it, so the lookup names that
				// specific leg.
				if (!address.IsComponent)
				{
					address = address.CreateNested((ushort) routableLeg.Leg, RoutingAssignerArgs.IoStyle.Undefined);
				}

				DomainName name = ClonePane.Lookup(address);
				return new SolutionInvoker<T> {
					DomainName = name,
					DspObject = routableLeg
				};
			}
		}
	}
}
