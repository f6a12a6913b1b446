using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace DspIO
{
	// Maps a routable IO object and leg to its domain name
	internal class PageContext<T> : IEquatable<PageContext<T>> where T : class, IRoutable
	{
		public RoutableLeg<T> DspObject
		{
			get { return m_DspObject; }
			// Only this class and its nested helper can set these, so a context used as a key
			// keeps its hash once built.
			private set { m_DspObject = value; }
		}
		private RoutableLeg<T> m_DspObject;

		public DomainName DomainName
		{
			get { return m_DomainName; }
			private set { m_DomainName = value; }
		}
		private DomainName m_DomainName;

		#region Methods

		public override bool Equals(object obj)
		{
			return Equals(obj as PageContext<T>);
		}

		public bool Equals(PageContext<T> other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			// Value equality on both parts, so two contexts built separately for the same leg and
			// name are equal.
			return Equals(DspObject, other.DspObject) && Equals(DomainName, other.DomainName);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Mixes both fields so it agrees with Equals. A null field counts as 0, and
				// unchecked lets the multiply by 397 wrap instead of throwing.
				return ((DspObject != null ? DspObject.GetHashCode() : 0) * 397) ^ (DomainName != null ? DomainName.GetHashCode() : 0);
			}
		}

		public override string ToString()
		{
			// Assumes DspObject is set, as both Register methods do.
			return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.Routable, DspObject.Leg);
		}

		#endregion

		/// <summary>
		/// Creates page contexts using the registry and its domain manager.
		/// </summary>
		public class ConnectionContext
		{
			private readonly Registry<T> m_Parent;

			public ConnectionContext(Registry<T> parent)
			{
				m_Parent = parent;
			}

			public DomainsManager DomainManager { get { return m_Parent.DomainsManager; } }

			/// <summary>
			/// Generates a PageContext for the component at the given domain's address.
			/// </summary>
			/// <param name="domain"></param>
			/// <returns>Null if no component exists at the address.</returns>
			public PageContext<T> Register(Domain domain)
			{
				int leg;
				// The address also tells which leg of the component it points to.
				T component = m_Parent.GetByAddress(domain.Address, out leg);
				if (component == null)
					return null;

				PageContext<T> outApertureConfiguration = new PageContext<T>();

				// look up the existing domain name of the component
				DomainName domainName = DomainManager.Lookup(domain.Address);

				outApertureConfiguration.DomainName = domainName;
				outApertureConfiguration.DspObject = new RoutableLeg<T>(component, leg);
				
				return outApertureConfiguration;
			}

			/// <summary>
			/// Generates a PageContext for the existing, fully registered I/O.
			/// </summary>
			/// <param name="item"></param>
			/// <returns>Null if the address is fully masked.</returns>
			public PageContext<T> Register(RoutableLeg<T> item)
			{
				Address address = m_Parent.GetAddress(item.Routable);
				// A fully masked address maps to no context, so callers must handle null.
				if (address.IsFullyMasked)
					return null;

				// Not a component? Nest the leg into the address.
				if (!address.IsComponent)
					address = address.CreateNested((ushort)item.Leg, IoStyle.Native);

				// Look up the domain name of the address
				DomainName domainName =  DomainManager.Lookup(address);

				PageContext<T> context = new PageContext<T>();
				context.DomainName = domainName;
				context.DspObject = item;

				return context;
			}
		}
	}
}
