/*
 * Extension methods on NetManager for cached display text and address lookups.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
	internal static partial class NetManagerExtensions
	{
		/// <summary>
		/// Computes the text once into cachedText, and later calls return it even if netManager
		/// differs; a null netManager falls back to plain ToString.
		/// </summary>
		public static string GetCachedDecoratedString(this NetManager netManager, INetDecoratable decoratable, ref string cachedText)
		{
			return cachedText ?? (cachedText = netManager == null ? decoratable.ToString() : decoratable.ToDecoratedString(netManager));
		}

		public static Domain GetRedirectedDomain(this NetManager netManager, Address address)
		{
			return netManager.Domains.Redirector.GetRedirectedDomain(address);
		}

		/// <summary>
		/// Lazily yields attached components only for IO addresses, then the redirected domain when
		/// one exists.
		/// </summary>
		public static IEnumerable<Component> GetComponents(this NetManager netManager, Address address)
		{
			if (address.IsIO)
			{
				foreach (Component item in netManager.AttachConnection(address))
				{
					yield return item;
				}
			}
			Domain domain = netManager.GetRedirectedDomain(address);
			if (domain != null)
			{
				yield return domain;
			}
		}
	}
}
