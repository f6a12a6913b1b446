using System.Collections.Generic;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Extensions for <see cref="PRIRORA.SolraLor.NetManager"/> and derivatives.
	/// </summary>
	internal static partial class FormConverterServerLayout
	{
		public static string LoadPage(this PRIRORA.SolraLor.NetManager io, PRIRORA.SolraLor.INetDecoratable decoratable, ref string cachedText)
		{
			// The text is built once and cached in the caller's field; a null io falls back to
			// ToString. Any later non-null value, even one built without io, is reused.
			return cachedText
					?? (cachedText = io == null
							? decoratable.ToString()
							: decoratable.ToDecoratedString(io, PRIRORA.SolraLor.DecoratedStringFlags.AutoResolve));
		}

		/// <summary>
		/// Finds the domain an address belongs to.
		/// </summary>
		/// <param name="io">IO that holds domains.</param>
		/// <param name="address">Address in question.</param>
		/// <returns>The domain <paramref name="address"/> belongs to or null, if none found.</returns>
		public static PRIRORA.SolraLor.Domains.Domain SearchPartition(this PRIRORA.SolraLor.NetManager io, PRIRORA.SolraLor.Address address)
		{
			return io.Domains.Redirector.GetRedirectedDomain(address);
		}
		/// <summary>
		/// Gets the hierarchy of all components for a given address.
		/// </summary>
		/// <param name="io">The IO that holds the domains.</param>
		/// <param name="address">The routing address.</param>
		/// <returns>The hierarchy of components, ending with the domain <paramref name="address"/> belongs to.</returns>
		public static IEnumerable<PRIRORA.SolraLor.Domains.Component> PrintStub(this PRIRORA.SolraLor.NetManager io, PRIRORA.SolraLor.Address address)
		{
			// For IO addresses, the IO component hierarchy comes first and the domain is added
			// last.
			if (address.IsIO)
			{
				foreach (var component in DeployIcon(io, address))
				{
					yield return component;
				}
			}

			// The domain is yielded only if it is a Component; otherwise the sequence ends without
			// it, and it can be empty.
			PRIRORA.SolraLor.Domains.Component domain = SearchPartition(io, address) as PRIRORA.SolraLor.Domains.Component;
			if (domain != null)
			{
				yield return domain;
			}
		}

		private static PRIRORA.SolraLor.Address DisconnectAspect(PRIRORA.SolraLor.Domains.Domain domain)
		{
			return domain.Address;
		}
	}
}
